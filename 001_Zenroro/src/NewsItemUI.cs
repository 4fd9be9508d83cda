/*
 * Represents one news row in the list that NewsPanel builds. Populate stores the item and shows
 * its title and date, and the link button is visible only when a link exists. Awake wires the
 * buttons once: the link button opens the stored item's link, and the full-news button spawns
 * fullNewsPrefab under the scene object named Pannello and fills its FullNewsUI with the same
 * item.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class NewsItemUI : MonoBehaviour
{
    [Header("UI References")]
    public TMP_Text titleTextMeshPro;
    public TMP_Text dateTextMeshPro;
    public Button linkButton;
    public Button showFullNewsButton;
    public GameObject fullNewsPrefab;
    private GameObject panelToSpawnIn;

    private JSONHandler.NewsItem currentNewsData;

    private void Awake()
    {
        linkButton.onClick.AddListener(OpenLink);
        showFullNewsButton.onClick.AddListener(ShowFullNews);

        // Pannello is looked up by name once; if it is missing, ShowFullNews logs an error and
        // spawns nothing.
        panelToSpawnIn = GameObject.Find("Pannello");
        if (panelToSpawnIn == null)
        {
            Debug.LogError("Pannello not found in the scene!");
        }
    }

    public void Populate(JSONHandler.NewsItem newsData)
    {
        currentNewsData = newsData;
        titleTextMeshPro.text = newsData.title;
        dateTextMeshPro.text = newsData.data;

        if (!string.IsNullOrEmpty(newsData.link))
        {
            linkButton.gameObject.SetActive(true);
        }
        else
        {
            linkButton.gameObject.SetActive(false);
        }
    }

    private void OpenLink()
    {
        // Ignores a click that comes before Populate or on an item with no link.
        if (currentNewsData != null && !string.IsNullOrEmpty(currentNewsData.link))
        {
            Application.OpenURL(currentNewsData.link);
        }
    }

    public void ShowFullNews()
    {
        if (panelToSpawnIn != null)
        {
            GameObject fullNewsPanel = Instantiate(fullNewsPrefab, panelToSpawnIn.transform);
            FullNewsUI fullNewsComponent = fullNewsPanel.GetComponent<FullNewsUI>();
            if (fullNewsComponent != null)
            {
                fullNewsComponent.Populate(currentNewsData);
            }
        }
        else
        {
            Debug.LogError("Panel to spawn news in is not set!");
        }
    }
}
