/*
 * Tests the classroom board's file features against a local school server inside the simulated
 * engine. It covers the upload button at the board, uploading a picked file, listing a folder as
 * file buttons, opening each media type on the board, downloading to a chosen path, and the
 * file-browser sample panels. Board creates the shared callback and URL assets pointing at a given
 * server, and Factory builds the file-button prefab wired to shared Open and Download buttons;
 * both are called inside EngineHost.Build. File pickers are driven through
 * StandaloneFileBrowser.OpenPaths and SavePath, which are snapshotted at construction and restored
 * in Dispose together with deleting the temp directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class DigitalBoardTests : IDisposable
{
    /// <summary>
    /// Snapshots the static picker results so Dispose can put them back after a test overwrites
    /// them.
    /// </summary>
    private readonly string[] _openPaths = StandaloneFileBrowser.OpenPaths;
    private readonly string _savePath = StandaloneFileBrowser.SavePath;
    /// <summary>
    /// A fresh temp directory per test instance. The "N" format gives a 32-digit hex name with no
    /// hyphens.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "board-" + Guid.NewGuid().ToString("N"))).FullName;
    private Callbacks _callbacks;
    private URLs _urls;

    public void Dispose()
    {
        StandaloneFileBrowser.OpenPaths = _openPaths;
        StandaloneFileBrowser.SavePath = _savePath;
        // Deletes recursively, because tests leave picked and saved files in the directory.
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Fixture files live under the server's data directory in board/materialeLIM, for example
    /// "images/diagram.jpg".
    /// </summary>
    private static string Material(string file) => Path.Combine(TestWorld.Server.DataDir, "board", "materialeLIM", file);

    // The callback module and the URL asset as the classroom scene holds them; call inside EngineHost.Build.
    private void Board(SchoolServer.Server server)
    {
        _callbacks = ScriptableObject.CreateInstance<Callbacks>();
        TestWorld.Add<CallbackContainer>("Callback Container").callbacks = _callbacks;
        _urls = ScriptableObject.CreateInstance<URLs>();
        // Upload and file listing use fixed endpoints under BaseUrl. The public URL ends with a
        // slash, unlike the other two.
        _urls.uploadUrl = server.BaseUrl + "board/upload";
        _urls.downloadUrl = server.BaseUrl + "board/files";
        _urls.dowloandUrlPublic = server.BaseUrl + "board/public/";
    }

    // The file-button factory with its prefab (icon, label) and the shared Open / Download buttons.
    private FileButtonFactory Factory(out Button open, out Button download)
    {
        var factory = TestWorld.Add<FileButtonFactory>("File Button Factory");
        open = TestWorld.Add<Button>("Open");
        download = TestWorld.Add<Button>("Download");
        // Both buttons start hidden. OpenShowsImageAudioAndVideoOnTheBoardClosingThePreviousOne
        // asserts that selecting a file shows them.
        open.gameObject.SetActive(false);
        download.gameObject.SetActive(false);
        var prefab = EngineHost.MarkPrefab(new GameObject("File Button"));
        prefab.AddComponent<Image>();
        prefab.AddComponent<Button>();
        var file = prefab.AddComponent<UIFileButton>();
        file.urls = _urls;
        // The prefab's UIFileButton points at the scene's shared action buttons, so every spawned
        // file button shares them.
        EngineHost.SetField(file, "openFileButton", open);
        EngineHost.SetField(file, "downloadFileButton", download);
        TestWorld.Add<TextMeshProUGUI>("Label", prefab.transform);
        factory.fileButtonPrefab = prefab;
        factory.audioIcon = TestWorld.Sprite("audio");
        factory.documentIcon = TestWorld.Sprite("document");
        factory.imageIcon = TestWorld.Sprite("image");
        factory.videoIcon = TestWorld.Sprite("video");
        // Select needs EventSystem.current to exist, so one is added here.
        TestWorld.Add<EventSystem>("EventSystem");
        return factory;
    }

    private static void Select(GameObject fileButton, Button action)
    {
        // The file button is made the current selection before the action is clicked. The tests
        // rely on the action applying to that selected file.
        EventSystem.current.SetSelectedGameObject(fileButton);
        TestWorld.Click(action);
    }

    [Fact]
    public void PlayerAtTheBoardSeesUploadOnlyAsProfessorAndLeavingRaisesMinusOne()
    {
        TestWorld.Start(loadLinks: false);
        Button upload = null;
        Player player = null;
        EngineHost.Build(() =>
        {
            Board(TestWorld.Server);
            var board = TestWorld.Add<DigitalBoard>("Digital Board");
            // A trigger collider at the origin. The player starts at x = 10, outside it, and
            // moving to zero is what enters it.
            board.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            EngineHost.SetField(board, "uploadButton", upload = TestWorld.Add<Button>("Upload"));
            upload.gameObject.SetActive(false);
            player = TestWorld.Add<CapsuleCollider>("FPS_Parent").gameObject.AddComponent<Player>();
            player.tag = "Player";
            player.transform.position = new Vector3(10, 0, 0);
        });
        EngineHost.RunFor(0.1f);

        // No one listens to the UI callback yet: the board still answers.
        player.transform.position = Vector3.zero;
        EngineHost.RunFor(0.1f);
        // The player enters with isProfessor at its default and the upload button appears, even
        // though no UI callback listener exists yet.
        Assert.True(upload.gameObject.activeSelf);

        var codes = new List<int>();
        _callbacks.callbackEventUI += codes.Add;
        player.transform.position = new Vector3(10, 0, 0);
        EngineHost.RunFor(0.1f);
        // The professor flag is cleared through its backing field between leaving and re-entering.
        // Leaving raises -1 and the non-professor entry raises 0, and the upload button stays
        // hidden.
        EngineHost.SetField(player, "<isProfessor>k__BackingField", false);
        player.transform.position = Vector3.zero;
        EngineHost.RunFor(0.1f);
        Assert.Equal(new[] { -1, 0 }, codes);
        Assert.False(upload.gameObject.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void UploadSendsAValidPickToItsFolderAndNothingElse()
    {
        using var server = new SchoolServer.Server();
        var requests = new List<string>();
        // The lock guards the list against the server's log callback running alongside the test's
        // reads.
        server.Log = line => { lock (requests) requests.Add(line); };
        server.Start();
        TestWorld.Start(loadLinks: false);
        Button upload = null;
        EngineHost.Build(() =>
        {
            Board(server);
            var uploader = TestWorld.Add<FileUploader>("File Uploader");
            EngineHost.SetField(uploader, "urls", _urls);
            EngineHost.SetField(uploader, "dictionary", ScriptableObject.CreateInstance<TypeExtensionDictionary>());
            upload = TestWorld.Add<Button>("Upload");
            upload.onClick.AddListener(uploader.OpenFileBrowser);
        });
        // The upper-case ".JPG" extension must still be accepted. The file is stored under the
        // images folder with its original name.
        string picture = Path.Combine(_dir, "Photo.JPG"), notes = Path.Combine(_dir, "notes.txt");
        File.Copy(Material("images/diagram.jpg"), picture);
        File.WriteAllText(notes, "not allowed");

        StandaloneFileBrowser.OpenPaths = new[] { picture };
        TestWorld.Click(upload);
        string stored = Path.Combine(server.StorageDir, "board", "materialeLIM", "images", "Photo.JPG");
        // A log line containing "uploaded" in quotes is the sign that the upload completed.
        Assert.True(EngineHost.RunUntil(() => EngineHost.Logs.Any(l => l.Contains("\"uploaded\""))));
        Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(stored));

        StandaloneFileBrowser.OpenPaths = new[] { notes };
        TestWorld.Click(upload);
        // The .txt pick is refused with the extension message, and an empty pick does nothing.
        // Exactly one request, the picture, reaches the server.
        StandaloneFileBrowser.OpenPaths = new string[0];
        TestWorld.Click(upload);
        EngineHost.RunFor(0.5f);
        Assert.Contains(EngineHost.Logs, l => l.Contains("Invalid file extension. Only .mp4, .mp3, .wma, .jpg, .pdf are allowed."));
        lock (requests) Assert.Single(requests);
    }

    [Fact]
    public void FolderButtonListsItsFilesAndDisablingTheViewClearsThem()
    {
        TestWorld.Start(loadLinks: false);
        Button folder = null;
        UIFileScrollView view = null;
        Transform viewport = null;
        FileButtonFactory factory = null;
        EngineHost.Build(() =>
        {
            Board(TestWorld.Server);
            factory = Factory(out _, out _);
            view = TestWorld.Add<UIFileScrollView>("Scroll View");
            viewport = new GameObject("Viewport").transform;
            viewport.SetParent(view.transform);
            EngineHost.SetField(view, "scrollViewportContainer", viewport);
            EngineHost.SetField(view, "dictionary", ScriptableObject.CreateInstance<TypeExtensionDictionary>());
            folder = TestWorld.Add<Button>("Images");
            var loader = folder.gameObject.AddComponent<FileDataLoader>();
            // The loader on the folder button lists the "images" folder into the scroll view's
            // viewport.
            EngineHost.SetField(loader, "remoteRelativePath", "images");
            EngineHost.SetField(loader, "urls", _urls);
            EngineHost.SetField(loader, "scrollView", view);
        });
        EngineHost.RunFrames(1);

        TestWorld.Click(folder);
        Assert.True(EngineHost.RunUntil(() => viewport.childCount > 0));
        GameObject file = viewport.GetChild(0).gameObject;
        Assert.Equal(1, viewport.childCount);
        // The single fixture file gets the image icon, and its label drops the ".jpg" extension,
        // leaving "diagram".
        Assert.Same(factory.imageIcon, file.GetComponent<Image>().sprite);
        Assert.Equal("diagram", file.GetComponentInChildren<TextMeshProUGUI>().text);

        // Disabling the scroll view removes the listed buttons within one frame.
        view.gameObject.SetActive(false);
        EngineHost.RunFrames(1);
        Assert.Equal(0, viewport.childCount);

        // With the loader destroyed, a click on the folder button writes no log at all.
        UnityEngine.Object.Destroy(folder.GetComponent<FileDataLoader>());
        EngineHost.RunFrames(1);
        int logs = EngineHost.Logs.Count;
        TestWorld.Click(folder);
        Assert.Equal(logs, EngineHost.Logs.Count);
    }

    [Fact]
    public void ALoadedDictionaryKeepsItsEditedExtensions()
    {
        var dictionary = ScriptableObject.CreateInstance<TypeExtensionDictionary>();
        // Replaces the list with a one-element copy. Awake is then invoked by reflection and must
        // keep that same list object instead of rebuilding it.
        var edited = dictionary.typeExtensions.GetRange(0, 1);
        EngineHost.SetField(dictionary, "<typeExtensions>k__BackingField", edited);
        typeof(TypeExtensionDictionary).GetMethod("Awake", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(dictionary, null);
        Assert.Same(edited, dictionary.typeExtensions);
    }

    [Fact]
    public void OpenShowsImageAudioAndVideoOnTheBoardClosingThePreviousOne()
    {
        TestWorld.Start(loadLinks: false);
        Button open = null, download = null;
        GameObject screen = null, surface = null;
        AudioSource speaker = null;
        VideoPlayer video = null;
        EngineHost.Build(() =>
        {
            Board(TestWorld.Server);
            Factory(out open, out download);
            TestWorld.Add<FileLoader>("File Loader");
            screen = TestWorld.Add<DigitalBoardScreen>("Screen").gameObject;
            var letterboxing = new GameObject("Letterboxing").transform;
            letterboxing.SetParent(screen.transform);
            // The letterboxing node is 1.5 wide. The image test shows the surface taking its width
            // and height from it, with depth set from the texture's aspect ratio.
            letterboxing.localScale = new Vector3(1.5f, 1f, 1f);
            surface = TestWorld.Add<MeshRenderer>("Screen Renderer", screen.transform).gameObject;
            var image = TestWorld.Add<DBImageViewer>("Image Viewer");
            EngineHost.SetField(image, "screen", screen.GetComponent<DigitalBoardScreen>());
            EngineHost.SetField(image, "screenRenderer", surface);
            var audio = TestWorld.Add<DBAudioPlayer>("Audio Player");
            EngineHost.SetField(audio, "audioSource", speaker = audio.gameObject.AddComponent<AudioSource>());
            var player = TestWorld.Add<DBVideoPlayer>("Video Player");
            EngineHost.SetField(player, "screen", screen.GetComponent<DigitalBoardScreen>());
            video = player.GetComponent<VideoPlayer>();
            var media = TestWorld.Add<DigitalBoardMediaHandler>("Media Handler");
            EngineHost.SetField(media, "imageViewer", image);
            EngineHost.SetField(media, "audioPlayer", audio);
            EngineHost.SetField(media, "videoPlayer", player);
            EngineHost.SetField(media, "documentReader", TestWorld.Add<DBDocumentReader>("Document Reader"));
        });
        EngineHost.RunFrames(1);
        Assert.False(screen.activeSelf);
        // Creates a button through the factory singleton, with the file name as its label and the
        // relative path as its target.
        GameObject FileButton(FileType type, string path) => FileButtonFactory.Instance.CreateFileButton(type, Path.GetFileName(path), path);

        Select(FileButton(FileType.Image, "images/diagram.jpg"), open);
        Assert.True(open.gameObject.activeSelf && download.gameObject.activeSelf);
        Assert.True(EngineHost.RunUntil(() => screen.activeSelf));
        var texture = surface.GetComponent<Renderer>().material.mainTexture;
        Assert.Equal((32, 18), (texture.width, texture.height));
        // The fixture image is 32 by 18, so depth is 1.5 * 18 / 32 = 0.84375 and the scale becomes
        // (1.5, 1, 0.84375).
        Assert.Equal(new Vector3(1.5f, 1f, 1.5f * 18 / 32), surface.transform.localScale);

        // Opening audio hides the board, clears the image texture and plays a clip named after the
        // file without its extension.
        Select(FileButton(FileType.Audio, "audio/lesson.mp3"), open);
        Assert.False(screen.activeSelf);
        Assert.Null(surface.GetComponent<Renderer>().material.mainTexture);
        Assert.True(EngineHost.RunUntil(() => speaker.isPlaying));
        Assert.Equal("lesson", speaker.clip.name);

        Select(FileButton(FileType.Video, "video/experiment.mp4"), open);
        Assert.False(speaker.isPlaying);
        Assert.True(EngineHost.RunUntil(() => screen.activeSelf));
        Assert.True(video.isPlaying);
        // Opening video stops the audio and shows the board again. The x scale becomes 320 / 240 ≈
        // 1.333 with y and z left at 1.
        Assert.Equal(new Vector3(320f / 240f, 1f, 1f), surface.transform.localScale);

        // A document closes the board and the video, and after half a second FileLoader is no
        // longer busy.
        Select(FileButton(FileType.Document, "documents/notes.pdf"), open);
        EngineHost.RunFor(0.5f);
        Assert.False(screen.activeSelf || video.isPlaying || FileLoader.Instance.isBusy);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void DownloadWritesTheFileToTheSavePathAndACancelWritesNothing()
    {
        TestWorld.Start(loadLinks: false);
        Button download = null;
        EngineHost.Build(() =>
        {
            Board(TestWorld.Server);
            Factory(out _, out download);
            TestWorld.Add<FileDownloader>("File Downloader");
        });
        EngineHost.RunFrames(1);
        GameObject file = FileButtonFactory.Instance.CreateFileButton(FileType.Audio, "lesson.mp3", "audio/lesson.mp3");

        string saved = Path.Combine(_dir, "saved.mp3");
        StandaloneFileBrowser.SavePath = saved;
        Select(file, download);
        // Success is detected through the "Successfully saved at : " log line followed by the
        // chosen path, then the saved bytes are compared with the fixture.
        Assert.True(EngineHost.RunUntil(() => EngineHost.Logs.Any(l => l.StartsWith("Successfully saved at : " + saved))));
        Assert.Equal(File.ReadAllBytes(Material("audio/lesson.mp3")), File.ReadAllBytes(saved));

        // An empty SavePath acts as a cancel: no log is written and the temp directory still holds
        // only the one saved file.
        StandaloneFileBrowser.SavePath = "";
        int logs = EngineHost.Logs.Count;
        TestWorld.Click(download);
        EngineHost.RunFor(0.5f);
        Assert.Equal(logs, EngineHost.Logs.Count);
        Assert.Single(Directory.GetFiles(_dir));
    }

    [Fact]
    public void SamplePanelsOpenAndSaveThePickedFiles()
    {
        TestWorld.Start(loadLinks: false);
        RawImage picture = null;
        Text text = null, texts = null;
        Button openImage = null, openText = null, openTexts = null, saveImage = null, saveText = null;
        EngineHost.Build(() =>
        {
            openImage = TestWorld.Add<Button>("Open Image");
            openImage.gameObject.AddComponent<CanvasSampleOpenFileImage>().output = picture = TestWorld.Add<RawImage>("Picture");
            openText = TestWorld.Add<Button>("Open Text");
            openText.gameObject.AddComponent<CanvasSampleOpenFileText>().output = text = TestWorld.Add<Text>("Text");
            openTexts = TestWorld.Add<Button>("Open Texts");
            openTexts.gameObject.AddComponent<CanvasSampleOpenFileTextMultiple>().output = texts = TestWorld.Add<Text>("Texts");
            saveImage = TestWorld.Add<Button>("Save Image");
            saveImage.gameObject.AddComponent<CanvasSampleSaveFileImage>();
            saveText = TestWorld.Add<Button>("Save Text");
            saveText.gameObject.AddComponent<CanvasSampleSaveFileText>();
        });
        EngineHost.RunFrames(1);
        string a = Path.Combine(_dir, "a.txt"), b = Path.Combine(_dir, "b.txt");
        File.WriteAllText(a, "first ");
        File.WriteAllText(b, "second");

        StandaloneFileBrowser.OpenPaths = new[] { Material("images/diagram.jpg") };
        TestWorld.Click(openImage);
        // Both tests get the same two-file pick. The single-file panel shows only the first file,
        // and the multiple panel joins both, giving "first second" thanks to the trailing space in
        // "first ".
        StandaloneFileBrowser.OpenPaths = new[] { a, b };
        TestWorld.Click(openText);
        TestWorld.Click(openTexts);
        Assert.True(EngineHost.RunUntil(() => picture.texture != null && text.text != "" && texts.text != ""));
        Assert.Equal((32, 18), (picture.texture.width, picture.texture.height));
        Assert.Equal("first ", text.text);
        Assert.Equal("first second", texts.text);

        StandaloneFileBrowser.SavePath = Path.Combine(_dir, "sample.png");
        TestWorld.Click(saveImage);
        var png = new Texture2D(2, 2);
        Assert.True(png.LoadImage(File.ReadAllBytes(StandaloneFileBrowser.SavePath)));
        // The image sample writes a 100 by 100 PNG, and the pixel at its centre is checked to be
        // red.
        Assert.Equal((100, 100, Color.red), (png.width, png.height, png.GetPixel(50, 50)));
        StandaloneFileBrowser.SavePath = Path.Combine(_dir, "sample.txt");
        TestWorld.Click(saveText);
        Assert.Equal("Example text created by StandaloneFileBrowser", File.ReadAllText(StandaloneFileBrowser.SavePath));
    }
}
