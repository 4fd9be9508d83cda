/*
 * Shows one call participant's video in a Unity UI element and keeps its mute, cover and zoom
 * controls in step with the call. SetUser binds the child VideoSurface to the local camera or to a
 * remote uid. The static AgoraController mic, camera and screen-share events then toggle the
 * indicators, filtered by the stored user id. Awake finds the surface, sets a muted-looking
 * default, flips the image and subscribes to those events, and OnDestroy unsubscribes. SetUser
 * relies on Awake having already found the surface.
 */
using Zenroro.Streaming.Runtime.Components;
using Zenroro.Streaming.Runtime.Utility;

using Agora.Rtc;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zenroro.Streaming.Runtime.UI
{
    [AddComponentMenu("Zenroro/Streaming/UI/Streamer Display UI")]
    public sealed class AgoraStreamerDisplayUI : UIBehaviour
    {
        [Header("References")]
        [SerializeField] private Button m_zoomButton;
        [SerializeField] private Button m_unZoomButton;
        [Space]
        [SerializeField] private GameObject m_muteAudioIndicator;
        [SerializeField] private GameObject m_muteVideoIndicator;
        [SerializeField] private GameObject m_muteVideoCover;
        [Space]
        [SerializeField] private GameObject m_namePanel;
        [SerializeField] private TMP_Text m_nameText;

        bool isLocalUser => _userId == AgoraController.LocalUserId;
        VideoSurface _surface;
        VideoCanvas _canvas;

        uint _userId;
        protected override void Awake()
        {
            // A VideoSurface is expected under this object, because FixFlippedUV and every later
            // method use _surface without a null check.
            _surface = GetComponentInChildren<VideoSurface>();
            m_nameText.text = "Utente";
            // Indicators start on and are cleared only by a state event for this user, so a
            // display looks muted until the first event arrives.
            m_muteAudioIndicator.SetActive(true);
            m_muteVideoIndicator.SetActive(true);
            m_muteVideoCover.SetActive(true);
            m_zoomButton.gameObject.SetActive(true);
            m_unZoomButton.gameObject.SetActive(false);
            m_zoomButton.onClick.AddListener(ToggleZoom);
            m_unZoomButton.onClick.AddListener(ToggleZoom);
            // Runs once, because each call negates the height again: a uvRect height of 1 becomes
            // -1, and a second call would restore 1.
            FixFlippedUV();

            // These are static events, so the matching removals in OnDestroy stop them holding on
            // to a destroyed display.
            AgoraController.OnUserMicStateChanged += OnUserMicStateChange;
            AgoraController.OnUserCamStateChanged += OnUserCamStateChange;
            AgoraController.OnScreenShareStateChanged += OnUserScreenShareStateChange;
        }

        private void OnGUI()
        {
            // Draws the uid in a 300x20 label 20 pixels above the bottom-left of the screen, only
            // on the local user's display.
            if (isLocalUser) GUI.Label(new Rect(10, Screen.height - 20, 300, 20), $"{_userId}");
        }

        protected override void OnDestroy()
        {
            AgoraController.OnUserMicStateChanged -= OnUserMicStateChange;
            AgoraController.OnUserCamStateChanged -= OnUserCamStateChange;
            AgoraController.OnScreenShareStateChanged -= OnUserScreenShareStateChange;
        }

        public void SetUser(uint userId, string channelId)
        {
            // A uid of 0 stands for the local user: SetUser(0, "room") stores
            // AgoraController.LocalUserId and takes the local branch.
            _userId = userId == 0 ? AgoraController.LocalUserId : userId;
            CLog.Info(this, $"Display assigned to {_userId}\n", ColorId.Yellowish, this);
            if (isLocalUser)
            {
                // The local feed is bound with uid 0 and an empty channel, so channelId is ignored
                // here.
                _surface.SetForUser(0, "", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY);
                m_nameText.text = $"{_userId}";
            }
            else
            {
                _surface.SetForUser(_userId, channelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                m_nameText.text = $"{_userId}";
                // Only remote displays get their Canvas camera set here. The Canvas must be on
                // this same object.
                FixInput(Camera.main);
            }
            // Enabled whatever the camera state is, and a later camera event may disable it again.
            _surface.SetEnable(true);
        }


        public void FixInput(Camera cam) => GetComponent<Canvas>().worldCamera = cam;

        // -----------------------
        //      PRIVATE METHODS
        // -----------------------
        // Some hacks are needed to get the correct flip
        private void FixFlippedUV()
        {
            RawImage image = _surface.GetComponent<RawImage>();
            Rect uv = image.uvRect;
            uv.height *= -1f;
            image.uvRect = uv;
        }

        /// <summary>
        /// Matches when the connection's localUid equals the stored id, or when there is no
        /// connection and this is the local display. Both halves are logged before the result is
        /// returned.
        /// </summary>
        private bool IsThisUser(RtcConnection connection)
        {
            CLog.Info(this, $"Checking user: ({connection?.localUid}) - ({_userId})\n", ColorId.Yellowish, this);
            bool myMatch = (connection != null && connection.localUid == _userId) || (connection == null && isLocalUser);
            CLog.Info(this, $"Is this: {connection != null && connection.localUid == _userId} || {connection == null && isLocalUser} = {myMatch}", ColorId.Yellowish);
            return myMatch;
        }

        // ---------------------
        //      ZOOM STUFF
        // ---------------------
        private void ToggleZoom()
        {
            // Example: while this display is focused, a click frames all displays and shows the
            // zoom button. Otherwise the click focuses this display and shows the unzoom button.
            bool isFocused = AgoraUIHandler.FocusedDisplay == this;
            if (isFocused) { AgoraUIHandler.FrameAll(AgoraController.IsStreamer); }
            else { AgoraUIHandler.FrameDisplay(this); }
            m_zoomButton.gameObject.SetActive(isFocused);
            m_unZoomButton.gameObject.SetActive(!isFocused);
            return;
        }

        // --------------------
        //      MUTE STUFF
        // --------------------
        void OnUserMicStateChange(uint userId, bool isRecording)
        {
            CLog.Info(this, $"Mic state changed to \"{isRecording}\" for {userId}\n", ColorId.Yellowish);
            // Every display receives every event, so each one ignores ids other than its own.
            if (userId != _userId) return;
            m_muteAudioIndicator.SetActive(!isRecording);
        }

        void OnUserCamStateChange(uint userId, bool isRecording)
        {
            CLog.Info(this, $"Cam state changed to \"{isRecording}\" for {userId}\n", ColorId.Yellowish);
            if (userId != _userId) return;
            m_muteVideoIndicator.SetActive(!isRecording);
            m_muteVideoCover.SetActive(!isRecording);
            // While the camera is off the surface is disabled, leaving only the cover visible.
            _surface.SetEnable(isRecording);
        }

        void OnUserScreenShareStateChange(uint userId, bool isRecording)
        {
            CLog.Info(this, $"Screen share state changed to \"{isRecording}\" for {userId}\n", ColorId.Yellowish);
            if (userId != _userId) return;
            // Always rebinds to the local uid 0, so this only makes sense for the local display
            // even though any matching id reaches it. When the share stops, the camera feed shows
            // again unless the camera is off (its indicator is on).
            _surface.SetForUser(0, "", isRecording ? VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY : VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY);
            m_muteVideoCover.SetActive(!isRecording && m_muteVideoIndicator.activeSelf);
            _surface.SetEnable(isRecording || !m_muteVideoIndicator.activeSelf);
        }
    }
}
