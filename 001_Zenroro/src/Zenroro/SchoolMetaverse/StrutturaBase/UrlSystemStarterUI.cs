/*
 * Shows a connection indicator for the Links URL system: a spinning connecting icon while it
 * loads, then a success icon, or a failure icon followed by a new attempt after one second.
 * _isConnecting controls the spin, and the cycle repeats on each failure until a load succeeds.
 */
using Zenroro.UrlSystem.Runtime.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zenroro.SchoolMetaverse.StrutturaBase
{
    public class UrlSystemStarterUI : UIBehaviour
    {
        [Header("References")]
        [SerializeField] private Image m_indicatorImage;
        
        [Header("Settings")]
        [SerializeField] private Sprite m_connectingIcon;
        [SerializeField] private Sprite m_connectionSucceededIcon;
        [SerializeField] private Sprite m_connectionFailedIcon;

        private bool _isConnecting;

        protected override void Awake()
        {
            m_indicatorImage.sprite = m_connectingIcon;
            _isConnecting = true;

            // URLs loaded before this Awake show success at once, and the handlers are still
            // subscribed for later loads or failures.
            if (Links.IsLoaded)
            {
                Success();
            }
            
            Links.OnUrlsLoaded += Success;
            Links.OnUrlsFailed += Failure;
        }

        private void Update()
        {
            if (!_isConnecting) return;
            // Turns the icon 270 degrees per second around the back axis, which is clockwise on
            // screen.
            m_indicatorImage.transform.Rotate(Vector3.back * (270 * Time.deltaTime));
        }

        protected override void OnDestroy()
        {
            Links.OnUrlsLoaded -= Success;
            Links.OnUrlsFailed -= Failure;
        }

        private void Success()
        {
            _isConnecting = false;

            m_indicatorImage.sprite = m_connectionSucceededIcon;
            // Resets the rotation left by the spin so the result icon stands upright.
            m_indicatorImage.transform.localRotation = Quaternion.identity;
        }
        
        private void Failure()
        {
            _isConnecting = false;
            
            m_indicatorImage.sprite = m_connectionFailedIcon;
            m_indicatorImage.transform.localRotation = Quaternion.identity;

            // Invoke uses scaled time, so the retry waits one second of game time.
            Invoke(nameof(ReAttemptConnection), 1);
        }

        private void ReAttemptConnection()
        {
            m_indicatorImage.sprite = m_connectingIcon;
            _isConnecting = true;
            
            // A new success or failure from this call reaches Success or Failure through the
            // subscriptions made in Awake.
            Links.Initialize();
        }
    }
}
