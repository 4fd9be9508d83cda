/*
 * Fills a dropdown with the model names from ModelsManager and loads the picked one through
 * ModelViewer. Options are rebuilt whenever the manager reports a newly loaded list.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ModelsViewer
{
    public class ModelsDropdownUI : UIBehaviour
    {
        [SerializeField] private TMP_Dropdown m_dropdown;
        [SerializeField] private ModelViewer m_viewer;

        protected override void Start()
        {
            if (ModelsManager.Singleton.ModelsDatabase != null)
                SetValues();

            ModelsManager.Singleton.OnModelsDatabaseLoaded += SetValues;
            m_dropdown.onValueChanged.AddListener(OnModelChanged);
        }

        // The manager outlives this object, so its handler goes with it.
        protected override void OnDestroy()
        {
            ModelsManager.Singleton.OnModelsDatabaseLoaded -= SetValues;
        }

        private void SetValues()
        {
            // Each option text is a cleaned key, which DownloadModelAsync takes back as its lookup
            // id.
            m_dropdown.options = ModelsManager.Singleton.ModelsDatabase.Select(m => new TMP_Dropdown.OptionData() { text = m.Key }).ToList();
            // Clears the selection without raising onValueChanged, so rebuilding the options never
            // starts a download.
            m_dropdown.SetValueWithoutNotify(-1);
            m_dropdown.RefreshShownValue();
        }

        private async void OnModelChanged(int index)
        {
            // The dropdown stays locked until the load finishes, so a second pick cannot start an
            // overlapping download.
            m_dropdown.interactable = false;
            await m_viewer.DownloadModelAsync(m_dropdown.options[index].text);
            m_dropdown.interactable = true;
        }
    }
}
