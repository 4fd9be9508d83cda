/*
 * Handler signature for OnDatabaseDownloaded, invoked only with a non-null downloaded collection.
 */
using Zenroro.OnDemand.Runtime.Data;

namespace Zenroro.OnDemand.Runtime.Utility
{
	public delegate void OnDatabaseDownloadedEventHandler(MediaInfoCollection database);
}
