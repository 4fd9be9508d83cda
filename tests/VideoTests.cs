/*
 * Drives two video components with users simulated in the same RTC channel. The first is the
 * teachers' call, which takes a channel name and a token, then join, leave, mute and screen share
 * buttons. The second is the streaming display controller, which builds one tile per user. Each
 * scenario resets the channels and the engine and builds its scene inside EngineHost.Build.
 * Private fields are wired by name through SetField and read back through GetField. Peer instances
 * play the other users: their actions reach the scene under test, and their handlers record what
 * comes back.
 */
using System.Linq;
using Agora.Rtc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenroro.SchoolMetaverse.AreaInsegnanti;
using Zenroro.Streaming.Runtime.Components;
using Zenroro.Streaming.Runtime.UI;

public class VideoTests
{
    // Another user in the channel: a bare engine whose handler notes what it gets from the others.
    private sealed class Peer : IRtcEngineEventHandler
    {
        /// <summary>
        /// Each peer owns its own engine instance, separate from the one inside the component under
        /// test.
        /// </summary>
        public readonly IRtcEngine Engine = RtcEngine.CreateAgoraRtcEngine();
        public bool AudioMuted, VideoMuted, SawLeave;

        public Peer(string channel, uint uid)
        {
            // The peer joins with app id "peer", communication profile and global area, so it
            // lands in the same named channel as the scene.
            Engine.Initialize(new RtcEngineContext("peer", 0, CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_COMMUNICATION,
                AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_DEFAULT, AREA_CODE.AREA_CODE_GLOB, null, "", true));
            Engine.InitEventHandler(this);
            Engine.EnableVideo();
            // An empty token is used; the uid given here becomes the name of the peer's preview in
            // the scene.
            Engine.JoinChannel("", channel, "", uid);
        }

        /// <summary>
        /// These handlers keep only the latest state reported by another user, so a test can check
        /// that local mute buttons reached the peer.
        /// </summary>
        public override void OnUserMuteAudio(RtcConnection connection, uint remoteUid, bool muted) => AudioMuted = muted;
        public override void OnUserMuteVideo(RtcConnection connection, uint remoteUid, bool muted) => VideoMuted = muted;
        public override void OnUserOffline(RtcConnection connection, uint remoteUid, USER_OFFLINE_REASON_TYPE reason) => SawLeave = true;
    }

    private static GameObject Child(Transform parent, string name)
    {
        // A RectTransform is required so the child can sit inside UI layout groups; SetParent with
        // false keeps the child's local position rather than its world position.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Buttons are read back from private fields by field name, so a renamed field breaks the
    /// lookup with a null cast.
    /// </summary>
    private static Button Btn(Object owner, string field) => (Button)EngineHost.GetField(owner, field);

    // ---- teachers' call (AgoraMaster) ----

    // The teachers' scene: channel name view, call view with the buttons and the preview grid.
    private static AgoraMaster Call(string channel)
    {
        // Channel membership is cleared first so users from earlier tests do not appear in this
        // call.
        RtcEngine.ResetChannels();
        TestWorld.Start(loadLinks: false);
        AgoraMaster master = null;
        EngineHost.Build(() =>
        {
            var preview = EngineHost.MarkPrefab(new GameObject("Preview", typeof(RectTransform)));
            preview.AddComponent<VideoSurface>();
            // CamOff becomes child 0 and MicOff child 1; later asserts address them by index, so
            // their order matters.
            Child(preview.transform, "CamOff").SetActive(false);
            Child(preview.transform, "MicOff").SetActive(false);
            master = TestWorld.Add<AgoraMaster>("AgoraMaster");
            master.UserRawImagePrefab = preview;
            master.ChannelNameView = new GameObject("ChannelNameView");
            master.EnterBtn = TestWorld.Add<Button>("Enter", master.ChannelNameView.transform);
            master._channelNameIF = TestWorld.Add<TMP_InputField>("ChannelName", master.ChannelNameView.transform);
            master.CallView = new GameObject("CallView");
            master.FaceContainer = TestWorld.Add<GridLayoutGroup>("Faces", master.CallView.transform).transform;
            foreach (string field in new[] { "JoinBtn", "LeaveBtn", "CamOffBtn", "MicOffBtn", "ShareScreenBtn" })
                EngineHost.SetField(master, field, TestWorld.Add<Button>(field, master.CallView.transform));
            // This label text is what the share button shows again after sharing stops.
            TestWorld.Add<TextMeshProUGUI>("Label", Btn(master, "ShareScreenBtn").transform).text = "Share Screen";
            // The starting state matches a fresh scene: the leave button hidden and the call view
            // closed until Enter succeeds.
            Btn(master, "LeaveBtn").gameObject.SetActive(false);
            master.CallView.SetActive(false);
        });
        EngineHost.RunFrames(1);
        master._channelNameIF.text = channel;
        TestWorld.Click(master.EnterBtn);
        // Fetching the token takes frames, so the call view is polled instead of checked right
        // away.
        TestWorld.Assert(EngineHost.RunUntil(() => master.CallView.activeSelf), "call view shown");
        return master;
    }

    [Fact]
    public void EnterFetchesTheTokenAndJoinShowsTheLocalPreview()
    {
        AgoraMaster master = Call("aula-3");
        Assert.False(master.ChannelNameView.activeSelf);
        // The token is expected to start with the prefix followed by the channel name.
        Assert.StartsWith("standin-aula-3-", (string)EngineHost.GetField(master, "_token"));

        TestWorld.Click(Btn(master, "JoinBtn"));
        VideoSurface local = master.FaceContainer.Find("LocalUser").GetComponent<VideoSurface>();
        // The local preview uses uid 0 and the primary camera, and is enabled.
        Assert.Equal((0u, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY, true), (local.Uid, local.SourceType, local.IsEnabled));
        Assert.Contains("You joined channel: aula-3", EngineHost.Logs);
        Assert.Equal(1, StaticheAgora.UserNumbers);
        // With one user in the grid, each cell is expected at 640×360; with two users (below) the
        // cell shrinks to 450×280.
        Assert.Equal(new Vector2(640, 360), master.FaceContainer.GetComponent<GridLayoutGroup>().cellSize);
        Assert.False(Btn(master, "JoinBtn").gameObject.activeSelf);
        Assert.True(Btn(master, "LeaveBtn").gameObject.activeSelf);
    }

    [Fact]
    public void OthersShowTheirMutesAndTheLocalControlsReachThem()
    {
        AgoraMaster master = Call("aula-3");
        TestWorld.Click(Btn(master, "JoinBtn"));
        var peer = new Peer("aula-3", 42);
        // The remote preview is looked up immediately after the peer joins, with no frames run, so
        // it must be created during the join callback.
        Transform remote = master.FaceContainer.Find("42");
        VideoSurface remoteSurface = remote.GetComponent<VideoSurface>();
        Assert.Equal((42u, "aula-3", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE), (remoteSurface.Uid, remoteSurface.ChannelId, remoteSurface.SourceType));
        Assert.Equal(2, StaticheAgora.UserNumbers);
        Assert.Equal(new Vector2(450, 280), master.FaceContainer.GetComponent<GridLayoutGroup>().cellSize);
        peer.Engine.MuteLocalAudioStream(true);
        peer.Engine.MuteLocalVideoStream(true);
        // After the peer mutes both streams, its preview shows CamOff and MicOff.
        Assert.True(remote.GetChild(0).gameObject.activeSelf && remote.GetChild(1).gameObject.activeSelf);

        Transform local = master.FaceContainer.Find("LocalUser");
        TestWorld.Click(Btn(master, "MicOffBtn"));
        TestWorld.Click(Btn(master, "CamOffBtn"));
        Assert.True(peer.AudioMuted && peer.VideoMuted);
        Assert.True(local.GetChild(0).gameObject.activeSelf && local.GetChild(1).gameObject.activeSelf);
        // Each mute button toggles, so a second click turns both mutes off again.
        TestWorld.Click(Btn(master, "MicOffBtn"));
        TestWorld.Click(Btn(master, "CamOffBtn"));
        Assert.False(peer.AudioMuted || peer.VideoMuted);
        Assert.False(local.GetChild(0).gameObject.activeSelf || local.GetChild(1).gameObject.activeSelf);

        Button share = Btn(master, "ShareScreenBtn");
        TestWorld.Click(share);
        Assert.Equal(VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY, local.GetComponent<VideoSurface>().SourceType);
        Assert.Equal("Stop Sharing", share.GetComponentInChildren<TMP_Text>().text);
        TestWorld.Click(share);
        Assert.Equal(VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY, local.GetComponent<VideoSurface>().SourceType);
        Assert.Equal("Share Screen", share.GetComponentInChildren<TMP_Text>().text);
        // After switching back to the camera, the local preview is expected rotated 180 degrees
        // around z.
        Assert.True(local.localRotation == Quaternion.Euler(0, 0, 180));

        TestWorld.Click(Btn(master, "LeaveBtn"));
        Assert.True(peer.SawLeave);
        // Leaving disables every preview, including inactive ones, because the lookup passes true.
        Assert.All(master.FaceContainer.GetComponentsInChildren<VideoSurface>(true), s => Assert.False(s.IsEnabled));
        Assert.True(master.ChannelNameView.activeSelf && !master.CallView.activeSelf);
        Assert.True(Btn(master, "JoinBtn").gameObject.activeSelf);

        TestWorld.Click(master.EnterBtn);
        TestWorld.Assert(EngineHost.RunUntil(() => master.CallView.activeSelf), "call view shown again");
        TestWorld.Click(Btn(master, "JoinBtn"));
        // The peer is still in the channel, so rejoining counts two users; two children in the
        // grid means the earlier previews were not duplicated.
        Assert.Equal((2, 2), (StaticheAgora.UserNumbers, master.FaceContainer.childCount));
    }

    [Fact]
    public void AColleagueLeavingTurnsOffOnlyTheirPreview()
    {
        AgoraMaster master = Call("aula-3");
        TestWorld.Click(Btn(master, "JoinBtn"));
        var leaving = new Peer("aula-3", 42);
        new Peer("aula-3", 43);
        leaving.Engine.LeaveChannel();
        bool On(string preview) => master.FaceContainer.Find(preview).GetComponent<VideoSurface>().IsEnabled;
        // With three users, only the leaving peer's preview turns off, and the user count drops
        // from 3 to 2.
        Assert.False(On("42"));
        Assert.True(On("43") && On("LocalUser"));
        Assert.Equal(2, StaticheAgora.UserNumbers);
    }

    // ---- streaming displays (AgoraController) ----

    private static AgoraController Stream(string appId, string channel)
    {
        AgoraController controller = null;
        EngineHost.Build(() =>
        {
            // The tile template carries its own Canvas, a display component wired to zoom and
            // unzoom buttons, three mute objects, a name label and a video surface.
            var tile = EngineHost.MarkPrefab(new GameObject("Tile", typeof(RectTransform)));
            tile.AddComponent<Canvas>();
            var display = tile.AddComponent<AgoraStreamerDisplayUI>();
            EngineHost.SetField(display, "m_zoomButton", Child(tile.transform, "Zoom").AddComponent<Button>());
            EngineHost.SetField(display, "m_unZoomButton", Child(tile.transform, "UnZoom").AddComponent<Button>());
            foreach (string field in new[] { "m_muteAudioIndicator", "m_muteVideoIndicator", "m_muteVideoCover" })
                EngineHost.SetField(display, field, Child(tile.transform, field));
            EngineHost.SetField(display, "m_nameText", Child(tile.transform, "Name").AddComponent<TextMeshProUGUI>());
            GameObject surface = Child(tile.transform, "Surface");
            surface.AddComponent<RawImage>();
            surface.AddComponent<VideoSurface>();
            controller = TestWorld.Add<AgoraController>("Agora");
            EngineHost.SetField(controller, "m_appId", appId);
            EngineHost.SetField(controller, "m_channelName", channel);
            // The controller is set up as the streamer, and the test expects it to join after one
            // frame.
            EngineHost.SetField(controller, "m_isStreamer", true);
            EngineHost.SetField(controller, "m_displayPrefab", display);
            EngineHost.SetField(controller, "m_displayContainer", new GameObject("Displays", typeof(RectTransform)).transform);
        });
        EngineHost.RunFrames(1);
        return controller;
    }

    /// <summary>
    /// Tiles are found by their name label equal to the uid's text; SingleOrDefault gives null when
    /// no tile matches and throws if two tiles match.
    /// </summary>
    private static AgoraStreamerDisplayUI Tile(AgoraController controller, uint uid) =>
        ((Transform)EngineHost.GetField(controller, "m_displayContainer")).GetComponentsInChildren<AgoraStreamerDisplayUI>(true)
            .SingleOrDefault(d => ((TMP_Text)EngineHost.GetField(d, "m_nameText")).text == uid.ToString());

    private static bool On(AgoraStreamerDisplayUI tile, string field) => ((GameObject)EngineHost.GetField(tile, field)).activeSelf;

    /// <summary>
    /// The anchor minimum shows where a tile sits in the container's layout.
    /// </summary>
    private static Vector2 Min(AgoraStreamerDisplayUI tile) => ((RectTransform)tile.transform).anchorMin;

    [Fact]
    public void StreamingTilesFollowTheUsersTheirDevicesAndZoom()
    {
        RtcEngine.ResetChannels();
        TestWorld.Start(loadLinks: false);
        AgoraController controller = Stream("app", "lezione");
        Assert.Contains("[AGORA] Join: Ok", EngineHost.Logs);
        AgoraStreamerDisplayUI local = Tile(controller, AgoraController.LocalUserId);
        VideoSurface localSurface = local.GetComponentInChildren<VideoSurface>();
        Assert.Equal((0u, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY), (localSurface.Uid, localSurface.SourceType));
        Assert.False(On(local, "m_muteAudioIndicator") || On(local, "m_muteVideoIndicator") || On(local, "m_muteVideoCover"));

        var peer = new Peer("lezione", 42);
        AgoraStreamerDisplayUI remote = Tile(controller, 42);
        VideoSurface remoteSurface = remote.GetComponentInChildren<VideoSurface>();
        Assert.Equal((42u, "lezione", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE), (remoteSurface.Uid, remoteSurface.ChannelId, remoteSurface.SourceType));
        // With two tiles, the local one starts at (0, 0) and the remote one at (0.5, 0), splitting
        // the container into two halves.
        Assert.Equal((Vector2.zero, new Vector2(0.5f, 0f)), (Min(local), Min(remote)));

        peer.Engine.MuteLocalAudioStream(true);
        Assert.True(On(remote, "m_muteAudioIndicator") && !On(remote, "m_muteVideoIndicator"));
        peer.Engine.MuteLocalVideoStream(true);
        // A video mute shows both the indicator and the cover and disables the remote surface; the
        // local tile stays unchanged.
        Assert.True(On(remote, "m_muteVideoIndicator") && On(remote, "m_muteVideoCover") && !remoteSurface.IsEnabled);
        Assert.False(On(local, "m_muteAudioIndicator") || On(local, "m_muteVideoIndicator") || On(local, "m_muteVideoCover"));
        peer.Engine.MuteLocalAudioStream(false);
        peer.Engine.MuteLocalVideoStream(false);
        Assert.False(On(remote, "m_muteAudioIndicator") || On(remote, "m_muteVideoIndicator"));
        ((IRtcEngine)EngineHost.GetField(controller, "_engine")).StartScreenCaptureByDisplayId(1, null, null);
        Assert.Equal(VIDEO_SOURCE_TYPE.VIDEO_SOURCE_SCREEN_PRIMARY, localSurface.SourceType);
        Assert.Equal(VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE, remoteSurface.SourceType);
        var engine = (IRtcEngine)EngineHost.GetField(controller, "_engine");
        engine.StopScreenCapture();
        Assert.True(localSurface.IsEnabled && !On(local, "m_muteVideoCover") && !On(local, "m_muteVideoIndicator"));
        ((IRtcEngineEventHandler)EngineHost.GetField(engine, "_handler")).OnError(110, "token {expired}");
        Assert.Contains("[AGORA] Error: (110) token {expired}", EngineHost.Logs);

        TestWorld.Click(Btn(remote, "m_zoomButton"));
        Assert.Same(remote, AgoraUIHandler.FocusedDisplay);
        // Zooming a tile moves it to anchor (0, 0) and hides the other tiles; unzooming restores
        // the split layout and clears the focused display.
        Assert.Equal((Vector2.zero, false), (Min(remote), local.gameObject.activeSelf));
        TestWorld.Click(Btn(remote, "m_unZoomButton"));
        Assert.Null(AgoraUIHandler.FocusedDisplay);
        Assert.Equal((new Vector2(0.5f, 0f), true), (Min(remote), local.gameObject.activeSelf));

        peer.Engine.LeaveChannel();
        EngineHost.RunFrames(1);
        // Unity's overloaded == reports the remote tile as destroyed one frame after the peer
        // leaves; the remaining local tile then spans to anchor (1, 1).
        Assert.True(remote == null);
        Assert.Equal(Vector2.one, ((RectTransform)local.transform).anchorMax);
    }
}
