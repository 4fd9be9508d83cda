// Stand-in for the Agora RTC SDK's plain data types; not the real SDK.
namespace Agora.Rtc
{
    public class RtcEngineContext
    {
        public string appId;
        public CHANNEL_PROFILE_TYPE channelProfile;

        /// <summary>
        /// Only appId and channelProfile are kept; the context handle, audio scenario, area code,
        /// log config, license and extension flag are dropped, whereas the SDK's context stores
        /// each of them.
        /// </summary>
        public RtcEngineContext(string appId, ulong context, CHANNEL_PROFILE_TYPE channelProfile, AUDIO_SCENARIO_TYPE audioScenario,
            AREA_CODE areaCode, LogConfig logConfig, string license, bool autoRegisterAgoraExtensions)
        {
            this.appId = appId;
            this.channelProfile = channelProfile;
        }
    }

    public class LogConfig
    {
    }

    public class RtcConnection
    {
        public string channelId;
        public uint localUid;

        public RtcConnection(string channelId, uint localUid)
        {
            this.channelId = channelId;
            this.localUid = localUid;
        }
    }

    public class RtcStats
    {
    }

    public class ClientRoleOptions
    {
    }

    public class Optional<T>
    {
        private T _value;
        private bool _hasValue;

        public void SetValue(T value)
        {
            _value = value;
            _hasValue = true;
        }

        public bool HasValue() => _hasValue;

        public T GetValue() => _value;
    }

    public class ChannelMediaOptions
    {
        public Optional<bool> publishCameraTrack = new Optional<bool>();
        public Optional<bool> publishMicrophoneTrack = new Optional<bool>();
        public Optional<bool> publishScreenTrack = new Optional<bool>();
    }

    public class SIZE
    {
        public int width;
        public int height;

        public SIZE(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class ScreenCaptureSourceInfo
    {
        public ulong sourceId;
    }

    public class Rectangle
    {
    }

    public class ScreenCaptureParameters
    {
    }

    public class VideoCanvas
    {
    }
}
