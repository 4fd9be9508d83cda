using System.Collections.Generic;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.Laboratori
{
/// <summary>
/// Used to get the audioclips linked to each char "Syllable"
/// </summary>
[CreateAssetMenu(fileName = "CharMap", menuName = "Zenroro/MusicLab/CharMap")]
public class CharMap : ScriptableObject
{
    /// <summary>
    /// Pitch for each sound. DialogueManager finds an entry by the clip's position in mappedInfo,
    /// so both collections must use the same order.
    /// </summary>
    public List<MappedChars> DialogueChars = new List<MappedChars>();
    public Dictionary<char, AudioClip> mappedInfo = new Dictionary<char, AudioClip>();
}
}
