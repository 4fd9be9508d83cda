/*
 * Drives the bundle-download screen: other code calls its public methods to show a status message,
 * reveal the expected download size, advance a progress bar and swap the gear image for a failure
 * image. The start button's listeners are cleared on its first click, while the quit button closes
 * the application. Listeners added in Start are removed again in OnDestroy.
 */
using Zenroro.SchoolMetaverse.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zenroro.SchoolMetaverse.StrutturaBase.Loading
{
    public class BundleUpdaterUI : UIBehaviour
    {
        [SerializeField]
        private TMP_Text     m_infoToDisplay;
        [SerializeField]
        private TMP_Text     m_downloadProgress;
        [SerializeField]
        private TMP_Text     m_downloadSize;
        /// <summary>
        /// Public so other code can add its own click listener; ClearStart removes every listener
        /// added from code on the first click, so each of them runs only once.
        /// </summary>
        public Button      StartButton;
        [SerializeField]
        private Button     m_quitButton;
        [SerializeField]
        private GameObject   m_gearImage;
        [SerializeField]
        private GameObject   m_failImage;
        [SerializeField]
        private GameObject   m_downloadSizeDisplay;
        [SerializeField]
        private Slider       m_downloadProgressBar;

        protected override void Start()
        {
            StartButton.onClick.AddListener(ClearStart);
            m_quitButton.onClick.AddListener(Quit);
        }

        protected override void OnDestroy()
        {
            StartButton.onClick.RemoveAllListeners();
            m_quitButton.onClick.RemoveAllListeners();
        }

        private void ClearStart()
        {
            StartButton.onClick.RemoveAllListeners();
        }

        private void Quit()
        {
            Application.Quit();
        }

        public void DisplayInfo(string info)
        {
            m_infoToDisplay.SetText(info);
        }

        public void SetupDownload(string bundleSizeMessage)
        {
            m_downloadSize.SetText(bundleSizeMessage);
            m_downloadSizeDisplay.SetActive(true);
        }

        public void HideDisplaySize()
        {
            m_downloadSizeDisplay.SetActive(false);
        }

        public void ShowDownloadProgress(float downloadProgress, float totalSize)
        {
            // Activates the bar on the first progress report if it is not already visible in the
            // hierarchy.
            if (!m_downloadProgressBar.gameObject.activeInHierarchy)
            {
                m_downloadProgressBar.gameObject.SetActive(true);
            }
            
            // Sets the fraction done, e.g. 5 MB of 20 MB gives 0.25, which fits the slider's
            // default 0 to 1 range.
            m_downloadProgressBar.value = downloadProgress / totalSize;
            m_downloadProgress.SetText("Caricamento in corso: " + SizeConverter.ConvertToString(downloadProgress) +
                                       " / " + SizeConverter.ConvertToString(totalSize));
        }
        
        public void SomethingFailed()
        {
            // A failure also hides the size panel, so no download prompt stays next to the fail
            // image.
            HideDisplaySize();
            
            m_gearImage.SetActive(false);
            m_failImage.SetActive(true);
        }
    }
}
