/*
 * Holds the scene's loading overlays and exposes the first instance as a static singleton. The
 * base overlay is reference-counted, so overlapping requests keep it visible until each one has
 * been released.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Zenroro.UI
{
    public class LoadingCanvasUI : UIBehaviour
    {
        [SerializeField] private GameObject m_baseLoading = default;
        private int _baseCount = 0;
        [SerializeField] private GameObject m_blurLoading = default;
        [SerializeField] private GameObject m_progressiveLoading = default;
        [SerializeField] private GameObject m_reconnectionLoading = default;
        public static LoadingCanvasUI Instance { get; private set; }
        public GameObject BaseLoading => m_baseLoading;
        public GameObject BlurLoading => m_blurLoading;
        public GameObject ProgressiveLoading => m_progressiveLoading;
        public GameObject ReconnectionLoading => m_reconnectionLoading;

        protected override void Awake()
        {
            // A second instance destroys only its own component, not its GameObject, so Instance
            // keeps pointing at the first one.
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }

        /// <summary>
        /// Two true calls give a count of 2 and show the overlay. One false call leaves the count
        /// at 1 and the overlay stays visible. A second false call brings it to 0 and hides the
        /// overlay.
        /// </summary>
        public void UseBaseLoading(bool activate)
        {
            // An extra release can leave the count at -1. Resetting it to 0 here lets the next
            // activation reach 1 and show the overlay.
            if (_baseCount < 0) _baseCount = 0;
            _baseCount += activate ? 1 : -1;

            if(_baseCount <= 0 && !activate && m_baseLoading.activeSelf)
            {
                m_baseLoading.SetActive(false);
            }
            else if(_baseCount > 0 && activate && !m_baseLoading.activeSelf)
            {
                m_baseLoading.SetActive(true);
            }
        }
    }
}
