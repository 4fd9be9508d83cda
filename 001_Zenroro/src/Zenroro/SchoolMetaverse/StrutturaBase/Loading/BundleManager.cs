/*
 * Checks, downloads and caches the app's Unity asset bundles, showing progress in a spawned
 * updater UI and raising SchoolEvents.BundleLoaded when done. Once the URL table is loaded,
 * OnInitiliazed fetches the remote version.json, compares it with the copy saved in persistent
 * data, and sums the sizes of the changed bundles. If anything differs, the user confirms with the
 * start button; otherwise ManageBundle runs at once and goes through every remote bundle,
 * downloading it or reading it from Unity's cache. One CancellationTokenSource field is shared by
 * these steps and cancelled in OnDestroy. The static IsLoaded flag lets later instances skip the
 * whole check.
 */
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.SchoolMetaverse.Utility;
using Zenroro.UrlSystem.Runtime.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace Zenroro.SchoolMetaverse.StrutturaBase.Loading
{
    public class BundleManager : MonoBehaviour
    {
        /// <summary>
        /// When set, turns on the Debug.Log and Debug.LogError messages; the load steps return the
        /// same states either way.
        /// </summary>
        [SerializeField] private bool _debug = false;
        [Space]
        [SerializeField] private BundleUpdaterUI m_bundleUpdaterPrefab;

        /// <summary>
        /// Holds the key/description pairs that GetDescription searches for UI texts such as
        /// "retrieve", "fail" and "completed".
        /// </summary>
        public BundleTextsSO BundleInfos;

        /// <summary>
        /// Keys looked up in Links after its URLs load: one gives the base URL for the version file
        /// and bundles, the other the endpoint that lists bundle sizes per folder.
        /// </summary>
        private const string k_bundleRootKey = "get-bundle-root";
        private const string k_bundleSizeRootKey = "get-bundle-size";
        private const string k_versionFileName = "version.json";

        /// <summary>
        /// Static, so it outlives this component; after one full successful load, every later Start
        /// goes straight to raising BundleLoaded.
        /// </summary>
        private static bool IsLoaded = false;

        private string _platform;
        private string _rootPath;

        /// <summary>
        /// All three map folder → bundle name → version. _remoteBundles is the freshly fetched
        /// list, _localBundles the one saved after the last successful load, and _bundles the set
        /// chosen for download.
        /// </summary>
        private Versioning _bundles;
        private Versioning _remoteBundles;
        private Versioning _localBundles;

        /// <summary>
        /// GetBundleSize and ManageBundleAsync replace it when they start; GetVersion,
        /// DownloadBundle and RetrieveBundle reuse the current one, so cancelling it in OnDestroy
        /// stops whichever step is running.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private BundleState _bundleState;
        private BundleUpdaterUI _bundleUpdaterUI;

        /// <summary>
        /// _bundleSize is the summed byte size of the changed bundles and serves as the progress
        /// total; _currentDownloadedBytes adds up the bytes of each finished DownloadBundle call.
        /// </summary>
        private float _bundleSize;
        private ulong _currentDownloadedBytes;

        private void Awake()
        {
            // Ends with a slash because URLs are built by plain concatenation, e.g. root +
            // "macos/" + "version.json".
            _platform = "macos/";
            _bundleUpdaterUI = Instantiate(m_bundleUpdaterPrefab);
        }

        private void Start()
        {
            // A previous instance already finished loading, so the UI only shows the completed
            // text and is destroyed after 3 seconds.
            if (IsLoaded == true)
            {
                SchoolEvents.BundleLoaded();
                _bundleUpdaterUI.DisplayInfo(GetDescription("completed"));
                Destroy(_bundleUpdaterUI.gameObject, 3);

                return;
            }

            // Subscribing before checking Links.IsLoaded covers both orders: the event calls in if
            // the URLs arrive later, or the call is made directly if they are already there;
            // OnInitiliazed unsubscribes itself.
            Links.OnUrlsLoaded += OnInitiliazed;
            if (Links.IsLoaded == true)
                OnInitiliazed();

            // OnInitiliazed runs synchronously only up to its first await, so this text appears
            // during the 2-second wait.
            _bundleUpdaterUI.DisplayInfo(GetDescription("retrieve"));
        }

        private void OnDestroy()
        {
            Links.OnUrlsLoaded -= OnInitiliazed;
            _cancellationTokenSource?.Cancel();
        }

        private async void OnInitiliazed()
        {
            Links.OnUrlsLoaded -= OnInitiliazed;
            _rootPath = Links.GetUrl(k_bundleRootKey);

            //Wait a moment just for visual purposes.
            await new WaitForSeconds(2f);

            BundleState bundleState = await GetBundleSize();
            // Different waits for the start button, Same starts loading at once, and None (failed
            // request or cancellation) shows the fail text.
            switch (bundleState)
            {
                case BundleState.Different:
                    _bundleUpdaterUI.SetupDownload(string.Format(GetDescription("display-size"), SizeConverter.ConvertToString(_bundleSize)));
                    _bundleUpdaterUI.StartButton.onClick.AddListener(ManageBundle);
                    break;
                case BundleState.Same:
                    ManageBundle();
                    break;
                case BundleState.None:
                default:
                    _bundleUpdaterUI.DisplayInfo(GetDescription("fail"));
                    _bundleUpdaterUI.SomethingFailed();
                    break;
            }
        }

        /// <summary>
        /// Downloads root + platform + "version.json" and parses it, returning null on
        /// cancellation, a failed request or an empty body; GetBundleSize treats null as failure.
        /// </summary>
        private async Task<Versioning> GetVersion()
        {
            // Reuses the caller's source, so OnDestroy cancels the caller's token as well.
            _cancellationTokenSource ??= new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;

            var request = UnityWebRequest.Get($"{_rootPath}{_platform}{k_versionFileName}");
            await request.SendWebRequest();

            if (token.IsCancellationRequested == true)
                return null;

            if (request.result != UnityWebRequest.Result.Success)
            {
                if (_debug) Debug.LogError($"Failed to retrieve remote bundle version file", this);
                return null;
            }

            if (request.downloadHandler.text != string.Empty)
            {
                if (_debug) Debug.Log("<color=#00FF00>Bundle Version Json downloaded correctly</color>");
                return JsonConvert.DeserializeObject<Versioning>(request.downloadHandler.text);
            }
            else
            {
                if (_debug) Debug.LogError("Failed to parse the remote bundle version. Version downloaded:" + request.downloadHandler.text, this);
                return null;
            }
        }

        /// <summary>
        /// Overwrites BundleVersion.json in persistentDataPath; RetrieveSavedBundleVersion reads
        /// that same file and returns null when it is absent.
        /// </summary>
        public void SaveBundleVersion(Versioning versionDownloaded)
        {
            string json = JsonConvert.SerializeObject(versionDownloaded);
            File.WriteAllText($"{Application.persistentDataPath}/BundleVersion.json", json);
        }

        public Versioning RetrieveSavedBundleVersion()
        {
            if (File.Exists($"{Application.persistentDataPath}/BundleVersion.json"))
                return JsonConvert.DeserializeObject<Versioning>(File.ReadAllText($"{Application.persistentDataPath}/BundleVersion.json"));
            else
                return null;
        }

        /// <summary>
        /// Keeps, per folder, the remote bundles missing locally or with a different version
        /// number; local-only entries are ignored and unchanged folders left out. Example: local
        /// {"ui":{"menu":3,"hud":1}} and remote {"ui":{"menu":3,"hud":2},"fx":{"smoke":1}} give
        /// {"ui":{"hud":2},"fx":{"smoke":1}}.
        /// </summary>
        private Versioning Compare(Versioning localVersion, Versioning remoteVersion)
        {
            var differences = new Versioning();

            foreach (var outerEntry in remoteVersion)
            {
                // If outer key doesn't exist in the other dictionary, add all differences for this key.
                var otherInnerDict = localVersion.ContainsKey(outerEntry.Key)
                                        ? localVersion[outerEntry.Key]
                                        : new Dictionary<string, uint>();

                // Find inner key-value differences.
                var innerDifferences = outerEntry.Value
                                            .Where(innerEntry => !otherInnerDict.ContainsKey(innerEntry.Key) ||
                                                                  innerEntry.Value != otherInnerDict[innerEntry.Key])
                                            .ToDictionary(entry => entry.Key, entry => entry.Value);

                // If there are inner differences, add them to the result.
                if (innerDifferences.Any())
                    differences[outerEntry.Key] = innerDifferences;
            }

            return differences;
        }

        /// <summary>
        /// Returns Same when the saved version shows no differences, None when the version file or
        /// any size listing fails or the token is cancelled, otherwise Different with _bundleSize
        /// holding the summed bytes.
        /// </summary>
        private async Task<BundleState> GetBundleSize()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;

            _remoteBundles = await GetVersion();
            if (_remoteBundles == null)
            {
                if (_debug) Debug.LogError("Error while trying to download bundles.");
                return BundleState.None;
            }

            Versioning localVersion = RetrieveSavedBundleVersion();

            _bundles = new Versioning();

            if (localVersion != null)
            {
                _localBundles = localVersion;
                _bundles = Compare(localVersion, _remoteBundles);
                if (_bundles.Any() == false)
                    return BundleState.Same;
            }
            else
            {
                _bundles = _remoteBundles;
            }

            foreach (KeyValuePair<string, Dictionary<string, uint>> item in _bundles)
            {
                // One size request per changed folder; each listed bundle whose name matches a
                // changed entry adds its converted size, and names missing from the listing add
                // nothing.
                var request = UnityWebRequest.Get(Links.GetUrl(k_bundleSizeRootKey) + "?path=/" + _platform + item.Key + "/");
                await request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                    return BundleState.None;

                BundleSize bundleSize = JsonConvert.DeserializeObject<BundleSize>(request.downloadHandler.text);
                if (bundleSize == null)
                    return BundleState.None;
                foreach (KeyValuePair<string, uint> innerItem in item.Value)
                {
                    foreach (Bundle bundle in bundleSize.bundles)
                    {
                        if (bundle.Name == innerItem.Key)
                        {
                            _bundleSize += SizeConverter.ConvertToByte(bundle.Size);
                            break;
                        }
                    }
                }
            }

            // From here _bundles is the whole remote set, so after Different every bundle goes
            // through DownloadBundle; after Same, _bundles stays the empty comparison result and
            // every bundle goes through RetrieveBundle.
            _bundles = _remoteBundles;

            return token.IsCancellationRequested == true ? BundleState.None : BundleState.Different;
        }

        /// <summary>
        /// Entry point from the start button or from the Same case; async void, so the caller does
        /// not wait for the load.
        /// </summary>
        private async void ManageBundle()
        {
            _bundleUpdaterUI.HideDisplaySize();
            _bundleUpdaterUI.DisplayInfo("");

            await ManageBundleAsync();
        }

        private async Task ManageBundleAsync()
        {
            // A fresh source here is what OnDestroy cancels; the per-bundle methods pick it up
            // through their ??= lines.
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;

            foreach (var item in _remoteBundles)
            {
                foreach (var innerItem in item.Value)
                {
                    bool loaded;
                    if (_bundles.ContainsKey(item.Key) == true && _bundles[item.Key].ContainsKey(innerItem.Key) == true)
                        loaded = await DownloadBundle(item.Key, innerItem.Key, innerItem.Value);
                    else
                        loaded = await RetrieveBundle(item.Key, innerItem.Key, innerItem.Value);

                    // A failed or cancelled bundle ends the load: nothing is saved or raised.
                    if (loaded == false)
                        return;
                }
            }

            if (token.IsCancellationRequested == true)
            {
                if (_debug) Debug.LogError("Token is cancelled");
                return;
            }

            if (_debug) Debug.Log("All bundle downloaded correctly.");

            // After Same, _bundles is empty, so the saved version file stays as it is.
            if (_bundles.Any() == true)
                SaveBundleVersion(_remoteBundles);

            // Reached only when every bundle succeeded and the token was not cancelled.
            IsLoaded = true;
            SchoolEvents.BundleLoaded();

            _bundleUpdaterUI.DisplayInfo(GetDescription("completed"));

            Destroy(_bundleUpdaterUI.gameObject, 3);
        }

        public async Task<bool> DownloadBundle(string folder, string bundle, uint version)
        {
            _cancellationTokenSource ??= new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;

            // The cache version comes only from the version number in the last field, e.g. version
            // 7 gives Hash128(0,0,0,7), so two builds with the same number share one cache entry.
            Hash128 hash = new Hash128(0, 0, 0, version);

            if (_debug) Debug.Log($"Clearing cache for \"{bundle}\"\nKeeping cache version \"{hash}\"\n");

            // Clean old invalid cache 
            Caching.ClearOtherCachedVersions(bundle, hash);

            // Start downloading the bundle.
            UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle($"{_rootPath}{_platform}{folder}/{bundle}", hash, 0);
            // Because the request carries the hash and a CRC of 0, Unity uses a cached copy of
            // that version when present and skips the CRC check.
            var asyncOp = request.SendWebRequest();

            // Wait for the request to complete.
            while (asyncOp.isDone == false)
            {
                if (token.IsCancellationRequested == true)
                {
                    if (_debug) Debug.LogError("Token is cancelled");
                    return false;
                }

                // Progress is bytes of earlier finished downloads plus this request's bytes so
                // far, against _bundleSize: 4 MB earlier plus 1 MB now over 10 MB shows 5 of 10.
                // Task.Yield gives up one turn per loop.
                float currentTotalBytes = (float)_currentDownloadedBytes + (float)request.downloadedBytes;
                _bundleUpdaterUI.ShowDownloadProgress(currentTotalBytes, _bundleSize);
                await Task.Yield();
            }

            // Added before the result check, so failed requests also count.
            _currentDownloadedBytes += request.downloadedBytes;
            if (request.result != UnityWebRequest.Result.Success)
            {
                if (_debug) Debug.LogError(request.error);
                _bundleUpdaterUI.DisplayInfo(GetDescription("fail"));
                return false;
            }

            DownloadHandlerAssetBundle.GetContent(request);
            return true;
        }

        /// <summary>
        /// Same request and cache handling as DownloadBundle, but awaited in one step with no
        /// progress updates, and cancellation is checked only after the request ends.
        /// </summary>
        public async Task<bool> RetrieveBundle(string folder, string bundle, uint version)
        {
            _cancellationTokenSource ??= new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;

            Hash128 hash = new Hash128(0, 0, 0, version);

            if (_debug) Debug.Log($"Clearing cache for \"{bundle}\"\nKeeping cache version \"{hash}\"\n");

            // Clean old invalid cache 
            Caching.ClearOtherCachedVersions(bundle, hash);

            // Start downloading the bundle.
            UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle($"{_rootPath}{_platform}{folder}/{bundle}", hash, 0);
            var asyncOp = request.SendWebRequest();

            // Wait for the request to complete.
            await asyncOp;

            if (token.IsCancellationRequested == true)
            {
                if (_debug) Debug.LogError("Token is cancelled");
                return false;
            }

            if (request.result != UnityWebRequest.Result.Success)
            {
                if (_debug) Debug.LogError(request.error);
                _bundleUpdaterUI.DisplayInfo(GetDescription("fail"));
                return false;
            }

            DownloadHandlerAssetBundle.GetContent(request);
            return true;
        }

        /// <summary>
        /// Returns the description of the first entry with the key, or null when none matches.
        /// </summary>
        private string GetDescription(string key)
        {
            foreach (var item in BundleInfos.Infos)
            {
                if (item.InfoKey == key)
                    return item.InfoDescription;
            }

            return null;
        }

        /// <summary>
        /// Result of GetBundleSize that OnInitiliazed switches on.
        /// </summary>
        private enum BundleState
        {
            Different,
            Same,
            None
        }
    }

    /// <summary>
    /// Folder → bundle name → version number, the shape of both version.json and the saved
    /// BundleVersion.json; deriving from Dictionary lets JsonConvert treat it as a nested JSON
    /// object.
    /// </summary>
    [Serializable]
    public class Versioning : Dictionary<string, Dictionary<string, uint>>
    {
    }
}
