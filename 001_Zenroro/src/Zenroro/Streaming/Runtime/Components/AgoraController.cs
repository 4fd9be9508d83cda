using System;

using Zenroro.Streaming.Runtime.UI;
using Zenroro.Streaming.Runtime.Utility;

using Agora.Rtc;

using UnityEngine;

namespace Zenroro.Streaming.Runtime.Components
{
    [AddComponentMenu("Zenroro/Streaming/Agora Controller")]
    public sealed class AgoraController : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private string m_appId;
        [SerializeField] private string m_channelName;
        [SerializeField] private bool m_isStreamer;
        [Header("Displays")]
        [SerializeField] private AgoraStreamerDisplayUI m_displayPrefab;
        [SerializeField] private Transform m_displayContainer;

        // Set from the join success; displays compare event ids with it to find the local one.
        public static uint LocalUserId { get; private set; }
        public static bool IsStreamer { get; private set; }

        public static event DeviceStateChangeEventHandler OnUserMicStateChanged;
        public static event DeviceStateChangeEventHandler OnUserCamStateChanged;
        public static event DeviceStateChangeEventHandler OnScreenShareStateChanged;

        IRtcEngine _engine;

        private void Awake()
        {
            IsStreamer = m_isStreamer;
            AgoraUIHandler.Setup(m_displayPrefab, m_displayContainer);
        }

        private void Start()
        {
            _engine = RtcEngine.CreateAgoraRtcEngine();
            RtcEngineContext context = new RtcEngineContext(m_appId, 0,
                CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_LIVE_BROADCASTING,
                AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_DEFAULT,
                AREA_CODE.AREA_CODE_GLOB, null, "", true);
            int result = _engine.Initialize(context);
            LogResult<AGORA_INIT_ERROR>("Init", result, CodeToString.GetInfo);
            if (result < 0) return;

            CustomEventHandler handler = new CustomEventHandler();
            // The handler's delegates are relayed to the static events the displays listen to,
            // and its join/leave delegates build the layout.
            handler.OnMicStateChangeEvent = (userId, isRecording) => OnUserMicStateChanged?.Invoke(userId, isRecording);
            handler.OnCamStateChangeEvent = (userId, isRecording) => OnUserCamStateChanged?.Invoke(userId, isRecording);
            handler.OnScreenShareStateChangeEvent = (userId, isRecording) => OnScreenShareStateChanged?.Invoke(userId, isRecording);
            handler.OnChannelJoinedEvent = OnChannelJoined;
            handler.OnChannelLeftEvent = connection => AgoraUIHandler.RemoveAll();
            handler.OnUserJoinedEvent = (connection, userId) => AgoraUIHandler.AddDisplay(userId, connection.channelId);
            handler.OnUserLeftEvent = (connection, userId, reason) => AgoraUIHandler.RemoveDisplay(userId);
            _engine.InitEventHandler(handler);

            // In a live channel only broadcasters send; the others join as audience.
            _engine.EnableVideo();
            LogResult<AGORA_ROLE_CHANGE_ERROR>("Role", _engine.SetClientRole(IsStreamer
                ? CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER : CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE), CodeToString.GetInfo);
            // Uid 0 lets Agora assign one, which comes back with the join success.
            LogResult<AGORA_JOIN_ERROR>("Join", _engine.JoinChannel("", m_channelName, "", 0), CodeToString.GetInfo);
        }

        private void OnDestroy()
        {
            if (_engine == null) return;
            LogResult<AGORA_LEAVE_ERROR>("Leave", _engine.LeaveChannel(), CodeToString.GetInfo);
            _engine.Dispose();
            _engine = null;
        }

        // The local display is made here, before the engine reports the local mic and camera.
        private void OnChannelJoined(RtcConnection connection)
        {
            LocalUserId = connection.localUid;
            AgoraUIHandler.AddDisplay(connection.localUid, connection.channelId);
        }

        // Codes missing from the enum have no text in CodeToString, so they are logged as numbers.
        private void LogResult<T>(string action, int result, Func<T, string> getInfo) where T : struct, Enum
        {
            string info = Enum.IsDefined(typeof(T), result) ? getInfo((T)Enum.ToObject(typeof(T), result)) : $"Code {result}";
            if (result < 0) { this.Err($"[AGORA] {action} failed: {info}", ColorId.Orange); }
            else { this.Info($"[AGORA] {action}: {info}", ColorId.Bluette); }
        }
    }
}
