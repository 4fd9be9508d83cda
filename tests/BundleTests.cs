/*
 * Exercises the bundle download flow against the test server. Build clears BundleManager's static
 * loaded flag by reflection and builds a manager whose updater prefab has its UI fields injected.
 * It then keeps references to the spawned updater's info text, size text, failure image and
 * progress bar. Run subscribes to OnBundleLoaded around each test, so _loaded counts finished
 * loads and the handler is removed even when an assertion throws. The tests cover a first
 * download, cached reuse, a changed server version, missing or failing endpoints, destruction
 * mid-download, size parsing under a comma culture and the app update check.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.SchoolMetaverse.StrutturaBase.Loading;
using Zenroro.SchoolMetaverse.Utility;
using Zenroro.UrlSystem.Runtime.Utility;

public class BundleTests
{
    private BundleUpdaterUI _ui;
    private TMP_Text _info, _size;
    private GameObject _fail;
    private Slider _bar;
    private int _loaded;

    private void Build()
    {
        // IsLoaded is static and private, so it is reset by reflection before every Build,
        // including the repeated Builds within one test.
        typeof(BundleManager).GetField("IsLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        EngineHost.Build(() =>
        {
            var prefab = EngineHost.MarkPrefab(new GameObject("Bundle Updater"));
            var ui = prefab.AddComponent<BundleUpdaterUI>();
            GameObject Child(string name) { var go = new GameObject(name); go.transform.SetParent(prefab.transform); return go; }
            EngineHost.SetField(ui, "m_infoToDisplay", Child("Info").AddComponent<TextMeshProUGUI>());
            EngineHost.SetField(ui, "m_downloadProgress", Child("Progress").AddComponent<TextMeshProUGUI>());
            EngineHost.SetField(ui, "m_downloadSize", Child("Size").AddComponent<TextMeshProUGUI>());
            ui.StartButton = Child("Start").AddComponent<Button>();
            EngineHost.SetField(ui, "m_quitButton", Child("Quit").AddComponent<Button>());
            EngineHost.SetField(ui, "m_gearImage", Child("Gear"));
            EngineHost.SetField(ui, "m_failImage", Child("Fail"));
            EngineHost.SetField(ui, "m_downloadSizeDisplay", Child("Size Display"));
            EngineHost.SetField(ui, "m_downloadProgressBar", Child("Bar").AddComponent<Slider>());
            ((GameObject)EngineHost.GetField(ui, "m_failImage")).SetActive(false);
            ((GameObject)EngineHost.GetField(ui, "m_downloadSizeDisplay")).SetActive(false);
            ((Slider)EngineHost.GetField(ui, "m_downloadProgressBar")).gameObject.SetActive(false);

            // Texts are looked up by key: display-size is a format string whose {0} receives the
            // size, and the others just show their key so tests can compare on it.
            var texts = ScriptableObject.CreateInstance<BundleTextsSO>();
            foreach (string key in new[] { "retrieve", "display-size", "completed", "fail" })
                texts.Infos.Add(new BundleTexts { InfoKey = key, InfoDescription = key == "display-size" ? "Download {0}?" : key });
            var manager = TestWorld.Add<BundleManager>("Bundle Manager");
            manager.BundleInfos = texts;
            EngineHost.SetField(manager, "m_bundleUpdaterPrefab", ui);
        });
        // The manager creates the updater from the prefab, so the instance is found in the scene
        // and its fields are read back by reflection.
        _ui = Object.FindObjectOfType<BundleUpdaterUI>();
        _info = (TMP_Text)EngineHost.GetField(_ui, "m_infoToDisplay");
        _size = (TMP_Text)EngineHost.GetField(_ui, "m_downloadSize");
        _fail = (GameObject)EngineHost.GetField(_ui, "m_failImage");
        _bar = (Slider)EngineHost.GetField(_ui, "m_downloadProgressBar");
    }

    /// <summary>
    /// A named method, so that Run can unsubscribe exactly the handler it added.
    /// </summary>
    private void Loaded() => _loaded++;

    private void Run(System.Action test)
    {
        SchoolEvents.OnBundleLoaded += Loaded;
        try { test(); }
        finally { SchoolEvents.OnBundleLoaded -= Loaded; }
    }

    [Fact]
    public void FirstRunShowsTheSizeThenDownloadsEveryBundle() => Run(() =>
    {
        TestWorld.Start();
        Build();
        // The size text stays empty until the size request returns.
        Assert.True(EngineHost.RunUntil(() => _size.text != ""));
        Assert.Equal("Download 5.57 KB?", _size.text);
        Assert.Equal(0, _loaded);

        TestWorld.Click(_ui.StartButton);
        Assert.True(EngineHost.RunUntil(() => _loaded == 1));
        // Starting the download shows the progress bar, raises OnBundleLoaded once, writes
        // BundleVersion.json to persistent data and shows the completed text.
        Assert.True(_bar.gameObject.activeSelf && _bar.value > 0f);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "BundleVersion.json")));
        Assert.Equal("completed", _info.text);
        // 3.1 s after completion the updater object has been destroyed.
        EngineHost.RunFor(3.1f);
        Assert.True(_ui == null);
    });

    [Fact]
    public void SameVersionLoadsFromTheCacheAndAChangedOneAsksAgain() => Run(() =>
    {
        // A private server, so its version file can be rewritten without touching the shared one;
        // Links are pointed at it and loaded before Build.
        using var server = new SchoolServer.Server();
        server.Start();
        TestWorld.Start(loadLinks: false);
        Zenroro.UrlSystem.Runtime.Utility.Links.TableUrl = server.BaseUrl + "urls";
        Zenroro.UrlSystem.Runtime.Utility.Links.Initialize();
        EngineHost.RunUntil(() => Zenroro.UrlSystem.Runtime.Utility.Links.IsLoaded);
        Build();
        EngineHost.RunUntil(() => _size.text != "");
        TestWorld.Click(_ui.StartButton);
        Assert.True(EngineHost.RunUntil(() => _loaded == 1));
        EngineHost.RunFor(3.1f);

        // With the same version as the one saved, the bundles load from the cache without a size
        // prompt, so the size text stays empty.
        Build();
        Assert.True(EngineHost.RunUntil(() => _loaded == 2));
        Assert.Equal("", _size.text);
        EngineHost.RunFor(3.1f);

        string version = Path.Combine(server.StorageDir, "bundles", "macos", "version.json");
        Directory.CreateDirectory(Path.GetDirectoryName(version));
        // A changed version on the server makes the next Build ask for the size again, and no
        // third load happens before the click.
        File.WriteAllText(version, "{\"scenes\":{\"map01\":4,\"auditorium\":1},\"common\":{\"furniture\":2}}");
        Build();
        Assert.True(EngineHost.RunUntil(() => _size.text != ""));
        Assert.Equal(2, _loaded);
    });

    [Fact]
    public void NoVersionFileShowsTheFailure() => Run(() =>
    {
        // A fresh data folder holding only the URL table gives a server with no bundle version
        // file.
        string data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "no-bundles-" + System.Guid.NewGuid())).FullName;
        File.Copy(Path.Combine(TestWorld.Server.DataDir, "urls.json"), Path.Combine(data, "urls.json"));
        using var server = new SchoolServer.Server(0, data);
        server.Start();
        TestWorld.Start(loadLinks: false);
        Zenroro.UrlSystem.Runtime.Utility.Links.TableUrl = server.BaseUrl + "urls";
        Zenroro.UrlSystem.Runtime.Utility.Links.Initialize();
        Build();
        Assert.True(EngineHost.RunUntil(() => _info.text == "fail"));
        Assert.True(_fail.activeSelf);
        EngineHost.RunFor(1f);
        Assert.Equal(0, _loaded);
    });

    [Fact]
    public void DestroyedWhileDownloadingItNeitherSavesNorRaisesTheLoad() => Run(() =>
    {
        TestWorld.Start();
        Build();
        Assert.True(EngineHost.RunUntil(() => _size.text != ""));
        TestWorld.Click(_ui.StartButton);
        Object.Destroy(Object.FindObjectOfType<BundleManager>());
        EngineHost.RunFor(2f);
        Assert.Equal(0, _loaded);
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "BundleVersion.json")));
    });

    [Fact]
    public void AFailedSizeRequestOrBundleShowsTheFailureAndSavesNothing() => Run(() =>
    {
        TestWorld.Start();
        ((Dictionary<string, string>)typeof(Links).GetField("_urls", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))["get-bundle-size"] = TestWorld.Server.BaseUrl + "status/500";
        // The size request was just redirected to a 500 status, so the size fetch fails and the
        // failure image shows.
        Build();
        Assert.True(EngineHost.RunUntil(() => _fail.activeSelf));

        using var server = new SchoolServer.Server();
        server.Start();
        string folder = Directory.CreateDirectory(Path.Combine(server.StorageDir, "bundles", "macos")).FullName;
        // The version lists a scene that the new server has no bundle for, so the download fails
        // after Start and nothing is saved.
        File.WriteAllText(Path.Combine(folder, "version.json"), "{\"scenes\":{\"map01\":3,\"gone\":1}}");
        TestWorld.Start(loadLinks: false);
        Links.TableUrl = server.BaseUrl + "urls";
        Links.Initialize();
        Build();
        Assert.True(EngineHost.RunUntil(() => _size.text != ""));
        TestWorld.Click(_ui.StartButton);
        Assert.True(EngineHost.RunUntil(() => _info.text == "fail"));
        EngineHost.RunFor(1f);
        Assert.Equal(0, _loaded);
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "BundleVersion.json")));
    });

    [Fact]
    public void SizesReadWithADotAndShowInTheirUnit()
    {
        var culture = CultureInfo.CurrentCulture;
        // Under it-IT the decimal separator is a comma, yet "1.5 MB" must parse with its dot: 1.5
        // × 1,000,000 gives 1,500,000 bytes, while ConvertToString uses 1024-based units, so 500 ×
        // 1024 × 1024 shows as "500 MB".
        CultureInfo.CurrentCulture = new CultureInfo("it-IT");
        try
        {
            Assert.Equal(1500000f, SizeConverter.ConvertToByte("1.5 MB"));
            Assert.Equal("500 MB", SizeConverter.ConvertToString(500 * 1024 * 1024));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void UpdateCheckOffersTheNewestVersionOnlyWhenItDiffers()
    {
        // The test server offers 1.1.0: from 1.0.0 the panel shows the upgrade, and Download opens
        // the mac file URL and asks to quit, while at 1.1.0 the panel stays hidden.
        foreach (string version in new[] { "1.0.0", "1.1.0" })
        {
            TestWorld.Start();
            Application.version = version;
            GameObject panel = null;
            Button download = null;
            TMP_Text info = null;
            EngineHost.Build(() =>
            {
                var checker = TestWorld.Add<UpdateCheckerUI>("Update Checker");
                panel = new GameObject("Panel");
                EngineHost.SetField(checker, "m_panel", panel);
                EngineHost.SetField(checker, "m_downloadButton", download = TestWorld.Add<Button>("Download", panel.transform));
                EngineHost.SetField(checker, "m_versionInfoText", info = TestWorld.Add<TextMeshProUGUI>("Info", panel.transform));
            });
            EngineHost.RunFor(1f);
            if (version == "1.1.0")
            {
                Assert.False(panel.activeSelf);
                continue;
            }
            Assert.True(panel.activeSelf);
            Assert.Equal("1.0.0 -> 1.1.0", info.text);
            TestWorld.Click(download);
            Assert.Equal(TestWorld.Server.BaseUrl + "get-mac-file?filename=Zenroro-1.1.0.dmg", Assert.Single(EngineHost.OpenedUrls));
            Assert.True(EngineHost.QuitRequested);
        }
        // The application version is put back to 1.0.0 for later tests.
        Application.version = "1.0.0";
    }
}
