/*
 * Drives the avatar flow end to end against a scripted engine host. Each test builds a fresh scene
 * and injects the avatar loader's serialized references by reflection, then raises login and
 * school events. It advances frames until the asynchronous loads finish and checks panels, spawn
 * positions, animator controllers and LOD renderers. Build resets the engine and the static user,
 * school and multiplayer state and subscribes the confirmed and loaded counters, so it must run
 * before any event is sent. MenuAvatar reads the menu avatar from its spawn point, and
 * LoginAndConfirm chains login, menu load and Confirm for the tests that need a spawned player.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using DaltaNia.Scripts;
using ReadyPlayerMe.AvatarCreator;
using ReadyPlayerMe.Core;
using ReadyPlayerMe.Core.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using ValroMex.Scripts.Runtime;
using Xunit;
using Zenroro.Orientamento;
using Zenroro.ReadyPlayerMe;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.UI;

public class AvatarTests
{
    /// <summary>
    /// Two distinct avatar ids: the tests expect a loaded avatar to be named after its id, `Mario`
    /// to get the male controller and `Anna` the female one.
    /// </summary>
    private const string Mario = "64f1a2b3c4d5e6f708192a3b", Anna = "64f1a2b3c4d5e6f708192a3c";
    private AvatarLoader _loader;
    private GameObject _baseLoading, _hud, _selectionPanel, _customPanel, _menuCamera;
    private Transform _menuSpawn, _spawn;
    private RuntimeAnimatorController _female, _male;
    private RawImage _preview;
    private TMP_InputField _name;
    private Button _customize, _confirm, _menuButton;
    private AvatarCreatorStateMachine _creator;
    /// <summary>
    /// Counters bumped by the handlers that Build attaches to OnAvatarConfirmed and OnAvatarLoaded,
    /// so tests can wait on them instead of on the load coroutines.
    /// </summary>
    private int _confirmed, _loaded;

    /// <summary>Fresh engine and game state, then the avatar menu as the scene holds it (its Start run).</summary>
    private void Build(string username = null, string avatar = null, string savedName = null)
    {
        TestWorld.Start();
        TestWorld.ClearSchoolEvents();
        // Several tests call Build more than once, so the counters go back to zero and are
        // subscribed again after the engine and the school events are restarted.
        _confirmed = _loaded = 0;
        SchoolEvents.OnAvatarConfirmed += () => _confirmed++;
        SchoolEvents.OnAvatarLoaded += () => _loaded++;
        // These static flags outlive a test, so they are forced back to single player with
        // cheating off before the scene's Start runs.
        StaticheFusion.isMultiplayerActive = ChatActivator.isCheating = false;
        StaticUserData.username = username;
        StaticUserData.avatar = avatar;
        SchoolListData.LoadedSchool = null;
        // Only a non-null savedName writes the prefs key, and the username test expects a saved
        // name to take precedence over the login username.
        if (savedName != null) PlayerPrefs.SetString("username", savedName);
        // Both controllers carry the same four parameters and differ only by name, so tests tell
        // them apart by reference with Assert.Same.
        RuntimeAnimatorController Controller(string name) => new RuntimeAnimatorController(name, ("Speed", AnimatorControllerParameterType.Float),
            ("RotSpeed", AnimatorControllerParameterType.Float), ("IsWalking", AnimatorControllerParameterType.Bool), ("IsRotating", AnimatorControllerParameterType.Bool));
        _female = Controller("Female");
        _male = Controller("Male");
        EngineHost.Build(() =>
        {
            var loading = TestWorld.Add<LoadingCanvasUI>("Loading Canvas");
            _baseLoading = new GameObject("Base Loading");
            _baseLoading.SetActive(false);
            // The loading canvas shows and hides this object, and tests read its activeSelf to
            // know whether the loading overlay is up.
            EngineHost.SetField(loading, "m_baseLoading", _baseLoading);
            TestWorld.Add<Camera>("Main Camera").gameObject.tag = "MainCamera";
            TestWorld.Add<EventSystem>("EventSystem");
            TestWorld.Add<InputManager>("Input Manager");
            new GameObject("Image - Connecting");

            // Marked as a prefab so that the loader instantiates copies of it; a fallback copy
            // appears as "Placeholder(Clone)" under the menu spawn point.
            GameObject placeholder = EngineHost.MarkPrefab(new GameObject("Placeholder"));
            placeholder.AddComponent<Animator>().avatar = new Avatar("MasculineAnimationAvatar");
            new GameObject("Body").transform.SetParent(placeholder.transform);
            // Tests reach the spawned player through the loaded avatar's parent, which they expect
            // to be named FPS_Parent, not through this prefab's name.
            GameObject player = EngineHost.MarkPrefab(new GameObject("Player Controller"));
            player.AddComponent<CharacterController>();
            player.AddComponent<PlayerController>();

            _loader = TestWorld.Add<AvatarLoader>("Avatar Loader");
            Transform Point(string name, Vector3 at) { var t = new GameObject(name).transform; t.position = at; return t; }
            // Each spawn point has its own position so the guest tests can tell from a position
            // which one was used: (10,0,5) main, (-20,0,0) guidance, (0,0,30) internal.
            _spawn = Point("Spawn", new Vector3(10, 0, 5));
            _menuSpawn = Point("Menu Avatar Spawn", new Vector3(0, 0, 2));
            _hud = new GameObject("HUD");
            _menuButton = TestWorld.Add<Button>("Avatar Menu Button", _hud.transform);
            // Both panels start inactive: login is expected to open the selection panel, and
            // Customize to swap it for the customization panel.
            _selectionPanel = new GameObject("Avatar Selection");
            _selectionPanel.SetActive(false);
            _name = TestWorld.Add<TMP_InputField>("Username", _selectionPanel.transform);
            _customize = TestWorld.Add<Button>("Customize", _selectionPanel.transform);
            _confirm = TestWorld.Add<Button>("Confirm", _selectionPanel.transform);
            _preview = TestWorld.Add<RawImage>("Preview", _selectionPanel.transform);
            _customPanel = new GameObject("Avatar Customization");
            _customPanel.SetActive(false);
            _creator = TestWorld.Add<AvatarCreatorStateMachine>("Avatar Creator", _customPanel.transform);
            _menuCamera = TestWorld.Add<Camera>("Menu Camera").gameObject;
            var renderTexture = new GameObject("Render Texture");
            renderTexture.SetActive(false);

            // SetField looks fields up by name, so each name must match the loader's field
            // exactly; the three AvatarConfigs, High to Low, match the three body LODs checked
            // after Confirm.
            var fields = new (string, object)[]
            {
                ("avatarPlaceholder", placeholder), ("playerSpawnPoint", _spawn), ("playerGuidanceSpawnPoint", Point("Guidance Spawn", new Vector3(-20, 0, 0))),
                ("playerGuidanceInternalSpawnPoint", Point("Internal Spawn", new Vector3(0, 0, 30))), ("playerController", player.GetComponent<PlayerController>()),
                ("femaleAnimatorController", _female), ("maleAnimatorController", _male), ("avatarProfileImage", _preview),
                ("usernameField", _name), ("menuCamera", _menuCamera), ("avatarSelectionPanel", _selectionPanel),
                ("renderTexture", renderTexture), ("customizeAvatarButton", _customize), ("confirmAvatarButton", _confirm),
                ("menuAvatarButton", _menuButton), ("menuAvatarSpawnPoint", _menuSpawn), ("avatarCustomizationPanel", _customPanel),
                ("avatarCreatorStateMachine", _creator), ("coreSettings", ScriptableObject.CreateInstance<CoreSettings>()),
                ("avatarConfigs", new[] { Lod.High, Lod.Medium, Lod.Low }.Select(l => { var c = ScriptableObject.CreateInstance<AvatarConfig>(); c.Lod = l; return c; }).ToArray()),
            };
            foreach (var (field, value) in fields) EngineHost.SetField(_loader, field, value);
        });
        // One frame runs Start, which fills the username field from prefs or from the login before
        // any test reads it.
        EngineHost.RunFrames(1);
    }

    /// <summary>
    /// Null unless exactly one child sits under the menu spawn point, so waiting on it also waits
    /// for an old menu avatar to be gone.
    /// </summary>
    private GameObject MenuAvatar => _menuSpawn.childCount == 1 ? _menuSpawn.GetChild(0).gameObject : null;

    /// <summary>The user logs in, the menu shows the avatar; then Confirm and the player's avatar loads.</summary>
    private GameObject LoginAndConfirm()
    {
        Build("mario.rossi", Mario);
        SchoolEvents.SendLoginMessage(true);
        Assert.True(EngineHost.RunUntil(() => MenuAvatar != null));
        TestWorld.Click(_confirm);
        Assert.True(EngineHost.RunUntil(() => _loaded == 1));
        // The player is the parent of the loaded avatar, not the avatar itself.
        return _loader.playerAvatar.transform.parent.gameObject;
    }

    [Fact]
    public void LoginShowsTheUsersAvatarInTheMenu()
    {
        Build("mario.rossi", Mario);
        SchoolEvents.SendLoginMessage(true);
        // Right after login, before any frame runs, the overlay and selection panel are up and the
        // HUD is hidden, and Customize stays disabled until the menu avatar exists.
        Assert.True(_baseLoading.activeSelf && _selectionPanel.activeSelf && !_hud.activeSelf);
        Assert.False(_customize.interactable);

        Assert.True(EngineHost.RunUntil(() => MenuAvatar != null));
        Assert.Equal(Mario, MenuAvatar.name);
        Assert.Equal(_menuSpawn.position, MenuAvatar.transform.position);
        // The first child of the menu avatar must be on the AvatarSelection layer.
        Assert.Equal(LayerMask.NameToLayer("AvatarSelection"), MenuAvatar.transform.GetChild(0).gameObject.layer);
        Assert.Same(_male, MenuAvatar.GetComponent<Animator>().runtimeAnimatorController);
        Assert.NotNull(_preview.texture);
        Assert.False(_baseLoading.activeSelf);
        Assert.True(_customize.interactable);
    }

    [Fact]
    public void NoAvatarOrAFailedLoadShowsThePlaceholder()
    {
        // An empty avatar id leads straight to the placeholder.
        Build("luca.verdi", "");
        SchoolEvents.SendLoginMessage(true);
        Assert.True(EngineHost.RunUntil(() => MenuAvatar != null));
        Assert.Equal("Placeholder(Clone)", MenuAvatar.name);
        Assert.NotNull(_preview.texture);
        Assert.False(_baseLoading.activeSelf);

        // The tests expect this id to fail to download: two failure logs are counted, and the
        // stored avatar id is cleared to an empty string.
        Build("mario.rossi", "000000000000000000000000");
        SchoolEvents.SendLoginMessage(true);
        Assert.True(EngineHost.RunUntil(() => MenuAvatar != null));
        Assert.Equal("Placeholder(Clone)", MenuAvatar.name);
        Assert.Equal(2, EngineHost.Logs.Count(l => l.Contains("Failed to download avatar.")));
        Assert.Equal("", StaticUserData.avatar);
        Assert.False(_baseLoading.activeSelf);
    }

    [Fact]
    public void UsernameComesFromPrefsOrLoginAndNeedsTwoCharacters()
    {
        // With no prefs key the field takes the login username; Confirm is enabled at two
        // characters and disabled at one, as the "M" and "Mr" steps show.
        Build("mario.rossi");
        Assert.Equal("mario.rossi", _name.text);
        Assert.True(_confirm.interactable);
        _name.text = "M";
        Assert.False(_confirm.interactable);
        _name.text = "Mr";
        Assert.True(_confirm.interactable);

        // A name saved in prefs wins over the login username.
        Build("mario.rossi", savedName: "Super Mario");
        Assert.Equal("Super Mario", _name.text);
    }

    [Fact]
    public void CustomizeOpensTheCreatorAndASavedAvatarBecomesTheMenuAvatar()
    {
        Build("mario.rossi", Mario);
        SchoolEvents.SendLoginMessage(true);
        Assert.True(EngineHost.RunUntil(() => MenuAvatar != null));

        // Customize hides the selection panel and the menu camera, opens the creator and switches
        // the main camera to a solid colour clear.
        TestWorld.Click(_customize);
        Assert.True(_customPanel.activeSelf);
        Assert.False(_selectionPanel.activeSelf || _menuCamera.activeSelf);
        Assert.Equal(CameraClearFlags.SolidColor, Camera.main.clearFlags);

        // Saving from the creator stores the new id in StaticUserData and replaces the menu
        // avatar; because MenuAvatar needs a single child, waiting on the new name also waits for
        // the old avatar to be removed.
        _creator.SaveAvatar(Anna);
        Assert.True(EngineHost.RunUntil(() => MenuAvatar?.name == Anna));
        Assert.Equal(Anna, StaticUserData.avatar);
        Assert.Same(_female, MenuAvatar.GetComponent<Animator>().runtimeAnimatorController);
        Assert.True(_selectionPanel.activeSelf && _menuCamera.activeSelf && !_customPanel.activeSelf);
        // A culling mask of -1 renders every layer again once the creator closes.
        Assert.Equal(-1, Camera.main.cullingMask);
    }

    [Fact]
    public void ConfirmSpawnsThePlayerWithTheAvatarAndSavesIt()
    {
        // Confirm saves the avatar into this file on the test server, and the finally block
        // deletes it so a later run starts without it.
        string saved = Path.Combine(TestWorld.Server.StorageDir, "avatars.json");
        try
        {
            GameObject player = LoginAndConfirm();
            Assert.Equal(1, _confirmed);
            Assert.Equal("FPS_Parent", player.name);
            Assert.Equal(_spawn.position, player.transform.position);
            // Confirm leaves the player inactive until the arrival cutscene activates it, and
            // removes the menu avatar.
            Assert.False(player.activeSelf);
            Assert.Null(MenuAvatar);
            Assert.Equal("mario.rossi", PlayerPrefs.GetString("username"));
            Assert.Same(_male, player.GetComponent<Animator>().runtimeAnimatorController);
            LOD[] lods = _loader.playerAvatar.GetComponent<LODGroup>().GetLODs();
            // One body renderer per LOD level, ordered LOD0 to LOD2; each must be enabled and
            // moved under the player.
            Assert.Equal(new[] { "Wolf3D_Body_LOD0", "Wolf3D_Body_LOD1", "Wolf3D_Body_LOD2" }, lods.Select(l => l.renderers[0].name));
            Assert.True(lods.All(l => l.renderers[0].enabled && l.renderers[0].transform.IsChildOf(player.transform)));
            Assert.True(EngineHost.RunUntil(() => File.Exists(saved)));
            Assert.Contains(Mario, File.ReadAllText(saved));
        }
        finally
        {
            File.Delete(saved);
        }
    }

    [Fact]
    public void GuestsSpawnAtTheirSchoolsGuidancePointWithThePlaceholder()
    {
        // A school with Orientamento true spawns a guest at the guidance point (-20,0,0), and one
        // without it at the internal point (0,0,30).
        foreach (var (orientamento, at) in new[] { (true, new Vector3(-20, 0, 0)), (false, new Vector3(0, 0, 30)) })
        {
            // Build with no username or avatar and a login message of false acts as a guest, who
            // gets the placeholder.
            Build();
            SchoolListData.LoadedSchool = new School { Orientamento = orientamento };
            SchoolEvents.SendLoginMessage(false);
            Assert.True(EngineHost.RunUntil(() => MenuAvatar != null));
            _name.text = "Guest";
            TestWorld.Click(_confirm);
            Assert.True(EngineHost.RunUntil(() => _loaded == 1));
            // The guest's avatar is the placeholder renamed "Avatar Placeholder", and its parent
            // stands at the expected point.
            Assert.Equal("Avatar Placeholder", _loader.playerAvatar.name);
            Assert.Equal(at, _loader.playerAvatar.transform.parent.position);
        }
    }

    [Fact]
    public void ArrivalCutsceneBringsThePlayerInThenHandsOverTheControls()
    {
        GameObject player = LoginAndConfirm();
        int arrived = 0, ended = 0;
        SchoolEvents.OnBusArrival += () => arrived++;
        SchoolEvents.OnCutsceneEnded += () => ended++;
        // Builds a separate cutscene scene with a 10-second timeline: the signal at 6 s activates
        // the avatar and the one at 9 s sends the message to the player.
        PlayableDirector CutsceneScene()
        {
            PlayableDirector director = null;
            EngineHost.Build(() =>
            {
                var cutscene = TestWorld.Add<CutsceneManager>("Cutscene");
                director = cutscene.gameObject.AddComponent<PlayableDirector>();
                director.duration = 10;
                director.AddSignal(6, cutscene.ActivateAvatar);
                director.AddSignal(9, cutscene.SendMessageToPlayer);
                EngineHost.SetField(cutscene, "timeline", director);
            });
            return director;
        }
        PlayableDirector timeline = CutsceneScene();
        // The loading overlay stays up from the login until the school loads.
        Assert.True(_baseLoading.activeSelf);

        SchoolEvents.SchoolLoaded();
        Assert.Equal(PlayState.Playing, timeline.state);
        Assert.False(_baseLoading.activeSelf || player.activeSelf);
        // 6.1 s passes the 6 s signal, so the bus arrival fires once and the player appears, while
        // its controller and the HUD stay off.
        EngineHost.RunFor(6.1f);
        Assert.Equal(1, arrived);
        Assert.True(player.activeSelf);
        Assert.False(player.GetComponent<PlayerController>().enabled || _hud.activeSelf);
        // Three more seconds, 9.1 s in all, pass the 9 s signal: the cutscene-ended event fires,
        // and the controller and HUD are switched on.
        EngineHost.RunFor(3f);
        Assert.Equal(1, ended);
        Assert.True(player.GetComponent<PlayerController>().enabled && _hud.activeSelf);
        // Past the 10 s duration the director reports Paused, and no exception was logged during
        // the whole run.
        EngineHost.RunFor(1f);
        Assert.Equal(PlayState.Paused, timeline.state);
        Assert.Empty(EngineHost.Exceptions);

        // The school is loaded now: a later load skips the cutscene.
        PlayableDirector later = CutsceneScene();
        // The new cutscene object starts inactive, and SchoolLoaded leaves its director paused.
        Assert.False(later.gameObject.activeSelf);
        SchoolEvents.SchoolLoaded();
        Assert.Equal(PlayState.Paused, later.state);

        // Changing the avatar from the HUD and confirming again keeps the one player.
        TestWorld.Click(_menuButton);
        Assert.True(EngineHost.RunUntil(() => MenuAvatar != null));
        TestWorld.Click(_confirm);
        Assert.True(EngineHost.RunUntil(() => _loaded == 2));
        // This is checked by counting PlayerController instances across the scene and LODGroups
        // under the player, inactive ones included.
        Assert.Single(Object.FindObjectsOfType<PlayerController>());
        Assert.Single(player.GetComponentsInChildren<LODGroup>(true));
    }

    [Fact]
    public void ACutsceneDestroyedBeforeTheSchoolLoadsStaysStill()
    {
        Build();
        PlayableDirector director = null;
        EngineHost.Build(() =>
        {
            var cutscene = TestWorld.Add<CutsceneManager>("Cutscene");
            director = cutscene.gameObject.AddComponent<PlayableDirector>();
            EngineHost.SetField(cutscene, "timeline", director);
        });
        // One frame finishes the destruction before SchoolLoaded is raised, and the destroyed
        // director still reports Paused.
        Object.Destroy(director.gameObject);
        EngineHost.RunFrames(1);
        SchoolEvents.SchoolLoaded();
        Assert.Equal(PlayState.Paused, director.state);
    }

    [Fact]
    public void AFailedAvatarLoadFallsBackToThePlaceholderAndAGuestWithoutSchoolSpawnsAtTheSpawnPoint()
    {
        // Case one pairs a failing id with a school whose Orientamento is left at its default,
        // giving the placeholder at (0,0,30); case two pairs a good id with no school, giving that
        // avatar at the main spawn point.
        foreach (var (avatar, school) in new[] { ("000000000000000000000000", new School()), (Mario, null) })
        {
            Build("Guest", avatar);
            SchoolListData.LoadedSchool = school;
            SchoolEvents.SendLoginMessage(false);
            Assert.True(EngineHost.RunUntil(() => MenuAvatar != null));
            // With the school already marked as loaded, Confirm is expected to show the player and
            // the HUD without a cutscene, so the wait below requires the player to be active.
            SchoolEvents.IsSchoolLoaded = true;
            TestWorld.Click(_confirm);
            Assert.True(EngineHost.RunUntil(() => _loaded == 1 && _loader.playerAvatar.transform.parent.gameObject.activeSelf));
            Assert.Equal(school == null ? _spawn.position : new Vector3(0, 0, 30), _loader.playerAvatar.transform.parent.position);
            Assert.Equal(school == null ? Mario : "Avatar Placeholder", _loader.playerAvatar.name);
            Assert.True(_hud.activeSelf && !_baseLoading.activeSelf);
        }
    }

    [Fact]
    public void MultiplayerLocalAvatarShowsItsLods()
    {
        Build("mario.rossi", Mario);
        var player = new GameObject("FPS_Parent");
        player.SetActive(false);
        // Local points at this player's multiplayer controller during the load and is cleared
        // afterwards, so no later test sees a local player.
        PlayerControllerMultiplayer.Local = player.AddComponent<PlayerControllerMultiplayer>();
        _loader.LoadAvatarMultiplayerAsync(Mario, player);
        Assert.True(EngineHost.RunUntil(() => _loaded == 1));
        PlayerControllerMultiplayer.Local = null;
        // Every LOD's body renderer ends up enabled on the local player.
        Assert.True(_loader.playerAvatar.GetComponent<LODGroup>().GetLODs().All(l => l.renderers[0].enabled));
    }

    [Fact]
    public void NpcAvatarLoadsUnderItsParentWithTheMatchingController()
    {
        // Only the engine is started here: the NPC instantiator needs none of the avatar menu.
        TestWorld.Start();
        NPCInstantiator npc = null;
        Transform parent = null;
        EngineHost.Build(() =>
        {
            npc = TestWorld.Add<NPCInstantiator>("NPC Instantiator");
            npc.femaleAnimatorController = new RuntimeAnimatorController("Female");
            npc.maleAnimatorController = new RuntimeAnimatorController("Male");
            parent = new GameObject("Info Point NPC").transform;
            parent.position = new Vector3(4, 0, 7);
        });
        // The model URL goes through the test server, and the `Anna` id is expected to get the
        // female controller.
        npc.InstantiateNPCAsync(TestWorld.Server.BaseUrl + "models.readyplayer.me/" + Anna + ".glb", parent);
        Assert.True(EngineHost.RunUntil(() => parent.childCount == 1));
        Transform avatar = parent.GetChild(0);
        Assert.Equal(parent.position, avatar.position);
        Animator animator = avatar.GetComponent<Animator>();
        Assert.Same(npc.femaleAnimatorController, animator.runtimeAnimatorController);
        // Root motion is expected to be off on the NPC animator.
        Assert.False(animator.applyRootMotion);
        Assert.True(avatar.GetComponentInChildren<SkinnedMeshRenderer>().enabled);
        // DestroyAvatars removes the NPC avatar but leaves its parent in place.
        npc.DestroyAvatars();
        Assert.True(parent != null && parent.childCount == 0);
    }
}
