/*
 * Serializable data for a song's name, clip and instrument sprites, and for a named instrument
 * sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.Laboratori.Musica.MelodyGuesser
{
    [Serializable] public struct SongValues
    {
        public string SongName;
        public AudioClip Clip;
        public List<Sprite> Instruments;
    }

    [Serializable] public struct Instruments
    {
        public string InstrumentName;
        public Sprite InstrumentSprite;
    }
}
