// The start of the game on the engine stand-in: it does the engine's part for the game's scenes.
// Each scene's builder makes the objects the scene holds and sets their serialized fields; then the
// host runs frames and the game's log is printed. The stand-in school server must be running.
//
//   dotnet run --project example                      start, then stop at the login form
//   dotnet run --project example -- requests          the request-retry library's example
using System;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.SchoolMetaverse.StrutturaBase.Loading;
using Zenroro.UI;
using Zenroro.UrlSystem.Runtime.Utility;

public static class Program
{
    public static int Main(string[] args)
    {
        EngineHost.Reset("Boot");
        Links.TableUrl = Environment.GetEnvironmentVariable("ZENRORO_URL_TABLE") ?? Links.TableUrl;
        if (args.Length > 0 && args[0] == "requests") return RequestsExample.Run(Links.TableUrl.Replace("urls", ""));
        EngineHost.RegisterScene("Startup", BuildStartup);

        bool bundles = false;
        SchoolEvents.OnBundleLoaded += () => bundles = true;

        EngineHost.StartGame("Startup");
        bool loaded = EngineHost.RunUntil(() => Links.IsLoaded, 15f);
        Console.WriteLine(loaded ? "== URL table loaded: login at " + Links.GetUrl("login") : "== URL table not loaded (is the server up?)");
        if (!loaded) return 1;

        // The bundle check asks before downloading: the user presses Start.
        Func<BundleUpdaterUI> updater = Object.FindObjectOfType<BundleUpdaterUI>;
        EngineHost.RunUntil(() => bundles || updater() != null && updater().transform.Find("Size Display").gameObject.activeSelf, 15f);
        if (!bundles && updater() != null)
        {
            Console.WriteLine("== Bundle download asked: " + updater().transform.Find("Size Display/Size").GetComponent<TMP_Text>().text);
            Click(updater().StartButton);
        }
        bundles = EngineHost.RunUntil(() => bundles, 30f);
        Console.WriteLine(bundles ? "== Bundles loaded" : "== Bundles not loaded");
        EngineHost.RunFor(1f);
        return bundles ? 0 : 1;
    }

    private static void Click(Selectable control) =>
        ((UnityEngine.EventSystems.IPointerClickHandler)control).OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

    private static void BuildStartup(Scene scene)
    {
        var canvas = new GameObject("Loading Canvas");
        var loading = canvas.AddComponent<LoadingCanvasUI>();
        EngineHost.SetField(loading, "m_baseLoading", Child("Base Loading", canvas));
        EngineHost.SetField(loading, "m_blurLoading", Child("Blur Loading", canvas, false));
        EngineHost.SetField(loading, "m_progressiveLoading", Child("Progressive Loading", canvas, false));
        EngineHost.SetField(loading, "m_reconnectionLoading", Child("Reconnection Loading", canvas, false));

        var starter = new GameObject("Url System Starter").AddComponent<UrlSystemStarterUI>();
        EngineHost.SetField(starter, "m_indicatorImage", Child("Indicator", starter.gameObject).AddComponent<Image>());
        EngineHost.SetField(starter, "m_connectingIcon", Placeholder("Connecting"));
        EngineHost.SetField(starter, "m_connectionSucceededIcon", Placeholder("Connected"));
        EngineHost.SetField(starter, "m_connectionFailedIcon", Placeholder("Failed"));

        var manager = new GameObject("Bundle Manager").AddComponent<BundleManager>();
        EngineHost.SetField(manager, "m_bundleUpdaterPrefab", BundleUpdaterPrefab());
        manager.BundleInfos = ScriptableObject.CreateInstance<BundleTextsSO>();
        manager.BundleInfos.Infos.Add(new BundleTexts { InfoKey = "retrieve", InfoDescription = "Retrieving the school's contents..." });
        manager.BundleInfos.Infos.Add(new BundleTexts { InfoKey = "display-size", InfoDescription = "{0} to download. Start?" });
        manager.BundleInfos.Infos.Add(new BundleTexts { InfoKey = "completed", InfoDescription = "Contents up to date." });
        manager.BundleInfos.Infos.Add(new BundleTexts { InfoKey = "fail", InfoDescription = "The contents could not be retrieved." });

        var checker = new GameObject("Update Checker").AddComponent<UpdateCheckerUI>();
        GameObject panel = Child("Update Panel", checker.gameObject);
        EngineHost.SetField(checker, "m_panel", panel);
        EngineHost.SetField(checker, "m_downloadButton", Child("Download", panel).AddComponent<Button>());
        EngineHost.SetField(checker, "m_versionInfoText", Child("Version", panel).AddComponent<TextMeshProUGUI>());
    }

    private static BundleUpdaterUI BundleUpdaterPrefab()
    {
        GameObject root = EngineHost.MarkPrefab(new GameObject("Bundle Updater"));
        var ui = root.AddComponent<BundleUpdaterUI>();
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

    private static GameObject Child(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>Missing art: a blank sprite.</summary>
    private static Sprite Placeholder(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }
}
