/*
 * Holds an editable list of key and description text pairs as a Unity asset, with a multi-line
 * text area in the Inspector for each description.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.StrutturaBase.Loading
{
    [CreateAssetMenu]
    public class BundleTextsSO : ScriptableObject
    {
        [field: SerializeField]
        public List<BundleTexts> Infos { get; set; }
    }

    [System.Serializable]
    public class BundleTexts
    {
        public string        InfoKey;
        [TextArea(0, 10)]
        public string        InfoDescription;
    }
}
