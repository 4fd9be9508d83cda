// Stand-in for the Agora RTC SDK's engine: channels live in this process, engines in one channel
// are remote users to each other and callbacks are delivered synchronously; not the real SDK.
using System.Collections.Generic;
using System.Linq;

namespace Agora.Rtc
{
    public interface IRtcEngine
    {
        int Initialize(RtcEngineContext context);
        int InitEventHandler(IRtcEngineEventHandler engineEventHandler);
        int EnableVideo();
        int DisableVideo();
        int SetClientRole(CLIENT_ROLE_TYPE role);
        int JoinChannel(string token, string channelId, string info, uint uid);
        int LeaveChannel();
        int MuteLocalAudioStream(bool mute);
        int MuteLocalVideoStream(bool mute);
        int UpdateChannelMediaOptions(ChannelMediaOptions options);
        ScreenCaptureSourceInfo[] GetScreenCaptureSources(SIZE thumbSize, SIZE iconSize, bool includeScreen);
        int StartScreenCaptureByDisplayId(uint displayId, Rectangle regionRect, ScreenCaptureParameters captureParams);
        int StopScreenCapture();
        void Dispose(bool sync = false);
    }

    public sealed class RtcEngine : IRtcEngine
    {
        private const uint DisplayId = 1;
        private static readonly Dictionary<string, List<RtcEngine>> Channels = new Dictionary<string, List<RtcEngine>>();
        private static uint _nextUid = 1001;

        private bool _initialized;
        private IRtcEngineEventHandler _handler;
        private CLIENT_ROLE_TYPE _role;
        private string _channel; // null when not in a channel
        private RtcConnection _conn;
        private uint _uid;
        private bool _videoEnabled, _audioMuted, _videoMuted, _screen;
        private bool _pubMic = true, _pubCamera = true, _pubScreen;
        private bool _mic, _cam, _sendAudio, _sendVideo; // states last reported

        private RtcEngine()
        {
        }

        public static IRtcEngine CreateAgoraRtcEngine() => new RtcEngine();

        // Empties the in-process channel registry and restarts uid assignment (for tests).
        public static void ResetChannels()
        {
            Channels.Clear();
            _nextUid = 1001;
        }

        public int Initialize(RtcEngineContext context)
        {
            if (string.IsNullOrEmpty(context.appId))
            {
                return -101;
            }
            _initialized = true;
            _role = context.channelProfile == CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_COMMUNICATION
                ? CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER : CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE;
            return 0;
        }

        public int InitEventHandler(IRtcEngineEventHandler engineEventHandler)
        {
            _handler = engineEventHandler;
            return 0;
        }

        public int EnableVideo()
        {
            _videoEnabled = true;
            Sync();
            return 0;
        }

        public int DisableVideo()
        {
            _videoEnabled = false;
            Sync();
            return 0;
        }

        public int SetClientRole(CLIENT_ROLE_TYPE role)
        {
            if (!_initialized)
            {
                return -7;
            }
            CLIENT_ROLE_TYPE old = _role;
            _role = role;
            if (_channel != null && old != role)
            {
                _handler?.OnClientRoleChanged(_conn, old, role, new ClientRoleOptions());
            }
            Sync();
            return 0;
        }

        public int JoinChannel(string token, string channelId, string info, uint uid)
        {
            if (!_initialized)
            {
                return -7;
            }
            if (string.IsNullOrEmpty(channelId))
            {
                return -2;
            }
            if (_channel != null)
            {
                return -17;
            }
            // The token and info are never read, so any token joins, while the SDK authenticates
            // it; a zero uid takes the next counter value, from 1001 up, instead of one assigned
            // by the server.
            _uid = uid != 0 ? uid : _nextUid++;
            _channel = channelId;
            _conn = new RtcConnection(channelId, _uid);
            // elapsed is always 0 here, whereas the SDK reports how many milliseconds the join
            // took.
            _handler?.OnJoinChannelSuccess(_conn, 0);
            _handler?.OnConnectionStateChanged(_conn, CONNECTION_STATE_TYPE.CONNECTION_STATE_CONNECTED,
                CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_JOIN_SUCCESS);
            Sync(); // not yet listed in the channel, so only the local callbacks fire
            if (!Channels.TryGetValue(channelId, out List<RtcEngine> members))
            {
                Channels[channelId] = members = new List<RtcEngine>();
            }
            RtcEngine[] present = members.ToArray();
            members.Add(this);
            foreach (RtcEngine other in present)
            {
                other._handler?.OnUserJoined(other._conn, _uid, 0);
                SendAudio(other, true);
                SendVideo(other, true);
                _handler?.OnUserJoined(_conn, other._uid, 0);
                other.SendAudio(this, true);
                other.SendVideo(this, true);
            }
            return 0;
        }

        public int LeaveChannel()
        {
            if (!_initialized)
            {
                return -7;
            }
            if (_channel == null)
            {
                return 0;
            }
            RtcEngine[] others = Others();
            List<RtcEngine> members = Channels[_channel];
            members.Remove(this);
            if (members.Count == 0)
            {
                Channels.Remove(_channel);
            }
            _channel = null;
            foreach (RtcEngine other in others)
            {
                other._handler?.OnUserOffline(other._conn, _uid, USER_OFFLINE_REASON_TYPE.USER_OFFLINE_QUIT);
            }
            Sync();
            _handler?.OnLeaveChannel(_conn, new RtcStats());
            _handler?.OnConnectionStateChanged(_conn, CONNECTION_STATE_TYPE.CONNECTION_STATE_DISCONNECTED,
                CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_LEAVE_CHANNEL);
            return 0;
        }

        public int MuteLocalAudioStream(bool mute)
        {
            _audioMuted = mute;
            Sync();
            return 0;
        }

        public int MuteLocalVideoStream(bool mute)
        {
            _videoMuted = mute;
            Sync();
            return 0;
        }

        public int UpdateChannelMediaOptions(ChannelMediaOptions options)
        {
            if (options.publishMicrophoneTrack.HasValue()) _pubMic = options.publishMicrophoneTrack.GetValue();
            if (options.publishCameraTrack.HasValue()) _pubCamera = options.publishCameraTrack.GetValue();
            if (options.publishScreenTrack.HasValue()) _pubScreen = options.publishScreenTrack.GetValue();
            Sync();
            return 0;
        }

        /// <summary>
        /// Lists one fixed display with id 1 whenever includeScreen is set, and never any windows;
        /// both sizes are ignored, unlike the SDK, which enumerates the machine's real screens and
        /// windows.
        /// </summary>
        public ScreenCaptureSourceInfo[] GetScreenCaptureSources(SIZE thumbSize, SIZE iconSize, bool includeScreen)
        {
            return includeScreen
                ? new[] { new ScreenCaptureSourceInfo { sourceId = DisplayId } }
                : new ScreenCaptureSourceInfo[0];
        }

        public int StartScreenCaptureByDisplayId(uint displayId, Rectangle regionRect, ScreenCaptureParameters captureParams)
        {
            // Only display 1 is accepted, and any other id returns -2; the region and capture
            // parameters are ignored, whereas the SDK captures the given area of a real display.
            if (displayId != DisplayId)
            {
                return -2;
            }
            SetScreen(true);
            return 0;
        }

        public int StopScreenCapture()
        {
            SetScreen(false);
            return 0;
        }

        /// <summary>
        /// The sync flag is ignored, and disposing only leaves the channel, drops the handler and
        /// clears initialization, whereas the SDK also releases its native engine.
        /// </summary>
        public void Dispose(bool sync = false)
        {
            LeaveChannel();
            _handler = null;
            _initialized = false;
        }

        private void SetScreen(bool on)
        {
            if (_screen != on)
            {
                _screen = on;
                _handler?.OnLocalVideoStateChanged(VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY,
                    on ? LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_ENCODING : LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_STOPPED,
                    LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_OK);
            }
            Sync();
        }

        private RtcEngine[] Others() =>
            _channel != null && Channels.TryGetValue(_channel, out List<RtcEngine> members) && members.Contains(this)
                ? members.Where(e => e != this).ToArray()
                : new RtcEngine[0];

        // Works out the local capture and the published streams from the settings, and raises the
        // callbacks for what changed: local ones on the own handler, remote ones on the others'.
        private void Sync()
        {
            bool live = _channel != null && _role == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER;
            bool mic = live && !_audioMuted;
            bool cam = live && _videoEnabled && !_videoMuted;
            bool sendAudio = mic && _pubMic;
            bool sendVideo = live && !_videoMuted && ((_pubCamera && _videoEnabled) || (_pubScreen && _screen));
            if (mic != _mic)
            {
                _mic = mic;
                _handler?.OnLocalAudioStateChanged(_conn,
                    mic ? LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_RECORDING : LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_STOPPED,
                    LOCAL_AUDIO_STREAM_ERROR.LOCAL_AUDIO_STREAM_ERROR_OK);
            }
            if (cam != _cam)
            {
                _cam = cam;
                _handler?.OnLocalVideoStateChanged(VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY,
                    cam ? LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_CAPTURING : LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_STOPPED,
                    LOCAL_VIDEO_STREAM_ERROR.LOCAL_VIDEO_STREAM_ERROR_OK);
            }
            if (sendAudio != _sendAudio)
            {
                _sendAudio = sendAudio;
                foreach (RtcEngine other in Others()) SendAudio(other);
            }
            if (sendVideo != _sendVideo)
            {
                _sendVideo = sendVideo;
                foreach (RtcEngine other in Others()) SendVideo(other);
            }
        }

        // A stream reaching a user who just met this one starts (STARTING); one resumed by an
        // unmute goes straight to DECODING, as the SDK reports them.
        private void SendAudio(RtcEngine to, bool first = false)
        {
            to._handler?.OnUserMuteAudio(to._conn, _uid, !_sendAudio);
            to._handler?.OnRemoteAudioStateChanged(to._conn, _uid,
                !_sendAudio ? REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_STOPPED : first ? REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_STARTING : REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_DECODING,
                _sendAudio ? REMOTE_AUDIO_STATE_REASON.REMOTE_AUDIO_REASON_REMOTE_UNMUTED : REMOTE_AUDIO_STATE_REASON.REMOTE_AUDIO_REASON_REMOTE_MUTED, 0);
        }

        private void SendVideo(RtcEngine to, bool first = false)
        {
            to._handler?.OnUserMuteVideo(to._conn, _uid, !_sendVideo);
            to._handler?.OnRemoteVideoStateChanged(to._conn, _uid,
                !_sendVideo ? REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STOPPED : first ? REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STARTING : REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING,
                _sendVideo ? REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_REMOTE_UNMUTED : REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_REMOTE_MUTED, 0);
        }
    }
}
