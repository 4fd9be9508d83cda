/*
 * Fetches the school's on-demand video list, builds one card per video, and drives a VideoPlayer
 * with play, pause, stop, seek and volume controls. OnEnable requests the list by school id, and
 * Configure rebuilds the cards from the JSON reply. Selecting a card runs SelectVideo, which stops
 * playback, sets the URL and calls Play. Button interactability tracks the player state: after
 * Play only Pause and Stop are enabled, after Pause only Play and Stop, and after Stop only Play.
 * The progress slider and the player time update each other, and the _isDragging flag stops each
 * frame's update from overwriting a drag.
 */
using System.Collections.Generic;
using Zenroro.SchoolMetaverse.Utility;
using Zenroro.UrlSystem.Runtime.Utility;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Zenroro.Runtime.Agora.UI.Graphics
{
    public class LimVideoteca : UIBehaviour
    {
        private const string k_getOnDemandVideosKey = "get-on-demand-videos";

        [Header("Prefabs")]
        [SerializeField] private LimVideoCardUI m_cardPrefab;

        [Header("References")]
        //Video objects
        [SerializeField] private VideoPlayer m_videoPlayer;
        [SerializeField] private TMP_Text m_titleText;

        [Space]
        //Panels
        [SerializeField] private GameObject m_videosPanel;
        [SerializeField] private GameObject m_controlsPanel;
        [SerializeField] private GameObject m_loadingPanel;
        [SerializeField] private GameObject m_bufferingPanel;

        //Video selection
        [SerializeField] private RectTransform m_cardsContainer;

        [Space]
        //Control buttons
        [SerializeField] private Button m_stopButton;
        [SerializeField] private Button m_playButton;
        [SerializeField] private Button m_pauseButton;

        [Space]
        //Control sliders
        [SerializeField] private Slider m_progressSlider;
        [SerializeField] private Slider m_volumeSlider;

        /// <summary>
        /// Set by StartDraggingProgress and EndDraggingProgress so that Update does not move the
        /// slider under the user's pointer.
        /// </summary>
        private bool _isDragging = false;


        protected override void Awake()
        {
            m_videosPanel.SetActive(false);
            m_controlsPanel.SetActive(true);
            m_loadingPanel.SetActive(true);
            m_bufferingPanel.SetActive(false);

            m_stopButton.onClick.AddListener(Stop);
            m_playButton.onClick.AddListener(Play);
            m_pauseButton.onClick.AddListener(Pause);

            // Listeners are added before the slider values are set below, so those assignments
            // also reach ProgressChanged and VolumeChanged whenever they change the value.
            m_progressSlider.onValueChanged.AddListener(ProgressChanged);
            m_volumeSlider.onValueChanged.AddListener(VolumeChanged);

            m_videoPlayer.prepareCompleted += OnPrepared;
            m_videoPlayer.loopPointReached += OnEndVideo;

            m_progressSlider.value = 0;
            m_volumeSlider.value = 0.5f;

            // No video is chosen yet, so all three controls stay disabled until SelectVideo calls
            // Play.
            m_playButton.interactable = false;
            m_pauseButton.interactable = false;
            m_stopButton.interactable = false;
        }

        protected override void OnEnable()
        {
            m_bufferingPanel.SetActive(false);

            // Runs on every enable, so the card list is fetched again each time the panel is
            // shown.
            RetrieveVideosAsync();
        }

        private void Update()
        {
            if (m_videoPlayer.isPlaying && !_isDragging)
                m_progressSlider.SetValueWithoutNotify((float)(m_videoPlayer.time / m_videoPlayer.length));
        }

        public void Wait()
        {
            Pause();
        }

        public void Resume()
        {
            Play();
        }

        public void StartDraggingProgress() { _isDragging = true; }

        public void EndDraggingProgress() { _isDragging = false; }

        private async void RetrieveVideosAsync()
        {
            m_videosPanel.SetActive(false);
            m_loadingPanel.SetActive(true);
            var url = Links.GetUrl(k_getOnDemandVideosKey);

            var content = new Dictionary<string, string>();
            content.Add("school_id", StaticSchoolData.id_scuola);

            string json = await CreateRequest.Request(url, content, null, null);

            Configure(json);
        }

        private void Configure(string json)
        {
            // Destroy only takes effect at the end of the frame, so DetachChildren is also needed
            // to leave the container holding only the new cards.
            for (int i = 0; i < m_cardsContainer.childCount; i++)
                Destroy(m_cardsContainer.GetChild(i).gameObject);

            m_cardsContainer.DetachChildren();

            Videoteca data;

            try {
                data = JsonConvert.DeserializeObject<Videoteca>(json) ?? new Videoteca();
            } catch {
                Debug.LogWarning("Failed to configure the json...\n");
                m_loadingPanel.SetActive(false);
                return;
            }


            // A response without "ondemand" (or an empty or null body) leaves the default empty
            // list, so the panel opens with no cards.
            foreach (var video in data.OnDemand) {
                var card = Instantiate(m_cardPrefab, m_cardsContainer);
                card.SetVideo(video);
                // Each card reports its own VideoInfo, so a single handler serves every card.
                card.onClick += SelectVideo;
            }

            m_videosPanel.SetActive(true);
            m_loadingPanel.SetActive(false);
        }

        private void Play()
        {
            // The buffering panel stays up until prepareCompleted calls OnPrepared.
            if (!m_videoPlayer.isPrepared)
                m_bufferingPanel.SetActive(true);

            m_videoPlayer.Play();

            m_playButton.interactable = false;
            m_pauseButton.interactable = true;
            m_stopButton.interactable = true;
        }

        private void Pause()
        {
            m_videoPlayer.Pause();

            m_playButton.interactable = true;
            m_pauseButton.interactable = false;
            m_stopButton.interactable = true;
        }

        private void Stop()
        {
            // Assigning the slider notifies ProgressChanged, which seeks to 0 before the player
            // stops.
            m_progressSlider.value = 0;
            m_videoPlayer.Stop();
            m_playButton.interactable = true;
            m_pauseButton.interactable = false;
            m_stopButton.interactable = false;

            // This frees the render texture's contents and GPU resources once playback has
            // stopped.
            m_videoPlayer.targetTexture.DiscardContents();
            m_videoPlayer.targetTexture.Release();
        }

        private void ProgressChanged(float progress)
        {
            // Maps the slider fraction back to seconds. For example, 0.25 of a 120 s video seeks
            // to 30 s.
            m_videoPlayer.time = m_videoPlayer.length * progress;
        }

        private void VolumeChanged(float volume)
        {
            // The volume applies only to audio track 0.
            m_videoPlayer.SetDirectAudioVolume(0, volume);
        }

        private void OnPrepared(VideoPlayer source)
        {
            m_bufferingPanel.SetActive(false);
        }

        private void OnEndVideo(VideoPlayer source)
        {
            // This resets the player and buttons the same way Stop does, but leaves the render
            // texture allocated.
            m_progressSlider.value = 0;
            m_videoPlayer.Stop();

            m_playButton.interactable = true;
            m_pauseButton.interactable = false;
            m_stopButton.interactable = false;
        }

        private void SelectVideo(VideoInfo video)
        {
            m_videosPanel.SetActive(false);

            // Stopping before the URL is changed resets the slider, the buttons and the texture
            // left by the previous video.
            Stop();

            // The URL goes through CreateRequest.TokenizeUrl before the player gets it.
            m_videoPlayer.url = CreateRequest.TokenizeUrl(video.Url);
            m_titleText.text = video.Title;

            Play();
        }
    }
}
