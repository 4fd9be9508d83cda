/*
 * Exercises the music laboratory: the minigames table that opens each game, the letter-by-letter
 * dialogue used by both tutorials, the Melody Guesser and the Memory Tiles piano. In the Melody
 * Guesser instruments are dragged into a slot for each song; the piano has free play and a
 * challenge sequence that grows. BuildGuesser and BuildPiano assemble each scene from panels,
 * buttons and texts, set their private fields by name through Set, and run one frame before the
 * test acts. Tests act through TestWorld.Click, Drag and Tap and advance time with RunFor,
 * RunFrame and RunUntil. They check texts, active panels, played clips, PlayerPrefs records and
 * that EngineHost logged no exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Zenroro.SchoolMetaverse.Laboratori;
using Zenroro.SchoolMetaverse.Laboratori.Musica.MelodyGuesser;
using Zenroro.SchoolMetaverse.Laboratori.Musica.MemoryTiles;
using Zenroro.SchoolMetaverse.Laboratori.Timescale;

public class MusicLabTests
{
    // ---- scene builders ----

    private static void Fresh()
    {
        // The dialogue, tutorials and scene loads run inside this started world.
        TestWorld.Start(loadLinks: false);
        // Time scale and the challenge flag are static, so they are reset here, or a game left
        // paused or mid-challenge by an earlier test would carry over.
        GameStateManager.GameTimeScale = GameStateManager.GameTS.Running;
        MemoryTilesUIManager.IsChallengeActive = false;
    }

    private static void Set(object target, params object[] pairs)
    {
        // pairs alternates field name and value: Set(x, "a", 1, "b", 2) sets a to 1 and b to 2.
        // With an odd count the last name has no value and pairs[i + 1] is out of range.
        for (int i = 0; i < pairs.Length; i += 2) EngineHost.SetField(target, (string)pairs[i], pairs[i + 1]);
    }

    private static GameObject Panel(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // worldPositionStays is false, so the child keeps its local position under the new parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    private static Button Btn(string name, GameObject parent = null, bool active = true)
    {
        // The Unity object bool test treats a null or destroyed parent alike and builds the button
        // at the root.
        var b = TestWorld.Add<Button>(name, parent ? parent.transform : null);
        b.gameObject.SetActive(active);
        return b;
    }

    private static TMP_Text Text(string name, GameObject parent = null) => TestWorld.Add<TextMeshProUGUI>(name, parent ? parent.transform : null);

    /// <summary>
    /// One mono channel at 44100 Hz, so the sample count is 44100 × seconds, e.g. 0.2 s gives 8820
    /// samples.
    /// </summary>
    private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

    /// <summary>
    /// A text starting with "!" becomes a Special message without the "!", so "!senti" becomes
    /// Special "senti"; all others are plain messages. The guesser tutorial test shows that a
    /// Special message appears without Continue and hands play to the game.
    /// </summary>
    private static List<Message> Msgs(params string[] texts) => texts.Select(t => t.StartsWith("!")
        ? new Message { messageType = Message.MessageType.Special, message = t.Substring(1) }
        : new Message { message = t }).ToList();

    /// <summary>A voice for every letter a-z, pitch rising from 1 by 0.01 a letter.</summary>
    private static CharMap Voice()
    {
        // Only the DialogueChars list is filled; the dialogue test fills mappedInfo itself. Each
        // clip is named after its letter, so tests can tell which letter was voiced.
        var map = ScriptableObject.CreateInstance<CharMap>();
        for (char c = 'a'; c <= 'z'; c++)
            map.DialogueChars.Add(new MappedChars { Letter = c, Pitch = 1f + (c - 'a') / 100f, CharClip = Clip(c.ToString(), 0.01f) });
        return map;
    }

    private static PointerEventData Pointer(GameObject drag = null, Vector3 at = default) =>
        new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, pointerDrag = drag, position = at };

    /// <summary>Hover, press, move onto the slot, release there, leave: the events the EventSystem sends.</summary>
    private static void Drag(ImageDrag item, ImageDrop slot)
    {
        // The pointer starts on the item and moves to the slot before OnDrag and OnDrop, so the
        // item is over the slot when dropped.
        PointerEventData data = Pointer(item.gameObject, item.transform.position);
        item.OnPointerEnter(data);
        item.OnBeginDrag(data);
        data.position = slot.transform.position;
        item.OnDrag(data);
        slot.OnDrop(data);
        item.OnEndDrag(data);
        item.OnPointerExit(data);
    }

    /// <summary>
    /// Waits until the text is complete and the next button is shown, so the message has finished
    /// typing and can be continued.
    /// </summary>
    private static void Shows(TMP_Text text, Button next, string message) =>
        TestWorld.Assert(EngineHost.RunUntil(() => text.text == message && next.gameObject.activeSelf), "dialogue shows " + message);

    /// <summary>
    /// References into the scene BuildGuesser makes, for the tests to click and inspect.
    /// </summary>
    private sealed class Guesser
    {
        public GuesserStages Stages;
        public AudioSource Source;
        public Songs Songs;
        public Button Play, Home, Tutorial, Accept, Undo, Confirm, Next, Listen, Restart, Continue, Refuse;
        public GameObject MainMenu, PauseMenu, Game, GameOver, TutorialPanel, Background, NameBox;
        public TMP_Text PauseText, SongName, Warning, Score, Record, TutorialText;
        public ImageDrop Slot;
        public Transform ToChoose, Chosen;

        /// <summary>
        /// Returns null while the instruments have not been laid out yet, or when the named one has
        /// been moved into Chosen.
        /// </summary>
        public ImageDrag Instrument(string name) =>
            ToChoose.GetComponentsInChildren<ImageDrag>().FirstOrDefault(d => d.InstrumentName == name);
    }

    /// <summary>The Melody Guesser scene: ten 0.2 s songs whose only instrument is the piano; a guitar to choose too.</summary>
    private static Guesser BuildGuesser(List<Message> tutorial, List<Message> refused)
    {
        var g = new Guesser { Songs = ScriptableObject.CreateInstance<Songs>() };
        Sprite piano = TestWorld.Sprite("piano"), guitar = TestWorld.Sprite("guitar");
        // Each song's only instrument is the piano, so Piano is always a right pick and Chitarra
        // always a wrong one.
        for (int i = 0; i < 10; i++)
            g.Songs.SongValues.Add(new SongValues { SongName = "Song " + i, Clip = Clip("song" + i, 0.2f), Instruments = new List<Sprite> { piano } });
        g.Songs.InstrumentList.Add(new Instruments { InstrumentName = "Piano", InstrumentSprite = piano });
        g.Songs.InstrumentList.Add(new Instruments { InstrumentName = "Chitarra", InstrumentSprite = guitar });
        EngineHost.Build(() =>
        {
            g.Stages = TestWorld.Add<GuesserStages>("Melody Guesser");
            g.Source = g.Stages.gameObject.AddComponent<AudioSource>();
            g.MainMenu = Panel("Main Menu");
            g.Play = Btn("Play", g.MainMenu);
            g.Home = Btn("Home", null, false);
            g.Tutorial = Btn("Tutorial", null, false);
            g.PauseMenu = Panel("Pause", null, false);
            g.Accept = Btn("Accept", g.PauseMenu);
            g.Undo = Btn("Undo", g.PauseMenu);
            g.PauseText = Text("Pause Text", g.PauseMenu);
            g.Game = Panel("Game", null, false);
            g.Confirm = Btn("Confirm", g.Game);
            g.Next = Btn("Next", g.Game, false);
            g.Listen = Btn("Listen", g.Game);
            g.SongName = Text("Song Name", g.Game);
            g.Warning = Text("Warning", g.Game);
            g.Score = Text("Score", g.Game);
            g.Record = Text("Record");
            g.NameBox = Panel("Instrument Name", g.Game, false);
            Text("Label", g.NameBox);
            // The instruments area is an ImageDrop too, but only the slot below is marked as a
            // drop container.
            var area = TestWorld.Add<ImageDrop>("Instruments Area", g.Game.transform);
            g.ToChoose = TestWorld.Add<GridLayoutGroup>("To Choose", area.transform).transform;
            // The template carries an ImageDrag plus Right (child 0) and Wrong (child 1), both
            // hidden. The scoring test reads these children on chosen instruments, and the
            // template itself stays inactive.
            var template = TestWorld.Add<Image>("Instrument", g.ToChoose);
            Set(template.gameObject.AddComponent<ImageDrag>(), "guesserGame", g.Stages);
            Panel("Right", template.gameObject, false);
            Panel("Wrong", template.gameObject, false);
            template.gameObject.SetActive(false);
            g.Slot = TestWorld.Add<ImageDrop>("Slot", g.Game.transform);
            // The slot is placed away from the origin, so Drag moves the pointer to a distinct
            // position.
            g.Slot.transform.position = new Vector3(300, 100, 0);
            Set(g.Slot, "isDropContainer", true);
            g.Chosen = TestWorld.Add<GridLayoutGroup>("Chosen", g.Slot.transform).transform;
            g.GameOver = Panel("Game Over", null, false);
            g.Restart = Btn("Restart", g.GameOver);
            // Two pause messages: the home button asks with the first and the tutorial button with
            // the second.
            Set(g.Stages, "pauseMessages", Msgs("Tornare al menu?", "Rivedere il tutorial?"), "songsContainer", g.Songs, "audioSource", g.Source,
                "pickUpClip", Clip("pick", 0.05f), "dropClip", Clip("drop", 0.05f), "hoverClip", Clip("hover", 0.05f),
                "confirmClip", Clip("confirm", 0.05f), "gameOverClip", Clip("over", 0.05f),
                "mainMenu", g.MainMenu, "playButton", g.Play, "laboratoryButton", Btn("Laboratory", g.MainMenu),
                "homeButton", g.Home, "tutorialButton", g.Tutorial, "pauseMenu", g.PauseMenu, "acceptButton", g.Accept,
                "undoButton", g.Undo, "pauseText", g.PauseText, "game", g.Game, "confirmButton", g.Confirm,
                "nextLevelButton", g.Next, "listenButton", g.Listen, "songNameText", g.SongName, "warningText", g.Warning,
                "scoreText", g.Score, "highScoreText", g.Record, "instrumentImage", template.gameObject,
                "instrumentsToChooseLayout", g.ToChoose.GetComponent<GridLayoutGroup>(),
                "chosenInstrumentsLayout", g.Chosen.GetComponent<GridLayoutGroup>(), "gameOver", g.GameOver,
                "restartButton", g.Restart, "exitButton", Btn("Exit", g.GameOver));
            // The name box is set through a public member rather than by field name.
            g.Stages.InstrumentNameContainer = g.NameBox;

            // The guesser's tutorial uses its own main and interrupted message lists and the same
            // audio source as the game.
            var guide = TestWorld.Add<GuesserTutorialManager>("Tutorial");
            g.TutorialPanel = Panel("Tutorial Panel", null, false);
            g.Background = Panel("Background", null, false);
            g.Continue = Btn("Continue", g.TutorialPanel);
            g.Refuse = Btn("Refuse", g.TutorialPanel);
            g.TutorialText = Text("Tutorial Text", g.TutorialPanel);
            Set(guide, "tutorialMessages", tutorial, "interruptedTutorialMessages", refused, "guesserGame", g.Stages,
                "audioSource", g.Source, "charMap", Voice(), "tutorialPanel", g.TutorialPanel, "backgroundPanel", g.Background,
                "continueButton", g.Continue, "refuseButton", g.Refuse, "tutorialText", g.TutorialText);
        });
        // One frame runs before the test acts on the scene.
        EngineHost.RunFrame();
        return g;
    }

    /// <summary>
    /// References into the scene BuildPiano makes.
    /// </summary>
    private sealed class Piano
    {
        public MemoryTilesUIManager Ui;
        public PianoPlayer Player;
        public MemoryChallenger Challenger;
        public AudioSource Source;
        public List<PianoTile> Tiles = new List<PianoTile>();
        public List<AudioClip> Keys = new List<AudioClip>();
        public Material Highlight;
        public Button Free, Challenge, Laboratory, Home, Info, Confirm, Undo, Continue, Refuse;
        public Toggle Notes;
        public TMP_Text Timer, Outcome, Score, Record, PauseText, TutorialText;
        public GameObject Selection, GameOver, SubMenu, TutorialPanel;

        /// <summary>The keys the piano played since the mark, as the tiles that hold them.</summary>
        public List<PianoTile> HeardSince(int mark) =>
            Source.PlayedClips.Skip(mark).Where(Keys.Contains).Select(c => Tiles[Keys.IndexOf(c)]).ToList();
    }

    /// <summary>The Memory Tiles scene: four keys, each with a note label and a glitter (its last child).</summary>
    private static Piano BuildPiano(List<Message> challenge, List<Message> free)
    {
        var p = new Piano { Highlight = new Material((Shader)null) { name = "Highlight" } };
        EngineHost.Build(() =>
        {
            var manager = new GameObject("Game Manager");
            p.Source = manager.AddComponent<AudioSource>();
            p.Player = manager.AddComponent<PianoPlayer>();
            p.Challenger = manager.AddComponent<MemoryChallenger>();
            // Key i gets note i; its first child is the note label and its second the hidden
            // glitter, which the tests reach through GetChild(0) and GetChild(1).
            for (int i = 0; i < 4; i++)
            {
                var tile = TestWorld.Add<PianoTile>("Key " + i);
                tile.Note = (PianoTile.NoteType)i;
                tile.gameObject.AddComponent<MeshRenderer>();
                Panel("Label", tile.gameObject);
                Panel("Glitter", tile.gameObject, false);
                p.Tiles.Add(tile);
                p.Keys.Add(Clip("note" + i, 0.3f));
            }
            Set(p.Player, "pianoTiles", p.Tiles, "keys", p.Keys);

            p.Ui = TestWorld.Add<MemoryTilesUIManager>("UI Manager");
            p.Selection = Panel("Selection");
            p.Free = Btn("Free", p.Selection);
            p.Challenge = Btn("Challenge", p.Selection);
            p.Laboratory = Btn("Laboratory", p.Selection);
            p.Timer = Text("Timer");
            p.Outcome = Text("Outcome");
            p.Outcome.gameObject.SetActive(false);
            p.Score = Text("Score", Panel("Score Box", null, false));
            p.Record = Text("Record", Panel("Record Box", null, false));
            p.Notes = TestWorld.Add<Toggle>("Notes", Panel("Notes Box", null, false).transform);
            // The Toggle's backing field is set directly, so it starts on without any
            // value-changed listener being called.
            Set(p.Notes, "m_IsOn", true);
            p.GameOver = Panel("Game Over", null, false);
            p.Home = Btn("Home", null, false);
            p.Info = Btn("Info", null, false);
            p.SubMenu = Panel("Back To Menu", null, false);
            p.Confirm = Btn("Confirm", p.SubMenu);
            p.Undo = Btn("Undo", p.SubMenu);
            p.PauseText = Text("Pause Text", p.SubMenu);
            Set(p.Ui, "selectionMenu", p.Selection, "freeModeButton", p.Free, "challengeModeButton", p.Challenge,
                "laboratoryButton", p.Laboratory, "timerText", p.Timer, "correctOutcomeText", p.Outcome, "userScoreText", p.Score,
                "highScoreText", p.Record, "seeNotesToggle", p.Notes, "gameOverMenu", p.GameOver,
                "tryAgainButton", Btn("Try Again", p.GameOver), "mainMenuButton", Btn("Main Menu", p.GameOver),
                "homeButton", p.Home, "infoButton", p.Info, "confirmButton", p.Confirm, "undoButton", p.Undo,
                "pauseText", p.PauseText, "mainSubMenu", p.SubMenu, "pauseMessages", Msgs("Tornare al menu?", "Rivedere il tutorial?"),
                "gameManager", manager, "vfxTexture", Panel("VFX"), "gameStartVFX", Panel("Start VFX", null, false),
                "gameOverVFX", Panel("Over VFX", null, false), "passedLevelVFX", Panel("Passed VFX", null, false),
                "countdownClip", Clip("tick", 0.1f), "startClip", Clip("go", 0.1f), "winClip", Clip("win", 0.1f), "gameOverClip", Clip("lost", 0.1f));
            // The challenger switches keys between a standard and a highlight material.
            Set(p.Challenger, "uiManager", p.Ui, "pianoStandardMaterial", new Material((Shader)null) { name = "Standard" },
                "pianoHighlightMaterial", p.Highlight);

            var guide = TestWorld.Add<MemoryTutorialManager>("Tutorial");
            p.TutorialPanel = Panel("Tutorial Panel", null, false);
            p.Continue = Btn("Continue", p.TutorialPanel);
            p.Refuse = Btn("Refuse", p.TutorialPanel);
            p.TutorialText = Text("Tutorial Text", p.TutorialPanel);
            // Challenge, interrupted and free-mode messages are separate lists; the free-mode
            // refusal test replaces the interrupted list afterwards.
            Set(guide, "tutorialMessages", challenge, "interruptedTutorialMessages", Msgs("salti"), "freeModeMessages", free,
                "challenger", p.Challenger, "audioSource", p.Source, "charMap", Voice(), "tutorialPanel", p.TutorialPanel,
                "backgroundPanel", Panel("Background", null, false), "continueButton", p.Continue, "refuseButton", p.Refuse,
                "tutorialText", p.TutorialText);
        });
        // One frame runs before the test acts on the scene.
        EngineHost.RunFrame();
        return p;
    }

    private static void Press(PianoTile tile) => tile.OnPointerDown(Pointer());

    private static void Release(PianoTile tile) => tile.OnPointerUp(Pointer());

    /// <summary>
    /// The key is held for 0.1 s; the 0.4 s after the release leaves time for its animation before
    /// the next tap.
    /// </summary>
    private static void Tap(PianoTile tile)
    {
        Press(tile);
        EngineHost.RunFor(0.1f);
        Release(tile);
        EngineHost.RunFor(0.4f);
    }

    // ---- jobs ----

    [Fact]
    public void TableShowsThePromptThenTheChoiceAndLoadsEachGame()
    {
        Fresh();
        // The table is built again for each game, since each iteration ends by loading another
        // scene.
        foreach (string game in new[] { "MemoryTiles", "MelodyGuesser" })
        {
            GameObject prompt = null, choice = null;
            Button open = null, memory = null, melody = null;
            EngineHost.Build(() =>
            {
                var table = TestWorld.Add<MinigamesTable>("Minigames Table");
                table.gameObject.AddComponent<BoxCollider>().isTrigger = true;
                prompt = Panel("Prompt", null, false);
                open = Btn("Open", prompt);
                choice = Panel("Choice", null, false);
                memory = Btn("Memory Tiles", choice);
                melody = Btn("Melody Guesser", choice);
                Set(table, "triggerMenu", prompt, "openGameMenuButton", open, "gameSelectionMenu", choice,
                    "memoryTilesButton", memory, "melodyGuesserButton", melody, "closePanelButton", Btn("Close", choice));
            });
            // The cat is a collider at the origin, inside the table's trigger but not tagged
            // Player, so it must not open the prompt.
            var cat = TestWorld.Add<BoxCollider>("Cat");
            var player = TestWorld.Add<BoxCollider>("FPS_Parent");
            player.tag = "Player";
            player.transform.position = new Vector3(5, 0, 0);
            // With the player at x 5, outside the trigger, the prompt stays hidden.
            EngineHost.RunFrames(3);
            Assert.False(prompt.activeSelf);

            // Moving the player into the trigger shows the prompt after a couple of frames.
            player.transform.position = Vector3.zero;
            EngineHost.RunFrames(2);
            Assert.True(prompt.activeSelf);
            TestWorld.Click(open);
            Assert.True(choice.activeSelf && !prompt.activeSelf);
            // Walking away closes both the prompt and the game choice.
            player.transform.position = new Vector3(5, 0, 0);
            EngineHost.RunFrames(2);
            Assert.False(choice.activeSelf || prompt.activeSelf);

            player.transform.position = Vector3.zero;
            EngineHost.RunFrames(2);
            TestWorld.Click(open);
            // Each button loads the scene named after its game.
            TestWorld.Click(game == "MemoryTiles" ? memory : melody);
            EngineHost.RunFrame();
            Assert.Equal(game, SceneManager.GetActiveScene().name);
        }
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void DialogueTypesALetterAtATimeVoicingMappedLetters()
    {
        Fresh();
        CharMap map = Voice();
        // Voice fills only the list, so the letter-to-clip lookup that DisplayText uses is filled
        // here.
        foreach (MappedChars c in map.DialogueChars) map.mappedInfo.Add(c.Letter, c.CharClip);
        var text = Text("Text");
        var voice = TestWorld.Add<AudioSource>("Voice");
        List<Message> messages = Msgs("Ciao Pino");
        var source = new CancellationTokenSource();
        var lengths = new List<int>();
        var voiced = new List<(string, float)>();
        Task typing = DialogueManager.DisplayText(messages, 0, text, voice, map, source, source.Token);
        // Each frame records the shown length and, when a new clip has played, its name and the
        // pitch at that moment.
        Assert.True(EngineHost.RunUntil(() =>
        {
            lengths.Add(text.text.Length);
            if (voice.PlayedClips.Count > voiced.Count) voiced.Add((voice.PlayedClips.Last().name, voice.pitch));
            return typing.IsCompleted;
        }));
        Assert.Equal("Ciao Pino", text.text);
        // Consecutive lengths differ by 0 or 1, so letters appear one at a time.
        Assert.All(lengths.Zip(lengths.Skip(1)), step => Assert.InRange(step.Second - step.First, 0, 1));
        // Nine characters at no less than 0.03 s each.
        Assert.True(Time.time >= 9 * 0.03f);
        // A letter is voiced when the text reaches an even length.
        Assert.Equal(new[] { ("i", 1.08f), ("o", 1.14f), ("p", 1.15f), ("n", 1.13f) }, voiced);

        // Index 1 is past the only message, so the task is already complete and the pitch is back
        // at 1.
        Assert.True(DialogueManager.DisplayText(messages, 1, text, voice, map, source, source.Token).IsCompleted);
        Assert.Equal(1f, voice.pitch);

        source = new CancellationTokenSource();
        typing = DialogueManager.DisplayText(Msgs("Buongiorno a tutti"), 0, text, voice, map, source, source.Token);
        EngineHost.RunFor(0.2f);
        // Cancelling mid-sentence ends the task, and the text stays as it was at the cancel.
        source.Cancel();
        string shown = text.text;
        EngineHost.RunFor(1f);
        Assert.True(typing.IsCompleted);
        Assert.Equal(shown, text.text);
        // After 0.2 s at least one letter is shown, and at most ten of "Buongiorno a tutti".
        Assert.InRange(shown.Length, 1, 10);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void GuesserTutorialSwitchesListsHandsOverTheActionsAndStartsTheGame()
    {
        Fresh();
        // "senti" and "prova" are Special messages; the other four wait for Continue.
        Guesser g = BuildGuesser(Msgs("ciao", "ascolta", "!senti", "trascina", "!prova", "bravo"), Msgs("salti", "ok"));
        TestWorld.Click(g.Play);
        Assert.True(g.TutorialPanel.activeSelf && !g.MainMenu.activeSelf);
        Shows(g.TutorialText, g.Continue, "ciao");
        TestWorld.Click(g.Continue);
        Shows(g.TutorialText, g.Continue, "ascolta");
        // Refuse switches to the interrupted list; refusing again goes back to the main list at
        // the message it left, "ascolta".
        TestWorld.Click(g.Refuse);
        Shows(g.TutorialText, g.Continue, "salti");
        TestWorld.Click(g.Refuse);
        Shows(g.TutorialText, g.Continue, "ascolta");

        // Continuing reaches the Special "senti": the game shows, both tutorial buttons hide and
        // song 0 plays.
        TestWorld.Click(g.Continue);
        Assert.True(EngineHost.RunUntil(() => g.Game.activeSelf));
        Assert.False(g.Continue.gameObject.activeSelf || g.Refuse.gameObject.activeSelf);
        Assert.Equal("senti", g.TutorialText.text);
        Assert.Equal("Song 0", g.SongName.text);
        Assert.Contains(g.Songs.SongValues[0].Clip, g.Source.PlayedClips);
        Shows(g.TutorialText, g.Continue, "trascina");

        // The Special "prova" waits for the player; dragging the piano into the slot moves on to
        // "bravo".
        TestWorld.Click(g.Continue);
        Assert.True(EngineHost.RunUntil(() => g.Instrument("Piano") != null));
        Assert.False(g.Background.activeSelf || g.Continue.gameObject.activeSelf);
        EngineHost.RunFrame();
        Drag(g.Instrument("Piano"), g.Slot);
        Assert.Equal(1, g.Chosen.childCount);
        Shows(g.TutorialText, g.Continue, "bravo");

        // Finishing the tutorial hides its panel and sets the time scale to Running. A frame later
        // both instruments are back to choose, the slot is empty, the song plays and Home is
        // shown.
        TestWorld.Click(g.Continue);
        Assert.True(EngineHost.RunUntil(() => !g.TutorialPanel.activeSelf));
        Assert.Equal(GameStateManager.GameTS.Running, GameStateManager.GameTimeScale);
        EngineHost.RunFrame();
        Assert.Equal(2, g.ToChoose.GetComponentsInChildren<ImageDrag>().Length);
        Assert.Equal(0, g.Chosen.childCount);
        Assert.True(g.Source.isPlaying && g.Home.gameObject.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void GuesserScoresTenStagesSavesTheRecordAndAsksBeforeLeaving()
    {
        Fresh();
        PlayerPrefs.SetInt("HighScoreGuesser", 100);
        Guesser g = BuildGuesser(Msgs("ciao"), Msgs("salti"));
        // The stored record is shown as soon as the scene is built.
        Assert.Equal("RECORD: 100", g.Record.text);
        TestWorld.Click(g.Play);
        Shows(g.TutorialText, g.Continue, "ciao");
        TestWorld.Click(g.Continue);
        Assert.True(EngineHost.RunUntil(() => g.Game.activeSelf));

        // The tutorial button asks first; undo goes back to the song, which waits meanwhile.
        Assert.False(g.Confirm.interactable || g.Listen.interactable);
        TestWorld.Click(g.Tutorial);
        Assert.True(g.PauseMenu.activeSelf);
        Assert.Equal("Rivedere il tutorial?", g.PauseText.text);
        // Half a second in the pause menu still leaves Confirm off.
        EngineHost.RunFor(0.5f);
        Assert.False(g.Confirm.interactable);
        TestWorld.Click(g.Undo);
        Assert.False(g.PauseMenu.activeSelf);
        Assert.True(EngineHost.RunUntil(() => g.Confirm.interactable && g.Listen.interactable));

        // An empty slot flashes the warning.
        TestWorld.Click(g.Confirm);
        // 0.4 s after the click the warning is fully shown; 1 s later it has faded to 0, and Next
        // stays hidden.
        EngineHost.RunFor(0.4f);
        Assert.Equal(1f, g.Warning.canvasRenderer.GetAlpha());
        EngineHost.RunFor(1f);
        Assert.Equal(0f, g.Warning.canvasRenderer.GetAlpha());
        Assert.False(g.Next.gameObject.activeSelf);

        for (int stage = 0; stage < 10; stage++)
        {
            Assert.True(EngineHost.RunUntil(() => g.Confirm.interactable));
            Assert.Equal("Song " + stage, g.SongName.text);
            Assert.Equal(g.Songs.SongValues[stage].Clip, g.Source.PlayedClips.Last(c => c.name.StartsWith("song")));
            // Stage 0 picks the right piano and the wrong guitar (score 30), stage 1 only the
            // wrong guitar (score back to 0), and stages 2 to 9 only the piano, ending at 560.
            string[] picks = stage == 0 ? new[] { "Piano", "Chitarra" } : stage == 1 ? new[] { "Chitarra" } : new[] { "Piano" };
            foreach (string pick in picks) Drag(g.Instrument(pick), g.Slot);
            TestWorld.Click(g.Confirm);
            if (stage == 0)
            {
                Assert.Equal("PUNTEGGIO: 30", g.Score.text);
                Transform piano = g.Chosen.GetChild(0), guitar = g.Chosen.GetChild(1);
                // The Right child shows on the piano and the Wrong child on the guitar.
                Assert.True(piano.GetChild(0).gameObject.activeSelf && !piano.GetChild(1).gameObject.activeSelf);
                Assert.True(guitar.GetChild(1).gameObject.activeSelf && !guitar.GetChild(0).gameObject.activeSelf);
            }
            if (stage == 1) Assert.Equal("PUNTEGGIO: 0", g.Score.text);
            // Next moves to the following song; a frame passes before the next stage is checked.
            TestWorld.Click(g.Next);
            EngineHost.RunFrame();
        }
        Assert.True(g.GameOver.activeSelf && !g.Game.activeSelf && !g.Home.gameObject.activeSelf);
        Assert.Equal("PUNTEGGIO: 560", g.Score.text);
        Assert.Equal("RECORD: 560", g.Record.text);
        // 560 beats the stored 100, so it becomes the record both on screen and in PlayerPrefs.
        Assert.Equal(560, PlayerPrefs.GetInt("HighScoreGuesser"));

        // Home asks first; accepting goes back to the menu.
        TestWorld.Click(g.Restart);
        TestWorld.Click(g.Home);
        Assert.Equal("Tornare al menu?", g.PauseText.text);
        TestWorld.Click(g.Accept);
        Assert.True(g.MainMenu.activeSelf && !g.Game.activeSelf && !g.PauseMenu.activeSelf);
        // Going back to the menu resets the score to 0.
        Assert.Equal("PUNTEGGIO: 0", g.Score.text);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void GuesserDragEndedInAPauseReturnsAndRestartHidesNext()
    {
        Fresh();
        Guesser g = BuildGuesser(Msgs("ciao"), Msgs("salti"));
        // Starting the game directly skips the tutorial.
        GameStateManager.StartGame();
        Assert.True(EngineHost.RunUntil(() => g.Confirm.interactable));
        ImageDrag piano = g.Instrument("Piano");
        // The drag begins during play, Home pauses the game, the drag ends while paused, and Undo
        // resumes; the piano must be back in the choice area.
        piano.OnBeginDrag(Pointer(piano.gameObject));
        TestWorld.Click(g.Home);
        piano.OnEndDrag(Pointer(piano.gameObject));
        TestWorld.Click(g.Undo);
        Assert.Same(g.ToChoose, piano.transform.parent);

        for (int stage = 0; stage < 10; stage++)
        {
            Assert.True(EngineHost.RunUntil(() => g.Confirm.interactable));
            Drag(g.Instrument("Piano"), g.Slot);
            TestWorld.Click(g.Confirm);
            TestWorld.Click(g.Next);
            EngineHost.RunFrame();
        }
        TestWorld.Click(g.Restart);
        // Restarting after the tenth stage shows Confirm again and hides Next.
        Assert.True(g.Confirm.gameObject.activeSelf && !g.Next.gameObject.activeSelf);
    }

    [Fact]
    public void FreeModeKeysPlayGlitterAndTilt()
    {
        Fresh();
        Piano p = BuildPiano(Msgs("sfida"), Msgs("suona libero"));
        TestWorld.Click(p.Free);
        Assert.False(p.Selection.activeSelf);
        Shows(p.TutorialText, p.Continue, "suona libero");
        // While the free-mode message shows, pressing a key plays nothing.
        Press(p.Tiles[2]);
        Assert.DoesNotContain(p.Keys[2], p.Source.PlayedClips);
        TestWorld.Click(p.Continue);
        // Continue ends the message and enables the piano player.
        Assert.True(EngineHost.RunUntil(() => p.Player.enabled));

        PianoTile key = p.Tiles[2];
        Press(key);
        Assert.Equal(p.Keys[2], p.Source.PlayedClips.Last());
        // Pressing plays that key's clip and shows its glitter.
        Assert.True(key.transform.GetChild(1).gameObject.activeSelf);
        EngineHost.RunFor(0.5f);
        // After being held 0.5 s the key is tilted 2.8 degrees on x, compared to two decimal
        // places.
        Assert.Equal(2.8f, key.transform.eulerAngles.x, 2);
        Release(key);
        EngineHost.RunFor(0.3f);
        // After the release the key is level again within 0.3 s, and its glitter hides 0.3 s after
        // that.
        Assert.Equal(0f, key.transform.eulerAngles.x, 2);
        EngineHost.RunFor(0.3f);
        Assert.False(key.transform.GetChild(1).gameObject.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ChallengeGrowsTheSequenceScoresAndEndsOnAWrongKey()
    {
        Fresh();
        PlayerPrefs.SetInt("HighScore", 100);
        // "premi il tasto" is a Special message: the tutorial plays key 0 and waits for the player
        // to tap it.
        Piano p = BuildPiano(Msgs("ciao", "!premi il tasto", "bravo"), Msgs("libero"));
        Assert.Equal("RECORD: 100", p.Record.text);
        TestWorld.Click(p.Challenge);
        Shows(p.TutorialText, p.Continue, "ciao");
        TestWorld.Click(p.Continue);
        Assert.True(EngineHost.RunUntil(() => p.Player.enabled));
        Assert.Contains(p.Keys[0], p.Source.PlayedClips);
        Tap(p.Tiles[0]);
        Shows(p.TutorialText, p.Continue, "bravo");

        TestWorld.Click(p.Continue);
        // The countdown shows 3, 2, 1 and "VIA!" in turn.
        foreach (string count in new[] { "3", "2", "1", "VIA!" })
            Assert.True(EngineHost.RunUntil(() => p.Timer.text == count), count);
        // Clips played before this mark are ignored, so only the sequence played after the
        // countdown is read.
        int mark = p.Source.PlayedClips.Count;
        Assert.True(EngineHost.RunUntil(() => p.Player.enabled));
        List<PianoTile> sequence = p.HeardSince(mark);
        Assert.Single(sequence);

        // The notes toggle hides every key's label and shows them again when clicked a second
        // time.
        TestWorld.Click(p.Notes);
        Assert.All(p.Tiles, t => Assert.False(t.transform.GetChild(0).gameObject.activeSelf));
        TestWorld.Click(p.Notes);
        Assert.All(p.Tiles, t => Assert.True(t.transform.GetChild(0).gameObject.activeSelf));

        Tap(sequence[0]);
        // The right key raises the score to 130, above the stored 100, so the record is updated
        // and saved.
        Assert.Equal("PUNTEGGIO: 130", p.Score.text);
        Assert.Equal("RECORD: 130", p.Record.text);
        Assert.Equal(130, PlayerPrefs.GetInt("HighScore"));
        Assert.True(EngineHost.RunUntil(() => p.Outcome.text == "OTTIMO!" && p.Outcome.gameObject.activeSelf));
        mark = p.Source.PlayedClips.Count;
        Assert.True(EngineHost.RunUntil(() => p.Player.enabled));
        List<PianoTile> longer = p.HeardSince(mark);
        // The sequence grows by one key and keeps the previous key first.
        Assert.Equal(2, longer.Count);
        Assert.Same(sequence[0], longer[0]);

        foreach (PianoTile key in longer) Tap(key);
        Assert.Equal("PUNTEGGIO: 280", p.Score.text);
        mark = p.Source.PlayedClips.Count;
        // Waits for the player to be disabled while the sequence plays, then enabled again for
        // input.
        Assert.True(EngineHost.RunUntil(() => !p.Player.enabled));
        Assert.True(EngineHost.RunUntil(() => p.Player.enabled));
        Assert.Equal(3, p.HeardSince(mark).Count);
        // A tile other than the sequence's first key is wrong: the game ends and score and record
        // stay at 280.
        Tap(p.Tiles.First(t => t != longer[0]));
        Assert.True(EngineHost.RunUntil(() => p.GameOver.activeSelf));
        Assert.Equal("PUNTEGGIO: 280", p.Score.text);
        Assert.Equal(280, PlayerPrefs.GetInt("HighScore"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void PauseHoldsTheChallengeUndoResumesConfirmLeaves()
    {
        Fresh();
        Piano p = BuildPiano(Msgs("ciao"), Msgs("libero"));
        TestWorld.Click(p.Challenge);
        Shows(p.TutorialText, p.Continue, "ciao");
        TestWorld.Click(p.Continue);
        Assert.True(EngineHost.RunUntil(() => p.Timer.text == "3"));

        // Info asks before showing the tutorial and hides Home meanwhile.
        TestWorld.Click(p.Info);
        Assert.True(p.SubMenu.activeSelf && !p.Home.gameObject.activeSelf);
        Assert.Equal("Rivedere il tutorial?", p.PauseText.text);
        int played = p.Source.PlayedClips.Count;
        // While paused for 3 s the countdown stays at 3 and no clip plays.
        EngineHost.RunFor(3f);
        Assert.Equal("3", p.Timer.text);
        Assert.Equal(played, p.Source.PlayedClips.Count);
        TestWorld.Click(p.Undo);
        Assert.True(!p.SubMenu.activeSelf && p.Home.gameObject.activeSelf);
        Assert.True(EngineHost.RunUntil(() => p.Timer.text == "2"));

        // Confirming returns to the tutorial: the time scale becomes Tutorial and the timer is
        // hidden.
        TestWorld.Click(p.Info);
        TestWorld.Click(p.Confirm);
        Assert.Equal(GameStateManager.GameTS.Tutorial, GameStateManager.GameTimeScale);
        Assert.True(p.TutorialPanel.activeSelf && !p.SubMenu.activeSelf && !p.Timer.gameObject.activeSelf);
        Shows(p.TutorialText, p.Continue, "ciao");
        TestWorld.Click(p.Continue);
        Assert.True(EngineHost.RunUntil(() => p.Timer.text == "VIA!"));

        // Home asks before leaving; confirming shows the selection menu, disables the challenger
        // and clears the challenge flag.
        TestWorld.Click(p.Home);
        Assert.Equal("Tornare al menu?", p.PauseText.text);
        TestWorld.Click(p.Confirm);
        Assert.True(p.Selection.activeSelf && !p.SubMenu.activeSelf && !p.Challenger.enabled);
        Assert.False(MemoryTilesUIManager.IsChallengeActive);

        // The laboratory button loads the LAB_Musica scene.
        TestWorld.Click(p.Laboratory);
        EngineHost.RunFrame();
        Assert.Equal("LAB_Musica", SceneManager.GetActiveScene().name);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ALowerLaterScoreKeepsTheRecordAndQuittingTheCountdownHidesItsEffects()
    {
        Fresh();
        PlayerPrefs.SetInt("HighScore", 100);
        Piano p = BuildPiano(Msgs("ciao"), Msgs("libero"));
        // 300 beats the stored 100 and becomes the record; the later 200 leaves 300 in place.
        p.Ui.SetScore(300);
        TestWorld.Click(p.Challenge);
        Shows(p.TutorialText, p.Continue, "ciao");
        TestWorld.Click(p.Continue);
        Assert.True(EngineHost.RunUntil(() => p.Timer.text == "3"));
        p.Ui.SetScore(200);
        Assert.Equal(300, PlayerPrefs.GetInt("HighScore"));
        TestWorld.Click(p.Home);
        TestWorld.Click(p.Confirm);
        // GameObject.Find returns only active objects, so neither effect may still be showing
        // after quitting during the countdown.
        Assert.Null(GameObject.Find("Start VFX") ?? GameObject.Find("VFX"));
    }

    [Fact]
    public void TutorialDuringAReplayedKeysReleaseLetsItRise()
    {
        Fresh();
        Piano p = BuildPiano(Msgs("ciao"), Msgs("libero"));
        TestWorld.Click(p.Challenge);
        Shows(p.TutorialText, p.Continue, "ciao");
        TestWorld.Click(p.Continue);
        Assert.True(EngineHost.RunUntil(() => p.Player.enabled));
        // The last key clip played since the start is the key the sequence replayed last.
        PianoTile key = p.HeardSince(0).Last();
        Tap(key);
        // After the tap, waits until the key is tilted past 2.7 degrees again, then lets one more
        // frame pass.
        Assert.True(EngineHost.RunUntil(() => key.transform.eulerAngles.x > 2.7f));
        EngineHost.RunFrame();
        TestWorld.Click(p.Info);
        // Entering the tutorial at that point must still let the key return to level within 0.5 s.
        TestWorld.Click(p.Confirm);
        EngineHost.RunFor(0.5f);
        Assert.Equal(0f, key.transform.eulerAngles.x, 2);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void FreeModeRefusedTwiceResumesTheFreeModeMessages()
    {
        Fresh();
        Piano p = BuildPiano(Msgs("sfida"), Msgs("libero", "suona"));
        // The interrupted list is given two messages, so the second refusal is tested from inside
        // that list.
        Set(Object.FindObjectOfType<MemoryTutorialManager>(), "interruptedTutorialMessages", Msgs("salti", "ok"));
        TestWorld.Click(p.Free);
        Shows(p.TutorialText, p.Continue, "libero");
        TestWorld.Click(p.Refuse);
        Shows(p.TutorialText, p.Continue, "salti");
        // Refusing from inside the interrupted list returns to the free-mode messages at "libero".
        TestWorld.Click(p.Refuse);
        Shows(p.TutorialText, p.Continue, "libero");
    }
}
