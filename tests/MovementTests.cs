/*
 * Exercises the player's movement, audio and on-screen controls in the EngineHost test world.
 * StartPlayer builds a Player-tagged root with CharacterController, InputManager,
 * PlayerController, EmotesSelector and an animator whose controller has the movement parameters
 * and one trigger state per emote. BuildAudio adds the AudioManager with its sources and footstep
 * clips. Tests drive input through direct keyboard state changes, pointer events sent to
 * EventTriggers and key presses. They then advance time and assert on animator parameters,
 * transforms, played clips and UI state. Shared static flags are reset in StartPlayer so one
 * test's state does not carry into the next.
 */
using DaltaNia.Scripts;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using ValroMex.Scripts.Runtime;
using Xunit;
using Zenroro.Emotes;
using Zenroro.ReadyPlayerMe;
using Zenroro.UI;

public class MovementTests
{
    /// <summary>
    /// Each emote name is used both as an animator trigger and as a state name, and the order
    /// matches the EmoteScale button fields wired in the emote test.
    /// </summary>
    private static readonly string[] s_emotes = { "Wave", "Dance1", "Dance2", "Jump", "Clap" };

    /// <summary>The player as AvatarLoader leaves it once the avatar is loaded, on a ground, with the scene's EventSystem.</summary>
    private static PlayerController StartPlayer()
    {
        // These statics are shared across tests and are reset here so movement starts from default
        // settings.
        ChatActivator.isCheating = false;
        StaticSchoolData.modulo_comunicazione_multipla = false;
        // These parameter names must match the ones the player and emote code set and that the
        // tests read back.
        var controller = new RuntimeAnimatorController("Boy", ("Speed", AnimatorControllerParameterType.Float), ("RotSpeed", AnimatorControllerParameterType.Float),
            ("IsWalking", AnimatorControllerParameterType.Bool), ("IsRotating", AnimatorControllerParameterType.Bool), ("StopEmote", AnimatorControllerParameterType.Trigger));
        var walk = new AnimationClip { name = "Walk", length = 1f };
        controller.Clips.Add(walk);
        controller.States.Add(new AnimatorControllerState { name = "Idle", loop = true });
        // Walk plays while IsWalking is true and loops a 1-second clip; the footstep test expects
        // two steps in one second of walking.
        controller.States.Add(new AnimatorControllerState { name = "Walk", whileTrue = "IsWalking", loop = true, clip = walk });
        foreach (string emote in s_emotes)
        {
            controller.Parameters.Add(new AnimatorControllerParameter { name = emote, type = AnimatorControllerParameterType.Trigger });
            // Each emote state is tagged Emote, entered by its own trigger, left by StopEmote or
            // after 2 s; the emote test waits 2.1 s for that end.
            controller.States.Add(new AnimatorControllerState { name = emote, tag = "Emote", trigger = emote, exitTrigger = "StopEmote", length = 2f });
        }
        PlayerController player = null;
        EngineHost.Build(() =>
        {
            TestWorld.Add<EventSystem>("EventSystem");
            var ground = TestWorld.Add<BoxCollider>("Ground");
            // A 1000×1×1000 box centred at y = -0.5 puts the ground's top face at y = 0, below the
            // player's start at y = 2.
            ground.size = new Vector3(1000, 1, 1000);
            ground.transform.position = new Vector3(0, -0.5f, 0);
            var loader = TestWorld.Add<AvatarLoader>("AvatarLoader");
            // With the loader disabled and isAvatarLoaded set, the player code sees the avatar as
            // already loaded.
            loader.enabled = false;
            loader.isAvatarLoaded = true;
            var root = new GameObject("FPS_Parent") { tag = "Player" };
            root.transform.position = new Vector3(0, 2, 0);
            root.AddComponent<CharacterController>();
            root.AddComponent<InputManager>();
            player = root.AddComponent<PlayerController>();
            // Speed reports this 0.6 while walking, and sprinting doubles it to 1.2.
            player.PlayerSpeed = 0.6f;
            root.AddComponent<EmotesSelector>();
            // The child avatar's animator is disabled; the root's animator carries the controller
            // whose parameters the tests read.
            TestWorld.Add<Animator>("Avatar", root.transform).enabled = false;
            root.AddComponent<Animator>().runtimeAnimatorController = controller;
        });
        return player;
    }

    private static AudioManager BuildAudio()
    {
        AudioManager audio = null;
        EngineHost.Build(() =>
        {
            audio = TestWorld.Add<AudioManager>("AudioManager");
            EngineHost.SetField(audio, "m_mixer", new AudioMixer());
            // UI and Steps are one-shot sources; SFX, Wind and Interiors loop.
            AudioSource Source(string name, bool loop)
            {
                var source = TestWorld.Add<AudioSource>(name, audio.transform);
                source.clip = AudioClip.Create(name, 44100, 1, 44100, false);
                source.loop = loop;
                return source;
            }
            audio.UISource = Source("UI", false);
            audio.StepsSource = Source("Steps", false);
            // The steps source starts with no clip because a clip is chosen per step, and its
            // disabled reverb filter is what the gym volume switches on.
            audio.StepsSource.clip = null;
            audio.StepsSource.gameObject.AddComponent<AudioReverbFilter>().enabled = false;
            audio.SFXSource = Source("SFX", true);
            audio.WindSource = Source("Wind", true);
            audio.InteriorsSource = Source("Interiors", true);
            // Four 0.1-second clips (4410 samples at 44100 Hz): two for grass and two for floor,
            // alternated from step to step.
            audio.FootstepGrass01 = AudioClip.Create("grass1", 4410, 1, 44100, false);
            audio.FootstepGrass02 = AudioClip.Create("grass2", 4410, 1, 44100, false);
            audio.FootstepFloor01 = AudioClip.Create("floor1", 4410, 1, 44100, false);
            audio.FootstepFloor02 = AudioClip.Create("floor2", 4410, 1, 44100, false);
        });
        // SFX and wind are started as outdoor ambience, so the volume test can see them stop
        // indoors.
        audio.SFXSource.Play();
        audio.WindSource.Play();
        return audio;
    }

    /// <summary>
    /// Sets a keyboard control's state directly: 1 presses the key and 0 releases it.
    /// </summary>
    private static void Key(string key, float value) => InputState.Change("<Keyboard>/" + key, value);

    [Fact]
    public void ForwardTurnAndSprintDriveTheAnimatorGravityPullsDownAndSelectedUiStops()
    {
        TestWorld.Start(loadLinks: false);
        PlayerController player = StartPlayer();
        Animator anim = player.GetComponent<Animator>();
        // A second InputManager in the scene must be tolerated without exceptions.
        EngineHost.Build(() => TestWorld.Add<InputManager>("Second InputManager"));
        Assert.Empty(EngineHost.Exceptions);
        Key("w", 1f);
        EngineHost.RunFor(1f);
        // One second of W sets Speed to PlayerSpeed, 0.6, with walking on and rotating off, while
        // gravity brings the player from y = 2 down to between 1 and 1.1.
        Assert.Equal(0.6f, anim.GetFloat("Speed"), 3);
        Assert.True(anim.GetBool("IsWalking"));
        Assert.False(anim.GetBool("IsRotating"));
        Assert.InRange(player.transform.position.y, 1f, 1.1f);

        // Shift doubles Speed to 1.2, and D sets RotSpeed to -1 and turns the player about 90° in
        // one second; holding A for another second turns it back to near 0°.
        Key("leftShift", 1f);
        Key("d", 1f);
        EngineHost.RunFor(1f);
        Assert.Equal(1.2f, anim.GetFloat("Speed"), 3);
        Assert.Equal(-1f, anim.GetFloat("RotSpeed"), 3);
        Assert.True(anim.GetBool("IsRotating"));
        Assert.InRange(player.transform.eulerAngles.y, 89f, 91f);
        Key("d", 0f);
        Key("a", 1f);
        EngineHost.RunFor(1f);
        Assert.InRange(Mathf.DeltaAngle(0f, player.transform.eulerAngles.y), -1f, 1f);

        // Root motion of 0.01 along Z per frame over 10 frames moves the player to z = 0.1.
        anim.deltaPosition = new Vector3(0, 0, 0.01f);
        EngineHost.RunFrames(10);
        Assert.Equal(0.1f, player.transform.position.z, 3);
        anim.deltaPosition = Vector3.zero;

        // Once a UI object is selected, as when typing in chat, Speed returns to 0 and both
        // movement flags clear.
        EventSystem.current.SetSelectedGameObject(new GameObject("Chat Input"));
        EngineHost.RunFor(0.5f);
        Assert.Equal(0f, anim.GetFloat("Speed"), 3);
        Assert.False(anim.GetBool("IsWalking") || anim.GetBool("IsRotating"));
    }

    [Fact]
    public void FootstepsFollowTheGroundAndVolumesSwitchAmbience()
    {
        TestWorld.Start(loadLinks: false);
        AudioManager audio = BuildAudio();
        PlayerController player = StartPlayer();
        EngineHost.Build(() =>
        {
            // The three trigger volumes share tag, size and height and differ only by name and X
            // position, so each different outcome below comes from the name; x = 0 and x = -20 lie
            // outside them all.
            foreach (var (name, x) in new[] { ("Interior Hall", 10f), ("Floor Corridor", 20f), ("GymTrigger", 30f) })
            {
                var volume = TestWorld.Add<BoxCollider>(name);
                volume.isTrigger = true;
                volume.tag = "AudioTrigger";
                volume.size = new Vector3(4, 10, 4);
                volume.transform.position = new Vector3(x, 5, 0);
            }
        });
        player.CreateEvent();
        // Moves the player to x at its current height, clears the record of played step clips and
        // walks for one second.
        void WalkAt(float x)
        {
            player.transform.position = new Vector3(x, player.transform.position.y, 0);
            audio.StepsSource.PlayedClips.Clear();
            EngineHost.RunFor(1f);
        }
        Key("w", 1f);
        WalkAt(0);
        // Outdoors, one second gives two steps alternating between the two grass clips.
        Assert.Equal(new[] { audio.FootstepGrass01, audio.FootstepGrass02 }, audio.StepsSource.PlayedClips);

        // In the interior hall steps use floor clips, and the ambience switches from SFX and wind
        // to interiors.
        WalkAt(10);
        Assert.Contains(audio.FootstepFloor01, audio.StepsSource.PlayedClips);
        Assert.DoesNotContain(audio.FootstepGrass01, audio.StepsSource.PlayedClips);
        Assert.True(audio.InteriorsSource.isPlaying);
        Assert.False(audio.SFXSource.isPlaying || audio.WindSource.isPlaying);

        // The floor corridor uses floor steps yet keeps the outdoor ambience.
        WalkAt(20);
        Assert.Contains(audio.FootstepFloor01, audio.StepsSource.PlayedClips);
        Assert.True(audio.SFXSource.isPlaying && audio.WindSource.isPlaying);
        Assert.False(audio.InteriorsSource.isPlaying);

        AudioReverbFilter reverb = audio.StepsSource.GetComponent<AudioReverbFilter>();
        // The gym volume enables reverb on the steps; back outside, the reverb goes off and grass
        // steps return.
        WalkAt(30);
        Assert.True(reverb.enabled);
        WalkAt(-20);
        Assert.False(reverb.enabled);
        Assert.Contains(audio.FootstepGrass01, audio.StepsSource.PlayedClips);
    }

    /// <summary>
    /// Builds a stick with knob and pivot images; the knob starts at anchored (150, 150), where the
    /// release checks expect it to return, and controlPath, when given, goes into m_ControlPath.
    /// </summary>
    private static T Stick<T>(out RectTransform knob, out GameObject pivot, string controlPath = null) where T : MonoBehaviour
    {
        T stick = null;
        RectTransform k = null;
        GameObject p = null;
        EngineHost.Build(() =>
        {
            var area = new GameObject("Joystick", typeof(RectTransform));
            Image knobImage = TestWorld.Add<Image>("Knob", area.transform), pivotImage = TestWorld.Add<Image>("Pivot", area.transform);
            k = (RectTransform)knobImage.transform;
            k.anchoredPosition = new Vector2(150, 150);
            p = pivotImage.gameObject;
            stick = area.AddComponent<T>();
            EngineHost.SetField(stick, "m_joystick", knobImage);
            EngineHost.SetField(stick, "m_joystickPivot", pivotImage);
            EngineHost.SetField(stick, "m_activeColor", Color.red);
            if (controlPath != null) EngineHost.SetField(stick, "m_ControlPath", controlPath);
        });
        knob = k;
        pivot = p;
        return stick;
    }

    private static void Touch(EventTrigger trigger, float x, float y, EventTriggerType what)
    {
        // Calls the trigger's handlers directly with a pointer at the given screen position, so no
        // raycast decides the target.
        var data = new PointerEventData(EventSystem.current) { position = new Vector2(x, y) };
        if (what == EventTriggerType.PointerDown) trigger.OnPointerDown(data);
        else if (what == EventTriggerType.Drag) trigger.OnDrag(data);
        else trigger.OnPointerUp(data);
    }

    [Fact]
    public void ScreenStickMovesThePlayerAsAStickWould()
    {
        TestWorld.Start(loadLinks: false);
        Touchscreen.current = new Touchscreen();
        InputManager input = StartPlayer().GetComponent<InputManager>();
        JoyScreenUI stick = Stick<JoyScreenUI>(out RectTransform knob, out GameObject pivot, "<Gamepad>/leftStick");
        var trigger = stick.GetComponent<EventTrigger>();

        // Pressing shows the pivot and moves the knob under the finger.
        Touch(trigger, 200, 300, EventTriggerType.PointerDown);
        Assert.True(pivot.activeSelf);
        Assert.Equal(new Vector3(200, 300, 0), knob.position);
        // A 3-pixel drag yields no rotation.
        Touch(trigger, 203, 300, EventTriggerType.Drag);
        Assert.Equal(0f, input.GetFixedRotation());
        // A drag of (300, 400), length 500, clamps the knob to 100 units from the press along the
        // same direction, (260, 380); rotation reports the negated X, -0.6, and movement the Y,
        // 0.8.
        Touch(trigger, 200 + 300, 300 + 400, EventTriggerType.Drag);
        Assert.Equal(new Vector3(260, 380, 0), knob.position);
        Assert.Equal(-0.6f, input.GetFixedRotation(), 4);
        Assert.Equal(0.8f, input.GetFixedMovement(), 4);
        EngineHost.RunFor(0.5f);
        Assert.True(input.GetComponent<Animator>().GetBool("IsWalking"));

        // Release hides the pivot, returns the knob to (150, 150) and zeroes the movement and the
        // stick value.
        Touch(trigger, 260, 380, EventTriggerType.PointerUp);
        Assert.False(pivot.activeSelf);
        Assert.Equal(new Vector2(150, 150), knob.anchoredPosition);
        Assert.Equal(0f, input.GetFixedMovement());
        Assert.Equal(Vector2.zero, stick.Value);
    }

    [Fact]
    public void JoystickReportsTheSameValuesAndMoveJoystickSitsUnderTheTouch()
    {
        TestWorld.Start(loadLinks: false);
        Touchscreen.current = new Touchscreen();
        JoystickUI stick = Stick<JoystickUI>(out RectTransform knob, out _);
        var values = new System.Collections.Generic.List<Vector2>();
        stick.OnValueChanged += values.Add;
        var trigger = stick.GetComponent<EventTrigger>();
        Touch(trigger, 100, 100, EventTriggerType.PointerDown);
        Touch(trigger, 102, 102, EventTriggerType.Drag);
        Touch(trigger, 100, 150, EventTriggerType.Drag);
        Touch(trigger, 100, 400, EventTriggerType.Drag);
        Touch(trigger, 100, 400, EventTriggerType.PointerUp);
        // Pointer down reports zero, the 2-pixel drag stays at zero, 50 units up is half of a
        // 100-unit radius, 300 units clamps to 1, and release goes back to zero.
        Assert.Equal(new[] { Vector2.zero, Vector2.zero, new Vector2(0, 0.5f), new Vector2(0, 1f), Vector2.zero }, values);
        Assert.Equal(new Vector2(150, 150), knob.anchoredPosition);

        OnScreenMoveJoystick mover = null;
        EngineHost.Build(() =>
        {
            mover = new GameObject("Move Joystick", typeof(RectTransform)).AddComponent<OnScreenMoveJoystick>();
            ((RectTransform)mover.transform).sizeDelta = new Vector2(200, 200);
            TestWorld.Add<Image>("Stick", mover.transform);
        });
        // GetMousePos moves the joystick's anchored position to the touch position while a
        // touchscreen exists, and to the mouse position once it is null.
        EngineHost.RunFrames(1);
        Touchscreen.current.position.SetValue(new Vector2(300, 120));
        mover.GetMousePos();
        Assert.Equal(new Vector2(300, 120), ((RectTransform)mover.transform).anchoredPosition);
        Touchscreen.current = null;
        ((RectTransform)mover.transform).anchoredPosition = Vector2.zero;
        Mouse.current.position.SetValue(new Vector2(200, 60));
        mover.GetMousePos();
        Assert.Equal(new Vector2(200, 60), ((RectTransform)mover.transform).anchoredPosition);
    }

    [Fact]
    public void SticksFollowTheirOwnPointerWithOrWithoutATouchscreen()
    {
        TestWorld.Start(loadLinks: false);
        foreach (bool touch in new[] { false, true })
        {
            // Without a touchscreen a mouse presses; with one, a first finger rests elsewhere.
            Touchscreen.current = touch ? new Touchscreen() : null;
            Touchscreen.current?.position.SetValue(new Vector2(900, 50));
            var screen = Stick<JoyScreenUI>(out _, out _);
            var stick = Stick<JoystickUI>(out _, out _);
            foreach (var trigger in new[] { screen.GetComponent<EventTrigger>(), stick.GetComponent<EventTrigger>() })
            {
                Touch(trigger, 100, 100, EventTriggerType.PointerDown);
                Touch(trigger, 100, 150, EventTriggerType.Drag);
            }
            // Both stick types use the event's own pointer position, so a finger resting at (900,
            // 50) has no effect and a 50-unit drag gives (0, 0.5) either way.
            Assert.Equal(new Vector2(0, 0.5f), screen.Value);
            Assert.Equal(new Vector2(0, 0.5f), stick.Value);
        }
    }

    [Fact]
    public void ReleasingTheButtonInputClicksTheButton()
    {
        TestWorld.Start(loadLinks: false);
        var action = new InputAction("Emotes", InputActionType.Button, "<Keyboard>/e");
        Button button = null;
        EngineHost.Build(() =>
        {
            var ui = TestWorld.Add<OnScreenButtonUI>("Emotes Button");
            button = ui.GetComponent<Button>();
            EngineHost.SetField(ui, "button", button);
            EngineHost.SetField(ui, "input", InputActionReference.Create(action));
        });
        int clicks = 0;
        button.onClick.AddListener(() => clicks++);
        // Pressing E does not click; the click fires only on release.
        Key("e", 1f);
        Assert.Equal(0, clicks);
        Key("e", 0f);
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void EmoteLocksButtonsAndControllerUntilItEndsOrMoveInputStopsIt()
    {
        TestWorld.Start(loadLinks: false);
        AudioManager audio = BuildAudio();
        PlayerController player = StartPlayer();
        Animator anim = player.GetComponent<Animator>();
        var buttons = new Button[s_emotes.Length];
        Button menu = null;
        var danceClip = AudioClip.Create("dance", 44100, 1, 44100, false);
        EngineHost.Build(() =>
        {
            // EmoteScale animates the menu's sizeDelta between the closed size (80, 80) and the
            // open size (400, 80).
            var scale = new GameObject("Emotes", typeof(RectTransform)).AddComponent<EmoteScale>();
            menu = scale.gameObject.AddComponent<Button>();
            EngineHost.SetField(scale, "rectTransform", scale.transform);
            EngineHost.SetField(scale, "openPosition", new Vector2(400, 80));
            EngineHost.SetField(scale, "closePosition", new Vector2(80, 80));
            EngineHost.SetField(scale, "dance1Clip", danceClip);
            string[] fields = { "waveButton", "dance1Button", "dance2Button", "jumpButton", "clapButton" };
            // Buttons are wired in s_emotes order, so buttons[0] is Wave and buttons[1] is Dance1.
            for (int i = 0; i < fields.Length; i++) EngineHost.SetField(scale, fields[i], buttons[i] = TestWorld.Add<Button>(s_emotes[i], scale.transform));
        });
        var rect = (RectTransform)menu.transform;
        // After one frame to initialise, a click opens the menu: at 0.24 s its width is between
        // 150 and 330, and by 0.54 s it is fully open.
        EngineHost.RunFrames(1);
        TestWorld.Click(menu);
        EngineHost.RunFor(0.24f);
        Assert.InRange(rect.sizeDelta.x, 150f, 330f);
        EngineHost.RunFor(0.3f);
        Assert.Equal(new Vector2(400, 80), rect.sizeDelta);

        // Dance1 locks every emote button, enters the Dance1 state, disables PlayerController and
        // plays dance1Clip on the UI source; once the 2-second state ends, all of this is undone.
        TestWorld.Click(buttons[1]);
        Assert.All(buttons, b => Assert.False(b.interactable));
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Dance1"));
        Assert.False(player.enabled);
        Assert.Contains(danceClip, audio.UISource.PlayedClips);
        EngineHost.RunFor(2.1f);
        Assert.True(player.enabled);
        Assert.All(buttons, b => Assert.True(b.interactable));

        // Wave is cut short by move input: within two frames of pressing W the animator leaves the
        // Emote-tagged state, and the controller and buttons come back.
        TestWorld.Click(buttons[0]);
        EngineHost.RunFor(0.6f);
        Assert.False(player.enabled);
        Key("w", 1f);
        EngineHost.RunFrames(2);
        Assert.False(anim.GetCurrentAnimatorStateInfo(0).IsTag("Emote"));
        Assert.True(player.enabled);
        Assert.All(buttons, b => Assert.True(b.interactable));

        // A second menu click closes it back to (80, 80).
        TestWorld.Click(menu);
        EngineHost.RunFor(0.52f);
        Assert.Equal(new Vector2(80, 80), rect.sizeDelta);
    }

    /// <summary>
    /// Presses each character for one frame, then releases it.
    /// </summary>
    private static void Type(string keys)
    {
        foreach (char c in keys)
        {
            Input.Press(c.ToString());
            EngineHost.RunFrame();
            Input.Release(c.ToString());
        }
    }

    [Fact]
    public void CheatCodeUnlocksFourTimesSpeedWithRunningSoundWhileSpaceIsHeld()
    {
        TestWorld.Start(loadLinks: false);
        StartPlayer();
        AudioSource running = null;
        EngineHost.Build(() =>
        {
            TestWorld.Add<ChatActivator>("ChatActivator");
            running = TestWorld.Add<AudioSource>("RunningAudio");
            running.clip = AudioClip.Create("run", 44100, 1, 44100, false);
            running.loop = true;
        });
        Key("w", 1f);
        // A near-miss sequence leaves the time scale at 1 even while Space is held.
        Type("skquola6x9");
        Input.Press(KeyCode.Space);
        EngineHost.RunFrames(2);
        Assert.Equal(1f, Time.timeScale);
        Input.Release(KeyCode.Space);

        // After the right sequence, holding Space while moving sets the time scale to 4 and plays
        // the running loop; releasing W stops the sound, and releasing Space restores 1.
        Type("skquola69");
        Input.Press(KeyCode.Space);
        EngineHost.RunFrames(2);
        Assert.Equal(4f, Time.timeScale);
        Assert.True(running.isPlaying);
        Key("w", 0f);
        EngineHost.RunFrames(1);
        Assert.False(running.isPlaying);
        Input.Release(KeyCode.Space);
        EngineHost.RunFrames(2);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(running.isPlaying);
    }

    [Fact]
    public void NetworkedPlayerStepsAlternateAndASecondPlayerAddsNoEvents()
    {
        TestWorld.Start(loadLinks: false);
        AudioManager audio = BuildAudio();
        var walk = new AnimationClip { name = "Walk" };
        var controller = new RuntimeAnimatorController("Boy");
        controller.Clips.Add(walk);
        PlayerControllerMultiplayer player = null;
        // Two networked players share one controller and walk clip, and setting up the second must
        // not add step events again, so the clip keeps two.
        for (int i = 0; i < 2; i++)
        {
            EngineHost.Build(() => player = TestWorld.Add<PlayerControllerMultiplayer>("Player"));
            player.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
            player.SetupPlayer(null);
        }
        // Two steps alternate between the two grass clips.
        player.PlaySound();
        player.PlaySound();
        Assert.Equal(new[] { audio.FootstepGrass01, audio.FootstepGrass02 }, audio.StepsSource.PlayedClips);
        Assert.Equal(2, walk.events.Length);
    }

    [Fact]
    public void LayoutHelpersFollowTheirTargetEachFrame()
    {
        TestWorld.Start(loadLinks: false);
        RectTransform target = null, copy = null, bottom = null;
        LayoutElement element = null;
        EngineHost.Build(() =>
        {
            // A 1080×1920 canvas and a 500×300 header are the inputs to the three layout helpers.
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1080, 1920);
            target = (RectTransform)new GameObject("Header", typeof(RectTransform)).transform;
            target.sizeDelta = new Vector2(500, 300);
            var size = new GameObject("Copy", typeof(RectTransform)).AddComponent<CopySizeLayout>();
            copy = (RectTransform)size.transform;
            EngineHost.SetField(size, "targetToCopy", target);
            EngineHost.SetField(size, "margin", new RectOffset(10, 10, 20, 20));
            EngineHost.SetField(size, "_rectTransform", copy);
            var stretch = new GameObject("Body", typeof(RectTransform)).AddComponent<BottomStratchLayout>();
            bottom = (RectTransform)stretch.transform;
            EngineHost.SetField(stretch, "targetToCopy", target);
            EngineHost.SetField(stretch, "_rectTransform", bottom);
            EngineHost.SetField(stretch, "_canvas", canvas);
            var height = new GameObject("Spacer", typeof(RectTransform)).AddComponent<CopyHeightLayout>();
            element = height.GetComponent<LayoutElement>();
            EngineHost.SetField(height, "targetToCopy", target);
            EngineHost.SetField(height, "_layoutElement", element);
            EngineHost.SetField(height, "_padding", 10);
        });
        // After one frame the copy is 300 + 20 + 20 = 340 high while its width keeps the
        // RectTransform default of 100, the body is 1920 - 300 = 1620 high, and the spacer prefers
        // 300 + 10 = 310.
        EngineHost.RunFrames(1);
        Assert.Equal(new Vector2(100, 340), copy.sizeDelta);
        Assert.Equal(1620f, bottom.sizeDelta.y);
        Assert.Equal(310f, element.preferredHeight);
        // Growing the header to 400 high updates each helper on the next frame: 440, 1520 and 410.
        target.sizeDelta = new Vector2(500, 400);
        EngineHost.RunFrames(1);
        Assert.Equal(440f, copy.sizeDelta.y);
        Assert.Equal(1520f, bottom.sizeDelta.y);
        Assert.Equal(410f, element.preferredHeight);
    }

    [Fact]
    public void PlayerTaggedObjectIsMarkedProfessorAtStart()
    {
        TestWorld.Start(loadLinks: false);
        PlayerController player = StartPlayer();
        // Two frames after the Initializer is added, the Player component on the Player-tagged
        // root reports isProfessor.
        EngineHost.Build(() => TestWorld.Add<Initializer>("Initializer"));
        EngineHost.RunFrames(2);
        Assert.True(player.GetComponent<Player>().isProfessor);
    }
}
