/*
 * Shows the school list in the guidance panel and filters it by two toggles. Setup runs on
 * GetGuidance.ListTaken and whenever a toggle switches on. It clears the current entries and hides
 * the loading and no-school markers. SetList then spawns a GuidanceButtonUI for each matching
 * school in SchoolListData.SchoolData. The premium toggle keeps schools with Segreteria and the
 * standard toggle those with Orientamento; an empty result shows the no-school message.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenroro.Orientamento
{
    public class GetGuidanceUI : MonoBehaviour
    {
        [SerializeField] private Button m_closeGuidance;
        [SerializeField] private GameObject m_listContent;
        [SerializeField] private Toggle m_premiumToggle;
        [SerializeField] private Toggle m_standardToggle;
        [SerializeField] private RectTransform m_content;
        [SerializeField] private GameObject m_loading;
        [SerializeField] private GameObject m_noSchool;

        public GuidanceButtonUI GuidanceButtonPrefab;

        private void Awake()
        {
            // The toggles stay locked until the first successful list arrives, so the user can't
            // filter before there is data.
            m_premiumToggle.interactable = false;
            m_standardToggle.interactable = false;

            m_closeGuidance.onClick.RemoveAllListeners();
            m_premiumToggle.onValueChanged.RemoveAllListeners();

            // Requires GetGuidance.Instance to exist, which holds when GetGuidance itself spawns
            // this panel.
            GetGuidance.Instance.ListTaken += Setup;
        }

        private void Start()
        {
            m_closeGuidance.onClick.AddListener(CloseGuidance);
            m_premiumToggle.onValueChanged.AddListener((isOn) => { Setup(isOn, true); });
            m_standardToggle.onValueChanged.AddListener((isOn) => { Setup(isOn, false); });
        }

        private void OnDestroy()
        {
            if(GetGuidance.Instance)
            {
                GetGuidance.Instance.ListTaken -= Setup;
            }
        }

        private void Setup(bool isOn, bool isPremium)
        {
            // Toggle-off events and a failed download both arrive as false and are ignored, so
            // only the newly selected filter rebuilds the list.
            if (!isOn) return;

            if (!m_premiumToggle.interactable)
            {
                m_premiumToggle.interactable = true;
                m_standardToggle.interactable = true;
            }

            m_noSchool.SetActive(false);
            if (m_content.childCount > 0) ClearList();
            m_loading.SetActive(false);
            SetList(isPremium);
        }

        private void SetList(bool isPremium)
        {
            if (SchoolListData.SchoolData == null) return;

            foreach (School school in SchoolListData.SchoolData.Schools)
            {
                // For example, a school with Segreteria true and Orientamento false appears only
                // in the premium list.
                if ((isPremium && school.Segreteria) || (!isPremium && school.Orientamento))
                {
                    var guidanceButton = Instantiate(GuidanceButtonPrefab, m_content);
                    guidanceButton.SetupGuidanceButton(school);
                }
            }

            // This check works because ClearList detached the old children; destroyed ones would
            // otherwise still count until the end of the frame.
            if (m_content.childCount == 0) m_noSchool.SetActive(true);
        }

        private void ClearList()
        {
            for (int i = 0; i < m_content.childCount; i++)
            {
                Destroy(m_content.GetChild(i).gameObject);
            }
            // Destroy is deferred, so the loop can index children while they still exist;
            // detaching then drops childCount to 0 at once.
            m_content.DetachChildren();
        }

        private void CloseGuidance()
        {
            // Destroying the panel is what lets GetGuidance recreate it on the next request.
            Destroy(this.gameObject);
        }

        public void CheckList(bool listTaken)
        {
        }
    }
}
