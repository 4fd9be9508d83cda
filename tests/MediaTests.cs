/*
 * Drives the classroom media components end to end inside the EngineHost test world: the video
 * library, the LIM with its downloadable database list and media displays, and the 3D models
 * viewer. Each builder creates scene objects inside EngineHost.Build and wires private serialized
 * fields by name through EngineHost.SetField. The tests then enable objects, step time with
 * RunFor, RunFrames or RunUntil, and assert on panels, players, list items and logged requests.
 * The builders store panels and containers in instance fields for later checks, so a builder must
 * run before those fields are read. Every test calls TestWorld.Start first, and the LIM tests
 * point the on-demand runtime at a server through Settings before building.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Aula;
using ModelsViewer;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Zenroro.OnDemand.Runtime.Core;
using Zenroro.OnDemand.Runtime.Data;
using Zenroro.OnDemand.Runtime.UI;
using Zenroro.Runtime.Agora.UI.Graphics;
using Zenroro.UrlSystem.Runtime.Utility;

public class MediaTests
{
    /// <summary>
    /// BuildLibrary fills the first four of these and BuildLim fills _items; the tests read them
    /// afterwards, so they only hold the objects of the builder that ran in the same test.
    /// </summary>
    private GameObject _videos, _loading, _buffering;
    private RectTransform _cards;
    private Transform _items;

    /// <summary>
    /// Panels are bare GameObjects, since the tests only check whether they are active.
    /// </summary>
    private static GameObject Panel(string name) => new GameObject(name);

    /// <summary>The video library panel as the classroom scene holds it (built inactive: enabling it starts the job).</summary>
    private LimVideoteca BuildLibrary(VideoPlayer player)
    {
        // The card comes first because the library's m_cardPrefab points at its LimVideoCardUI,
        // and MarkPrefab marks the card object as a prefab for the test world.
        LimVideoteca library = null;
        EngineHost.Build(() =>
        {
            var card = TestWorld.Add<Button>("Card");
            var cardUi = card.gameObject.AddComponent<LimVideoCardUI>();
            EngineHost.SetField(cardUi, "m_titleText", TestWorld.Add<TextMeshProUGUI>("Title", card.transform));
            EngineHost.SetField(cardUi, "m_previewImage", TestWorld.Add<Image>("Preview", card.transform));
            EngineHost.MarkPrefab(card.gameObject);

            library = TestWorld.Add<LimVideoteca>("Videoteca");
            // The library is deactivated here, before SetField runs, so the load that starts on
            // enable cannot see unset fields.
            library.gameObject.SetActive(false);
            (_videos, _loading, _buffering) = (Panel("Videos"), Panel("Loading"), Panel("Buffering"));
            _cards = (RectTransform)new GameObject("Cards", typeof(RectTransform)).transform;
            player.targetTexture = new RenderTexture(16, 16, 0);
            var fields = new Dictionary<string, object>
            {
                ["m_cardPrefab"] = cardUi, ["m_videoPlayer"] = player, ["m_titleText"] = TestWorld.Add<TextMeshProUGUI>("Title"),
                ["m_videosPanel"] = _videos, ["m_controlsPanel"] = Panel("Controls"), ["m_loadingPanel"] = _loading,
                ["m_bufferingPanel"] = _buffering, ["m_cardsContainer"] = _cards,
                ["m_stopButton"] = TestWorld.Add<Button>("Stop"), ["m_playButton"] = TestWorld.Add<Button>("Play"),
                ["m_pauseButton"] = TestWorld.Add<Button>("Pause"), ["m_progressSlider"] = TestWorld.Add<Slider>("Progress"),
                ["m_volumeSlider"] = TestWorld.Add<Slider>("Volume"),
            };
            // Fields are looked up by the names written here, so these keys must match
            // LimVideoteca's private field names.
            foreach (var field in fields) EngineHost.SetField(library, field.Key, field.Value);
        });
        return library;
    }

    /// <summary>
    /// Reads a private field by name and casts it to T; a wrong T throws InvalidCastException.
    /// </summary>
    private static T Field<T>(object target, string name) => (T)EngineHost.GetField(target, name);

    [Fact]
    public void VideoLibraryListsTheSchoolsVideosAndPlaysAPickedOneWithItsControls()
    {
        TestWorld.Start();
        // The school id selects which videos the server returns; this one yields the two titles
        // asserted below.
        StaticSchoolData.id_scuola = "ZNK3NV";
        var player = TestWorld.Add<VideoPlayer>("Player");
        LimVideoteca library = BuildLibrary(player);
        library.gameObject.SetActive(true);
        // RunUntil returns whether the condition came true, so the assert fails if the videos
        // panel never appears.
        Assert.True(EngineHost.RunUntil(() => _videos.activeSelf));
        Assert.False(_loading.activeSelf);
        var cards = _cards.GetComponentsInChildren<LimVideoCardUI>();
        Assert.Equal(new[] { "Presentazione della scuola", "Lezione di fisica" }, cards.Select(c => c.Info.Title));

        // Picking the second card sets the player URL with its request token, copies the title
        // into the header and swaps the video list for the buffering panel before any frame runs.
        TestWorld.Click(cards[1].GetComponent<Button>());
        Assert.Equal(TestWorld.Server.BaseUrl + "media/video-2.mp4?token=YOUR_REQUEST_TOKEN", player.url);
        Assert.Equal("Lezione di fisica", Field<TMP_Text>(library, "m_titleText").text);
        Assert.True(_buffering.activeSelf && !_videos.activeSelf);
        Assert.True(EngineHost.RunUntil(() => player.isPlaying));
        Assert.False(_buffering.activeSelf);

        // The expected values imply a 2.5-second clip: 0.5 s of play gives 0.5 / 2.5 = 0.2 on the
        // slider, and moving the slider to 0.5 seeks to 0.5 × 2.5 = 1.25 s.
        var progress = Field<Slider>(library, "m_progressSlider");
        EngineHost.RunFor(0.5f);
        Assert.Equal(0.2f, progress.value, 2);
        progress.value = 0.5f;
        Assert.Equal(1.25, player.time, 3);
        // The volume slider writes straight to audio track 0 of the player.
        Field<Slider>(library, "m_volumeSlider").value = 0.8f;
        Assert.Equal(0.8f, player.GetDirectAudioVolume(0));

        TestWorld.Click(Field<Button>(library, "m_pauseButton"));
        Assert.False(player.isPlaying);
        TestWorld.Click(Field<Button>(library, "m_playButton"));
        Assert.True(player.isPlaying);
        // Stop halts playback and also rewinds both the player time and the progress slider to
        // zero.
        TestWorld.Click(Field<Button>(library, "m_stopButton"));
        Assert.True(!player.isPlaying && player.time == 0 && progress.value == 0);
    }

    [Fact]
    public void VideoLibraryWithAnEmptyAnswerOpensWithNoCards()
    {
        TestWorld.Start();
        // Links keeps its endpoint table in a private static dictionary, so the video-list entry
        // is rewritten by reflection to the server's status/204 path, which the test name calls an
        // empty answer.
        var urls = (Dictionary<string, string>)typeof(Links).GetField("_urls", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        urls["get-on-demand-videos"] = TestWorld.Server.BaseUrl + "status/204";
        BuildLibrary(TestWorld.Add<VideoPlayer>("Player")).gameObject.SetActive(true);
        // An empty answer must still end with the videos panel shown and the loading panel hidden.
        Assert.True(EngineHost.RunUntil(() => _videos.activeSelf && !_loading.activeSelf));
    }

    /// <summary>Points the on-demand runtime at a server (as the settings asset would).</summary>
    private static void Settings(string baseUrl)
    {
        // The URL is a format string; the request log in the first LIM test shows it filled as
        // ondemand/ZNK3NV/1?token=local-database-token, so {0} receives the school id.
        var settings = ScriptableObject.CreateInstance<OnDemandRuntimeSettingsSO>();
        EngineHost.SetField(settings, "m_databaseUrl", baseUrl + "ondemand/{0}/{1}?token={2}");
        // Setting the static Instance makes every later load read this URL; the cancelled-download
        // test swaps it between two enables.
        OnDemandRuntimeSettingsSO.Instance = settings;
    }

    /// <summary>The classroom LIM as the scene holds it: the keeper, its list and its three displays.</summary>
    private Lim BuildLim(bool manual = false)
    {
        Lim lim = null;
        EngineHost.Build(() =>
        {
            // Each list item is a Button with a TMP text child, and the tests read item titles
            // from that child.
            var button = TestWorld.Add<Button>("Item");
            TestWorld.Add<TextMeshProUGUI>("Text", button.transform);
            EngineHost.MarkPrefab(button.gameObject);
            var list = TestWorld.Add<DatabaseUi>("List");
            _items = new GameObject("Items").transform;
            EngineHost.SetField(list, "m_buttonPrefab", button);
            EngineHost.SetField(list, "m_content", _items);

            lim = TestWorld.Add<Lim>("LIM");
            EngineHost.SetField(lim, "m_databaseUi", list);
            EngineHost.SetField(lim, "m_imageDisplay", TestWorld.Add<Image>("Image", lim.transform));
            EngineHost.SetField(lim, "m_videoPlayer", TestWorld.Add<VideoPlayer>("Video", lim.transform));
            EngineHost.SetField(lim, "m_audioPlayer", TestWorld.Add<AudioSource>("Audio", lim.transform));
            // With manual set, m_loadMode gets the enum value -1, built from the field's own
            // runtime type because the enum type is not referenced here.
            if (manual) EngineHost.SetField(lim, "m_loadMode", Enum.ToObject(EngineHost.GetField(lim, "m_loadMode").GetType(), -1));
        });
        return lim;
    }

    /// <summary>
    /// Collects the item buttons under the content transform on each call, so the count always
    /// reflects the latest load.
    /// </summary>
    private Button[] Items() => _items.GetComponentsInChildren<Button>();

    [Fact]
    public void LimListsTheRoomsDatabaseAndReloadsAfterACancelledDownload()
    {
        TestWorld.Start(loadLinks: false);
        StaticSchoolData.id_scuola = "ZNK3NV";
        var requests = new List<string>();
        // A separate server logs each request it receives, so the test can show that only one
        // database request reached it.
        using var server = new SchoolServer.Server();
        server.Log = line => { lock (requests) requests.Add(line); };
        server.Start();
        // This listener accepts connections on a free loopback port but never answers, so the
        // first download stays pending until the Lim is disabled.
        var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        silent.Start();
        Settings($"http://127.0.0.1:{((System.Net.IPEndPoint)silent.LocalEndpoint).Port}/");

        Lim lim = BuildLim();
        var downloads = new List<MediaInfoCollection>();
        lim.OnDatabaseDownloaded += downloads.Add;
        EngineHost.RunFor(0.2f);
        // Disabling mid-download cancels it, and one frame lets that run before the settings
        // switch to the real server.
        lim.gameObject.SetActive(false);
        EngineHost.RunFrames(1);
        Settings(server.BaseUrl);
        lim.gameObject.SetActive(true);
        Assert.True(EngineHost.RunUntil(() => Items().Length == 4));
        silent.Stop();

        // Exactly one OnDatabaseDownloaded event is raised, because the cancelled download raised
        // none; the collection it carries is the Lim's own Collection.
        Assert.Single(downloads);
        Assert.Same(lim.Collection, downloads[0]);
        Assert.Equal(new[] { "Schema del circuito", "Audio della lezione", "Video dell'esperimento", "Dispensa" },
            Items().Select(b => b.GetComponentInChildren<TMP_Text>().text));
        // The log shows the settings format filled with school id, 1 and token, and only one
        // request reaching this server.
        lock (requests) Assert.Equal(new[] { "GET /ondemand/ZNK3NV/1?token=local-database-token -> 200" }, requests);
    }

    [Fact]
    public void LimReenabledWhileItsDownloadIsPendingLoadsAgain()
    {
        TestWorld.Start(loadLinks: false);
        StaticSchoolData.id_scuola = "ZNK3NV";
        Settings(TestWorld.Server.BaseUrl);
        Lim lim = BuildLim();
        // Disabling and re-enabling with no frame between, while the first download is pending,
        // must still end with the full list of four.
        lim.gameObject.SetActive(false);
        lim.gameObject.SetActive(true);
        Assert.True(EngineHost.RunUntil(() => Items().Length == 4));
    }

    [Fact]
    public void ManualLimLoadsOnlyOnLoadContentsAndOtherModesRefuseIt()
    {
        TestWorld.Start(loadLinks: false);
        StaticSchoolData.id_scuola = "VLT042";
        Settings(TestWorld.Server.BaseUrl);
        Lim manual = BuildLim(manual: true);
        // Half a second with no items shows that a manual Lim does not load on enable.
        EngineHost.RunFor(0.5f);
        Assert.Empty(Items());
        manual.LoadContents();
        Assert.True(EngineHost.RunUntil(() => Items().Length == 1));

        Lim automatic = BuildLim();
        automatic.LoadContents();
        // LoadContents on a Lim left in its default mode only logs this warning.
        Assert.Contains("Warning: Aborting: load mode is not set to 'Manual'\n", EngineHost.Logs);
    }

    [Fact]
    public void LimItemClicksShowPlayOrOpenTheirMediaWithTheListLockedMeanwhile()
    {
        TestWorld.Start(loadLinks: false);
        StaticSchoolData.id_scuola = "ZNK3NV";
        Settings(TestWorld.Server.BaseUrl);
        Lim lim = BuildLim();
        Assert.True(EngineHost.RunUntil(() => Items().Length == 4));
        var image = Field<Image>(lim, "m_imageDisplay");
        var video = Field<VideoPlayer>(lim, "m_videoPlayer");
        var audio = Field<AudioSource>(lim, "m_audioPlayer");
        // Locked means every item button is non-interactable; the list locks while an image or
        // audio item is being fetched.
        bool Locked() => Items().All(b => !b.interactable);
        bool Unlocked() => Items().All(b => b.interactable);

        // The first item, an image, locks the list until its sprite arrives, then shows only the
        // image display.
        TestWorld.Click(Items()[0]);
        Assert.True(Locked());
        Assert.True(EngineHost.RunUntil(Unlocked));
        Assert.True(image.gameObject.activeSelf && image.sprite != null && !video.gameObject.activeSelf && !audio.gameObject.activeSelf);

        // The audio item also locks the list, then plays a clip named after its file and hides the
        // image.
        TestWorld.Click(Items()[1]);
        Assert.True(Locked());
        Assert.True(EngineHost.RunUntil(Unlocked));
        Assert.True(audio.isPlaying && !image.gameObject.activeSelf);
        Assert.Equal("lim-audio", audio.clip.name);

        // The video item does not lock the list: it sets the player URL at once, and playback
        // starts later.
        TestWorld.Click(Items()[2]);
        Assert.True(Unlocked());
        Assert.Equal(TestWorld.Server.BaseUrl + "media/lim-video.mp4?token=local-file-token", video.url);
        Assert.True(EngineHost.RunUntil(() => video.isPlaying));
        Assert.True(!audio.gameObject.activeSelf && !image.gameObject.activeSelf);

        // The fourth item, a document, is opened by URL rather than displayed, and EngineHost
        // records the opened URL.
        TestWorld.Click(Items()[3]);
        Assert.Equal(new[] { TestWorld.Server.BaseUrl + "media/lim-handout.pdf?token=local-file-token" }, EngineHost.OpenedUrls);
    }

    [Fact]
    public void ModelsViewerListsShowsSwapsAndRotatesModels()
    {
        TestWorld.Start();
        Transform container = null;
        GameObject loading = null;
        ModelViewer viewer = null;
        TMP_Dropdown dropdown = null;
        EngineHost.Build(() =>
        {
            TestWorld.Add<Camera>("Main Camera").tag = "MainCamera";
            var rotator = TestWorld.Add<ModelRotator>("Container");
            // The rotator reads a button action and a delta action from these references; the test
            // later drives them through Mouse.current.
            EngineHost.SetField(rotator, "m_mouseLeft", InputActionReference.Create(new InputAction("Left", InputActionType.Button, "<Mouse>/leftButton")));
            EngineHost.SetField(rotator, "m_mouseMove", InputActionReference.Create(new InputAction("Move", InputActionType.Value, "<Mouse>/delta")));
            container = rotator.transform;
            loading = Panel("Loading");
            loading.SetActive(false);
            viewer = TestWorld.Add<ModelViewer>("Viewer");
            EngineHost.SetField(viewer, "m_container", container);
            EngineHost.SetField(viewer, "m_loadingIndicator", loading);
            dropdown = TestWorld.Add<TMP_Dropdown>("Dropdown");
            var ui = TestWorld.Add<ModelsDropdownUI>("DropdownUI");
            EngineHost.SetField(ui, "m_dropdown", dropdown);
            EngineHost.SetField(ui, "m_viewer", viewer);
        });
        // One frame lets the new components initialise before Load is called.
        EngineHost.RunFrames(1);

        viewer.Load();
        // While the database loads, the loading indicator shows and the container stays hidden,
        // and the dropdown already lists the model names before the first model appears.
        Assert.True(EngineHost.RunUntil(() => loading.activeSelf));
        Assert.False(container.gameObject.activeSelf);
        Assert.Equal(new[] { "RedSportsCar", "SolarSystem" }, dropdown.options.Select(o => o.text));
        Assert.True(EngineHost.RunUntil(() => container.gameObject.activeSelf));
        Assert.False(loading.activeSelf);
        GameObject first = container.GetChild(0).gameObject;
        Assert.NotNull(first.GetComponentInChildren<MeshRenderer>());

        // Choosing the second model disables the dropdown until the swap ends; the old model is
        // then destroyed, so Unity's null check on first passes.
        dropdown.value = 1;
        Assert.False(dropdown.interactable);
        Assert.True(EngineHost.RunUntil(() => dropdown.interactable));
        Assert.True(first == null && container.childCount == 1 && container.gameObject.activeSelf);

        // Holding the left button while dragging turns the container; after release, further
        // frames leave the rotation unchanged.
        Mouse.current.leftButton.Press();
        Mouse.current.delta.SetValue(new Vector2(10, 0));
        EngineHost.RunFrames(5);
        Assert.NotEqual(Quaternion.identity, container.localRotation);
        Mouse.current.leftButton.Release();
        Quaternion turned = container.localRotation;
        EngineHost.RunFrames(5);
        Assert.Equal(turned, container.localRotation);

        // With the container turned 90° about Y, its forward points along world +X; a vertical
        // drag changes the rotation yet keeps forward on +X, so vertical drags turn about the
        // world X axis.
        container.localRotation = Quaternion.Euler(0, 90, 0);
        Mouse.current.leftButton.Press();
        Mouse.current.delta.SetValue(new Vector2(0, 10));
        EngineHost.RunFrames(5);
        Assert.True(container.localRotation != Quaternion.Euler(0, 90, 0) && Vector3.Distance(container.forward, Vector3.right) < 1e-3f);
        // Destroying the dropdown UI must unsubscribe it, leaving the manager's
        // OnModelsDatabaseLoaded event field null.
        GameObject.Destroy(GameObject.Find("DropdownUI"));
        EngineHost.RunFrames(1);
        Assert.Null(EngineHost.GetField(ModelsManager.Singleton, "OnModelsDatabaseLoaded"));
    }
}
