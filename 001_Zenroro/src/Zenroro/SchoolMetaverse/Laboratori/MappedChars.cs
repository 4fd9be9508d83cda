/*
 * Inspector-editable pairing of a letter with a clip and a pitch from 1 to 1.5.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
namespace Zenroro.SchoolMetaverse.Laboratori
{


    [Serializable]
    public struct MappedChars
    {
        public char Letter;
        [Range(1, 1.5f)]
        public float Pitch;

        public AudioClip CharClip;
    }
}
