/*
 * Tests the guidance features: the school list panel, entering as a guest, guidance totems, and
 * the auditorium's loader and guest preview. Builder methods recreate scene objects and set their
 * private fields through EngineHost.SetField. Tests then click buttons, move a player collider
 * named FPS_Parent, and run frames until downloads or scene loads finish. Login and chosen-school
 * state is static and shared across tests, so Dispose clears it after each one.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Zenroro.Orientamento;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.SchoolMetaverse.StrutturaBase.Loading;
using Zenroro.UI;

public class GuidanceTests : System.IDisposable
{
    /// <summary>
    /// xUnit calls this after each test; clearing the static school list, chosen school, login flag
    /// and school id stops one test's state from leaking into the next.
    /// </summary>
    public void Dispose()
    {
        SchoolListData.SchoolData = null;
        SchoolListData.LoadedSchool = null;
        SchoolEvents.IsLoggedIn = false;
        StaticSchoolData.id_scuola = null;
    }

    /// <summary>
    /// Parents the new object without keeping world position; set rect to get a RectTransform when
    /// a field or layout needs one.
    /// </summary>
    private static GameObject Child(string name, GameObject parent, bool active = true, bool rect = false)
    {
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Reads a private field by name and casts it; a wrong name or type fails the test at this
    /// point.
    /// </summary>
    private static T Get<T>(object target, string field) => (T)EngineHost.GetField(target, field);

    /// <summary>GetGuidance with its panel and school button prefabs, as the MainMenu scene holds them.</summary>
    private static GetGuidance BuildGuidanceButton()
    {
        // Clearing the cached list makes the first press download the schools.
        SchoolListData.SchoolData = null;
        GetGuidance guidance = null;
        EngineHost.Build(() =>
        {
            // School button prefab with a name text; the panel is expected to create one per
            // listed school.
            var button = EngineHost.MarkPrefab(new GameObject("School Button"));
            button.AddComponent<Button>();
            EngineHost.SetField(button.AddComponent<GuidanceButtonUI>(), "m_schoolName", Child("Name", button).AddComponent<TextMeshProUGUI>());

            // Panel prefab with close button, two filter toggles, content area, loading marker and
            // an inactive no-school marker.
            var panel = EngineHost.MarkPrefab(new GameObject("Guidance Panel", typeof(RectTransform)));
            var ui = panel.AddComponent<GetGuidanceUI>();
            ui.GuidanceButtonPrefab = button.GetComponent<GuidanceButtonUI>();
            EngineHost.SetField(ui, "m_closeGuidance", Child("Close", panel).AddComponent<Button>());
            GameObject list = Child("List", panel);
            EngineHost.SetField(ui, "m_listContent", list);
            EngineHost.SetField(ui, "m_premiumToggle", Child("Premium", panel).AddComponent<Toggle>());
            EngineHost.SetField(ui, "m_standardToggle", Child("Standard", panel).AddComponent<Toggle>());
            EngineHost.SetField(ui, "m_content", (RectTransform)Child("Content", list, rect: true).transform);
            EngineHost.SetField(ui, "m_loading", Child("Loading", panel));
            EngineHost.SetField(ui, "m_noSchool", Child("No School", panel, false));

            guidance = TestWorld.Add<GetGuidance>("Get Guidance");
            EngineHost.SetField(guidance, "_startGuidanceButton", Child("Guidance Button", guidance.gameObject).AddComponent<Button>());
            EngineHost.SetField(guidance, "_getGuidanceUI", ui);
        });
        return guidance;
    }

    /// <summary>
    /// The live panel instance; null once it has been closed and destroyed.
    /// </summary>
    private static GetGuidanceUI Panel() => Object.FindObjectOfType<GetGuidanceUI>();

    /// <summary>
    /// Ids of the school buttons under the content area, in child order.
    /// </summary>
    private static string[] Listed() =>
        Get<RectTransform>(Panel(), "m_content").GetComponentsInChildren<GuidanceButtonUI>().Select(b => b.mySchool.Id).ToArray();

    /// <summary>
    /// Box collider named FPS_Parent, placed 100 units up so it touches no trigger until a test
    /// moves it.
    /// </summary>
    private static Collider Player()
    {
        var player = TestWorld.Add<BoxCollider>("FPS_Parent");
        player.transform.position = new Vector3(0, 100, 0);
        return player;
    }

    /// <summary>
    /// Loading canvas whose base overlay starts inactive; returned so tests can watch it turn on
    /// and off.
    /// </summary>
    private static GameObject Overlay()
    {
        GameObject overlay = null;
        EngineHost.Build(() =>
        {
            var loading = TestWorld.Add<LoadingCanvasUI>("Loading Canvas");
            overlay = Child("Base Loading", loading.gameObject, false);
            EngineHost.SetField(loading, "m_baseLoading", overlay);
        });
        return overlay;
    }

    /// <summary>
    /// A 10-unit trigger cube, spanning -5 to 5 on each axis, plus a loader; Map01 is loaded
    /// additively and two frames pass so it counts as loaded before the test starts.
    /// </summary>
    private static BoxCollider Auditorium()
    {
        var trigger = TestWorld.Add<BoxCollider>("Auditorium Trigger");
        trigger.isTrigger = true;
        trigger.size = new Vector3(10, 10, 10);
        trigger.gameObject.AddComponent<AuditoriumLoader>();
        SceneManager.LoadSceneAsync("Map01", LoadSceneMode.Additive);
        EngineHost.RunFrames(2);
        return trigger;
    }

    [Fact]
    public void GuidanceButtonListsSchoolsByToggleOnceDownloaded()
    {
        TestWorld.Start();
        GetGuidance guidance = BuildGuidanceButton();
        EngineHost.RunFrames(1);
        Button start = Get<Button>(guidance, "_startGuidanceButton");

        TestWorld.Click(start);
        // Waits for the download; the default filter lists two schools, and the standard toggle
        // swaps the list.
        Assert.True(EngineHost.RunUntil(() => Panel() != null && Listed().Length > 0));
        Assert.Equal(new[] { "ZNK3NV", "EVT777" }, Listed());
        Assert.False(Get<GameObject>(Panel(), "m_loading").activeSelf);

        // One frame passes before clicking the toggle so the panel finishes its setup.
        EngineHost.RunFrames(1);
        TestWorld.Click(Get<Toggle>(Panel(), "m_standardToggle"));
        EngineHost.RunFrames(1);
        Assert.Equal(new[] { "ZNK3NV", "VLT042" }, Listed());
        Assert.Equal("Istituto Tecnico Volta", Get<RectTransform>(Panel(), "m_content").GetComponentsInChildren<TMP_Text>()[1].text);

        TestWorld.Click(Get<Button>(Panel(), "m_closeGuidance"));
        EngineHost.RunFrames(1);
        // Closing destroys the panel and clears the guidance's reference to it.
        Assert.True(Panel() == null && guidance.GuidanceUI == null);

        // A second press uses the list already taken: an empty one shows "no school".
        SchoolListData.SchoolData = new SchoolList { Schools = new List<School>() };
        // The preset empty list is used without downloading, giving no buttons and the no-school
        // marker.
        TestWorld.Click(start);
        EngineHost.RunFrames(2);
        Assert.Empty(Listed());
        Assert.True(Get<GameObject>(Panel(), "m_noSchool").activeSelf);
    }

    [Fact]
    public void ChoosingASchoolEntersAsAGuest()
    {
        TestWorld.Start();
        // Starts logged in; choosing a school is expected to log out as a guest.
        SchoolEvents.IsLoggedIn = true;
        SchoolEvents.AvatarLoadingCompleted = false;
        Overlay();
        EngineHost.Build(() =>
        {
            TestWorld.Add<SceneLoader>("Scene Loader");
            new GameObject("Image - Connecting");
        });
        GetGuidance guidance = null;
        // The guidance button is built when MainMenu loads, so it belongs to that scene, which
        // later unloads.
        EngineHost.RegisterScene("MainMenu", s => guidance = BuildGuidanceButton());
        SceneManager.LoadSceneAsync("MainMenu", LoadSceneMode.Additive);
        EngineHost.RunFrames(2);
        var logins = new List<bool>();
        System.Action<bool> heard = logins.Add;
        SchoolEvents.OnLogin += heard;
        try
        {
            TestWorld.Click(Get<Button>(guidance, "_startGuidanceButton"));
            EngineHost.RunUntil(() => Panel() != null && Listed().Length > 0);
            TestWorld.Click(Get<Toggle>(Panel(), "m_standardToggle"));
            EngineHost.RunFrames(1);
            // The school's button is found by id, not by position in the list.
            var volta = Get<RectTransform>(Panel(), "m_content").GetComponentsInChildren<GuidanceButtonUI>().Single(b => b.mySchool.Id == "VLT042");
            TestWorld.Click(volta.GetComponent<Button>());
            EngineHost.RunFrames(1);
        }
        finally
        {
            SchoolEvents.OnLogin -= heard;
        }
        Assert.True(Panel() == null);
        Assert.Equal("VLT042", SchoolListData.LoadedSchool.Id);
        // Exactly one login event with false is raised, and the chosen school is stored.
        Assert.Equal(new[] { false }, logins);
        Assert.False(SchoolEvents.IsLoggedIn);

        // The avatar chooser confirms; a school without Segreteria gets the external guidance scenes.
        SchoolEvents.AvatarConfirmed();
        // After confirmation the Guidance scene loads, MainMenu unloads and BaseScene becomes
        // active.
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetSceneByName("Guidance").isLoaded));
        Assert.False(SceneManager.GetSceneByName("MainMenu").isLoaded);
        Assert.Equal("BaseScene", SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Totem with a kinematic rigidbody, a 2-unit trigger child and a screen renderer; private
    /// fields tie it to its manager and id.
    /// </summary>
    private static MeshRenderer Totem(GuidanceTotemManager manager, int id, Vector3 at)
    {
        var totem = TestWorld.Add<GuidanceTotem>("Totem " + id);
        totem.transform.position = at;
        totem.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        var trigger = Child("Trigger", totem.gameObject).AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(2, 2, 2);
        var screen = Child("Screen", totem.gameObject).AddComponent<MeshRenderer>();
        EngineHost.SetField(totem, "m_totemDownloader", manager);
        EngineHost.SetField(totem, "_id", id);
        EngineHost.SetField(totem, "m_screen", screen);
        EngineHost.SetField(totem, "m_triggerMesh", trigger.gameObject);
        return screen;
    }

    /// <summary>
    /// Totem canvas prefab with title, description group and link button; the manager asks for the
    /// module key "get-guidance".
    /// </summary>
    private static GuidanceTotemManager TotemManager()
    {
        var prefab = EngineHost.MarkPrefab(new GameObject("Totem Canvas", typeof(RectTransform)));
        var ui = prefab.AddComponent<TotemUI>();
        EngineHost.SetField(ui, "m_title", Child("Title", prefab).AddComponent<TextMeshProUGUI>());
        GameObject description = Child("Description", prefab);
        EngineHost.SetField(ui, "m_descriptionGO", description);
        EngineHost.SetField(ui, "m_description", Child("Text", description).AddComponent<TextMeshProUGUI>());
        EngineHost.SetField(ui, "m_linkButton", Child("Link", prefab).AddComponent<Button>());
        var manager = TestWorld.Add<GuidanceTotemManager>("Totem Manager");
        EngineHost.SetField(manager, "_getGuidance", "get-guidance");
        EngineHost.SetField(manager, "m_totemUIPrefab", prefab);
        return manager;
    }

    [Fact]
    public void TotemsShowTheGuestSchoolsGuidanceWhenWalkedInto()
    {
        TestWorld.Start();
        SchoolEvents.IsLoggedIn = false;
        // A guest with a chosen school; totems 1–3 stand 10 units apart, so their 2-unit triggers
        // never overlap.
        SchoolListData.LoadedSchool = new School { Id = "ZNK3NV" };
        MeshRenderer link = null, text = null;
        GuidanceTotem missing = null;
        EngineHost.Build(() =>
        {
            GuidanceTotemManager manager = TotemManager();
            link = Totem(manager, 1, new Vector3(10, 0, 0));
            text = Totem(manager, 2, new Vector3(20, 0, 0));
            missing = Totem(manager, 3, new Vector3(30, 0, 0)).GetComponentInParent<GuidanceTotem>();
        });
        Collider player = Player();
        // Waits until both screens get a base map texture; a width above 1 shows a real image was
        // loaded.
        Assert.True(EngineHost.RunUntil(() => link.material.GetTexture("_BaseMap") != null && text.material.GetTexture("_BaseMap") != null));
        Assert.True(((Texture2D)link.material.GetTexture("_BaseMap")).width > 1);
        // Totem 3 has no guidance data, so its trigger mesh is switched off.
        Assert.False(Get<GameObject>(missing, "m_triggerMesh").activeSelf);

        // Entering totem 1 shows the canvas with a link button and no description; clicking opens
        // one URL.
        player.transform.position = new Vector3(10, 0, 0);
        EngineHost.RunFrames(3);
        TotemUI ui = Object.FindObjectOfType<TotemUI>();
        Button open = Get<Button>(ui, "m_linkButton");
        Assert.True(open.gameObject.activeSelf);
        Assert.False(Get<GameObject>(ui, "m_descriptionGO").activeSelf);
        TestWorld.Click(open);
        Assert.Equal(new[] { "https://www.example.org/galilei/open-day" }, EngineHost.OpenedUrls);

        // Leaving hides the canvas; entering totem 2 reuses it with the description shown and the
        // link hidden.
        player.transform.position = new Vector3(0, 100, 0);
        EngineHost.RunFrames(3);
        Assert.False(ui.gameObject.activeSelf);

        player.transform.position = new Vector3(20, 0, 0);
        EngineHost.RunFrames(3);
        Assert.True(ui.gameObject.activeSelf);
        Assert.False(open.gameObject.activeSelf);
        Assert.Equal("Il liceo offre indirizzi classico e scientifico.", Get<TMP_Text>(ui, "m_description").text);
    }

    [Fact]
    public void TotemCanvasShowsTheTitleItIsGiven()
    {
        TestWorld.Start();
        GuidanceTotemManager manager = null;
        EngineHost.Build(() => manager = TotemManager());
        // The first text argument becomes the title.
        manager.ActivateTotemCanvas(true, "Open day", "text", "Orari");
        Assert.Equal("Open day", Get<TMP_Text>(Object.FindObjectOfType<TotemUI>(), "m_title").text);
    }

    [Fact]
    public void LoggedInUserGetsTheTotemsOfTheirOwnSchool()
    {
        TestWorld.Start();
        SchoolEvents.IsLoggedIn = true;
        // Logged in with no chosen school, so the school id decides which totems are fetched.
        StaticSchoolData.id_scuola = "VLT042";
        SchoolListData.LoadedSchool = null;
        EngineHost.Build(() => Totem(TotemManager(), 1, Vector3.zero));
        Collider player = Player();
        var totem = Object.FindObjectOfType<GuidanceTotem>();
        Assert.True(EngineHost.RunUntil(() => Get<bool>(totem, "_initialized")));
        player.transform.position = Vector3.zero;
        EngineHost.RunFrames(3);
        Assert.Equal("Istituto tecnico con indirizzi di informatica ed elettronica.", Get<TMP_Text>(Object.FindObjectOfType<TotemUI>(), "m_description").text);
    }

    [Fact]
    public void LoggedInPlayerWalkingIntoTheAuditoriumLoadsIt()
    {
        TestWorld.Start();
        SchoolEvents.IsLoggedIn = true;
        GameObject overlay = Overlay();
        Auditorium();
        Collider player = Player();

        // Half inside is not enough.
        player.transform.position = new Vector3(5, 0, 0);
        // The player's unit box at x = 5 spans 4.5–5.5 against the trigger's edge at 5; Map01
        // stays loaded and the overlay stays off.
        EngineHost.RunFrames(5);
        Assert.True(SceneManager.GetSceneByName("Map01").isLoaded);
        Assert.False(overlay.activeSelf);

        player.transform.position = Vector3.zero;
        // Fully inside, the Auditorium loads and becomes active, Map01 unloads, and the overlay
        // shows and then clears.
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetSceneByName("Auditorium").isLoaded));
        EngineHost.RunFrames(1);
        Assert.False(SceneManager.GetSceneByName("Map01").isLoaded);
        Assert.Equal("Auditorium", SceneManager.GetActiveScene().name);
        Assert.True(overlay.activeSelf);
        Assert.True(EngineHost.RunUntil(() => !overlay.activeSelf));

        // Leaving the trigger loads Map01 back, unloads the Auditorium and clears the overlay
        // again.
        player.transform.position = new Vector3(0, 100, 0);
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetSceneByName("Map01").isLoaded));
        EngineHost.RunFrames(1);
        Assert.False(SceneManager.GetSceneByName("Auditorium").isLoaded);
        Assert.Equal("Map01", SceneManager.GetActiveScene().name);
        Assert.True(EngineHost.RunUntil(() => !overlay.activeSelf));
    }

    [Fact]
    public void GuestWalkingIntoTheAuditoriumSeesItsPreview()
    {
        TestWorld.Start();
        SchoolEvents.IsLoggedIn = false;
        // A guest whose school has events and a secretary office gets a preview, not the
        // auditorium scene.
        SchoolListData.LoadedSchool = new School { Id = "EVT777", Eventi = true, Segreteria = true };
        EngineHost.Build(() =>
        {
            var prefab = EngineHost.MarkPrefab(new GameObject("Preview"));
            var ui = prefab.AddComponent<GuidancePreviewUI>();
            GameObject panel = Child("Panel", prefab, false);
            EngineHost.SetField(ui, "m_panel", panel);
            EngineHost.SetField(ui, "m_description", Child("Text", panel).AddComponent<TextMeshProUGUI>());
            var texts = ScriptableObject.CreateInstance<GuidancePreviewSO>();
            // Preview texts keyed by module; the auditorium is expected to show the "get-event"
            // entry.
            texts.Modules = new List<GuidancePreviewDict>
            {
                new GuidancePreviewDict { ModuleKey = "get-news", ModuleDescription = "News" },
                new GuidancePreviewDict { ModuleKey = "get-event", ModuleDescription = "The auditorium hosts the school's events." },
            };
            var preview = TestWorld.Add<GuidancePreview>("Guidance Preview");
            EngineHost.SetField(preview, "GuidancePreviewUIPrefab", ui);
            EngineHost.SetField(preview, "ModulePreview", texts);
        });
        Auditorium();
        Collider player = Player();

        player.transform.position = Vector3.zero;
        EngineHost.RunFrames(5);
        GuidancePreviewUI shown = Object.FindObjectOfType<GuidancePreviewUI>();
        Assert.True(Get<GameObject>(shown, "m_panel").activeSelf);
        Assert.Equal("The auditorium hosts the school's events.", Get<TMP_Text>(shown, "m_description").text);
        Assert.False(SceneManager.GetSceneByName("Auditorium").isLoaded);

        player.transform.position = new Vector3(0, 100, 0);
        EngineHost.RunFrames(5);
        // Leaving the trigger hides the preview panel.
        Assert.False(Get<GameObject>(shown, "m_panel").activeSelf);
    }
}
