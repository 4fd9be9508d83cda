/*
 * Asset, created from the editor's Create menu, that holds the song list and the instrument list
 * used by the melody guessing game.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.Laboratori.Musica.MelodyGuesser
{
    [CreateAssetMenu(fileName = "Songs", menuName = "Zenroro/MusicLab/Songs")]
    public class Songs : ScriptableObject
    {
        public List<SongValues> SongValues = new List<SongValues>();
        public List<Instruments> InstrumentList = new List<Instruments>();
    }
}
