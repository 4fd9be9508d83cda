// The start of the game on the engine stand-in: it does the engine's part for the game's scenes.
// Each scene's builder (Scenes.cs) makes the objects the scene holds and sets their serialized
// fields; the host runs frames, acts as the user where the run asks it to, and the game's log is
// printed. The stand-in school server must be running (README).
//
//   dotnet run --project example                          start, then stop at the login form
//   dotnet run --project example -- <user> <password>     log in and enter the school
//   dotnet run --project example -- --guest "<school>"    enter a school as a guest
//   dotnet run --project example -- requests              the request-retry library's example
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenroro.Orientamento;
using Zenroro.ReadyPlayerMe;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.SchoolMetaverse.StrutturaBase.Loading;
using Zenroro.SchoolMetaverse.StrutturaBase.Login;
using Zenroro.UrlSystem.Runtime.Utility;
using Object = UnityEngine.Object;

/// <summary>
/// Drives the game by polling conditions while the host runs frames and clicking controls as the
/// user would. It returns 1 at the first failed step, 0 when it stops at the login form, and
/// otherwise 0 only if the cutscene ended and a player was found.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        EngineHost.Reset("Boot");
        // The environment variable wins over the built-in table URL.
        Links.TableUrl = Environment.GetEnvironmentVariable("ZENRORO_URL_TABLE") ?? Links.TableUrl;
        if (args.Length > 0 && args[0] == "requests") return RequestsExample.Run(Links.TableUrl.Replace("urls", ""));
        EngineHost.WebHost ??= Links.TableUrl.Replace("/urls", "");
        Scenes.Register();

        // The handlers are subscribed before StartGame, so events raised in the first frames still
        // set the flags.
        bool bundles = false, school = false, cutscene = false;
        SchoolEvents.OnBundleLoaded += () => bundles = true;
        SchoolEvents.OnSchoolLoaded += () => school = true;
        SchoolEvents.OnCutsceneEnded += () => cutscene = true;

        EngineHost.StartGame("Startup");
        // If the table lacks "login", GetUrl logs an error and returns null, and the concatenation
        // prints nothing after "at ".
        if (!Step(EngineHost.RunUntil(() => Links.IsLoaded, 15f), "URL table loaded: login at " + Links.GetUrl("login"), "is the server up?")) return 1;

        // The bundle check asks before downloading: the user presses Start.
        Func<BundleUpdaterUI> updater = Object.FindObjectOfType<BundleUpdaterUI>;
        // Waits until the bundles are loaded or the updater shows its size display, which asks the
        // user (&& binds tighter than ||).
        EngineHost.RunUntil(() => bundles || updater() != null && updater().transform.Find("Size Display").gameObject.activeSelf, 15f);
        // Start is pressed only when the download was asked for; if the bundles loaded first,
        // nothing is clicked.
        if (!bundles && updater() != null)
        {
            Console.WriteLine("== Bundle download asked: " + updater().transform.Find("Size Display/Size").GetComponent<TMP_Text>().text);
            Click(updater().StartButton);
        }
        if (!Step(EngineHost.RunUntil(() => bundles, 30f), "Bundles loaded", "bundles not loaded")) return 1;
        if (!Step(EngineHost.RunUntil(() => Object.FindObjectOfType<LoginMaster>() != null, 10f), "Main menu: login form shown", "no main menu")) return 1;
        EngineHost.RunFrames(2);

        if (args.Length >= 2 && args[0] == "--guest")
        {
            if (!EnterAsGuest(args[1])) return 1;
        }
        else if (args.Length >= 2)
        {
            LoginMaster login = Object.FindObjectOfType<LoginMaster>();
            login.username.text = args[0];
            login.password.text = args[1];
            // The login button is a private field, read by name through the host.
            Click((Button)EngineHost.GetField(login, "_loginButton"));
            // Stops waiting at login or when the wrong-credentials animator reaches FadeOutText;
            // the trailing IsLoggedIn check turns that second case into a failure.
            if (!Step(EngineHost.RunUntil(() => SchoolEvents.IsLoggedIn
                || login._wrongCredentials.GetCurrentAnimatorStateInfo(0).IsName("FadeOutText"), 15f) && SchoolEvents.IsLoggedIn,
                $"Logged in as {StaticUserData.username}: {StaticSchoolData.name_scuola} ({StaticSchoolData.id_scuola})", "login refused: wrong credentials"))
                return 1;
        }
        else
        {
            Console.WriteLine("== Stopped at the login form (give <user> <password>, or --guest \"<school>\")");
            return 0;
        }

        // The avatar menu: the user's avatar (or the placeholder) is shown; the user confirms.
        AvatarLoader avatars = AvatarLoader.Instance;
        var menuSpot = (Transform)EngineHost.GetField(avatars, "menuAvatarSpawnPoint");
        // The timeout is not checked; the next line reports "no avatar" when the spawn point is
        // still empty.
        EngineHost.RunUntil(() => menuSpot.childCount > 0 && !LoadingShown(), 20f);
        Console.WriteLine("== Avatar menu: " + (menuSpot.childCount > 0 ? menuSpot.GetChild(0).name : "no avatar"));
        var name = (TMP_InputField)EngineHost.GetField(avatars, "usernameField");
        // A name shorter than two characters is replaced before confirming: the username, or
        // "Guest" when there is none.
        if (name.text.Length < 2) name.text = StaticUserData.username ?? "Guest";
        EngineHost.RunFrames(2);
        Click((Button)EngineHost.GetField(avatars, "confirmAvatarButton"));

        if (!Step(EngineHost.RunUntil(() => school, 30f), "School loaded; scenes: " + string.Join(", ", LoadedScenes()), "school not loaded")) return 1;
        // A missing cutscene does not stop the run; the player is still reported, and the exit
        // code fails at the end.
        bool arrived = Step(EngineHost.RunUntil(() => cutscene, 30f), "Arrival cutscene ended", "no cutscene");
        GameObject player = GameObject.Find("FPS_Parent");
        // In multiplayer the player is the spawned local network object instead of FPS_Parent, or
        // null if it never spawned.
        if (StaticheFusion.isMultiplayerActive)
        {
            CustomNetController net = CustomNetController._instance;
            EngineHost.RunUntil(() => net.NetRunner != null && net.NetRunner.GetPlayerObject(net.NetRunner.LocalPlayer) != null, 15f);
            Fusion.NetworkObject local = net.NetRunner?.GetPlayerObject(net.NetRunner.LocalPlayer);
            Console.WriteLine(local != null ? $"== Session {net.NetRunner.SessionInfo.Name} joined; local player spawned as \"{local.name}\", chat user {StaticheFusion.id_userChat}, animator sync {local.GetComponent<NetworkAnimatorSync>().parameters.Count} parameters" : "== Session not joined");
            player = local != null ? local.gameObject : null;
        }
        Console.WriteLine(player != null ? $"== Player \"{player.name}\" at {player.transform.position}, avatar {(avatars.playerAvatar != null ? avatars.playerAvatar.name : "none")}" : "== No player");
        EngineHost.RunFor(2f);
        if (ChatManager.Instance != null)
            Console.WriteLine($"== Chat: connected {ChatManager.IsConnected}, channel {ChatManager.CurrentChannel}");
        return arrived && player != null ? 0 : 1;
    }

    /// <summary>
    /// Opens the guidance list and switches to the standard toggle when the school is not among the
    /// first listed. It then clicks the button whose school name equals schoolName exactly and
    /// case-sensitively, and returns false when none matches.
    /// </summary>
    private static bool EnterAsGuest(string schoolName)
    {
        GetGuidance guidance = Object.FindObjectOfType<GetGuidance>();
        Click((Button)EngineHost.GetField(guidance, "_startGuidanceButton"));
        Func<GuidanceButtonUI[]> listed = () => Object.FindObjectsOfType<GuidanceButtonUI>();
        EngineHost.RunUntil(() => listed().Length > 0, 15f);
        EngineHost.RunFrames(1);
        if (!listed().Any(b => b.mySchool.Nome == schoolName))
        {
            Click((Toggle)EngineHost.GetField(Object.FindObjectOfType<GetGuidanceUI>(), "m_standardToggle"));
            EngineHost.RunFrames(1);
        }
        GuidanceButtonUI chosen = listed().FirstOrDefault(b => b.mySchool.Nome == schoolName);
        Console.WriteLine("== Schools listed: " + string.Join(", ", listed().Select(b => b.mySchool.Nome)));
        if (chosen == null)
        {
            Console.WriteLine($"== No school named \"{schoolName}\"");
            return false;
        }
        Click(chosen.GetComponent<Button>());
        EngineHost.RunFrames(2);
        Console.WriteLine($"== Entering {SchoolListData.LoadedSchool.Nome} as a guest");
        return true;
    }

    private static bool LoadingShown() => Zenroro.UI.LoadingCanvasUI.Instance.BaseLoading.activeSelf;

    /// <summary>
    /// Scene names in index order, which the host keeps as the order they were loaded.
    /// </summary>
    private static string[] LoadedScenes() =>
        Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name).ToArray();

    private static bool Step(bool ok, string done, string failed)
    {
        Console.WriteLine("== " + (ok ? done : failed));
        return ok;
    }

    /// <summary>
    /// Calls the click handler directly with fresh event data, so no raycast or input device is
    /// involved.
    /// </summary>
    public static void Click(Selectable control) =>
        ((IPointerClickHandler)control).OnPointerClick(new PointerEventData(null));
}
