// The game's scenes as the example builds them: the objects each scene holds, with their
// serialized fields set as the scene files would set them. Art is a blank placeholder.
using System.Linq;
using ReadyPlayerMe.AvatarCreator;
using ReadyPlayerMe.Core;
using ReadyPlayerMe.Core.Data;
using DaltaNia.Scripts;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using Zenroro.Orientamento;
using Zenroro.ReadyPlayerMe;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.SchoolMetaverse.StrutturaBase.Loading;
using Zenroro.SchoolMetaverse.StrutturaBase.Login;
using Zenroro.UI;

public static class Scenes
{
    public static void Register()
    {
        // Each entry ties a scene name to a builder that ignores its argument; every call of a
        // builder creates a new set of objects, so registration must happen before any of these
        // names is loaded.
        EngineHost.RegisterScene("Startup", _ => Startup());
        EngineHost.RegisterScene("MainMenu", _ => MainMenu());
        EngineHost.RegisterScene("BaseScene", _ => BaseScene());
    }

    /// <summary>The first scene; it stays loaded under the others.</summary>
    private static void Startup()
    {
        // The canvas holds four loading variants as children: only Base Loading starts active,
        // while the blur, progressive and reconnection variants are created inactive and handed
        // over hidden.
        var canvas = new GameObject("Loading Canvas");
        var loading = canvas.AddComponent<LoadingCanvasUI>();
        EngineHost.SetField(loading, "m_baseLoading", Child("Base Loading", canvas));
        EngineHost.SetField(loading, "m_blurLoading", Child("Blur Loading", canvas, false));
        EngineHost.SetField(loading, "m_progressiveLoading", Child("Progressive Loading", canvas, false));
        EngineHost.SetField(loading, "m_reconnectionLoading", Child("Reconnection Loading", canvas, false));

        // The indicator image lives on a child of the starter itself; the three icons, one per
        // connection state (connecting, succeeded, failed), are 1x1 blank sprites that differ only
        // by name.
        var starter = new GameObject("Url System Starter").AddComponent<UrlSystemStarterUI>();
        EngineHost.SetField(starter, "m_indicatorImage", Child("Indicator", starter.gameObject).AddComponent<Image>());
        EngineHost.SetField(starter, "m_connectingIcon", Placeholder("Connecting"));
        EngineHost.SetField(starter, "m_connectionSucceededIcon", Placeholder("Connected"));
        EngineHost.SetField(starter, "m_connectionFailedIcon", Placeholder("Failed"));

        // Before the Bundle Manager: after a logout its Start raises OnBundleLoaded at once.
        new GameObject("Scene Loader").AddComponent<SceneLoader>();
        // The updater the manager uses is a prefab built by BundleUpdaterPrefab, so it exists
        // before the manager's fields are read.
        var manager = new GameObject("Bundle Manager").AddComponent<BundleManager>();
        EngineHost.SetField(manager, "m_bundleUpdaterPrefab", BundleUpdaterPrefab());
        manager.BundleInfos = ScriptableObject.CreateInstance<BundleTextsSO>();
        // Texts are stored as key/description pairs; the display-size text carries a {0}
        // placeholder for string formatting with the download size.
        manager.BundleInfos.Infos.Add(new BundleTexts { InfoKey = "retrieve", InfoDescription = "Retrieving the school's contents..." });
        manager.BundleInfos.Infos.Add(new BundleTexts { InfoKey = "display-size", InfoDescription = "{0} to download. Start?" });
        manager.BundleInfos.Infos.Add(new BundleTexts { InfoKey = "completed", InfoDescription = "Contents up to date." });
        manager.BundleInfos.Infos.Add(new BundleTexts { InfoKey = "fail", InfoDescription = "The contents could not be retrieved." });

        var checker = new GameObject("Update Checker").AddComponent<UpdateCheckerUI>();
        // The panel starts active, with its download button and version text as children, and the
        // checker receives the panel GameObject itself in m_panel.
        GameObject panel = Child("Update Panel", checker.gameObject);
        EngineHost.SetField(checker, "m_panel", panel);
        EngineHost.SetField(checker, "m_downloadButton", Child("Download", panel).AddComponent<Button>());
        EngineHost.SetField(checker, "m_versionInfoText", Child("Version", panel).AddComponent<TextMeshProUGUI>());

        // The MainCamera tag lets Camera.main find this camera; the EventSystem is what lets the
        // UI buttons built below receive input.
        new GameObject("Main Camera").AddComponent<Camera>().tag = "MainCamera";
        new GameObject("EventSystem").AddComponent<EventSystem>();
        // The avatar menu and the net controller are built inside Startup, so they belong to the
        // scene that stays loaded under the others.
        AvatarMenu();
        NetController();
    }

    /// <summary>The multiplayer start: CustomNetController with its runner prefab (runner, scene manager, player spawner).</summary>
    private static void NetController()
    {
        // The player prefab carries the character controller, the multiplayer controller and the
        // animator and transform sync; its NetworkObject component, not the GameObject, is what
        // the spawner later receives as playerPrefab.
        GameObject player = EngineHost.MarkPrefab(new GameObject("Player"));
        player.AddComponent<CharacterController>();
        var controller = player.AddComponent<PlayerControllerMultiplayer>();
        player.AddComponent<NetworkAnimatorSync>();
        player.AddComponent<NetworkTransform>();
        // The username text sits two levels down, under a Name Tag created inactive, so the tag
        // starts hidden even though the text itself is active.
        EngineHost.SetField(controller, "UsernameText", Child("Username", Child("Name Tag", player, false)).AddComponent<TextMeshProUGUI>());
        // PlayerUtils is a separate prefab with a TpsCamera child and the InputManager; the player
        // controller only references it, it is not parented to the player.
        GameObject utils = EngineHost.MarkPrefab(new GameObject("PlayerUtils"));
        Child("TpsCamera", utils);
        utils.AddComponent<InputManager>();
        EngineHost.SetField(controller, "PlayerUtils", utils);
        var networked = player.AddComponent<NetworkObject>();

        // The runner prefab holds the scene manager, the spawner and the NetworkRunner; the net
        // controller is handed the NetworkRunner component fetched back from it.
        GameObject runner = EngineHost.MarkPrefab(new GameObject("Runner"));
        runner.AddComponent<NetworkSceneManagerDefault>();
        var spawner = runner.AddComponent<CustomPlayerSpawner>();
        // Players spawn at the single point (10, 0, 5), the same position given to the avatar
        // loader's playerSpawnPoint.
        Set(spawner, ("playerPrefab", networked), ("spawnPoints", new[] { new Vector3(10, 0, 5) }));
        runner.AddComponent<NetworkRunner>();

        var net = new GameObject("Net Controller").AddComponent<CustomNetController>();
        // The reconnection panel is created inactive under the net controller itself.
        Set(net, ("runnerPrefab", runner.GetComponent<NetworkRunner>()), ("m_reconnectionPanel", Child("Reconnection Panel", net.gameObject, false)));
    }

    /// <summary>The avatar menu: AvatarLoader with its panels, prefabs and spawn points.</summary>
    private static void AvatarMenu()
    {
        GameObject placeholder = EngineHost.MarkPrefab(new GameObject("Placeholder"));
        placeholder.AddComponent<Animator>().avatar = new Avatar("MasculineAnimationAvatar");
        Child("Body", placeholder);
        // The placeholder and the player controller are both prefabs; the loader receives the
        // placeholder GameObject but the PlayerController component of the other.
        GameObject player = EngineHost.MarkPrefab(new GameObject("Player Controller"));
        player.AddComponent<CharacterController>();
        player.AddComponent<InputManager>();
        player.AddComponent<PlayerController>();

        var loader = new GameObject("AvatarLoader").AddComponent<AvatarLoader>();
        GameObject hud = Child("HUD", loader.gameObject);
        GameObject selection = Child("Avatar Selection", loader.gameObject, false);
        GameObject customization = Child("Avatar Customization", loader.gameObject, false);
        // Each call makes a new controller with the same four parameters (two floats for speed and
        // rotation speed, two bools for walking and rotating), so the female and male controllers
        // differ only in name.
        RuntimeAnimatorController Controller(string name) => new RuntimeAnimatorController(name,
            ("Speed", AnimatorControllerParameterType.Float), ("RotSpeed", AnimatorControllerParameterType.Float),
            ("IsWalking", AnimatorControllerParameterType.Bool), ("IsRotating", AnimatorControllerParameterType.Bool));
        // Each pair names an AvatarLoader field and its value; the selection and customization
        // panels start hidden while the HUD and its avatar menu button start active, menuCamera
        // receives the camera's GameObject rather than the Camera, and renderTexture is an
        // inactive GameObject.
        var fields = new (string, object)[]
        {
            ("avatarPlaceholder", placeholder), ("playerController", player.GetComponent<PlayerController>()),
            ("playerSpawnPoint", Point("Spawn", new Vector3(10, 0, 5))), ("playerGuidanceSpawnPoint", Point("Guidance Spawn", new Vector3(-20, 0, 0))),
            ("playerGuidanceInternalSpawnPoint", Point("Internal Spawn", new Vector3(0, 0, 30))), ("menuAvatarSpawnPoint", Point("Menu Avatar Spawn", new Vector3(0, 0, 2))),
            ("femaleAnimatorController", Controller("Female")), ("maleAnimatorController", Controller("Male")),
            ("avatarProfileImage", Child("Preview", selection).AddComponent<RawImage>()), ("usernameField", Child("Username", selection).AddComponent<TMP_InputField>()),
            ("menuCamera", Child("Menu Camera", loader.gameObject).AddComponent<Camera>().gameObject), ("avatarSelectionPanel", selection),
            ("renderTexture", Child("Render Texture", loader.gameObject, false)), ("customizeAvatarButton", Child("Customize", selection).AddComponent<Button>()),
            ("confirmAvatarButton", Child("Confirm", selection).AddComponent<Button>()), ("menuAvatarButton", Child("Avatar Menu Button", hud).AddComponent<Button>()),
            ("avatarCustomizationPanel", customization), ("avatarCreatorStateMachine", Child("Avatar Creator", customization).AddComponent<AvatarCreatorStateMachine>()),
            ("coreSettings", ScriptableObject.CreateInstance<CoreSettings>()),
            ("avatarConfigs", new[] { Lod.High, Lod.Medium, Lod.Low }.Select(l => { var c = ScriptableObject.CreateInstance<AvatarConfig>(); c.Lod = l; return c; }).ToArray()),
        };
        // Fields are set in list order; the avatarConfigs array holds one AvatarConfig per Lod in
        // High, Medium, Low order, so index 0 is High and index 2 is Low.
        foreach (var (field, value) in fields) EngineHost.SetField(loader, field, value);
    }

    /// <summary>The login form and the guidance button.</summary>
    private static void MainMenu()
    {
        // This object is created by name only and has no components.
        new GameObject("Image - Connecting");
        var login = new GameObject("Login").AddComponent<LoginMaster>();
        login.username = Child("Username", login.gameObject).AddComponent<TMP_InputField>();
        login.password = Child("Password", login.gameObject).AddComponent<TMP_InputField>();
        // The Password content type makes the field mask what is typed.
        login.password.contentType = TMP_InputField.ContentType.Password;
        login._wrongCredentials = Child("Wrong Credentials", login.gameObject).AddComponent<Animator>();
        // The wrong-credentials animator gets a controller with two states: Idle, which loops, and
        // FadeOutText, which lasts 2 seconds.
        var fade = new RuntimeAnimatorController("Wrong Credentials");
        fade.States.Add(new AnimatorControllerState { name = "Idle", loop = true });
        fade.States.Add(new AnimatorControllerState { name = "FadeOutText", length = 2f });
        login._wrongCredentials.runtimeAnimatorController = fade;
        EngineHost.SetField(login, "_showPassword", Child("Show Password", login.gameObject).AddComponent<Toggle>());
        EngineHost.SetField(login, "_loginButton", Child("Login Button", login.gameObject).AddComponent<Button>());
        EngineHost.SetField(login, "_quitButton", Child("Quit Button", login.gameObject).AddComponent<Button>());
        // The Logging indicator starts inactive, while the toggle and both buttons start active.
        EngineHost.SetField(login, "_logging", Child("Logging", login.gameObject, false));

        // The school button is a prefab whose GuidanceButtonUI, with a child name label, becomes
        // the panel's GuidanceButtonPrefab.
        GameObject button = EngineHost.MarkPrefab(new GameObject("School Button"));
        button.AddComponent<Button>();
        EngineHost.SetField(button.AddComponent<GuidanceButtonUI>(), "m_schoolName", Child("Name", button).AddComponent<TextMeshProUGUI>());
        // The panel and Content are created with a RectTransform from the start, which the cast
        // into m_content further down depends on.
        GameObject panel = EngineHost.MarkPrefab(new GameObject("Guidance Panel", typeof(RectTransform)));
        var ui = panel.AddComponent<GetGuidanceUI>();
        ui.GuidanceButtonPrefab = button.GetComponent<GuidanceButtonUI>();
        GameObject list = Child("List", panel);
        var content = new GameObject("Content", typeof(RectTransform));
        // Content is placed under List without keeping world position; m_listContent receives the
        // List GameObject, while m_content receives Content's RectTransform.
        content.transform.SetParent(list.transform, false);
        EngineHost.SetField(ui, "m_closeGuidance", Child("Close", panel).AddComponent<Button>());
        EngineHost.SetField(ui, "m_listContent", list);
        EngineHost.SetField(ui, "m_premiumToggle", Child("Premium", panel).AddComponent<Toggle>());
        EngineHost.SetField(ui, "m_standardToggle", Child("Standard", panel).AddComponent<Toggle>());
        // This cast only holds because Content was created with typeof(RectTransform); on a plain
        // Transform it would throw InvalidCastException.
        EngineHost.SetField(ui, "m_content", (RectTransform)content.transform);
        EngineHost.SetField(ui, "m_loading", Child("Loading", panel));
        // The Loading child starts visible and No School starts hidden.
        EngineHost.SetField(ui, "m_noSchool", Child("No School", panel, false));
        // GetGuidance receives its own start button plus the panel's GetGuidanceUI; the panel is a
        // separate prefab object, not a child of GetGuidance.
        var guidance = new GameObject("Get Guidance").AddComponent<GetGuidance>();
        EngineHost.SetField(guidance, "_startGuidanceButton", Child("Guidance Button", guidance.gameObject).AddComponent<Button>());
        EngineHost.SetField(guidance, "_getGuidanceUI", ui);
    }

    /// <summary>The school's base: the arrival cutscene, its timeline signals wired.</summary>
    private static void BaseScene()
    {
        // The director lasts 10 seconds; AddSignal ties time 6 to ActivateAvatar and time 9 to
        // SendMessageToPlayer, both before the end, and the director is then stored in the
        // cutscene's timeline field.
        var cutscene = new GameObject("Cutscene").AddComponent<CutsceneManager>();
        var director = cutscene.gameObject.AddComponent<PlayableDirector>();
        director.duration = 10;
        director.AddSignal(6, cutscene.ActivateAvatar);
        director.AddSignal(9, cutscene.SendMessageToPlayer);
        EngineHost.SetField(cutscene, "timeline", director);

        // The ground is a 1000 x 1 x 1000 box centred at y = -1.5, so its top face lies at y = -1
        // (-1.5 + 1 / 2).
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(1000, 1, 1000);
        ground.transform.position = new Vector3(0, -1.5f, 0);
        // RunningAudio is a separate object with its own AudioSource, outside the AudioManager.
        new GameObject("RunningAudio").AddComponent<AudioSource>();
        var audio = new GameObject("AudioManager").AddComponent<AudioManager>();
        EngineHost.SetField(audio, "m_mixer", new AudioMixer());
        // Each call adds a named child of the AudioManager with its own AudioSource; the Steps
        // source also gets a reverb filter that starts disabled.
        AudioSource Source(string name) => Child(name, audio.gameObject).AddComponent<AudioSource>();
        audio.UISource = Source("UI");
        audio.StepsSource = Source("Steps");
        audio.StepsSource.gameObject.AddComponent<AudioReverbFilter>().enabled = false;
        audio.SFXSource = Source("SFX");
        audio.WindSource = Source("Wind");
        audio.InteriorsSource = Source("Interiors");
        // Each blank clip has 4410 samples, one channel and 44100 Hz, so it lasts 0.1 s (4410 /
        // 44100), and it is not streamed.
        AudioClip Blank(string name) => AudioClip.Create(name, 4410, 1, 44100, false);
        audio.FootstepGrass01 = Blank("Footstep Grass 01");
        audio.FootstepGrass02 = Blank("Footstep Grass 02");
        audio.FootstepFloor01 = Blank("Footstep Floor 01");
        audio.FootstepFloor02 = Blank("Footstep Floor 02");
        // The chat activator's desktop prefab is the window that ChatWindowPrefab builds.
        var chat = new GameObject("Chat Activator").AddComponent<ValroMex.Scripts.Runtime.ChatActivator>();
        EngineHost.SetField(chat, "chatPrefabDesktop", ChatWindowPrefab());
    }

    /// <summary>The chat window with its tab, messages panel, message and button prefabs.</summary>
    private static ChatUI ChatWindowPrefab()
    {
        // The prefabs are built leaf first (message, tab, button, panel, window) because each one
        // is passed to the next as a field value.
        GameObject line = EngineHost.MarkPrefab(new GameObject("Message"));
        var message = line.AddComponent<ChatMessageUI>();
        EngineHost.SetField(message, "label", line.AddComponent<TextMeshProUGUI>());

        GameObject tabObject = EngineHost.MarkPrefab(new GameObject("Tab"));
        var tab = tabObject.AddComponent<ChatTabUI>();
        // maxHistory is set to 50, the message prefab is the ChatMessageUI built above, and the
        // Unread and Selected markers start active.
        Set(tab, ("maxHistory", 50), ("messageUIPrefab", message), ("notificationObject", Child("Unread", tabObject)),
            ("selectedIndicatorObject", Child("Selected", tabObject)), ("channelNameText", Child("Name", tabObject).AddComponent<TextMeshProUGUI>()));

        GameObject buttonObject = EngineHost.MarkPrefab(new GameObject("Chat Button"));
        var button = buttonObject.AddComponent<Button>();
        Child("Text", buttonObject).AddComponent<TextMeshProUGUI>();

        GameObject panelObject = EngineHost.MarkPrefab(new GameObject("Messages Panel"));
        var panel = panelObject.AddComponent<ChatMessagesPanelUI>();
        // The two angle-bracket names are the backing fields of the TabPanelObject and
        // MessagesScrollViewContainer properties, so these strings have to match them exactly.
        Set(panel, ("<TabPanelObject>k__BackingField", panelObject), ("chatButtonPrefab", button),
            ("<MessagesScrollViewContainer>k__BackingField", Child("Content", panelObject).AddComponent<RectTransform>()));

        GameObject window = EngineHost.MarkPrefab(new GameObject("Chat UI"));
        var chat = window.AddComponent<ChatUI>();
        window.AddComponent<AudioSource>();
        // The Open state is entered by the Go trigger, also lists Go as its exit trigger and loops
        // while open; Closed has no trigger of its own.
        var controller = new RuntimeAnimatorController("Chat", ("Go", AnimatorControllerParameterType.Trigger));
        controller.States.Add(new AnimatorControllerState { name = "Closed" });
        controller.States.Add(new AnimatorControllerState { name = "Open", trigger = "Go", exitTrigger = "Go", loop = true });
        var animator = window.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        var send = Child("Send", window).AddComponent<Button>();
        // The Send button calls chat.Send through this listener and is also stored in the window's
        // sendButton field.
        send.onClick.AddListener(chat.Send);
        Set(chat, ("chatTabUIPrefab", tab), ("chatMessagesPanelUIPrefab", panel), ("chatMessagesContainer", Child("Panels", window).transform),
            ("OpenCloseChat", Child("Open Close", window).AddComponent<Button>()), ("ChatAnimator", animator),
            ("tabsContainer", Child("Tabs", window).AddComponent<RectTransform>()), ("messageText", Child("Input", window).AddComponent<TMP_InputField>()),
            ("sendButton", send));
        // The ChatUI component is returned rather than its GameObject, since that is what fills
        // chatPrefabDesktop.
        return chat;
    }

    /// <summary>
    /// Shorthand for several SetField calls on one target, applied in argument order.
    /// </summary>
    private static void Set(object target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields) EngineHost.SetField(target, field, value);
    }

    private static BundleUpdaterUI BundleUpdaterPrefab()
    {
        GameObject root = EngineHost.MarkPrefab(new GameObject("Bundle Updater"));
        var ui = root.AddComponent<BundleUpdaterUI>();
        // The size display starts hidden with the size text and the Start button inside it; the
        // progress bar and fail image start hidden too, while the info and progress texts, quit
        // button and gear start active.
        GameObject sizeDisplay = Child("Size Display", root, false);
        EngineHost.SetField(ui, "m_infoToDisplay", Child("Info", root).AddComponent<TextMeshProUGUI>());
        EngineHost.SetField(ui, "m_downloadProgress", Child("Progress", root).AddComponent<TextMeshProUGUI>());
        EngineHost.SetField(ui, "m_downloadSize", Child("Size", sizeDisplay).AddComponent<TextMeshProUGUI>());
        ui.StartButton = Child("Start", sizeDisplay).AddComponent<Button>();
        EngineHost.SetField(ui, "m_quitButton", Child("Quit", root).AddComponent<Button>());
        EngineHost.SetField(ui, "m_gearImage", Child("Gear", root));
        EngineHost.SetField(ui, "m_failImage", Child("Fail", root, false));
        EngineHost.SetField(ui, "m_downloadSizeDisplay", sizeDisplay);
        EngineHost.SetField(ui, "m_downloadProgressBar", Child("Progress Bar", root, false).AddComponent<Slider>());
        return ui;
    }

    /// <summary>
    /// Creates a named child of parent; because SetParent is told not to keep world position, the
    /// child sits at the parent's local origin. It is then set active or inactive, and a null
    /// parent throws on parent.transform.
    /// </summary>
    private static GameObject Child(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Creates a root-level empty object at the given world position and returns its Transform,
    /// which is used as a spawn point.
    /// </summary>
    private static Transform Point(string name, Vector3 at)
    {
        Transform t = new GameObject(name).transform;
        t.position = at;
        return t;
    }

    /// <summary>Missing art: a blank sprite.</summary>
    private static Sprite Placeholder(string name)
    {
        // The sprite uses a 1x1 texture with a full-size rect and its pivot at the bottom-left
        // (Vector2.zero); only its name tells the icons apart.
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }
}
