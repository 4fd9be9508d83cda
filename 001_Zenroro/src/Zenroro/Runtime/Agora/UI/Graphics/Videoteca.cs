/*
 * Shapes the on-demand list reply for Newtonsoft.Json: the "ondemand" array becomes VideoInfo
 * items, and each item's "content" field is read into Url.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zenroro.Runtime.Agora.UI.Graphics
{
    public class Videoteca
    {
        [JsonProperty("ondemand")]
        public List<VideoInfo> OnDemand { get; private set; } = new List<VideoInfo>();
    }

    public class VideoInfo
    {
        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("title")]
        public string Title { get; private set; }

        [JsonProperty("content")]
        public string Url { get; private set; }
    }
}
