/*
 * One school entry in the guidance list. SetupGuidanceButton stores the school and shows its name.
 * A click closes the whole panel, records the school in SchoolListData.LoadedSchool and sends the
 * login message.
 */
using Zenroro.SchoolMetaverse.StrutturaBase;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenroro.Orientamento
{
    [RequireComponent(typeof(Button))]
    public class GuidanceButtonUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_schoolName;

        [HideInInspector] public School mySchool;
        private Button myButton;

        private void Awake()
        {
            myButton = GetComponent<Button>();
            myButton.onClick.RemoveAllListeners();
        }

        private void Start()
        {
            // Added in Start, which runs after SetList has already called SetupGuidanceButton
            // straight after Instantiate.
            myButton.onClick.AddListener(ChooseSchool);
        }

        public void SetupGuidanceButton(School _school)
        {
            mySchool = _school;
            m_schoolName.text = mySchool.Nome;
        }

        private void ChooseSchool()
        {
            Destroy(GetGuidance.Instance.GuidanceUI);
            // GuidanceTotemManager sends this school's Id with its request when no one is logged
            // in.
            SchoolListData.LoadedSchool = mySchool;
            SchoolEvents.SendLoginMessage(false);
        }
    }
}
