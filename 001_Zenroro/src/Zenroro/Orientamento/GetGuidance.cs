/*
 * Opens the school-selection panel and supplies its data. The start button calls GetSchoolList,
 * which makes sure a GetGuidanceUI instance exists and downloads the school list once into the
 * static SchoolListData.SchoolData. It then raises ListTaken(success, true), and the panel, which
 * subscribed in its Awake, builds the premium list. A single instance is kept as the singleton,
 * and extra copies destroy themselves in Awake.
 */
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.SchoolMetaverse.Utility;
using Zenroro.UrlSystem.Runtime.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Zenroro.Orientamento
{
    public class GetGuidance : MonoBehaviour
    {
        public static GetGuidance Instance { get; private set; }

        private const string k_schoolListKey = "get-school-list";

        [SerializeField] private Button _startGuidanceButton;
        [SerializeField] private GetGuidanceUI _getGuidanceUI;

        /// <summary>
        /// Holds the spawned panel. Once that panel destroys itself, Unity's null comparison makes
        /// this read as null, and the next request spawns a fresh one.
        /// </summary>
        [HideInInspector] public GameObject GuidanceUI;

        public event Action<bool, bool> ListTaken;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            // Clears script-added listeners before Start adds GetSchoolList, so the handler is
            // registered once.
            _startGuidanceButton.onClick.RemoveAllListeners();
        }

        private void Start()
        {
            _startGuidanceButton.onClick.AddListener(GetSchoolList);
        }

        private void OnDestroy()
        {
            // Cleanup di sicurezza se ti serve resettare l'istanza al cambio scena
            if (Instance == this) Instance = null;
        }


        private async void GetSchoolList()
        {
            // async void so it can hang off onClick; the second argument always asks the panel for
            // the premium list.
            var result = await DownloadSchoolList();
            ListTaken?.Invoke(result, true);
        }

        private async Task<bool> DownloadSchoolList()
        {
            if (GuidanceUI == null)
            {
                // Created before the download so its Awake subscribes to ListTaken before the
                // event fires; this also reopens the panel when the list is already cached.
                var guidancePanel = Instantiate(_getGuidanceUI);
                GuidanceUI = guidancePanel.gameObject;
            }

            // A list from an earlier call skips the request while SchoolListData.SchoolData stays
            // set.
            if (SchoolListData.SchoolData != null) return true;

            var headers = new Dictionary<string, string>
            {
                { "default", "default" }
            };

            string response = await CreateRequest.Request(Links.GetUrl(k_schoolListKey), headers, null, "application/json");

            // On failure, false reaches the panel's Setup as isOn, which ignores it, so the panel
            // keeps its loading state.
            if (response == null)
            {
                Debug.LogError("Lista delle scuole non trovata");
                return false;
            }

            SchoolListData.SchoolData = JsonConvert.DeserializeObject<SchoolList>(response);
            return true;
        }
    }
}
