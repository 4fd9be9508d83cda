/*
 * Panel for a module description: ShowDescription writes the text and shows the panel, and Hide
 * hides it.
 */
using TMPro;
using UnityEngine;

namespace Zenroro.Orientamento
{
    public class GuidancePreviewUI : MonoBehaviour
    {
        [SerializeField] private GameObject m_panel;
        [SerializeField] private TMP_Text m_description;

        public void ShowDescription(string description)
        {
            // Without a text component assigned, the panel stays hidden.
            if (m_description == null) return;
            m_description.text = description;
            m_panel.SetActive(true);
        }

        public void Hide()
        {
            m_panel.SetActive(false);
        }
    }
}
