/*
 * Fills the shared totem canvas with a title and, depending on the type string, either a link
 * button or a text description.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenroro.Orientamento
{
    public class TotemUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_title;
        [SerializeField] private GameObject m_descriptionGO;
        [SerializeField] private TMP_Text m_description;
        [SerializeField] private Button m_linkButton;

        private string _url;

        public void SetupUI(string title, string type, string content)
        {
            // The canvas is reused across totems, so old listeners are cleared first; otherwise
            // each call would stack another OpenLink.
            m_linkButton.onClick.RemoveAllListeners();
            m_title.text = title;
            switch (type)
            {
                case "link":
                    m_descriptionGO.SetActive(false);
                    _url = content;
                    m_linkButton.onClick.AddListener(OpenLink);
                    m_linkButton.gameObject.SetActive(true);
                    break;
                case "text":
                    m_description.text = content;
                    m_linkButton.gameObject.SetActive(false);
                    m_descriptionGO.SetActive(true);
                    // Rebuilds the layout now, so containers sized by the new text update this
                    // frame instead of the next.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
                    break;
                default:
                    // Any other type changes only the title and leaves the previous button and
                    // description visibility as it was.
                    return;
            }
        }

        private void OpenLink()
        {
            Application.OpenURL(_url);
        }
    }
}
