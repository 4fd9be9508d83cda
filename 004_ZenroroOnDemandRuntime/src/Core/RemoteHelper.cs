/*
 * Downloads media with UnityWebRequest and awaits each request through SendAsync, which ties the
 * cancellation token to Abort and reduces the outcome to true or false. The database call passes
 * the settings' URL template to the caller's FormatString and parses the body with Json.NET; the
 * image and audio calls turn the body into a Sprite or an MPEG AudioClip. Each request is disposed
 * by its using block once the result has been taken from it.
 */
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Zenroro.OnDemand.Runtime.Data;

namespace Zenroro.OnDemand.Runtime.Core
{
	/// <summary>
	/// Downloads of the database and its media. Each gives null when it fails or is cancelled.
	/// </summary>
	public static class RemoteHelper
	{
		public static async Task<MediaInfoCollection> DownloadMediaDatabaseAsync(CancellationToken token, FormatString format)
		{
			// A null template in the settings reaches format as an empty string.
			using (var request = UnityWebRequest.Get(format(OnDemandRuntimeSettingsSO.GetDatabaseUrlSafe())))
			{
				if (!await SendAsync(request, token)) return null;
				try
				{
					// A body of literal null also gives null here, the same as a failure.
					return JsonConvert.DeserializeObject<MediaInfoCollection>(request.downloadHandler.text);
				}
				catch (JsonException e)
				{
					Debug.LogError($"Media database unreadable: {request.url}\n{e.Message}");
					return null;
				}
			}
		}

		public static async Task<Sprite> DownloadImageAsync(string url, CancellationToken token)
		{
			using (var request = UnityWebRequestTexture.GetTexture(url))
			{
				if (!await SendAsync(request, token)) return null;
				var texture = DownloadHandlerTexture.GetContent(request);
				// The sprite covers the whole texture with a centred pivot; a 512x256 texture
				// gives Rect(0, 0, 512, 256).
				return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			}
		}

		public static async Task<AudioClip> DownloadAudioAsync(string url, CancellationToken token)
		{
			using (var request = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG))
			{
				return await SendAsync(request, token) ? DownloadHandlerAudioClip.GetContent(request) : null;
			}
		}

		/// <summary>
		/// Cancelling aborts the request. True only when it succeeded uncancelled; failures are logged.
		/// </summary>
		private static async Task<bool> SendAsync(UnityWebRequest request, CancellationToken token)
		{
			var operation = request.SendWebRequest();
			// A token that is already cancelled runs Abort at once. The registration is disposed
			// right after the await, so a later cancel cannot abort a finished request.
			using (token.Register(request.Abort))
			{
				await operation;
			}

			// Cancellation is checked first, so an aborted request returns false without logging a
			// failure.
			if (token.IsCancellationRequested) return false;
			if (request.result != UnityWebRequest.Result.Success)
			{
				Debug.LogError($"Download failed: {request.url}\n{request.error}");
				return false;
			}
			return true;
		}
	}
}
