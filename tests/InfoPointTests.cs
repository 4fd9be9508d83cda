/*
 * Tests the campus information points: the FAQ point with its NPC, the news kiosk, the image info
 * wall, downloaded totem content, and doors that open by trigger. Builders recreate scene objects
 * and set their fields, some private through EngineHost.SetField. The player is a box collider
 * named FPS_Parent that starts at Away. Tests move it in and out of triggers, click buttons, and
 * read texts, opened URLs, animator states and door angles. Several tests end by checking that no
 * exception was logged.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DaltaNia.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;
using Zenroro.SchoolMetaverse.StrutturaBase;

public class InfoPointTests
{
    /// <summary>
    /// Away is 100 units along x, clear of every trigger built here, which stand at x from 0 to 40.
    /// </summary>
    private static readonly Vector3 Away = new Vector3(100, 0, 0);

    private static TMP_Text Text(string name, Transform parent) => TestWorld.Add<TextMeshProUGUI>(name, parent);

    private static Transform Player()
    {
        Transform player = TestWorld.Add<BoxCollider>("FPS_Parent").transform;
        player.position = Away;
        return player;
    }

    /// <summary>
    /// Adds the component and a trigger box collider, placed at the given point.
    /// </summary>
    private static T Trigger<T>(string name, Vector3 at) where T : Component
    {
        var trigger = TestWorld.Add<T>(name);
        trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        trigger.transform.position = at;
        return trigger;
    }

    /// <summary>
    /// Handles to the parts of a built FAQ point that the tests inspect or click.
    /// </summary>
    private sealed class FaqPoint
    {
        public GameObject Root, Panel;
        public Transform Spot, Questions;
        public Button Close;
        public RuntimeAnimatorController Female;
    }

    /// <summary>An FAQ point (area "1") as the campus scene holds it: trigger, fetcher, NPC loader, panel and prefabs.</summary>
    private static FaqPoint BuildFaqPoint()
    {
        // The female controller is kept so the test can check the NPC received it.
        var p = new FaqPoint { Female = new RuntimeAnimatorController("Female") };
        EngineHost.Build(() =>
        {
            var button = TestWorld.Add<Button>("FaqButton");
            Text("Text", button.transform);
            var answer = TestWorld.Add<AnswerHandler>("AnswerPanel");
            answer.AnswerText = Text("Answer", answer.transform);
            TestWorld.Add<Button>("Button - Link", answer.transform);
            // Button and answer panel are marked as prefabs only after their children are added.
            EngineHost.MarkPrefab(button.gameObject);
            EngineHost.MarkPrefab(answer.gameObject);

            // Background panel holding the question container; inactive until the player enters.
            p.Panel = new GameObject("Image - Background Faq");
            p.Questions = new GameObject("Questions").transform;
            p.Questions.SetParent(p.Panel.transform, false);
            var handler = TestWorld.Add<FAQButtonHandler>("FaqHandler");
            handler.answerPanelPrefab = answer.gameObject;
            p.Close = TestWorld.Add<Button>("Close", p.Panel.transform);
            // The close button calls the handler's method for closing the answer panel.
            p.Close.onClick.AddListener(handler.CloseDetailedPanel);
            var ui = TestWorld.Add<UIUpdaterInfo>("UIUpdaterInfo");
            ui.FaqButtonPrefab = button.gameObject;
            ui.faqContainer = p.Questions;
            ui.faqButtonHandler = handler;
            p.Panel.SetActive(false);

            var npc = TestWorld.Add<NPCInstantiator>("NPCInstantiator");
            npc.femaleAnimatorController = p.Female;
            npc.maleAnimatorController = new RuntimeAnimatorController("Male");
            var fetcher = npc.gameObject.AddComponent<DataFetcher>();
            fetcher.npcInstantiator = npc;

            var manager = TestWorld.Add<InfoPointManager>("InfoPoint");
            // This point serves FAQ area "1".
            EngineHost.SetField(manager, "infoPointID", "1");
            p.Root = manager.gameObject;
            // The NPC is expected to appear under this child of the point.
            p.Spot = new GameObject("AvatarSpot").transform;
            p.Spot.SetParent(p.Root.transform, false);
            var trigger = TestWorld.Add<InfoPointTrigger>("Trigger", p.Root.transform);
            trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            trigger.infoPanel = p.Panel;
            trigger.dataFetcher = fetcher;
            trigger.uiUpdaterInfo = ui;
            trigger.emptyObjectForAvatarTransform = p.Spot;
        });
        return p;
    }

    [Fact]
    public void FaqPointLoadsItsNpcAndShowsQuestionsAnswersAndLinks()
    {
        TestWorld.Start();
        StaticSchoolData.id_scuola = "ZNK3NV";
        FaqPoint p = BuildFaqPoint();
        Transform player = Player();
        // The NPC spawns under the spot before the player arrives, using the female controller for
        // this school.
        Assert.True(EngineHost.RunUntil(() => p.Spot.GetComponentInChildren<Animator>() != null));
        Assert.Same(p.Female, p.Spot.GetComponentInChildren<Animator>().runtimeAnimatorController);

        player.position = p.Root.transform.position;
        // Entering shows the panel with two question buttons.
        Assert.True(EngineHost.RunUntil(() => p.Questions.childCount == 2));
        Assert.True(p.Panel.activeSelf);
        Assert.Equal("Quando apre la segreteria?", p.Questions.GetChild(0).GetComponentInChildren<TMP_Text>().text);

        // The first answer has a link, and clicking it opens one URL.
        TestWorld.Click(p.Questions.GetChild(0).GetComponent<Button>());
        AnswerHandler answer = p.Panel.GetComponentInChildren<AnswerHandler>();
        Assert.Equal("Dal lunedi al venerdi, 8:00-13:00.", answer.AnswerText.text);
        TestWorld.Click(answer.transform.Find("Button - Link").GetComponent<Button>());
        Assert.Equal(new[] { "https://www.example.org/galilei/orari" }, EngineHost.OpenedUrls);

        // The second answer has no link, so its link button is hidden; true includes inactive
        // children.
        TestWorld.Click(p.Questions.GetChild(1).GetComponent<Button>());
        EngineHost.RunFrames(1);
        answer = p.Panel.GetComponentInChildren<AnswerHandler>(true);
        Assert.Equal("Con il modulo online del ministero.", answer.AnswerText.text);
        Assert.False(answer.transform.Find("Button - Link").gameObject.activeSelf);
        // Closing destroys the answer panel.
        TestWorld.Click(p.Close);
        EngineHost.RunFrames(1);
        Assert.Null(p.Panel.GetComponentInChildren<AnswerHandler>(true));

        player.position = Away;
        EngineHost.RunFrames(2);
        Assert.False(p.Panel.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void FaqPointOfASchoolWithoutTheModuleSwitchesOff()
    {
        TestWorld.Start();
        // A school without the FAQ module is expected to switch the whole point off without
        // errors.
        StaticSchoolData.id_scuola = "VLT042";
        FaqPoint p = BuildFaqPoint();
        Assert.True(EngineHost.RunUntil(() => !p.Root.activeSelf));
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>The news kiosk: its trigger and the panel prefab with its item, document and full-news prefabs.</summary>
    private static NewsTrigger BuildNewsKiosk()
    {
        NewsTrigger kiosk = null;
        EngineHost.Build(() =>
        {
            // Plain object found by name later as the parent of the full-news view.
            new GameObject("Pannello");
            var full = TestWorld.Add<FullNewsUI>("PannelloFullNews");
            full.titleText = Text("Title", full.transform);
            full.fullText = Text("Text", full.transform);
            full.backButton = TestWorld.Add<Button>("Back", full.transform);
            full.linkButtonFullNews = TestWorld.Add<Button>("Link", full.transform);
            var item = TestWorld.Add<NewsItemUI>("NewsItem");
            item.titleTextMeshPro = Text("Title", item.transform);
            item.dateTextMeshPro = Text("Date", item.transform);
            item.linkButton = TestWorld.Add<Button>("Link", item.transform);
            item.showFullNewsButton = TestWorld.Add<Button>("Open", item.transform);
            item.fullNewsPrefab = full.gameObject;
            var doc = TestWorld.Add<DocumentItemUI>("DocumentItem");
            doc.titleText = Text("Title", doc.transform);
            doc.dataText = Text("Date", doc.transform);
            doc.linkButton = TestWorld.Add<Button>("Link", doc.transform);

            // Panel prefab with list area, four buttons and head title; all four parts are marked
            // as prefabs after wiring.
            var panel = TestWorld.Add<NewsPanel>("NewsPanel");
            panel.jsonHandler = panel.gameObject.AddComponent<JSONHandler>();
            panel.basePanel = new GameObject("Base");
            panel.basePanel.transform.SetParent(panel.transform, false);
            panel.newsPanel = new GameObject("List");
            panel.newsPanel.transform.SetParent(panel.transform, false);
            panel.newsPrefab = item.gameObject;
            panel.documentPrefab = doc.gameObject;
            panel.openNewsButton = TestWorld.Add<Button>("News", panel.transform);
            panel.closeNewsButton = TestWorld.Add<Button>("Close", panel.transform);
            panel.openDocumentButton = TestWorld.Add<Button>("Documents", panel.transform);
            panel.openCalendarButton = TestWorld.Add<Button>("Calendar", panel.transform);
            panel.headTitle = Text("Head", panel.transform);
            foreach (Component prefab in new Component[] { full, item, doc, panel }) EngineHost.MarkPrefab(prefab.gameObject);

            kiosk = Trigger<NewsTrigger>("NewsKiosk", Vector3.zero);
            kiosk.prefabButtons = panel.gameObject;
        });
        return kiosk;
    }

    [Fact]
    public void NewsKioskListsNewsAndDocumentsAndOpensTheirLinks()
    {
        TestWorld.Start();
        StaticSchoolData.id_scuola = "ZNK3NV";
        NewsTrigger kiosk = BuildNewsKiosk();
        Transform player = Player();
        // Entering the kiosk creates the panel, lists two news items in order and shows the first
        // one's date.
        player.position = kiosk.transform.position;
        NewsPanel panel = null;
        NewsItemUI[] news = null;
        Assert.True(EngineHost.RunUntil(() => (panel = Object.FindObjectOfType<NewsPanel>()) != null
            && (news = panel.newsPanel.GetComponentsInChildren<NewsItemUI>()).Length == 2));
        Assert.Equal("News", panel.headTitle.text);
        Assert.Equal(new[] { "Open day", "Gita a Firenze" }, news.Select(n => n.titleTextMeshPro.text));
        Assert.Equal("2024-11-16", news[0].dateTextMeshPro.text);

        // The full text of the first item opens under the object named Pannello, and its link
        // button opens a URL.
        TestWorld.Click(news[0].showFullNewsButton);
        FullNewsUI full = GameObject.Find("Pannello").GetComponentInChildren<FullNewsUI>();
        Assert.Equal("Porte aperte per le famiglie dalle 9 alle 12.", full.fullText.text);
        TestWorld.Click(full.linkButtonFullNews);
        TestWorld.Click(news[1].showFullNewsButton);

        // Switching to documents replaces the news items with one document and removes the
        // full-news view.
        TestWorld.Click(panel.openDocumentButton);
        DocumentItemUI[] docs = null;
        Assert.True(EngineHost.RunUntil(() => (docs = panel.newsPanel.GetComponentsInChildren<DocumentItemUI>()).Length == 1));
        Assert.Equal("Documenti", panel.headTitle.text);
        Assert.Empty(panel.newsPanel.GetComponentsInChildren<NewsItemUI>());
        Assert.Null(GameObject.Find("Pannello").GetComponentInChildren<FullNewsUI>());
        Assert.Equal("Regolamento d'istituto", docs[0].titleText.text);
        TestWorld.Click(docs[0].linkButton);
        TestWorld.Click(panel.openCalendarButton);
        // News link, document link and calendar button each open one URL, in click order.
        Assert.Equal(new[]
        {
            "https://www.example.org/galilei/news/open-day", "https://www.example.org/galilei/docs/regolamento.pdf",
            "https://www.example.org/galilei/calendario"
        }, EngineHost.OpenedUrls);

        // Closing destroys the panel; leaving and re-entering makes a new one, and leaving again
        // removes it.
        TestWorld.Click(panel.closeNewsButton);
        EngineHost.RunFrames(1);
        Assert.True(panel == null);
        player.position = Away;
        EngineHost.RunFrames(2);
        player.position = kiosk.transform.position;
        Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<NewsPanel>() != null));
        player.position = Away;
        EngineHost.RunFrames(2);
        Assert.Null(Object.FindObjectOfType<NewsPanel>());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void DocumentsOpenedBeforeTheNewsArriveShowAlone()
    {
        TestWorld.Start();
        StaticSchoolData.id_scuola = "ZNK3NV";
        Player().position = BuildNewsKiosk().transform.position;
        NewsPanel panel = null;
        Assert.True(EngineHost.RunUntil(() => (panel = Object.FindObjectOfType<NewsPanel>()) != null));
        EngineHost.RunFrames(1);
        // Documents are opened just after the panel appears, before the news arrive; the extra 0.2
        // s shows late news items are not added.
        TestWorld.Click(panel.openDocumentButton);
        Assert.True(EngineHost.RunUntil(() => panel.newsPanel.transform.childCount > 0));
        EngineHost.RunFor(0.2f);
        Assert.Single(panel.newsPanel.GetComponentsInChildren<DocumentItemUI>());
        Assert.Empty(panel.newsPanel.GetComponentsInChildren<NewsItemUI>());
    }

    /// <summary>
    /// Builds a controller with one parameter of the given type per state, and a looping state
    /// fired by the trigger of the same name.
    /// </summary>
    private static RuntimeAnimatorController Controller(string name, AnimatorControllerParameterType type, params string[] states)
    {
        var controller = new RuntimeAnimatorController(name, states.Select(s => (s, type)).ToArray());
        foreach (string s in states) controller.States.Add(new AnimatorControllerState { name = s, trigger = s, loop = true });
        return controller;
    }

    [Fact]
    public void ImageInfoWallOpensFromTheHoverLabelAndCloses()
    {
        TestWorld.Start();
        UIManager ui = null;
        InfoPoint point = null;
        PlayerController player = null;
        UniversalAdditionalCameraData cameraData = null;
        GameObject avatar = new GameObject("Avatar");
        var loader = new GameObject("AvatarLoader");
        loader.SetActive(false);
        // The loader object stays inactive; its instance is assigned by hand so the test can watch
        // the avatar hidden and shown again.
        Zenroro.ReadyPlayerMe.AvatarLoader.Instance = loader.AddComponent<Zenroro.ReadyPlayerMe.AvatarLoader>();
        Zenroro.ReadyPlayerMe.AvatarLoader.Instance.playerAvatar = avatar;
        EngineHost.Build(() =>
        {
            var camera = TestWorld.Add<Camera>("Main Camera");
            camera.gameObject.tag = "MainCamera";
            cameraData = camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            // Post-processing starts on so the test can see it turned off while the wall is open.
            cameraData.renderPostProcessing = true;

            ui = TestWorld.Add<UIManager>("UIManager");
            ui.ShowNewsButton = TestWorld.Add<Button>("ShowNews", ui.transform);
            ui.MainMenuAnimator = ui.gameObject.AddComponent<Animator>();
            ui.MainMenuAnimator.runtimeAnimatorController = new RuntimeAnimatorController("MainMenu", ("go", AnimatorControllerParameterType.Bool));
            ui.LabelImageButton = TestWorld.Add<Button>("Label", ui.transform);
            TestWorld.Add<Image>("Icon", ui.LabelImageButton.transform);
            TestWorld.Add<Image>("Frame", ui.LabelImageButton.transform);
            Text("Title", ui.LabelImageButton.transform);
            // The hover label starts hidden and shows only over an info point.
            ui.LabelImageButton.gameObject.SetActive(false);
            ui.ImageWallCanvas = new GameObject("ImageWall");
            ui.ImageWallCanvas.AddComponent<Animator>().runtimeAnimatorController = Controller("Wall", AnimatorControllerParameterType.Trigger, "Open", "Close");
            ui.CloseInfoButtonImage = TestWorld.Add<Button>("Close", ui.ImageWallCanvas.transform);
            ui.ImageWallTitle = Text("Title", ui.ImageWallCanvas.transform);
            ui.ImageWallInfo = Text("Info", ui.ImageWallCanvas.transform);
            ui.ImageWallCanvas.SetActive(false);

            point = TestWorld.Add<InfoPoint>("InfoPoint");
            // The point is on the InfoPoint layer with a collider, so it can be hovered.
            point.gameObject.layer = LayerMask.NameToLayer("InfoPoint");
            point.gameObject.AddComponent<BoxCollider>();
            point.transform.position = new Vector3(0, 0, 5);
            point.labelText = "Aula magna";
            point.labelDescription = "Ospita 300 persone.";
            point.RemovePP = true;
            point.VideoCam = TestWorld.Add<CinemachineVirtualCamera>("InfoCam");
            point.VideoCam.gameObject.SetActive(false);

            player = TestWorld.Add<PlayerController>("Player");
            player.gameObject.AddComponent<InfoImageManager>();
        });
        // With the mouse at screen centre, after three frames the label shows the point's title in
        // its third child (Icon, Frame, Title) at the mouse position.
        Mouse.current.position.SetValue(new Vector2(Screen.width / 2, Screen.height / 2));
        EngineHost.RunFrames(3);

        Assert.True(ui.LabelImageButton.gameObject.activeSelf);
        Assert.Equal("Aula magna", ui.LabelImageButton.transform.GetChild(2).GetComponent<TMP_Text>().text);
        Assert.Equal(new Vector3(Screen.width / 2, Screen.height / 2, 0), ui.LabelImageButton.transform.position);
        // Opening the wall disables the player, hides avatar and label, turns off post-processing,
        // turns on the point's camera and enters the Open state.
        TestWorld.Click(ui.LabelImageButton);
        Animator wall = ui.ImageWallCanvas.GetComponent<Animator>();
        Assert.False(player.enabled || avatar.activeSelf || cameraData.renderPostProcessing || ui.LabelImageButton.gameObject.activeSelf);
        Assert.True(point.VideoCam.gameObject.activeSelf && ui.ImageWallCanvas.activeSelf);
        Assert.Equal("Aula magna", ui.ImageWallTitle.text);
        Assert.Equal("Ospita 300 persone.", ui.ImageWallInfo.text);
        Assert.True(wall.GetCurrentAnimatorStateInfo(0).IsName("Open"));

        // Closing restores the player, avatar and post-processing, turns off the camera and enters
        // the Close state.
        TestWorld.Click(ui.CloseInfoButtonImage);
        Assert.True(player.enabled && avatar.activeSelf && cameraData.renderPostProcessing);
        Assert.False(point.VideoCam.gameObject.activeSelf);
        Assert.True(wall.GetCurrentAnimatorStateInfo(0).IsName("Close"));

        // Each press of the news button flips the menu animator's "go" flag.
        TestWorld.Click(ui.ShowNewsButton);
        Assert.True(ui.MainMenuAnimator.GetBool("go"));
        TestWorld.Click(ui.ShowNewsButton);
        Assert.False(ui.MainMenuAnimator.GetBool("go"));

        InfoPoint other = null;
        EngineHost.Build(() =>
        {
            // A copy of the point gets its own camera; moving the first point away leaves the
            // label on the copy, and closing turns both cameras off.
            other = Object.Instantiate(point);
            other.VideoCam = TestWorld.Add<CinemachineVirtualCamera>("OtherCam");
        });
        point.transform.position = Away;
        EngineHost.RunFrames(3);
        TestWorld.Click(ui.LabelImageButton);
        TestWorld.Click(ui.CloseInfoButtonImage);
        Assert.False(point.VideoCam.gameObject.activeSelf || other.VideoCam.gameObject.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TotemsGetTheirDownloadedTitleBodyAndImage()
    {
        TestWorld.Start();
        TotemController listed = null, unlisted = null;
        Sprite own = TestWorld.Sprite("own");
        EngineHost.Build(() =>
        {
            // Only totem "1" is expected in the downloaded data; totem "9" keeps its own title and
            // sprite.
            foreach (string id in new[] { "1", "9" })
            {
                var totem = TestWorld.Add<TotemController>("Totem" + id);
                totem.id = id;
                totem.image1 = TestWorld.Add<Image>("Image1", totem.transform);
                totem.image2 = TestWorld.Add<Image>("Image2", totem.transform);
                totem.image1.sprite = totem.image2.sprite = own;
                totem.infoPoint = TestWorld.Add<InfoPoint>("InfoPoint", totem.transform);
                totem.infoPoint.SetupInfo("Own title", "Own body");
                if (id == "1") listed = totem; else unlisted = totem;
            }
            TestWorld.Add<TotemInfoDownloader>("TotemInfoDownloader");
        });
        // Waits for the sprite to change; both images then share one downloaded sprite with an
        // 8-pixel-wide texture.
        Assert.True(EngineHost.RunUntil(() => listed.image1.sprite != own));
        Assert.Equal("Biblioteca", listed.infoPoint.labelText);
        Assert.Equal("Aperta dal lunedi al sabato, 8:00-14:00.", listed.infoPoint.labelDescription);
        Assert.Same(listed.image1.sprite, listed.image2.sprite);
        Assert.Equal(8, listed.image1.sprite.texture.width);
        Assert.Equal("Own title", unlisted.infoPoint.labelText);
        Assert.Same(own, unlisted.image1.sprite);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TotemsKeepTheirOwnContentWhenTheDownloadsFail()
    {
        TestWorld.Start();
        // Appending a path segment makes the downloads miss; the test waits for two logged 404s.
        EngineHost.WebHost += "gone/";
        Sprite own = TestWorld.Sprite("own");
        TotemController totem = null;
        EngineHost.Build(() =>
        {
            totem = TestWorld.Add<TotemController>("Totem1");
            totem.id = "1";
            totem.image1 = TestWorld.Add<Image>("Image1", totem.transform);
            totem.image2 = TestWorld.Add<Image>("Image2", totem.transform);
            totem.image1.sprite = own;
            totem.infoPoint = TestWorld.Add<InfoPoint>("InfoPoint", totem.transform);
            TestWorld.Add<TotemInfoDownloader>("TotemInfoDownloader");
        });
        // Setting up the totem with an image URL that also fails must leave its own sprite in
        // place.
        totem.SetupTotem(new TotemInfoDownloader.Totem { image = "https://content.example/gone.png" });
        Assert.True(EngineHost.RunUntil(() => EngineHost.Logs.Count(l => l.Contains("404")) == 2 || EngineHost.Exceptions.Any()));
        Assert.Same(own, totem.image1.sprite);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// Yaw normalized to -180…180, e.g. an euler y of 270 gives -90.
    /// </summary>
    private static float Angle(GameObject leaf) => Mathf.DeltaAngle(0f, leaf.transform.eulerAngles.y);

    [Fact]
    public void DoorsAboveTheRoomCountAreOffAndTheOthersSwingOpenAndClosed()
    {
        TestWorld.Start();
        SchoolEvents.IsLoggedIn = true;
        // Three rooms are listed, so Door4 is expected to have its collider off and Door2 to keep
        // it on.
        StaticSchoolData.aule = new Dictionary<int, string> { { 1, "aula" }, { 2, "aula" }, { 3, "laboratorio" } };
        try
        {
            Button open = null;
            DoorOpener single = null, above = null, twin = null;
            GameObject door = null, left = null, right = null;
            EngineHost.Build(() =>
            {
                open = TestWorld.Add<Button>("OpenDoor");
                open.gameObject.SetActive(false);
                door = new GameObject("Door2");
                left = new GameObject("DoorLeft");
                right = new GameObject("DoorRight");
                single = Trigger<DoorOpener>("Trigger_Door2", Vector3.zero);
                above = Trigger<DoorOpener>("Trigger_Door4", new Vector3(20, 0, 0));
                twin = Trigger<DoorOpener>("Trigger_Ingresso", new Vector3(40, 0, 0));
                twin.HasDoubleDoor = true;
                // All three triggers share one button, one single door and one pair of leaves.
                foreach (DoorOpener d in new[] { single, above, twin })
                {
                    EngineHost.SetField(d, "openDoorButton", open);
                    EngineHost.SetField(d, "door", door);
                    EngineHost.SetField(d, "doubleDoor", new[] { left, right });
                }
            });
            Transform player = Player();
            EngineHost.RunFrames(2);
            Assert.False(above.GetComponent<Collider>().enabled);
            Assert.True(single.GetComponent<Collider>().enabled);

            player.position = single.transform.position;
            EngineHost.RunFrames(2);
            Assert.True(open.gameObject.activeSelf);
            TestWorld.Click(open);
            Assert.False(open.gameObject.activeSelf);
            // At 0.3 s the door is partway, between -80° and -10°; at 0.6 s it stands at -90°.
            EngineHost.RunFor(0.3f);
            Assert.InRange(Angle(door), -80f, -10f);
            EngineHost.RunFor(0.3f);
            Assert.Equal(-90f, Angle(door), 1);

            // Leaving hides the button and swings the door back to 0°.
            player.position = Away;
            EngineHost.RunFor(0.6f);
            Assert.False(open.gameObject.activeSelf);
            Assert.Equal(0f, Angle(door), 1);

            // The double door swings its left leaf to +90° and its right leaf to -90°.
            player.position = twin.transform.position;
            EngineHost.RunFrames(2);
            TestWorld.Click(open);
            EngineHost.RunFor(0.6f);
            Assert.Equal(90f, Angle(left), 1);
            Assert.Equal(-90f, Angle(right), 1);

            // Leaving mid-swing closes the door after it opens; opening during a close waits for it.
            Vector3 at = single.transform.position;
            void Go(Vector3 to, float seconds) { player.position = to; EngineHost.RunFor(seconds); }
            // Trace: leave mid-opening and the door still ends closed at 0° after 1.2 s; later,
            // leave an open door for 0.2 s so it starts closing, return and open again, and after
            // 1.2 s it stands at -90°.
            Go(Away, 0.6f);
            Go(at, 0.04f);
            TestWorld.Click(open);
            Go(Away, 1.2f);
            Assert.Equal(0f, Angle(door), 1);
            Go(at, 0.04f);
            TestWorld.Click(open);
            Go(at, 0.6f);
            Go(Away, 0.2f);
            Go(at, 0.04f);
            TestWorld.Click(open);
            Go(at, 1.2f);
            Assert.Equal(-90f, Angle(door), 1);
            Assert.Empty(EngineHost.Exceptions);
        }
        finally
        {
            // The login flag is static, so it is reset even if an assertion fails.
            SchoolEvents.IsLoggedIn = false;
        }
    }
}
