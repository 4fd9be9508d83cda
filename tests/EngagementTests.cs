/*
 * Tests the coin-and-sticker engagement feature in a hosted engine world. StartCampus resets the
 * static sticker record and can write a save file. It then builds five coins with spawn spots,
 * sticker prefabs, locked sticker buttons, a spawner, a player, a camera, and a diary display
 * wired to a rotate-and-scale trigger. Each test runs frames or simulated seconds, moves the
 * player or the mouse, and checks live coins, button states, sticker transforms and the saved
 * JSON. SaveOnLeaving must run before Saved is read back in tests that check what leaving writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Zenroro.SchoolMetaverse.Engagement;

public class EngagementTests
{
    /// <summary>
    /// Number of coins, spots, sticker prefabs and buttons built per campus, and the length of
    /// tracked_coins in every record made by Data.
    /// </summary>
    private const int Count = 5;
    private CoinSpawner m_spawner;
    private Transform m_diary;
    private GameObject m_frame, m_player;
    private EventTrigger m_rotSize;
    /// <summary>
    /// Cleared at each StartCampus, so after a restart within one test, button i is again the
    /// button for coin i.
    /// </summary>
    private readonly List<Button> m_buttons = new List<Button>();

    /// <summary>
    /// The same file StartCampus writes and Saved reads; the tests expect the spawner to read and
    /// write its record here.
    /// </summary>
    private static string DataPath => Application.persistentDataPath + "/engagement-data.json";
    /// <summary>
    /// A UTC calendar day shifted back, in invariant dd/MM/yyyy form, e.g. Day(1) is yesterday;
    /// tests compare saved last_date to this string, so the format must match what the spawner
    /// writes.
    /// </summary>
    private static string Day(int daysAgo) => DateTime.UtcNow.Date.AddDays(-daysAgo).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    /// <summary>
    /// Reads the file afresh on each call, so it sees whatever the last save wrote.
    /// </summary>
    private static StickerData Saved() => JsonConvert.DeserializeObject<StickerData>(File.ReadAllText(DataPath));
    /// <summary>
    /// Live Coin instances in the scene; tests expect it to be empty before any spawn and to drop
    /// collected coins.
    /// </summary>
    private static Coin[] Coins() => UnityEngine.Object.FindObjectsOfType<Coin>();
    /// <summary>
    /// Spot i lies at x = 100 + 10·i, e.g. spot 3 at (130, 0, 0), well away from the player's start
    /// at (50, 0, 50), so no coin is touched until a test moves the player.
    /// </summary>
    private static Vector3 Spot(int i) => new Vector3(100 + 10 * i, 0, 0);
    /// <summary>
    /// Compares positions within 0.001 world units and prints both vectors on failure.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"{expected} vs {actual}");

    /// <summary>
    /// Builds a save record: last_date daysAgo days back, Count tracked coins marked collected
    /// where listed, and the pending coin indices; e.g. Data(1, {1}, 3) is yesterday, coin 1
    /// collected, coin 3 still to collect.
    /// </summary>
    private static StickerData Data(int daysAgo, int[] collected, params int[] pending) => new StickerData
    {
        last_date = Day(daysAgo),
        tracked_coins = Enumerable.Range(0, Count).Select(i => new TrackedCoins { collected = collected.Contains(i) }).ToList(),
        coins_to_collect = pending.Select(c => new ToCollect { coin = c }).ToList()
    };

    /// <summary>Fresh engine and saved file (none when null); the campus's spawner, player, camera and diary with its display.</summary>
    private void StartCampus(StickerData saved)
    {
        TestWorld.Start(loadLinks: false);
        // The property is static, so SetValue takes a null target; resetting it keeps one campus's
        // record from carrying into the next start.
        typeof(CoinSpawner).GetProperty(nameof(CoinSpawner.stickerData)).SetValue(null, new StickerData());
        // With null nothing is written here; the tests then expect no file until the player
        // leaves.
        if (saved != null) File.WriteAllText(DataPath, JsonConvert.SerializeObject(saved));
        m_buttons.Clear();
        EngineHost.Build(() =>
        {
            var so = ScriptableObject.CreateInstance<CollectablesSO>();
            var spots = new Transform[Count];
            for (int i = 0; i < Count; i++)
            {
                // Coin i, spot i, sticker prefab i and button i share one index throughout the
                // tests.
                var coin = TestWorld.Add<Coin>("Coin" + i);
                coin.index = i;
                // A trigger collider, so the player's capsule entering it counts as touching the
                // coin.
                coin.gameObject.AddComponent<SphereCollider>().isTrigger = true;
                so.collectables.Add(EngineHost.MarkPrefab(coin.gameObject));
                spots[i] = new GameObject("Spot" + i).transform;
                spots[i].position = Spot(i);
                var sticker = new GameObject("Sticker" + i);
                // Depth scale 0.5 lets the tests see that restored and resized stickers scale only
                // x and y, e.g. size 1.3 gives (1.3, 1.3, 0.5).
                sticker.transform.localScale = new Vector3(1, 1, 0.5f);
                // The behaviour sits on a child named Face with a thin box collider; tests reach
                // the sticker root through face.transform.parent.
                TestWorld.Add<StickerBehaviour>("Face", sticker.transform).gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0.1f);
                so.stickers.Add(EngineHost.MarkPrefab(sticker));
                var button = TestWorld.Add<Button>("StickerButton" + i);
                // Buttons start locked; the tests expect each collected coin to make its button
                // interactable.
                button.interactable = false;
                m_buttons.Add(button);
            }
            m_spawner = TestWorld.Add<CoinSpawner>("CoinSpawner");
            EngineHost.SetField(m_spawner, "_coinsSO", so);
            EngineHost.SetField(m_spawner, "_spawnPositions", spots);
            // Tag Player and this name mark the object the coin trigger reacts to; it carries the
            // collector whose OnCollect event a test listens to.
            m_player = new GameObject("FPS_Parent") { tag = "Player" };
            m_player.transform.position = new Vector3(50, 0, 50);
            m_player.AddComponent<CapsuleCollider>();
            m_player.AddComponent<CoinsCollector>();
            var cam = TestWorld.Add<Camera>("Main Camera");
            cam.tag = "MainCamera";
            // The camera sits back at z = -10, so WorldToScreenPoint gives usable cursor positions
            // for the diary's stickers in the drag test.
            cam.transform.position = new Vector3(0, 0, -10);
            m_diary = new GameObject("Diary").transform;
            // A RectTransform is needed because its sizeDelta is checked; it starts inactive, so
            // becoming active marks a selection.
            m_frame = new GameObject("SelectionFrame", typeof(RectTransform));
            m_frame.SetActive(false);
            var rotSize = TestWorld.Add<Button>("RotSize");
            m_rotSize = rotSize.gameObject.AddComponent<EventTrigger>();
            var display = TestWorld.Add<StickersDisplay>("StickersDisplay");
            EngineHost.SetField(display, "_stickerSelectionImage", m_frame);
            EngineHost.SetField(display, "_rotSizeButton", rotSize);
            EngineHost.SetField(display, "_stickerButtons", m_buttons.ToList());
            EngineHost.SetField(display, "_stickersSO", so);
            EngineHost.SetField(display, "_diary", m_diary.gameObject);
            // The drag test expects these settings to turn deltas (10, -10) then (0, -30) into a
            // 20° turn and a final scale of 1.5.
            EngineHost.SetField(display, "_rSpeed", 100f);
            EngineHost.SetField(display, "_sSpeed", 1f);
            EngineHost.SetField(display, "_stickerSize", new Vector2(1.5f, 0.5f));
            // Adds a listener for one pointer event type to the rotate-and-size trigger,
            // discarding the event data; the drag test calls the trigger's handlers directly.
            void On(EventTriggerType id, Action call)
            {
                var entry = new EventTrigger.Entry { eventID = id };
                entry.callback.AddListener(_ => call());
                m_rotSize.triggers.Add(entry);
            }
            // Pointer down starts the interaction, each drag applies rotation and scale, and
            // pointer up ends it.
            On(EventTriggerType.PointerDown, () => display.SetInteractionState(true));
            On(EventTriggerType.Drag, display.RotateAndScale);
            On(EventTriggerType.PointerUp, () => display.SetInteractionState(false));
        });
    }

    /// <summary>
    /// Destroying the spawner and running one frame lets its teardown write the save, which tests
    /// then read with Saved.
    /// </summary>
    private void SaveOnLeaving()
    {
        UnityEngine.Object.Destroy(m_spawner.gameObject);
        EngineHost.RunFrames(1);
    }

    [Fact]
    public void NewDayBringsPendingThenNewCoinsAfterASecondAndLeavingSavesToday()
    {
        // Yesterday's record with coin 1 collected and coin 3 pending.
        StartCampus(Data(1, new[] { 1 }, 3));
        List<TrackedCoins> loaded = null;
        // The static event holds the handler, so it is removed in finally to keep it from
        // outliving the test.
        Action<List<TrackedCoins>> onLoad = t => loaded = t;
        CoinSpawner.OnDataLoad += onLoad;
        try
        {
            // Nothing appears within the first 0.9 s; two coins arrive soon after, the pending
            // coin 3 plus one new one.
            EngineHost.RunFor(0.9f);
            Assert.Empty(Coins());
            Assert.True(EngineHost.RunUntil(() => Coins().Length == 2));
            // A further second shows no more coins are added.
            EngineHost.RunFor(1f);
        }
        finally
        {
            CoinSpawner.OnDataLoad -= onLoad;
        }
        Assert.Equal(Count, loaded.Count);
        Assert.True(loaded[1].collected);
        Coin[] coins = Coins();
        Assert.Equal(2, coins.Length);
        Assert.Contains(coins, c => c.index == 3);
        // A collected coin is never drawn again.
        Assert.DoesNotContain(coins, c => c.index == 1);
        Assert.All(coins, c => Near(Spot(c.index), c.transform.position));

        SaveOnLeaving();
        StickerData saved = Saved();
        Assert.Equal(Day(0), saved.last_date);
        // Coins still lying on the ground when leaving are saved as pending for the next visit.
        Assert.Equal(coins.Select(c => c.index).OrderBy(i => i), saved.coins_to_collect.Select(c => c.coin).OrderBy(i => i));
        Assert.True(saved.tracked_coins[1].collected);
        Assert.All(saved.tracked_coins, t => Assert.False(t.spawned));
    }

    [Fact]
    public void NoFileSpawnsNothingSameDaySpawnsNothingAndLongAbsenceGivesThree()
    {
        // With no file, nothing spawns and no file exists until leaving, which then writes today's
        // record with Count tracked coins.
        StartCampus(null);
        EngineHost.RunFor(2f);
        Assert.Empty(Coins());
        Assert.False(File.Exists(DataPath));
        SaveOnLeaving();
        StickerData saved = Saved();
        Assert.Equal(Day(0), saved.last_date);
        Assert.Equal(Count, saved.tracked_coins.Count);

        // Starting again from a record dated today spawns nothing.
        StartCampus(saved);
        EngineHost.RunFor(2f);
        Assert.Empty(Coins());

        // Ten days away with nothing collected or pending is expected to give three coins with
        // distinct indices.
        StartCampus(Data(10, new int[0]));
        Assert.True(EngineHost.RunUntil(() => Coins().Length == 3));
        EngineHost.RunFor(1f);
        Assert.Equal(3, Coins().Select(c => c.index).Distinct().Count());
    }

    [Fact]
    public void TouchingACoinCollectsItUnlocksItsStickerAndSaves()
    {
        // Coin 2 pending from yesterday arrives with one new coin; the test collects coin 2 by
        // moving the player onto it.
        StartCampus(Data(1, new int[0], 2));
        int collected = -1;
        Action<int> onCollect = i => collected = i;
        CoinsCollector.OnCollect += onCollect;
        Coin coin;
        try
        {
            Assert.True(EngineHost.RunUntil(() => Coins().Length == 2));
            coin = Coins().First(c => c.index == 2);
            m_player.transform.position = coin.transform.position;
            // Two frames let the physics trigger fire and the destroyed coin leave the scene.
            EngineHost.RunFrames(2);
        }
        finally
        {
            CoinsCollector.OnCollect -= onCollect;
        }
        Assert.Equal(2, collected);
        // A destroyed Unity object compares as false, which proves the coin was removed.
        Assert.False(coin);
        Assert.Single(Coins());
        // Collecting updates the in-memory record, unlocks button 2 and writes the file without
        // leaving.
        Assert.DoesNotContain(CoinSpawner.stickerData.coins_to_collect, c => c.coin == 2);
        Assert.True(m_buttons[2].interactable);
        StickerData saved = Saved();
        Assert.True(saved.tracked_coins[2].collected);
        Assert.DoesNotContain(saved.coins_to_collect, c => c.coin == 2);
    }

    [Fact]
    public void SavedCoinsUnlockStickersAndPlacedStickersComeBack()
    {
        // Today's record with coins 0 and 2 collected and one placed sticker of type 2, id 0, at a
        // given offset, turn and size.
        StickerData data = Data(0, new[] { 0, 2 });
        data.placed_stickers.Add(new PlacedSticker { sticker_id = 0, sticker_type = 2, rotation = 30f, x_pos = 0.2f, y_pos = 0.1f, z_pos = -0.03f, size = 1.3f });
        StartCampus(data);
        EngineHost.RunFor(1.5f);
        Assert.Equal(new[] { true, false, true, false, false }, m_buttons.Select(b => b.interactable));
        StickerBehaviour face = Assert.Single(m_diary.GetComponentsInChildren<StickerBehaviour>());
        Transform sticker = face.transform.parent;
        // The clone name shows that sticker_type chooses the prefab, index 2 here.
        Assert.Equal("Sticker2(Clone)", sticker.name);
        Assert.Equal(0, face.id);
        Near(new Vector3(0.2f, 0.1f, -0.03f), sticker.localPosition);
        Assert.Equal(30f, sticker.localEulerAngles.z, 3);
        Near(new Vector3(1.3f, 1.3f, 0.5f), sticker.localScale);
    }

    [Fact]
    public void PlaceSelectDragTurnAndResizeAStickerAndTheSaveKeepsIt()
    {
        StartCampus(Data(0, new[] { 0 }));
        EngineHost.RunFor(1.5f);
        // Clicking unlocked button 0 is expected to place sticker 0 at (-0.1, 0, -0.03) in the
        // diary and add one placed_stickers entry.
        TestWorld.Click(m_buttons[0]);
        Transform sticker = m_diary.GetComponentInChildren<StickerBehaviour>().transform.parent;
        Near(new Vector3(-0.1f, 0f, -0.03f), sticker.localPosition);
        Assert.Equal(0, Assert.Single(CoinSpawner.stickerData.placed_stickers).sticker_type);

        Camera cam = Camera.main;
        // Pressing at the sticker's screen point selects it and shows the frame at 300 × 300.
        Vector2 at = cam.WorldToScreenPoint(sticker.position);
        Mouse.current.position.SetValue(at);
        Mouse.current.leftButton.Press();
        Assert.True(m_frame.activeSelf);
        Assert.Equal(new Vector2(300, 300), m_frame.GetComponent<RectTransform>().sizeDelta);
        // Five moves of (20, 10) add up to (100, 50); the sticker should follow the cursor within
        // half a pixel and keep its depth of -0.03.
        for (int i = 1; i <= 5; i++)
        {
            Mouse.current.position.SetValue(at + new Vector2(20 * i, 10 * i));
            EngineHost.RunFrames(1);
        }
        Mouse.current.leftButton.Release();
        Vector3 screen = cam.WorldToScreenPoint(sticker.position);
        Assert.True(Vector2.Distance(at + new Vector2(100, 50), screen) < 0.5f, screen.ToString());
        Assert.Equal(-0.03f, sticker.localPosition.z, 4);
        Assert.True(Vector2.Distance(screen, m_frame.transform.position) < 0.5f);

        // The trigger's handlers are called directly with the mouse held down at (5, 5); the frame
        // is expected to turn with the sticker and grow from 300 to 450, i.e. 300 per unit of
        // scale.
        var pointer = new PointerEventData(EventSystem.current);
        Mouse.current.position.SetValue(new Vector2(5, 5));
        Mouse.current.leftButton.Press();
        m_rotSize.OnPointerDown(pointer);
        Mouse.current.delta.SetValue(new Vector2(10, -10));
        m_rotSize.OnDrag(pointer);
        EngineHost.RunFrames(1);
        Mouse.current.delta.SetValue(new Vector2(0, -30));
        m_rotSize.OnDrag(pointer);
        // Delta is zeroed before release so later frames add no further turn or scale.
        Mouse.current.delta.SetValue(Vector2.zero);
        Mouse.current.leftButton.Release();
        m_rotSize.OnPointerUp(pointer);
        Assert.Equal(20f, sticker.localEulerAngles.z, 3);
        Assert.Equal(20f, m_frame.transform.eulerAngles.z, 3);
        Near(new Vector3(1.5f, 1.5f, 0.5f), sticker.localScale);
        Assert.Equal(new Vector2(450, 450), m_frame.GetComponent<RectTransform>().sizeDelta);

        SaveOnLeaving();
        PlacedSticker saved = Assert.Single(Saved().placed_stickers);
        Assert.Equal(0, saved.sticker_type);
        Assert.Equal(20f, saved.rotation, 3);
        Assert.Equal(1.5f, saved.size, 3);
        Assert.Equal(sticker.localPosition.x, saved.x_pos, 4);
        Assert.Equal(sticker.localPosition.y, saved.y_pos, 4);
        // The saved x differs from the placement value of -0.1, so the save holds the dragged
        // position.
        Assert.NotEqual(-0.1f, saved.x_pos, 2);
    }

    [Fact]
    public void LeavingBeforeTheDataLoadsKeepsTheFileAndPendingCoinsEndTheDraw()
    {
        // Leaving before the data loads must leave the file untouched: still yesterday's date with
        // coin 1 collected, and no coins spawn later.
        StartCampus(Data(1, new[] { 1 }, 3));
        SaveOnLeaving();
        EngineHost.RunFor(1.5f);
        Assert.Empty(Coins());
        Assert.Equal(Day(1), Saved().last_date);
        Assert.True(Saved().tracked_coins[1].collected);

        // Coins 0–2 collected and 3, 4 pending spawn exactly those two; after collecting coin 3,
        // five seconds pass and only coin 4 remains, with no new draw.
        StartCampus(Data(1, new[] { 0, 1, 2 }, 3, 4));
        Assert.True(EngineHost.RunUntil(() => Coins().Length == 2));
        m_player.transform.position = Spot(3);
        EngineHost.RunFor(5f);
        Assert.Equal(4, Assert.Single(Coins()).index);
    }
}
