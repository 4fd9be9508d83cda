/*
 * Delegate type for any function that maps one string to another string.
 */
namespace Zenroro.OnDemand.Runtime.Core
{
	public delegate string FormatString(string str);
}
