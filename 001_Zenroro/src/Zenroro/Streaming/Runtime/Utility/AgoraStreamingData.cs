/*
 * Result codes for engine setup, joining and leaving a channel, role change and screen sharing,
 * plus a list of color ids and handler signatures for connection, channel, user, device and error
 * events. Every result enum has OK = 0 and only negative failures, so a result below 0 means an
 * error.
 */
using Agora.Rtc;

namespace Zenroro.Streaming.Runtime.Utility
{
    /// <summary>
    /// An int result casts straight to these enums; a code with no member, e.g. -5, stays an
    /// unnamed value.
    /// </summary>
    public enum AGORA_INIT_ERROR
    {
        OK = 0,
        UNKNOWN = -1,
        INVALID_PARAM = -2,
        SDK_NOT_INIT = -7,
        TOO_MANY_RESOURCES = -22,
        INVALID_APPID = -101
    }

    public enum AGORA_JOIN_ERROR
    {
        OK = 0,
        INVALID_PARAM = -2,
        ENGINE_INIT_FAILED = -3,
        ENGINE_NOT_INIT = -7,
        ENGINE_INVALID_STATE = -8,
        REJECTED = -17,
        CHANNEL_INVALID = -102,
        USER_ID_INVALID = -121
    }

    public enum AGORA_LEAVE_ERROR
    {
        OK = 0,
        UNKNOWN = -1,
        INVALID_PARAM = -2,
        ENGINE_NOT_INIT = -7
    }

    public enum AGORA_ROLE_CHANGE_ERROR
    {
        OK = 0,
        UNKNOWN = -1,
        INVALID_PARAM = -2,
        SDK_NOT_INIT = -7
    }

    public enum SCREEN_SHARE_ERROR
    {
        OK = 0,
        UNKNOWN = -1,
        INVALID_PARAM = -2,
        OTHER = -4,
        INVALID_STATE = -8
    }

    /// <summary>
    /// White is 0, the value of an unset field.
    /// </summary>
    public enum ColorId
    {
        White = 0,
        Grey = 1,
        Black = 2,
        Purple = 3,
        Bluette = 4,
        Yellowish = 5,
        Orange = 6
    }

    public delegate void ChangeRoleEventHandler(RtcConnection connection, CLIENT_ROLE_TYPE role);

    public delegate void ChangeRoleFailedEventHandler(RtcConnection connection);

    public delegate void ConnectedEventHandler(RtcConnection connection);

    public delegate void ConnectionLostEventHandler(RtcConnection connection);

    public delegate void ConnectionStatusChangedEventHandler(RtcConnection connection, CONNECTION_STATE_TYPE state,
        CONNECTION_CHANGED_REASON_TYPE reason);

    /// <summary>
    /// Unlike the connection handlers, this handler and the error handler take no RtcConnection.
    /// </summary>
    public delegate void DeviceStateChangeEventHandler(uint userId, bool isRecording);

    public delegate void ErrorEventHandler(int code, string description);

    public delegate void JoinChannelEventHandler(RtcConnection connection);

    public delegate void LeaveChannelEventHandler(RtcConnection connection);

    public delegate void UserJoinedEventHandler(RtcConnection connection, uint userId);

    public delegate void UserLeftEventHandler(RtcConnection connection, uint userId, USER_OFFLINE_REASON_TYPE reason);
}
