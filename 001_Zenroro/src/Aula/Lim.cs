/*
 * Lets a user pick a media item from a list and shows it on one board. Documents open outside the
 * app. Images and audio are downloaded first and then shown or played. Videos are handed to the
 * VideoPlayer to stream. Every media URL gets a file token appended as a query parameter. A shared
 * CancellationTokenSource tracks the image or audio download in flight, and a new action or
 * disabling the component cancels it.
 */
using Zenroro.OnDemand.Runtime.Components;
using Zenroro.OnDemand.Runtime.Core;
using Zenroro.OnDemand.Runtime.Data;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Aula
{
    [AddComponentMenu("Zenroro/On Demand/LIM (Lavagna Interattiva Multimediale)")]
    public class Lim : MediaKeeperInstance
    {
        /// <summary>
        /// Passed as the second format argument in OnFormatLink; Min(1) keeps it at 1 or more in
        /// the inspector.
        /// </summary>
        [Space]
        [SerializeField, Min(1)] private int m_roomId = 1;
        [Space]
        [SerializeField] private Image m_imageDisplay;
        [SerializeField] private VideoPlayer m_videoPlayer;
        [SerializeField] private AudioSource m_audioPlayer;

        /// <summary>
        /// Set only while DisplaySprite or PlayAudio awaits its download, and cleared when that
        /// download returns.
        /// </summary>
        private CancellationTokenSource _tokenSource;

        /// <summary>
        /// All three outputs start hidden until the user picks an item.
        /// </summary>
        private void Awake()
        {
            m_imageDisplay.gameObject.SetActive(false);
            m_videoPlayer.gameObject.SetActive(false);
            m_audioPlayer.gameObject.SetActive(false);
        }

        protected override void OnDisabled()
        {
            // Cancels the pending image or audio download, if there is one.
            if (_tokenSource == null) return;
            _tokenSource?.Cancel();
            _tokenSource?.Dispose();
        }

        protected override string OnFormatLink(string str)
        {
            var token = OnDemandRuntimeSettingsSO.GetTokenSafe();
            // The link template is filled with {0} the school id, {1} the room id and {2} the
            // token; when id_scuola is null, a fixed id literal is used instead.
            return string.Format(str, StaticSchoolData.id_scuola ?? "ZNK3NV", m_roomId, token);
        }

        protected override void OnDatabaseLoaded(MediaInfoCollection database)
        {
            // Every media entry in the loaded collection goes to the list UI.
            m_databaseUi.SetItems(database.Values);
        }

        public override async void DoAction(MediaInfo media)
        {
            // Abandons any earlier download before the new action starts, so a slow image or audio
            // request does not overlap the new one.
            _tokenSource?.Cancel();
            _tokenSource?.Dispose();

            // The list stays locked for the whole action. Document and Video return at once, so only
            // the image and audio downloads hold the lock.
            m_databaseUi.Lock();
            switch (media.Type)
            {
                case MediaType.Unknown: break;
                // Documents leave the app: "a.pdf" is opened as "a.pdf?token=" followed by the
                // file token.
                case MediaType.Document: Application.OpenURL($"{media.Url}?token={OnDemandRuntimeSettingsSO.GetFileTokenSafe()}"); break;
                case MediaType.Image: await DisplaySprite(media.Url); break;
                case MediaType.Audio: await PlayAudio(media.Url); break;
                case MediaType.Video: DisplayVideo(media.Url); break;
                default: break;
            }
            m_databaseUi.Unlock();
        }

        private async Task DisplaySprite(string url)
        {
            _tokenSource = new CancellationTokenSource();

            m_imageDisplay.sprite = await RemoteHelper.DownloadImageAsync($"{url}?token={OnDemandRuntimeSettingsSO.GetFileTokenSafe()}", _tokenSource.Token);

            _tokenSource.Dispose();
            _tokenSource = null;

            // The image object is shown only if the download produced a sprite; the video and
            // audio objects are hidden either way.
            m_imageDisplay.gameObject.SetActive(m_imageDisplay.sprite != null);
            m_videoPlayer.gameObject.SetActive(false);
            m_audioPlayer.gameObject.SetActive(false);
        }

        private void DisplayVideo(string url)
        {
            // Stops the current clip before the URL is swapped, so playback restarts cleanly from
            // the new source.
            m_videoPlayer.Stop();
            m_videoPlayer.url = $"{url}?token={OnDemandRuntimeSettingsSO.GetFileTokenSafe()}";

            m_imageDisplay.gameObject.SetActive(false);
            m_videoPlayer.gameObject.SetActive(true);
            m_audioPlayer.gameObject.SetActive(false);

            m_videoPlayer.Play();
        }

        private async Task PlayAudio(string url)
        {
            _tokenSource = new CancellationTokenSource();

            m_audioPlayer.clip = await RemoteHelper.DownloadAudioAsync($"{url}?token={OnDemandRuntimeSettingsSO.GetFileTokenSafe()}", _tokenSource.Token);

            _tokenSource.Dispose();
            _tokenSource = null;

            // Switches to audio-only output before playing the downloaded clip.
            m_imageDisplay.gameObject.SetActive(false);
            m_videoPlayer.gameObject.SetActive(false);
            m_audioPlayer.gameObject.SetActive(true);
            m_audioPlayer.Play();
        }
    }
}
