/*
 * Receives Agora engine callbacks by overriding IRtcEngineEventHandler, logs each one through
 * CLog, and forwards it to delegate fields that code in this assembly assigns. Every forward uses
 * a null-conditional invoke, so an unassigned field just skips the call. Audio, video and
 * screen-share state callbacks are reduced to a user id and an on/off flag. Local ones carry
 * AgoraController.LocalUserId and remote ones carry remoteUid, so listeners can filter by a single
 * id. A change to CONNECTED raises the general connection event and then a separate connected
 * event.
 */
using Zenroro.Streaming.Runtime.Components;

using Agora.Rtc;

namespace Zenroro.Streaming.Runtime.Utility
{
    internal sealed class CustomEventHandler : IRtcEngineEventHandler
    {
        /// <summary>
        /// These are plain delegate fields rather than events, so assigning with = replaces any
        /// earlier handler, while += adds to it.
        /// </summary>
        internal ErrorEventHandler OnErrorEvent;
        internal ConnectionStatusChangedEventHandler OnConnectionStateChangedEvent;
        internal ConnectedEventHandler OnConnectedEvent;
        internal ConnectionLostEventHandler OnConnectionLostEvent;
        internal JoinChannelEventHandler OnChannelJoinedEvent;
        internal LeaveChannelEventHandler OnChannelLeftEvent;
        internal UserJoinedEventHandler OnUserJoinedEvent;
        internal UserLeftEventHandler OnUserLeftEvent;
        internal ChangeRoleEventHandler OnRoleChangedEvent;
        internal ChangeRoleFailedEventHandler OnRoleChangeFailedEvent;
        /// <summary>
        /// The three device events share one signature, (user id, is on), which lets the display UI
        /// handle mic, camera and screen share the same way.
        /// </summary>
        internal DeviceStateChangeEventHandler OnMicStateChangeEvent, OnCamStateChangeEvent, OnScreenShareStateChangeEvent;

        public override void OnError(int err, string msg)
        {
            // Uses the format-string overload of CLog.Info with err and msg as arguments, where
            // the other callbacks build an interpolated string.
            CLog.Info("[AGORA] Error: ({0}) {1}", ColorId.Purple, err, msg);
            OnErrorEvent?.Invoke(err, msg);
        }

        public override void OnConnectionStateChanged(RtcConnection connection, CONNECTION_STATE_TYPE state, CONNECTION_CHANGED_REASON_TYPE reason)
        {
            CLog.Info($"[AGORA] Connection Changed\nState: {state}\nReason: {reason}", ColorId.Purple);
            OnConnectionStateChangedEvent?.Invoke(connection, state, reason);
            // The general state event always fires first, and the connected event follows only
            // when the new state is CONNECTED.
            if (state == CONNECTION_STATE_TYPE.CONNECTION_STATE_CONNECTED) { OnConnectedEvent?.Invoke(connection); }
        }

        public override void OnConnectionLost(RtcConnection connection)
        {
            CLog.Info($"[AGORA] ConnectionLost\nUid: {connection.localUid}", ColorId.Purple);
            OnConnectionLostEvent?.Invoke(connection);
        }

        public override void OnJoinChannelSuccess(RtcConnection connection, int elapsed)
        {
            CLog.Info($"[AGORA] Channel Joined\nUid: {connection.localUid}\nChannel: {connection.channelId}", ColorId.Purple);
            // Only the connection is forwarded, and elapsed is dropped.
            OnChannelJoinedEvent?.Invoke(connection);
        }
        public override void OnLeaveChannel(RtcConnection connection, RtcStats stats)
        {
            CLog.Info($"[AGORA] Channel Left\nUid: {connection.localUid}\nChannel: {connection.channelId}", ColorId.Purple);
            // The RtcStats argument is logged nowhere and not forwarded.
            OnChannelLeftEvent?.Invoke(connection);
        }

        public override void OnUserJoined(RtcConnection connection, uint remoteUid, int elapsed)
        {
            CLog.Info($"[AGORA] User Joined\nRemote Uid: {remoteUid}", ColorId.Purple);
            OnUserJoinedEvent?.Invoke(connection, remoteUid);
        }

        public override void OnUserOffline(RtcConnection connection, uint remoteUid, USER_OFFLINE_REASON_TYPE reason)
        {
            CLog.Info($"[AGORA] User Left\nRemote Uid: {remoteUid}\nReason: {reason}", ColorId.Purple);
            // The offline reason is passed through, unlike the join callback, which forwards only
            // the connection and uid.
            OnUserLeftEvent?.Invoke(connection, remoteUid, reason);
        }

        public override void OnLocalAudioStateChanged(RtcConnection connection, LOCAL_AUDIO_STREAM_STATE state, LOCAL_AUDIO_STREAM_ERROR error)
        {
            CLog.Info($"[AGORA] Local Audio State Changed\nUid: {connection.localUid}\nRole: {state}", ColorId.Purple);
            // The local mic event is keyed on LocalUserId, not on the connection's uid. States
            // other than STOPPED and RECORDING raise nothing.
            if (state == LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_STOPPED) { OnMicStateChangeEvent?.Invoke(AgoraController.LocalUserId, false); return; };
            if (state == LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_RECORDING) { OnMicStateChangeEvent?.Invoke(AgoraController.LocalUserId, true); return; };
        }

        public override void OnLocalVideoStateChanged(VIDEO_SOURCE_TYPE source, LOCAL_VIDEO_STREAM_STATE state, LOCAL_VIDEO_STREAM_ERROR errorCode)
        {
            // For the screen source only ENCODING counts as on. Example: screen states CAPTURING
            // then ENCODING raise (local id, false) then (local id, true).
            CLog.Info($"[AGORA] Local Video State Changed\nSource: {source}\nRole: {state}", ColorId.Purple);
            // Camera on/off comes from the camera source's STOPPED and CAPTURING only; other states
            // and sources raise no camera event.
            if (source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY && state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_STOPPED) { OnCamStateChangeEvent?.Invoke(AgoraController.LocalUserId, false); }
            else if (source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY && state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_CAPTURING) { OnCamStateChangeEvent?.Invoke(AgoraController.LocalUserId, true); }
            // Screen share is checked separately from the camera states, so a screen source raises
            // only the screen share event.
            if (source == VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY) // SCREEN_SHARING
            { OnScreenShareStateChangeEvent?.Invoke(AgoraController.LocalUserId, state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_ENCODING); }
        }

        public override void OnRemoteAudioStateChanged(RtcConnection connection, uint remoteUid, REMOTE_AUDIO_STATE state, REMOTE_AUDIO_STATE_REASON reason, int elapsed)
        {
            // The log prints the connection's localUid, while the event is keyed on remoteUid.
            CLog.Info($"[AGORA] Remote Audio State Changed\nUid: {connection.localUid}\nRole: {state}", ColorId.Purple);
            // Remote audio is treated as on from STARTING (stream begins) and from DECODING (an
            // unmute resumes it), so the indicator clears in both cases.
            if (state == REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_STOPPED) { OnMicStateChangeEvent?.Invoke(remoteUid, false); return; };
            // Any other remote audio state raises nothing, so the mute indicator keeps its last
            // value.
            if (state == REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_STARTING || state == REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_DECODING) { OnMicStateChangeEvent?.Invoke(remoteUid, true); return; };
        }

        public override void OnRemoteVideoStateChanged(RtcConnection connection, uint remoteUid, REMOTE_VIDEO_STATE state, REMOTE_VIDEO_STATE_REASON reason, int elapsed)
        {
            CLog.Info($"[AGORA] Remote Video State Changed\nUid: {remoteUid}\nRole: {state}", ColorId.Purple);
            // Events carry remoteUid, so each display can match them against its own user id;
            // STARTING and DECODING (after an unmute) mean on, other remote video states are ignored.
            if (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STOPPED) { OnCamStateChangeEvent?.Invoke(remoteUid, false); return; };
            // Example: STOPPED for uid 42 raises (42, false), and a later DECODING for uid 42
            // raises (42, true).
            if (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STARTING || state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING) { OnCamStateChangeEvent?.Invoke(remoteUid, true); return; };
        }

        public override void OnClientRoleChanged(RtcConnection connection, CLIENT_ROLE_TYPE oldRole, CLIENT_ROLE_TYPE newRole, ClientRoleOptions newRoleOptions)
        {
            CLog.Info($"[AGORA] Role Changed\nUid: {connection.localUid}\nRole: {newRole}", ColorId.Purple);
            // Only the new role is forwarded. The old role and the role options are dropped.
            OnRoleChangedEvent?.Invoke(connection, newRole);
        }

        public override void OnClientRoleChangeFailed(RtcConnection connection, CLIENT_ROLE_CHANGE_FAILED_REASON reason, CLIENT_ROLE_TYPE currentRole)
        {
            CLog.Info($"[AGORA] Role Change Failed\nUid: {connection.localUid}\nRole: {currentRole}", ColorId.Purple);
            // Listeners get only the connection. The failure reason and the current role appear
            // only in the log.
            OnRoleChangeFailedEvent?.Invoke(connection);
        }
    }
}
