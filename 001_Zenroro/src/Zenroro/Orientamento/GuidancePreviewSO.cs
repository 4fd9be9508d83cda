/*
 * Asset holding the key-to-description pairs that GuidancePreview searches.
 */
using System;
using System.Collections.Generic;
using Zenroro.SchoolMetaverse.Utility;
using UnityEngine;

namespace Zenroro.Orientamento
{
    [CreateAssetMenu]
    public class GuidancePreviewSO : ScriptableObject
    {
        /// <summary>
        /// field:SerializeField targets the auto-property's backing field, so the list can be
        /// edited in the Inspector.
        /// </summary>
        [field:SerializeField] public List<GuidancePreviewDict> Modules { get; set; }
    }

    [Serializable]
    public class GuidancePreviewDict
    {
        public string ModuleKey;
        [TextArea(0, 10)] public string ModuleDescription;
    }
}
