/*
 * Lists media kinds; each EnumMember gives the string a member is serialized as, and Unknown is
 * -1, outside the 0 to 3 range.
 */
using System.Runtime.Serialization;

namespace Zenroro.OnDemand.Runtime.Data
{
	public enum MediaType
	{
		[EnumMember(Value = "")]
		Unknown = -1,
		[EnumMember(Value = "doc")]
		Document = 0,
		[EnumMember(Value = "img")]
		Image = 1,
		[EnumMember(Value = "aud")]
		Audio = 2,
		[EnumMember(Value = "vid")]
		Video = 3,
	}
}
