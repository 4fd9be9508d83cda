/*
 * Shows one news item in full after NewsItemUI.ShowFullNews spawns it. Populate sets the title and
 * body text and shows the link button only for a non-empty link, and the back button destroys the
 * whole panel.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FullNewsUI : MonoBehaviour
{
    [Header("UI References")]
    public TMP_Text fullText;
    public TMP_Text titleText;
    public Button backButton;
    public Button linkButtonFullNews;

    private void Awake()
    {
        // The back button is wired once in Awake, so the panel can always close itself.
        backButton.onClick.AddListener(CloseFullNews);
    }
    public void Populate(JSONHandler.NewsItem newsData)
    {
        titleText.text = newsData.title;
        fullText.text = newsData.text;
        if (!string.IsNullOrEmpty(newsData.link))
        {
            linkButtonFullNews.onClick.AddListener(() => Application.OpenURL(newsData.link));
            linkButtonFullNews.gameObject.SetActive(true);
        }
        else
        {
            linkButtonFullNews.gameObject.SetActive(false);
        }
    }

    public void CloseFullNews()
    {
        Destroy(this.gameObject);

    }
}
