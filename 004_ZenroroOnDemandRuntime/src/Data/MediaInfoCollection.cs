using System.Collections.Generic;

namespace Zenroro.OnDemand.Runtime.Data
{
	/// <summary>
	/// The downloaded media database: items keyed by their id, as the JSON object holds them.
	/// </summary>
	public class MediaInfoCollection : Dictionary<string, MediaInfo> { }
}
