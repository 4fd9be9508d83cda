// Stand-in for the Agora RTC SDK's VideoSurface component (records what it would render); not the real SDK.
using UnityEngine;

namespace Agora.Rtc
{
    public class VideoSurface : MonoBehaviour
    {
        public uint Uid { get; private set; }
        public string ChannelId { get; private set; } = "";
        public VIDEO_SOURCE_TYPE SourceType { get; private set; } = VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY;
        public bool IsEnabled { get; private set; } = true;

        public void SetForUser(uint uid, string channelId, VIDEO_SOURCE_TYPE sourceType)
        {
            Uid = uid;
            ChannelId = channelId;
            SourceType = sourceType;
        }

        public void SetEnable(bool enable) => IsEnabled = enable;
    }
}
