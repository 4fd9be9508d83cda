/*
 * Runs a daily coin hunt. One second after Start, it loads saved progress from a JSON file in the
 * persistent data folder. If a new day has begun or coins are still pending, it respawns the
 * pending coins and adds up to one new coin per elapsed day, counting at most three days and
 * keeping at most three coins pending. Progress lives in the static stickerData, which
 * CoinsCollector edits before raising AskPost; the spawner answers AskPost, and its own
 * destruction, by writing the file again.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.Engagement
{
    public class CoinSpawner : MonoBehaviour
    {
        [SerializeField]
        CollectablesSO _coinsSO;
        [SerializeField]
        Transform[] _spawnPositions;

        /// <summary>
        /// Day read from last_date in the saved file; it stays default when no file exists.
        /// </summary>
        DateTime _lastSavedDate;
        /// <summary>
        /// UTC day on which Start ran; OnDestroy uses its default value to tell that loading never
        /// happened.
        /// </summary>
        DateTime _logDate;

        /// <summary>
        /// Shared with CoinsCollector and replaced as a whole on load, so a reference taken before
        /// loading would point to the discarded object.
        /// </summary>
        public static StickerData stickerData { get; private set; } = new StickerData();

        private async void Start()
        {
            await new WaitForSeconds(1);

            // Destroyed during the delay (e.g. by a scene change): nothing is loaded or spawned.
            if (!this)
                return;

            _logDate = CurrentDate();

            GetDataLocal();

            // Subscribes only after loading, so a coin collected during the delay does not make
            // this spawner save.
            CoinsCollector.AskPost += PostDataLocal;
        }

        private void OnDestroy()
        {
            CoinsCollector.AskPost -= PostDataLocal;

            // Saves once more on teardown after unsubscribing, but only once Start has loaded the
            // data; before that the empty defaults would overwrite the saved file.
            if (_logDate != default)
                PostDataLocal();
        }

        DateTime CurrentDate()
        {
            return DateTime.UtcNow.Date;
        }

        int DaysPassed()
        {
            // Whole days between today and the last saved day; e.g. saved on the 10th and run on
            // the 13th gives 3.
            return (CurrentDate() - _lastSavedDate).Days;
        }

        void PostDataLocal()
        {
            SaveDate();

            if (stickerData.coins_to_collect == null)
            {
                stickerData.coins_to_collect = new List<ToCollect>();
            }

            if (stickerData.tracked_coins == null)
            {
                stickerData.tracked_coins = new List<TrackedCoins>();
            }

            if (stickerData.placed_stickers == null)
            {
                stickerData.placed_stickers = new List<PlacedSticker>();
            }

            // An empty list gets one uncollected entry per collectable, so its indexes line up
            // with the prefabs and spawn positions.
            if (stickerData.tracked_coins.Count == 0)
            {
                for (int i = 0; i < _coinsSO.collectables.Count; i++)
                {
                    stickerData.tracked_coins.Add(new TrackedCoins() { collected = false });
                }
            }

            // The file is written with every spawned flag cleared, so the next load can place the
            // pending coins again.
            for (int i = 0; i < _coinsSO.collectables.Count; i++)
            {
                stickerData.tracked_coins[i].spawned = false;
            }

            string data = JsonConvert.SerializeObject(stickerData);

            // Same path that GetDataLocal reads.
            File.WriteAllText(Application.persistentDataPath + "/engagement-data.json", data);

            if (activeDebug)
                Debug.Log("Saved Data: " + data);
        }

        void GetDataLocal()
        {
            string path = Application.persistentDataPath + "/engagement-data.json";

            // Without a saved file nothing is loaded or spawned, and the defaults are kept until
            // the first save.
            if (File.Exists(path))
            {
                string data = File.ReadAllText(path);

                StickerData jsonData = JsonConvert.DeserializeObject<StickerData>(data);

                if (activeDebug)
                    Debug.Log("Loaded Data: " + data);

                stickerData = jsonData;

                // Listeners get the tracked coin list before any coin is spawned.
                OnDataLoad?.Invoke(stickerData.tracked_coins);

                GetDate();
            }
        }

        void GetDate()
        {
            // Reads the format SaveDate writes; a null or differently shaped last_date makes
            // ParseExact throw.
            _lastSavedDate = DateTime.ParseExact(stickerData.last_date, "dd/MM/yyyy", CultureInfo.InvariantCulture);

            if (activeDebug)
                Debug.Log(_lastSavedDate);

            // Pending coins reappear even on the same day, but new ones are only added once a day
            // has passed.
            if (CurrentDate() > _lastSavedDate || stickerData.coins_to_collect.Count > 0)
            {
                TimeSpanChecker();
            }
            else
            {
                Debug.Log("A new day still has to come.");
            }
        }

        void SaveDate()
        {
            // Keeps the session's start day when it is earlier than today; e.g. a session begun on
            // the 10th and saved after midnight stores the 10th, so the 11th still counts as a new
            // day next time.
            if (_logDate < CurrentDate())
            {
                stickerData.last_date = _logDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            else
                stickerData.last_date = CurrentDate().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

            if (activeDebug)
                Debug.Log(stickerData.last_date);
        }

        void TimeSpanChecker()
        {
            // E.g. five days since the last save adds at most three coins, while zero days only
            // respawns the pending ones.
            if (DaysPassed() <= 3)
            {
                Spawn(DaysPassed());
            }
            else
            {
                Spawn(3);
            }
        }

        async void Spawn(int value)
        {
            // Recreates the coins pending from earlier sessions; each entry's coin number indexes
            // the prefab, the spawn point and the tracked flags.
            for (int i = 0; i < stickerData.coins_to_collect.Count; i++)
            {
                if (stickerData.tracked_coins[stickerData.coins_to_collect[i].coin].spawned)
                {
                    break;
                }

                GameObject currentCollectable = Instantiate(_coinsSO.collectables[stickerData.coins_to_collect[i].coin]);
                currentCollectable.transform.position = _spawnPositions[stickerData.coins_to_collect[i].coin].transform.position;

                stickerData.tracked_coins[stickerData.coins_to_collect[i].coin].spawned = true;
            }

            for (int i = 0; i < value; i++)
            {
                // Stops when every coin is collected or spawned, or three are pending, otherwise
                // the search below could never end.
                if (CollectionIsFull() || stickerData.coins_to_collect.Count == 3)
                {
                    break;
                }

                // Draws random indexes until one is neither collected nor spawned, waiting 0.1 s
                // between tries; the check above ensures such a coin exists.
                int index = UnityEngine.Random.Range(0, _coinsSO.collectables.Count);

                while (stickerData.tracked_coins[index].collected || stickerData.tracked_coins[index].spawned)
                {
                    index = UnityEngine.Random.Range(0, _coinsSO.collectables.Count);
                    await new WaitForSeconds(.1f);
                }

                GameObject currentCollectable = Instantiate(_coinsSO.collectables[index]);
                currentCollectable.transform.position = _spawnPositions[index].transform.position;

                stickerData.tracked_coins[index].spawned = true;
                // Each new coin joins the pending list, which PostDataLocal saves and the first
                // loop restores.
                stickerData.coins_to_collect.Add(new ToCollect() { coin = index });
            }
        }

        /// <summary>
        /// True when every tracked coin is collected or already spawned, including when the list
        /// is empty.
        /// </summary>
        bool CollectionIsFull()
        {
            for (int i = 0; i < stickerData.tracked_coins.Count; i++)
            {
                if (stickerData.tracked_coins[i].collected == false && stickerData.tracked_coins[i].spawned == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Raised once per successful load.
        /// </summary>
        public static event Action<List<TrackedCoins>> OnDataLoad;

        /// <summary>
        /// Turns on logging of saved and loaded JSON and of dates; the "new day" message is logged
        /// regardless.
        /// </summary>
        public bool activeDebug;
    }

    [Serializable]
    public class StickerData
    {
        /// <summary>
        /// Indexes of spawned coins not yet collected.
        /// </summary>
        public List<ToCollect> coins_to_collect { get; set; } = new List<ToCollect>();

        /// <summary>
        /// Day in dd/MM/yyyy form.
        /// </summary>
        public string last_date { get; set; }

        /// <summary>
        /// One entry per collectable, in prefab order.
        /// </summary>
        public List<TrackedCoins> tracked_coins { get; set; } = new List<TrackedCoins>();

        public List<PlacedSticker> placed_stickers { get; set; } = new List<PlacedSticker>();
    }

    [Serializable]
    public class TrackedCoins
    {
        public bool collected { get; set; }
        public bool spawned { get; set; }
    }

    [Serializable]
    public class ToCollect
    {
        public int coin { get; set; }
    }
}
