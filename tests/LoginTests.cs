/*
 * These tests drive the school game's login flow inside an engine host. Each test resets shared
 * static state, builds scene objects by hand or registers scene builders, simulates input and
 * clicks, and advances frames until a condition holds. It then checks static school and user data,
 * PlayerPrefs, the set of loaded scenes and the events raised. The helpers run in order: Fresh,
 * then Build (directly, or through BuildStartup), then at least one frame so startup code runs
 * before LogIn. All of this state is static, so every test begins with Fresh or TestWorld.Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Zenroro.Orientamento;
using Zenroro.ReadyPlayerMe;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.SchoolMetaverse.StrutturaBase.Loading;
using Zenroro.SchoolMetaverse.StrutturaBase.Login;
using Zenroro.UI;
using Object = UnityEngine.Object;

public class LoginTests
{
    /// <summary>Fresh world; the game's static login state back to a first start.</summary>
    private static void Fresh()
    {
        // Static login state survives between tests, so the world is restarted and SchoolEvents
        // subscribers are cleared before the reflection reset below.
        TestWorld.Start();
        TestWorld.ClearSchoolEvents();
        // Reflection resets every public field of both data classes, so a newly added field is
        // covered without editing this helper. Value types get their default through
        // Activator.CreateInstance (0, false) and reference types get null.
        foreach (FieldInfo f in typeof(StaticSchoolData).GetFields().Concat(typeof(StaticUserData).GetFields()))
            f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        SchoolListData.LoadedSchool = null;
        // Clears the multiplayer flag so a value left by an earlier test cannot carry into the
        // next one.
        StaticheFusion.isMultiplayerActive = false;
    }

    /// <summary>The MainMenu scene's login form, with the "Image - Connecting" object SchoolEvents hides.</summary>
    private static LoginMaster LoginForm()
    {
        var login = TestWorld.Add<LoginMaster>("Login");
        Transform t = login.transform;
        login.username = TestWorld.Add<TMP_InputField>("Username", t);
        login.password = TestWorld.Add<TMP_InputField>("Password", t);
        login.password.contentType = TMP_InputField.ContentType.Password;
        login._wrongCredentials = TestWorld.Add<Animator>("Wrong Credentials", t);
        // The warning animator gets a looping Idle state and a 2-second FadeOutText state. The
        // tests read the current state name to tell whether the warning was played.
        var controller = new RuntimeAnimatorController("Wrong Credentials");
        controller.States.Add(new AnimatorControllerState { name = "Idle", loop = true });
        controller.States.Add(new AnimatorControllerState { name = "FadeOutText", length = 2f });
        login._wrongCredentials.runtimeAnimatorController = controller;
        // These serialized fields are private, so they are set through reflection inside the build
        // callback, before the first frame runs the component's startup.
        EngineHost.SetField(login, "_showPassword", TestWorld.Add<Toggle>("Show Password", t));
        EngineHost.SetField(login, "_loginButton", TestWorld.Add<Button>("Login Button", t));
        EngineHost.SetField(login, "_quitButton", TestWorld.Add<Button>("Quit Button", t));
        var logging = new GameObject("Logging");
        logging.transform.SetParent(t);
        // The logging indicator starts hidden. The tests expect it to show while a request is
        // pending and to hide once an answer arrives.
        logging.SetActive(false);
        EngineHost.SetField(login, "_logging", logging);
        // This object has no parent and no reference is kept. The successful-login test finds it
        // by name and expects it to be gone afterwards.
        new GameObject("Image - Connecting");
        return login;
    }

    /// <summary>What the Startup scene holds for the scene flow; gives the base loading overlay.</summary>
    private static GameObject StartupObjects()
    {
        var canvas = TestWorld.Add<LoadingCanvasUI>("Loading Canvas");
        var overlay = new GameObject("Base Loading");
        overlay.transform.SetParent(canvas.transform);
        // The overlay is returned so tests can watch it turn on during a scene load and off when
        // the load finishes.
        EngineHost.SetField(canvas, "m_baseLoading", overlay);
        TestWorld.Add<SceneLoader>("Scene Loader");
        return overlay;
    }

    /// <summary>
    /// The optional callback adds more objects to the same startup build. MainMenu is registered
    /// with LoginForm as its builder, so the login form appears whenever the flow loads that scene.
    /// One frame is run so startup components initialise before the caller acts.
    /// </summary>
    private static GameObject BuildStartup(Action more = null)
    {
        GameObject overlay = null;
        EngineHost.Build(() => { overlay = StartupObjects(); more?.Invoke(); });
        EngineHost.RegisterScene("MainMenu", _ => LoginForm());
        EngineHost.RunFrames(1);
        return overlay;
    }

    private static void LogIn(LoginMaster login, string user, string password)
    {
        login.username.text = user;
        login.password.text = password;
        // The request is asynchronous, so callers follow this click with RunUntil instead of
        // asserting right away.
        TestWorld.Click((Button)EngineHost.GetField(login, "_loginButton"));
    }

    /// <summary>
    /// Names are sorted before joining, so loading MainMenu after Test or before it gives the same
    /// string, "MainMenu,Test".
    /// </summary>
    private static string Scenes() =>
        string.Join(",", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name).OrderBy(n => n));

    [Fact]
    public void RightCredentialsFillTheSchoolAndUserAndRaiseTheLogin()
    {
        Fresh();
        LoginMaster login = null;
        EngineHost.Build(() => login = LoginForm());
        var raised = new List<bool>();
        // raised.Add is the handler, so every bool the event carries is recorded. The assertion
        // below expects exactly one true.
        SchoolEvents.OnLogin += raised.Add;
        EngineHost.RunFrames(1);
        LogIn(login, "mario.rossi", "galileo123");
        // Checked straight after the click, before any frame runs, so the indicator must turn on
        // synchronously.
        Assert.True(((GameObject)EngineHost.GetField(login, "_logging")).activeSelf);
        Assert.True(EngineHost.RunUntil(() => raised.Count > 0));

        Assert.Equal(new[] { true }, raised);
        Assert.Equal("ZNK3NV", StaticSchoolData.id_scuola);
        Assert.Equal("Liceo Galileo Galilei", StaticSchoolData.name_scuola);
        Assert.Equal("https://www.example.org/galilei/sportello", StaticSchoolData.link_sportello);
        Assert.True(StaticSchoolData.modulo_segreteria && StaticSchoolData.modulo_comunicazione_multipla);
        Assert.Equal(new Dictionary<int, string> { [1] = "aula", [2] = "aula", [3] = "laboratorio" }, StaticSchoolData.aule);
        Assert.Equal("mario.rossi", StaticUserData.username);
        Assert.Equal("64f1a2b3c4d5e6f708192a3b", StaticUserData.avatar);
        Assert.Equal("mario.rossi", PlayerPrefs.GetString("Username"));
        // Only the username is remembered; the stored password stays empty.
        Assert.Equal("", PlayerPrefs.GetString("Password"));
        Assert.False(((GameObject)EngineHost.GetField(login, "_logging")).activeSelf);
        Assert.Null(GameObject.Find("Image - Connecting"));
        Assert.True(SchoolEvents.IsLoggedIn);
    }

    [Fact]
    public void WrongCredentialsFadeTheWarningInAndGiveTheButtonBack()
    {
        Fresh();
        LoginMaster login = null;
        EngineHost.Build(() => login = LoginForm());
        int raised = 0;
        SchoolEvents.OnLogin += _ => raised++;
        EngineHost.RunFrames(1);
        var button = (Button)EngineHost.GetField(login, "_loginButton");
        LogIn(login, "mario.rossi", "volta456");
        // The click disables the button at once, and it is only enabled again once the login has
        // failed.
        Assert.False(button.interactable);
        Assert.True(EngineHost.RunUntil(() => button.interactable));

        Assert.True(login._wrongCredentials.GetCurrentAnimatorStateInfo(0).IsName("FadeOutText"));
        Assert.False(((GameObject)EngineHost.GetField(login, "_logging")).activeSelf);
        // Extra frames make sure a late OnLogin cannot arrive after the failure.
        EngineHost.RunFrames(5);
        Assert.Equal(0, raised);
        Assert.Null(StaticSchoolData.id_scuola);
        Assert.Equal("", PlayerPrefs.GetString("Username"));

        // A failed request gives the form back too.
        ((Dictionary<string, string>)typeof(Zenroro.UrlSystem.Runtime.Utility.Links).GetField("_urls", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))["login"] = TestWorld.Server.BaseUrl + "status/500";
        LogIn(login, "mario.rossi", "galileo123");
        Assert.True(EngineHost.RunUntil(() => button.interactable));
        Assert.False(((GameObject)EngineHost.GetField(login, "_logging")).activeSelf);
    }

    [Fact]
    public void RequestsSendTheAuthorizationAndEscapedValues()
    {
        TestWorld.Start();
        // A raw HttpListener stands on the server's base URL so the test can read the request
        // exactly as sent. GetContext blocks until the request arrives, and the returned task is
        // discarded.
        string url = new SchoolServer.Server().BaseUrl;
        using var listener = new System.Net.HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        _ = Zenroro.SchoolMetaverse.Utility.CreateRequest.Request(url, new Dictionary<string, string> { ["q"] = "a&b=c d" }, "Bearer t");
        var context = listener.GetContext();
        Assert.Equal("Bearer t", context.Request.Headers["Authorization"]);
        // The value contains &, = and a space. It only comes back whole as q if the request
        // escaped it, while the Authorization value must pass through unchanged.
        Assert.Equal("a&b=c d", context.Request.QueryString["q"]);
        // Closing the response lets the pending request finish.
        context.Response.Close();
    }

    [Fact]
    public void RememberedUsernameFillsTheFormAndTheToggleShowsThePassword()
    {
        Fresh();
        PlayerPrefs.SetString("Username", "anna.bianchi");
        // A stored password is set so the test can show that the form ignores it and clears it
        // from PlayerPrefs.
        PlayerPrefs.SetString("Password", "volta456");
        LoginMaster login = null;
        EngineHost.Build(() => login = LoginForm());
        EngineHost.RunFrames(1);
        Assert.Equal("anna.bianchi", login.username.text);
        Assert.Equal("", login.password.text);
        Assert.Equal("", PlayerPrefs.GetString("Password"));

        var show = (Toggle)EngineHost.GetField(login, "_showPassword");
        // Each click flips the password field between plain and masked content.
        TestWorld.Click(show);
        Assert.Equal(TMP_InputField.ContentType.Standard, login.password.contentType);
        TestWorld.Click(show);
        Assert.Equal(TMP_InputField.ContentType.Password, login.password.contentType);
    }

    [Fact]
    public void BundlesOpenTheMenuAndALoginWithTheAvatarConfirmedLoadsTheSchool()
    {
        Fresh();
        GameObject overlay = BuildStartup();
        int schoolLoaded = 0;
        SchoolEvents.OnSchoolLoaded += () => schoolLoaded++;
        // BundleLoaded starts the scene flow to MainMenu, and the overlay hides once the menu is
        // ready.
        SchoolEvents.BundleLoaded();
        Assert.True(EngineHost.RunUntil(() => !overlay.activeSelf));
        Assert.Equal("MainMenu,Test", Scenes());

        LogIn(Object.FindObjectOfType<LoginMaster>(), "anna.bianchi", "volta456");
        // A successful login alone must not load the school. The frames below confirm that nothing
        // is raised until the avatar is confirmed.
        Assert.True(EngineHost.RunUntil(() => SchoolEvents.IsLoggedIn));
        EngineHost.RunFrames(5);
        Assert.Equal(0, schoolLoaded);
        SchoolEvents.AvatarConfirmed();
        // The overlay turns on in the same call as AvatarConfirmed, before any frame runs.
        Assert.True(overlay.activeSelf);
        Assert.True(EngineHost.RunUntil(() => schoolLoaded == 1));

        // Loading the school replaces MainMenu with BaseScene and Map01, and BaseScene becomes the
        // active scene.
        Assert.Equal("BaseScene,Map01,Test", Scenes());
        Assert.Equal("BaseScene", SceneManager.GetActiveScene().name);
        Assert.False(overlay.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AGuestGetsTheSchoolWhenItHasSegreteriaElseTheGuidanceAndItsCutscene()
    {
        // Each pass starts from Fresh, so the two guest cases do not share state.
        foreach (bool segreteria in new[] { true, false })
        {
            Fresh();
            BuildStartup();
            int schoolLoaded = 0, bus = 0, cutscene = 0;
            SchoolEvents.OnSchoolLoaded += () => schoolLoaded++;
            SchoolEvents.OnBusArrival += () => bus++;
            SchoolEvents.OnCutsceneEnded += () => cutscene++;
            SchoolEvents.BundleLoaded();
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetSceneByName("MainMenu").isLoaded));

            // What a guidance button does when the guest picks a school.
            SchoolListData.LoadedSchool = new School { Id = "EVT777", Nome = "Scuola Media Marconi", Segreteria = segreteria };
            // Sending the login message with false, with LoadedSchool already set, takes the guest
            // path. A school with Segreteria loads Map01 and Orientamento; one without loads
            // Guidance.
            SchoolEvents.SendLoginMessage(false);
            SchoolEvents.AvatarConfirmed();
            Assert.True(EngineHost.RunUntil(() => schoolLoaded == 1));
            Assert.Equal(segreteria ? "BaseScene,Map01,Orientamento,Test" : "BaseScene,Guidance,Test", Scenes());
            Assert.Equal("BaseScene", SceneManager.GetActiveScene().name);

            EngineHost.RunFrames(5);
            Assert.Equal(0, bus);
            // The bus arrival and cutscene events wait for AvatarLoaded and fire only on the
            // guidance path. Only in that case is IsSchoolLoaded true at this point.
            SchoolEvents.AvatarLoaded();
            Assert.Equal(segreteria ? 0 : 1, bus);
            Assert.Equal(segreteria ? 0 : 1, cutscene);
            Assert.Equal(!segreteria, SchoolEvents.IsSchoolLoaded);
            Assert.Empty(EngineHost.Exceptions);
        }
    }

    [Fact]
    public void SettingsShowAndStoreTheVolumesAndLogoutGoesBackToStartupAlone()
    {
        Fresh();
        // Volumes are stored before the build, so the settings sliders must read them at startup.
        PlayerPrefs.SetFloat("Music", 0.5f);
        PlayerPrefs.SetFloat("SFX", 0.25f);
        Slider music = null, sfx = null;
        Button logout = null;
        BuildStartup(() =>
        {
            var audio = TestWorld.Add<AudioManager>("Audio Manager");
            EngineHost.SetField(audio, "m_mixer", new AudioMixer());
            var settings = TestWorld.Add<SettingsUI>("Settings");
            EngineHost.SetField(settings, "m_musicSlider", music = TestWorld.Add<Slider>("Music", settings.transform));
            EngineHost.SetField(settings, "m_sfxSlider", sfx = TestWorld.Add<Slider>("SFX", settings.transform));
            EngineHost.SetField(settings, "m_logoutButton", logout = TestWorld.Add<Button>("Logout", settings.transform));
        });
        Assert.Equal(0.5f, music.value, 3);
        Assert.Equal(0.25f, sfx.value, 3);
        // Moving the music slider must write both PlayerPrefs and the audio manager, and leave the
        // SFX value untouched.
        music.value = 0.8f;
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("Music"), 3);
        Assert.Equal(0.8f, AudioManager.Instance.GetVolume("Music"), 3);
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("SFX"), 3);

        // Fakes a fully entered session so that logout has flags and data to clear.
        SchoolEvents.IsLoggedIn = SchoolEvents.IsAvatarConfirmed = SchoolEvents.IsSchoolLoaded = SchoolEvents.AvatarLoadingCompleted = true;
        StaticSchoolData.id_scuola = "VLT042";
        StaticSchoolData.modulo_ingresso = true;
        StaticSchoolData.aule = new Dictionary<int, string> { [1] = "aula" };
        StaticUserData.username = "anna.bianchi";
        GameObject overlay = null;
        // Startup is registered again so that logout's reload builds new startup objects. The
        // overlay captured here belongs to that new build, and RunUntil waits for it to exist.
        EngineHost.RegisterScene("Startup", _ => overlay = StartupObjects());
        TestWorld.Click(logout);
        Assert.True(EngineHost.RunUntil(() => overlay != null));

        // Logout leaves Startup as the only loaded scene.
        Assert.Equal("Startup", Scenes());
        Assert.False(SchoolEvents.IsLoggedIn || SchoolEvents.IsAvatarConfirmed || SchoolEvents.IsSchoolLoaded || SchoolEvents.AvatarLoadingCompleted);
        Assert.True(StaticSchoolData.id_scuola == null && !StaticSchoolData.modulo_ingresso && StaticSchoolData.aule == null);
        Assert.Null(StaticUserData.username);
        // The new overlay is expected to hide within 2.5 seconds of game time.
        EngineHost.RunFor(2.5f);
        Assert.False(overlay.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>The example's scenes from the first one, with a Map01 that holds the terrain's MasterplanSettings.</summary>
    [Fact]
    public void AfterLogoutTheLoginFormComesBackAndASecondLoginLoadsTheSchool()
    {
        Fresh();
        // The private static IsLoaded flag is cleared so that the bundle updater runs again from
        // the start.
        typeof(BundleManager).GetField("IsLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // The global qualifier is needed because this class's own Scenes method hides the type of
        // the same name.
        global::Scenes.Register();
        EngineHost.RegisterScene("Map01", _ =>
        {
            var terrain = TestWorld.Add<Terrain>("Masterplan");
            EngineHost.SetField(terrain.gameObject.AddComponent<MasterplanSettings>(), "terrain", terrain);
        });
        int schoolLoaded = 0;
        SchoolEvents.OnSchoolLoaded += () => schoolLoaded++;
        EngineHost.StartGame("Startup");
        BundleUpdaterUI updater = Object.FindObjectOfType<BundleUpdaterUI>();
        Assert.True(EngineHost.RunUntil(() => updater.StartButton.gameObject.activeInHierarchy));
        TestWorld.Click(updater.StartButton);

        // Logs in, waits until the avatar confirm button is usable and the overlay is hidden,
        // fills the name and confirms. The times argument is the running total of OnSchoolLoaded,
        // so the second entry waits for 2, not 1.
        void EnterSchool(int times)
        {
            Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LoginMaster>() != null));
            LogIn(Object.FindObjectOfType<LoginMaster>(), "anna.bianchi", "volta456");
            var confirm = (Button)EngineHost.GetField(AvatarLoader.Instance, "confirmAvatarButton");
            Assert.True(EngineHost.RunUntil(() => confirm.isActiveAndEnabled && !LoadingCanvasUI.Instance.BaseLoading.activeSelf));
            ((TMP_InputField)EngineHost.GetField(AvatarLoader.Instance, "usernameField")).text = "Anna";
            TestWorld.Click(confirm);
            Assert.True(EngineHost.RunUntil(() => schoolLoaded == times));
        }
        EnterSchool(1);
        Button logout = null;
        // The settings UI is built into the already running game after the first entry, because
        // the flow itself does not create it here.
        EngineHost.Build(() =>
        {
            var settings = TestWorld.Add<SettingsUI>("Settings");
            EngineHost.SetField(settings, "m_musicSlider", TestWorld.Add<Slider>("Music", settings.transform));
            EngineHost.SetField(settings, "m_sfxSlider", TestWorld.Add<Slider>("SFX", settings.transform));
            EngineHost.SetField(settings, "m_logoutButton", logout = TestWorld.Add<Button>("Logout", settings.transform));
        });
        EngineHost.RunFrames(1);
        TestWorld.Click(logout);

        Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LoginMaster>() != null));
        var onLogin = (Delegate)typeof(SchoolEvents).GetField("OnLogin", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // No OnLogin handler may belong to a destroyed object. Unity's overloaded == reports a
        // destroyed Object as equal to null, which is what this check relies on.
        Assert.DoesNotContain(onLogin.GetInvocationList(), h => h.Target is Object o && o == null);
        LoginMaster login = Object.FindObjectOfType<LoginMaster>();
        // A wrong password on the rebuilt form must still show the warning and give the button
        // back, proving the new form is wired to the events.
        LogIn(login, "anna.bianchi", "wrong");
        Assert.True(EngineHost.RunUntil(() => ((Button)EngineHost.GetField(login, "_loginButton")).interactable));
        Assert.True(login._wrongCredentials.GetCurrentAnimatorStateInfo(0).IsName("FadeOutText"));
        EnterSchool(2);
        // In this full flow Startup stays loaded beside BaseScene and Map01.
        Assert.Equal("BaseScene,Map01,Startup", Scenes());
    }

    [Fact]
    public void SchoolNameAndOfficeTriggersFollowTheSchoolsData()
    {
        // Logged in, the name comes from StaticSchoolData and the office trigger follows
        // modulo_segreteria. As a guest, the name comes from LoadedSchool and the trigger stays
        // off.
        foreach (bool loggedIn in new[] { true, false })
        {
            Fresh();
            SchoolEvents.IsLoggedIn = loggedIn;
            StaticSchoolData.name_scuola = loggedIn ? "Liceo Galileo Galilei" : null;
            StaticSchoolData.modulo_segreteria = loggedIn;
            SchoolListData.LoadedSchool = loggedIn ? null : new School { Nome = "Istituto Tecnico Volta" };
            TMP_Text schoolName = null;
            GameObject trigger = null;
            EngineHost.Build(() =>
            {
                schoolName = TestWorld.Add<TextMeshProUGUI>("School Name");
                schoolName.gameObject.AddComponent<SetSchoolName>();
                TestWorld.Add<GestoreSegreteria>("Segreteria").triggerSegreteria.Add(trigger = new GameObject("Trigger"));
            });
            EngineHost.RunFrames(1);
            Assert.Equal(loggedIn ? "Liceo Galileo Galilei" : "Istituto Tecnico Volta", schoolName.text);
            Assert.Equal(loggedIn, trigger.activeSelf);
        }
    }

    [Fact]
    public void TerrainDetailRisesOnLoginAndTheTreeToggleHidesTreesWhileEnabled()
    {
        Fresh();
        Terrain terrain = null;
        GameObject interior = null;
        EngineHost.Build(() =>
        {
            terrain = TestWorld.Add<Terrain>("Masterplan");
            EngineHost.SetField(terrain.gameObject.AddComponent<MasterplanSettings>(), "terrain", terrain);
            new GameObject("Image - Connecting");
            interior = TestWorld.Add<TerrainTreeToggle>("Interior").gameObject;
            interior.SetActive(false);
        });
        EngineHost.RunFrames(1);
        // Before login the terrain keeps 0 and 80. SendLoginMessage(true) must raise them to 30
        // and 200 in the same call.
        Assert.Equal((0f, 80f), (terrain.detailObjectDistance, terrain.heightmapPixelError));
        SchoolEvents.SendLoginMessage(true);
        Assert.Equal((30f, 200f), (terrain.detailObjectDistance, terrain.heightmapPixelError));

        // Enabling the interior hides trees and foliage and sets the fog density; disabling it
        // restores the trees and the other density.
        interior.SetActive(true);
        Assert.False(terrain.drawTreesAndFoliage);
        Assert.Equal(0.0001f, RenderSettings.fogDensity);
        interior.SetActive(false);
        Assert.True(terrain.drawTreesAndFoliage);
        Assert.Equal(0.0005f, RenderSettings.fogDensity);
    }
}
