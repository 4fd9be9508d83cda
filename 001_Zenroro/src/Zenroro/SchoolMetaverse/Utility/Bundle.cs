/*
 * Shape of a JSON object with an "items" array of bundles, each holding a name, type and size as
 * text; SizeConverter can turn such a size into bytes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.Utility
{
    public class BundleSize
    {
        [JsonProperty("items"), SerializeField]
        public List<Bundle> bundles;
    }

    public class Bundle
    {
        [JsonProperty("name"), SerializeField]
        public string Name;
        [JsonProperty("type"), SerializeField]
        public string Type;
        [JsonProperty("size"), SerializeField]
        public string Size;
    }
}
