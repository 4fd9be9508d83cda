/*
 * Downloads the guidance data for the current school once in Start and hands it to every
 * subscribed GuidanceTotem through GuidanceDownloaded. It also owns the single totem canvas, which
 * all totems show and hide through ActivateTotemCanvas.
 */
using System;
using System.Collections.Generic;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.SchoolMetaverse.Utility;
using Zenroro.UrlSystem.Runtime.Utility;
using Newtonsoft.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Zenroro.Orientamento
{
    public class GuidanceTotemManager : MonoBehaviour
    {
        public event Action<Totem> GuidanceDownloaded;

        /// <summary>
        /// A key passed to Links.GetUrl, not a URL itself.
        /// </summary>
        [SerializeField] private string _getGuidance;

        [SerializeField] private GameObject m_totemUIPrefab;

        private GameObject m_totemUI;

        private void Awake()
        {
        }

        private async void Start()
        {
            await DownloadJson();
        }

        public void CallGuidanceDownloaded(Totem guidance)
        {
            GuidanceDownloaded?.Invoke(guidance);
        }

        public async Task DownloadJson()
        {
            var headers = new Dictionary<string, string>
            {
                { "school_id", SchoolEvents.IsLoggedIn ? StaticSchoolData.id_scuola : SchoolListData.LoadedSchool.Id }
            };

            string response = await CreateRequest.Request(Links.GetUrl(_getGuidance), headers, null, "application/json");
            Totem totem = JsonConvert.DeserializeObject<Totem>(response);
            CallGuidanceDownloaded(totem);
        }

        public void ActivateTotemCanvas(bool isOn, string title = null, string type = null, string content = null)
        {
            // Spawned on first use and then reused, so even a hide request creates it.
            if (m_totemUI == null)
            {
                m_totemUI = Instantiate(m_totemUIPrefab);
            }

            if (isOn)
            {
                // Filled before it is activated, so it appears with the new content.
                m_totemUI.GetComponent<TotemUI>().SetupUI(title, type, content);
            }

            m_totemUI.SetActive(isOn);
        }
    }
}
