using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zenroro.OnDemand.Runtime.Data
{
	/// <summary>
	/// One item of the media database: its title in the list, its kind and where to fetch it.
	/// </summary>
	public class MediaInfo
	{
		[JsonProperty("title")]
		public string Title { get; set; }

		/// <summary>
		/// Read and written by EnumMember value ("img", "aud"...); a missing type stays Unknown.
		/// </summary>
		[JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))]
		public MediaType Type { get; set; } = MediaType.Unknown;

		[JsonProperty("url")]
		public string Url { get; set; }
	}
}
