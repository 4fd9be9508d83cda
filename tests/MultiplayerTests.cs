/*
 * Drives the multiplayer layer through whole scenarios in a simulated engine. Each test resets
 * engine, session and static user state with Fresh. It builds its scene inside EngineHost.Build: a
 * net controller with its runner prefab, optional player and seats spawners, and the avatar scene.
 * It then joins through RunSharedClient and checks the chosen session, connection phases, spawn
 * positions, avatars, names, animation and seats. Runners made by Client act as other players
 * already in a lobby, so the local object can be compared with the copy another client sees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DaltaNia.Scripts;
using Fusion;
using ReadyPlayerMe.AvatarCreator;
using ReadyPlayerMe.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using Xunit;
using Zenroro.ReadyPlayerMe;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.UI;
using Object = UnityEngine.Object;

public class MultiplayerTests
{
    /// <summary>
    /// School is stored as the logged-in school by Fresh and is Client's default session and lobby
    /// name. Mario is set as the local avatar id in the avatar tests, and each loaded avatar object
    /// is expected to be named "Avatar-" followed by it.
    /// </summary>
    private const string School = "ZNK3NV", Mario = "64f1a2b3c4d5e6f708192a3b";
    /// <summary>
    /// Phase names in the order the PhaseChangeResponse events fired. The list is kept across Join
    /// calls within a test, so tests clear it right before the step whose phases they check.
    /// </summary>
    private readonly List<string> _phases = new List<string>();
    /// <summary>
    /// Set by Controller; every test calls Controller before it reads this field.
    /// </summary>
    private CustomNetController _net;
    /// <summary>
    /// Built inactive by Controller; the reconnection test expects it to show on an unexpected
    /// shutdown and hide again once connected.
    /// </summary>
    private GameObject _reconnection;

    /// <summary>Fresh engine (first scene "Startup", where the player object goes) and sessions; a logged-in user of school ZNK3NV.</summary>
    private static void Fresh()
    {
        EngineHost.Reset("Startup");
        EngineHost.WebHost = TestWorld.Server.BaseUrl;
        // Sessions are cleared through a static call, so without this an earlier test's sessions
        // would still show up in the lobby and change which session is chosen.
        NetworkRunner.ResetSessions();
        TestWorld.ClearSchoolEvents();
        SchoolEvents.IsSchoolLoaded = true;
        StaticSchoolData.id_scuola = School;
        // With no last position the spawner uses its spawn points. Clearing the chat id, avatar
        // uri and local player makes each test's generated id and avatar choice depend only on
        // what that test sets.
        StaticheFusion.LastValidPosition = null;
        StaticheFusion.id_userChat = StaticheFusion.uriLocalAvatar = null;
        PlayerControllerMultiplayer.Local = null;
    }

    /// <summary>The runner prefab: NetworkRunner, NetworkSceneManagerDefault and, when given, the player and seats helper spawners.</summary>
    private static NetworkRunner RunnerPrefab(NetworkObject player = null, NetworkSeatsHelper seats = null, params Vector3[] spawnPoints)
    {
        var go = new GameObject("Runner");
        go.AddComponent<NetworkSceneManagerDefault>();
        // The player spawner is added only when a player prefab is given, so RunnerPrefab() with
        // no arguments gives a runner that spawns no player object.
        if (player != null)
        {
            var spawner = go.AddComponent<CustomPlayerSpawner>();
            EngineHost.SetField(spawner, "playerPrefab", player);
            EngineHost.SetField(spawner, "spawnPoints", spawnPoints);
        }
        // The seats helper spawner is likewise added only when a seats helper prefab is passed.
        if (seats != null) EngineHost.SetField(go.AddComponent<SeatsHelperSpawner>(), "seatsHelperPrefab", seats);
        var runner = go.AddComponent<NetworkRunner>();
        EngineHost.MarkPrefab(go);
        return runner;
    }

    /// <summary>The net controller with its runner prefab and reconnection panel; a PhaseChangeResponse records the phases and shows an object when connected.</summary>
    private void Controller(NetworkRunner runnerPrefab, GameObject shownWhenConnected = null)
    {
        _net = TestWorld.Add<CustomNetController>("Net Controller");
        _reconnection = new GameObject("Reconnection Panel");
        // The panel is deactivated before being handed to the controller, so a visible panel later
        // can only come from the controller itself.
        _reconnection.SetActive(false);
        EngineHost.SetField(_net, "runnerPrefab", runnerPrefab);
        EngineHost.SetField(_net, "m_reconnectionPanel", _reconnection);
        var response = _net.gameObject.AddComponent<PhaseChangeResponse>();
        // OnChangePhase receives the controller's phase changes and raises the matching one of its
        // four UnityEvents.
        _net.OnConnectionPhaseChangedEvent.AddListener(response.OnChangePhase);
        // Each event is read by reflection from a field named On<phase>Event, e.g.
        // "OnConnectedEvent". Since C# 5 each foreach iteration has its own phase variable, so
        // each listener adds its own name.
        foreach (string phase in new[] { "Connected", "Connecting", "Disconnected", "Disconnecting" })
            ((UnityEvent)EngineHost.GetField(response, "On" + phase + "Event")).AddListener(() => _phases.Add(phase));
        // The seats test passes its seats root here, so the root becomes active only once the
        // Connected event fires.
        if (shownWhenConnected != null) ((UnityEvent)EngineHost.GetField(response, "OnConnectedEvent")).AddListener(() => shownWhenConnected.SetActive(true));
    }

    /// <summary>Another player's client: a runner of its own in a session of a lobby.</summary>
    private static NetworkRunner Client(string session = School, string lobby = School)
    {
        // The runner is created inside Build so it exists as a scene object before StartGame is
        // called.
        NetworkRunner runner = null;
        EngineHost.Build(() => runner = TestWorld.Add<NetworkRunner>("Client"));
        // Blocks on Result and asserts Ok. Shared mode with a cap of 30 players; with the defaults
        // it joins the session named School in the lobby named School.
        Assert.True(runner.StartGame(new StartGameArgs { GameMode = GameMode.Shared, SessionName = session, CustomLobbyName = lobby, PlayerCount = 30 }).Result.Ok);
        return runner;
    }

    /// <summary>
    /// Starts the controller's shared client and pumps the engine until the controller reports
    /// running; the assert fails if RunUntil gives up first.
    /// </summary>
    private void Join()
    {
        _net.RunSharedClient();
        Assert.True(EngineHost.RunUntil(() => _net.IsRunning));
    }

    /// <summary>The local player joins a session another client is in: its object and that client's copy of it.</summary>
    private (NetworkObject mine, NetworkObject copy) JoinBesideAnotherClient()
    {
        // The other client is started before the local scene is built, so its session already
        // exists when the local player looks for one.
        NetworkRunner other = Client();
        EngineHost.Build(() =>
        {
            AvatarScene();
            // The player spawner's only spawn point is (5, 0, 5), which the movement test uses as
            // its starting z.
            Controller(RunnerPrefab(PlayerPrefab(), null, new Vector3(5, 0, 5)));
        });
        Join();
        // The copy is found on the other runner by the local runner's own PlayerRef, so both
        // entries refer to the same player.
        return (LocalPlayerObject, other.GetPlayerObject(_net.NetRunner.LocalPlayer));
    }

    /// <summary>
    /// Read anew on every use, so after a rejoin it returns the object spawned by the new runner.
    /// </summary>
    private NetworkObject LocalPlayerObject => _net.NetRunner.GetPlayerObject(_net.NetRunner.LocalPlayer);

    /// <summary>What the scene holds for the avatar loads and the walk: loading overlay, event system, main camera, audio and the AvatarLoader.</summary>
    private static void AvatarScene()
    {
        EngineHost.SetField(TestWorld.Add<LoadingCanvasUI>("Loading Canvas"), "m_baseLoading", new GameObject("Base Loading"));
        EngineHost.SetField(TestWorld.Add<AudioManager>("AudioManager"), "m_mixer", new AudioMixer());
        TestWorld.Add<AudioSource>("RunningAudio");
        // One controller serves both the female and male fields. Its Idle state loops, and its
        // Wave state is entered by the Wave trigger and lasts 2 s; the animation test reads these
        // states back.
        var avatar = new RuntimeAnimatorController("Avatar", ("Speed", AnimatorControllerParameterType.Float), ("RotSpeed", AnimatorControllerParameterType.Float),
            ("IsWalking", AnimatorControllerParameterType.Bool), ("IsRotating", AnimatorControllerParameterType.Bool), ("Wave", AnimatorControllerParameterType.Trigger));
        avatar.States.Add(new AnimatorControllerState { name = "Idle", loop = true });
        avatar.States.Add(new AnimatorControllerState { name = "Wave", trigger = "Wave", length = 2f });
        TestWorld.Add<EventSystem>("EventSystem");
        TestWorld.Add<Camera>("Main Camera").gameObject.tag = "MainCamera";
        var loader = TestWorld.Add<AvatarLoader>("AvatarLoader");
        Transform t = loader.transform;
        GameObject placeholder = new GameObject("Placeholder");
        // The placeholder prefab carries an Animator with an avatar, so an object built from it
        // can be animated.
        placeholder.AddComponent<Animator>().avatar = new Avatar("MasculineAnimationAvatar");
        var fields = new (string, object)[]
        {
            ("avatarPlaceholder", EngineHost.MarkPrefab(placeholder)), ("femaleAnimatorController", avatar),
            ("maleAnimatorController", avatar), ("menuCamera", new GameObject("Menu Camera")),
            ("renderTexture", new GameObject("Render Texture")), ("usernameField", TestWorld.Add<TMP_InputField>("Username", t)),
            ("customizeAvatarButton", TestWorld.Add<Button>("Customize", t)), ("confirmAvatarButton", TestWorld.Add<Button>("Confirm", t)),
            ("menuAvatarButton", TestWorld.Add<Button>("Avatar Menu Button", new GameObject("HUD").transform)),
            ("avatarCreatorStateMachine", TestWorld.Add<AvatarCreatorStateMachine>("Avatar Creator", t)),
            ("avatarConfigs", new[] { Lod.High, Lod.Medium, Lod.Low }.Select(l => { var c = ScriptableObject.CreateInstance<AvatarConfig>(); c.Lod = l; return c; }).ToArray()),
        };
        // Every pair is written into the loader's field of that name by reflection.
        foreach (var (field, value) in fields) EngineHost.SetField(loader, field, value);
    }

    /// <summary>The networked player prefab: its controller with the PlayerUtils prefab (input) and a hidden name tag, the animator and transform syncs.</summary>
    private static NetworkObject PlayerPrefab()
    {
        var player = new GameObject("Player");
        player.AddComponent<CharacterController>();
        var controller = player.AddComponent<PlayerControllerMultiplayer>();
        player.AddComponent<NetworkAnimatorSync>();
        player.AddComponent<NetworkTransform>();
        var tag = new GameObject("Name Tag");
        tag.transform.SetParent(player.transform);
        // The name tag starts hidden. The avatar test expects it to stay hidden on the owner's
        // object and to be shown on the other client's copy.
        tag.SetActive(false);
        EngineHost.SetField(controller, "UsernameText", TestWorld.Add<TextMeshProUGUI>("Username", tag.transform));
        var utils = new GameObject("PlayerUtils");
        new GameObject("TpsCamera").transform.SetParent(utils.transform);
        utils.AddComponent<InputManager>();
        // The PlayerUtils prefab holds the InputManager and a TpsCamera child.
        EngineHost.SetField(controller, "PlayerUtils", EngineHost.MarkPrefab(utils));
        var obj = player.AddComponent<NetworkObject>();
        EngineHost.MarkPrefab(player);
        return obj;
    }

    /// <summary>
    /// Inactive children are searched too. The first object whose name starts with "Avatar" is
    /// returned, which matches both "Avatar-&lt;id&gt;" and "Avatar Placeholder"; the result is
    /// null until an avatar has loaded.
    /// </summary>
    private static GameObject AvatarOf(NetworkObject player) =>
        player.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name.StartsWith("Avatar"));

    [Fact]
    public void JoinsTheFirstSessionOfTheSchoolsLobby()
    {
        Fresh();
        // This client's session sits in another lobby, so only "Aula magna" is in the school's
        // lobby.
        Client("Altra scuola", "VLT042");
        Client("Aula magna");
        EngineHost.Build(() => Controller(RunnerPrefab()));
        // Joining it puts two players in "Aula magna". The generated chat id is "User#" followed
        // by five lowercase hex digits.
        Join();
        Assert.Equal(new[] { "Connecting", "Connected" }, _phases);
        Assert.Equal("Aula magna", _net.NetRunner.SessionInfo.Name);
        Assert.Equal(2, _net.NetRunner.SessionInfo.PlayerCount);
        Assert.Matches("^User#[0-9a-f]{5}$", StaticheFusion.id_userChat);
    }

    /// <summary>An empty lobby gets the school id's session; full sessions (30) are passed over; when all are full, the last one's name + "#1".</summary>
    [Theory]
    [InlineData(null, null, School)]
    [InlineData("Piena", "Aperta", "Aperta")]
    [InlineData("Piena", null, "Piena#1")]
    public void TheSessionChosenIsTheFirstUnderThirtyPlayers(string full, string open, string joined)
    {
        Fresh();
        // Runs only when full is given and puts thirty clients in one session, bringing it to the
        // cap of 30 that makes it count as full.
        for (int i = 0; full != null && i < 30; i++) Client(full);
        if (open != null) Client(open);
        EngineHost.Build(() => Controller(RunnerPrefab()));
        Join();
        Assert.Equal(joined, _net.NetRunner.SessionInfo.Name);
    }

    [Fact]
    public void LogoutLeavesAndAnUnexpectedShutdownRejoinsSevenSecondsLater()
    {
        Fresh();
        EngineHost.Build(() => Controller(RunnerPrefab()));
        Join();
        NetworkRunner runner = _net.NetRunner;
        _phases.Clear();
        // Logging out must stop the runner and report Disconnecting, then Disconnected.
        SchoolEvents.Logout();
        Assert.Equal(new[] { "Disconnecting", "Disconnected" }, _phases);
        Assert.False(runner.IsRunning);

        Join();
        // The first argument is evaluated before the assignment, so the old runner is compared
        // with the new one, and runner then holds the new one.
        Assert.NotSame(runner, runner = _net.NetRunner);
        _phases.Clear();
        // A shutdown with ConnectionTimeout is not a logout, so the reconnection panel must show
        // at once.
        runner.Shutdown(false, ShutdownReason.ConnectionTimeout);
        Assert.True(_reconnection.activeSelf);
        // No phase fires within 6.9 s, so the rejoin starts no earlier than about seven seconds
        // after the shutdown.
        EngineHost.RunFor(6.9f);
        Assert.Empty(_phases);
        Assert.True(EngineHost.RunUntil(() => _net.IsRunning));
        Assert.Equal(new[] { "Connecting", "Connected" }, _phases);
        Assert.False(_reconnection.activeSelf);
        Assert.True(_net.NetRunner.IsRunning);
    }

    [Fact]
    public void ADuplicateControllerLeavesTheFirstInPlace()
    {
        Fresh();
        EngineHost.Build(() => Controller(RunnerPrefab()));
        // The second controller is added after the first is built; one frame later the static
        // _instance must still hold the first.
        TestWorld.Add<CustomNetController>("Copy");
        EngineHost.RunFrames(1);
        Assert.Same(_net, CustomNetController._instance);
    }

    [Fact]
    public void LocalPlayerSpawnsAtASpawnPointOrItsLastPositionAndLeavingDespawnsIt()
    {
        Fresh();
        NetworkRunner other = Client();
        EngineHost.Build(() =>
        {
            // A bare NetworkObject is enough here, since this test checks only spawning and
            // despawning.
            var player = new GameObject("Player").AddComponent<NetworkObject>();
            EngineHost.MarkPrefab(player.gameObject);
            Controller(RunnerPrefab(player, null, new Vector3(5, 0, 5)));
        });
        Join();
        NetworkObject mine = LocalPlayerObject, copy = other.GetPlayerObject(_net.NetRunner.LocalPlayer);
        // Only the local runner's object has input authority; the other client's copy has none.
        Assert.True(mine.HasInputAuthority && !copy.HasInputAuthority);
        Assert.Equal(new Vector3(5, 0, 5), mine.transform.position);

        SchoolEvents.Logout();
        EngineHost.RunFrames(1);
        // Unity's overloaded == makes destroyed objects equal null, so both being null shows the
        // object despawned on both clients.
        Assert.True(mine == null && copy == null);

        // With a last position set before rejoining, the player spawns there instead of at (5, 0,
        // 5), and the spawner's own transform is moved there too.
        StaticheFusion.LastValidPosition = new Vector3(1, 0, 2);
        Join();
        Assert.Equal(new Vector3(1, 0, 2), LocalPlayerObject.transform.position);
        Assert.Equal(new Vector3(1, 0, 2), _net.NetRunner.GetComponent<CustomPlayerSpawner>().transform.position);
    }

    [Fact]
    public void NetworkedPlayerSendsItsAvatarAndNameAndKeepsItsPosition()
    {
        Fresh();
        StaticheFusion.uriLocalAvatar = Mario;
        // The name shown on the tag is read from the "username" PlayerPrefs key.
        PlayerPrefs.SetString("username", "Mario Rossi");
        var (mine, copy) = JoinBesideAnotherClient();
        // The spawned player object is renamed FPS_Parent.
        Assert.Equal("FPS_Parent", mine.name);
        // Waits until both avatars have loaded and the local object is active again.
        Assert.True(EngineHost.RunUntil(() => AvatarOf(mine) != null && AvatarOf(copy) != null && mine.gameObject.activeSelf));
        Assert.Equal("Avatar-" + Mario, AvatarOf(mine).name);
        Assert.Equal("Avatar-" + Mario, AvatarOf(copy).name);
        TMP_Text mineTag = mine.GetComponentInChildren<TMP_Text>(true), copyTag = copy.GetComponentInChildren<TMP_Text>(true);
        Assert.Equal("Mario Rossi", mineTag.text);
        Assert.Equal("Mario Rossi", copyTag.text);
        Assert.False(mineTag.transform.parent.gameObject.activeSelf);
        Assert.True(copyTag.transform.parent.gameObject.activeSelf);

        // The position set just before logging out is what leaving stores in LastValidPosition.
        mine.transform.position = new Vector3(3, 0, 4);
        SchoolEvents.Logout();
        EngineHost.RunFrames(1);
        Assert.True(mine == null && copy == null);
        Assert.Equal(new Vector3(3, 0, 4), StaticheFusion.LastValidPosition);
    }

    [Fact]
    public void PlayerWithoutAvatarSendsThePlaceholderFlag()
    {
        Fresh();
        // Fresh leaves uriLocalAvatar null, so both sides load the placeholder.
        var (mine, copy) = JoinBesideAnotherClient();
        Assert.True(EngineHost.RunUntil(() => AvatarOf(mine) != null && AvatarOf(copy) != null));
        Assert.Equal("Avatar Placeholder", AvatarOf(mine).name);
        Assert.Equal("Avatar Placeholder", AvatarOf(copy).name);
    }

    [Fact]
    public void TheOwnersWalkAndAnimatorReachTheOtherClientsCopyAndItsTriggerRpcFiresThere()
    {
        Fresh();
        StaticheFusion.uriLocalAvatar = Mario;
        var (mine, copy) = JoinBesideAnotherClient();
        Assert.True(EngineHost.RunUntil(() => AvatarOf(mine) != null && AvatarOf(copy) != null && mine.gameObject.activeSelf));
        Animator animator = mine.GetComponent<Animator>(), copied = copy.GetComponent<Animator>();
        // Holding W through the Input System and giving the animator a root-motion step of 0.02 on
        // z moves the owner forward. After 1 s it is past z 5.5, starting from the spawn at z 5,
        // and the copy lies within 0.05 of it.
        InputState.Change("<Keyboard>/w", 1f);
        animator.deltaPosition = new Vector3(0, 0, 0.02f);
        EngineHost.RunFor(1f);
        Assert.True(copied.GetBool("IsWalking"));
        Assert.True(mine.transform.position.z > 5.5f);
        Assert.InRange(Vector3.Distance(mine.transform.position, copy.transform.position), 0f, 0.05f);

        int wave = Animator.StringToHash("Wave");
        // SetTriggerRPC is called on both objects. The owner's animator must still be Idle while
        // the copy's enters Wave.
        mine.GetComponent<NetworkAnimatorSync>().SetTriggerRPC(wave);
        copy.GetComponent<NetworkAnimatorSync>().SetTriggerRPC(wave);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
        Assert.True(copied.GetCurrentAnimatorStateInfo(0).IsName("Wave"));
    }

    [Fact]
    public void SittingHidesTheSeatAndStandingFreesIt()
    {
        Fresh();
        GameObject seats = null;
        Transform seat = null, otherSeat = null;
        Button sit = null, stand = null;
        // Each seat is a trigger capsule with a Seat component at the given position.
        Transform Seat(string name, Vector3 at)
        {
            var collider = new GameObject(name).AddComponent<CapsuleCollider>();
            collider.isTrigger = true;
            collider.gameObject.AddComponent<Seat>();
            collider.transform.position = at;
            return collider.transform;
        }
        EngineHost.Build(() =>
        {
            seats = new GameObject("Seats");
            // The seats root starts inactive and is shown by the Connected listener.
            seats.SetActive(false);
            var manager = TestWorld.Add<SeatsManager>("Seats Manager", seats.transform);
            var ui = TestWorld.Add<SeatsUI>("Seats UI", seats.transform);
            sit = TestWorld.Add<Button>("Sit", ui.transform);
            stand = TestWorld.Add<Button>("Stand Up", ui.transform);
            EngineHost.SetField(ui, "seatsManager", manager);
            EngineHost.SetField(ui, "seatButton", sit);
            EngineHost.SetField(ui, "standUpButton", stand);
            seat = Seat("Seat 0", new Vector3(10, 0, 0));
            otherSeat = Seat("Seat 1", new Vector3(20, 0, 0));
            EngineHost.SetField(manager, "seatsUI", ui);
            EngineHost.SetField(manager, "seats", new List<Transform> { seat, otherSeat });

            var helper = new GameObject("Seats Helper").AddComponent<NetworkSeatsHelper>();
            helper.gameObject.AddComponent<NetworkObject>();
            var player = new GameObject("Player");
            player.AddComponent<BoxCollider>();
            player.AddComponent<SeatDetector>();
            var playerObject = player.AddComponent<NetworkObject>();
            EngineHost.MarkPrefab(helper.gameObject);
            EngineHost.MarkPrefab(player);
            Controller(RunnerPrefab(playerObject, helper, Vector3.zero), seats);
        });
        Join();
        // Once connected the seats UI is visible, but Sit stays hidden until the player is on a
        // seat.
        Assert.True(seats.activeSelf && !sit.gameObject.activeSelf);

        // Moving the player onto Seat 0's trigger; two frames let the detector report it, so Sit
        // appears.
        LocalPlayerObject.transform.position = seat.position;
        EngineHost.RunFrames(2);
        Assert.True(sit.gameObject.activeSelf);
        TestWorld.Click(sit);
        // Sitting hides only the chosen seat and swaps Sit for Stand Up.
        Assert.True(SeatsManager.IsSitting && !seat.gameObject.activeSelf && otherSeat.gameObject.activeSelf);
        Assert.True(stand.gameObject.activeSelf && !sit.gameObject.activeSelf);

        TestWorld.Click(stand);
        Assert.True(!SeatsManager.IsSitting && seat.gameObject.activeSelf);
        Assert.True(sit.gameObject.activeSelf && !stand.gameObject.activeSelf);
        // Marking seat 0 unavailable through the helper's RPC makes the next Sit click leave the
        // player standing.
        NetworkSeatsHelper.Instance.RPC_SetSeatAvailable(0, false);
        TestWorld.Click(sit);
        Assert.False(SeatsManager.IsSitting);
    }

    [Fact]
    public void JumpPushesTheOwnersBodyAndTheOthersCopiesLoseTheInput()
    {
        Fresh();
        // Two runners in the same session; the first spawns the jumper and the second holds its
        // copy.
        NetworkRunner mine = Client(), theirs = Client();
        InputActionAsset actions = InputActionAsset.FromJson(
            @"{ ""name"": ""Player"", ""maps"": [ { ""name"": ""Player"", ""actions"": [ { ""name"": ""Jump"", ""type"": ""Button"" } ], ""bindings"": [] } ] }");
        CustomPlayer prefab = null;
        EngineHost.Build(() =>
        {
            var go = new GameObject("Jumper");
            var body = go.AddComponent<Rigidbody>();
            // Gravity is off, so any rise in y comes from the jump alone.
            body.useGravity = false;
            var input = go.AddComponent<PlayerInput>();
            prefab = go.AddComponent<CustomPlayer>();
            input.actions = actions;
            EngineHost.SetField(prefab, "input", input);
            EngineHost.SetField(prefab, "body", body);
            EngineHost.MarkPrefab(go);
        });
        var own = (CustomPlayer)mine.Spawn(prefab, inputAuthority: mine.LocalPlayer);
        // The copy is the one CustomPlayer whose Runner is the second client.
        CustomPlayer copy = Object.FindObjectsOfType<CustomPlayer>().Single(p => p.Runner == theirs);
        EngineHost.RunFrames(1);
        // After one frame the copy, which lacks input authority, has no PlayerInput left.
        Assert.Null(copy.GetComponent<PlayerInput>());

        actions["Jump"].Press();
        EngineHost.RunFrames(5);
        Assert.True(own.transform.position.y > 0f);
        // Five frames after the press the owner has risen while the copy is still at y 0.
        Assert.Equal(0f, copy.transform.position.y);
    }
}
