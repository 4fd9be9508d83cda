/*
 * JSON shape of the guidance download: an orientamento array whose entries GuidanceTotem matches
 * by Id.
 */
using System;
using Newtonsoft.Json;

namespace Zenroro.Orientamento
{
    [Serializable]
    public class Totem
    {
        [JsonProperty("orientamento")]
        public Guidance[] Orientamento { get; set; }
    }

    [Serializable]
    public class Guidance
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Read by TotemUI as a URL when Type is link and as display text when it is text.
        /// </summary>
        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("url_image")]
        public string Url { get; set; }
    }
}
