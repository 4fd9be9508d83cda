/*
 * Drives the news and documents board. A single newsPanel lists up to ten news or document rows
 * from the get-news reply, and the calendar button opens the calendar link from that same reply.
 * Each open method first closes the current list, disables only its own button and records the
 * view in currentPanelState. Each fetch coroutine sends the school id, waits for the request task,
 * deserializes the reply through JSONHandler and instantiates rows. The close methods stop that
 * coroutine, destroy the rows and any full-news panels, and hide both panels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;
using Zenroro.UrlSystem.Runtime.Utility;
using Zenroro.SchoolMetaverse.Utility;

public class NewsPanel : MonoBehaviour
{
    /// <summary>
    /// Records what the shared newsPanel holds; Calendar is recorded but shows no list.
    /// </summary>
    private enum PanelState
    {
        None,
        News,
        Documents,
        Calendar
    }
    [Header("UI Elements")]
    public GameObject basePanel;
    public GameObject newsPanel;
    public GameObject newsPrefab;
    public GameObject documentPrefab;
    public Button openNewsButton;
    public Button closeNewsButton;
    public Button openDocumentButton;
    public Button openCalendarButton;
    public TMP_Text headTitle;
    [Header("Config")]

    private const int MAX_NEWS = 10;
    private const string newsUrl = "get-news";

    public JSONHandler jsonHandler;

    /// <summary>
    /// Holds the last deserialized reply; OpenCalendar reads its calendar link, so nothing opens
    /// before a fetch has finished.
    /// </summary>
    private JSONHandler.DataContainer currentData;
    private PanelState currentPanelState;
    // The fetch still waiting for its reply; closing the view stops it, so it fills no other view.
    private Coroutine dataRequest;

    /// <summary>
    /// Opens the news view on spawn. currentPanelState starts as None, so CloseCurrentPanel does
    /// nothing and the else branch shows the panels before the listeners are added.
    /// </summary>
    private void Start()
    {
        dataRequest = StartCoroutine(GetJSONData(false));
        openNewsButton.interactable = false;
        openDocumentButton.interactable = true;
        openCalendarButton.interactable = true;
        CloseCurrentPanel();
        if (currentPanelState == PanelState.News)
        {
            CloseNews();
            return;
        }
        else
        {
            basePanel.SetActive(true);
            newsPanel.SetActive(true);
            currentPanelState = PanelState.News;
            headTitle.text = "News";
        }
        openNewsButton.onClick.AddListener(OpenNews);
        // closeNewsButton gets four listeners that run in order: CloseNews, CloseDocuments,
        // CloseCalendar, then CloseNewsPanel, which destroys this whole object.
        closeNewsButton.onClick.AddListener(CloseNews);
        openDocumentButton.onClick.AddListener(OpenDocuments);
        closeNewsButton.onClick.AddListener(CloseDocuments);
        openCalendarButton.onClick.AddListener(OpenCalendar);
        closeNewsButton.onClick.AddListener(CloseCalendar);
        // Aggiungi il listener per il pulsante di chiusura del pannello
        closeNewsButton.onClick.AddListener(CloseNewsPanel);
    }


    public void OpenCalendar()
    {
        // CloseCurrentPanel resets News or Documents to None but leaves Calendar, so a second
        // calendar click only clears the state.
        CloseCurrentPanel();
        if (currentPanelState == PanelState.Calendar)
        {
            CloseCalendar();  // Chiude il calendario se già in stato di calendario
        }
        else
        {
            openCalendarButton.interactable = false;
            openNewsButton.interactable = true;
            openDocumentButton.interactable = true;

            // No URL opens while the fetch is pending or when the reply carries no calendar link.
            if (currentData != null && !string.IsNullOrEmpty(currentData.calendar))
            {
                Application.OpenURL(currentData.calendar);
            }

            currentPanelState = PanelState.Calendar;
        }
    }

    public void CloseCalendar()
    {
        currentPanelState = PanelState.None;
    }

    public void OpenNews()
    {
        // Closing sets the state to None, so the News check below cannot match and a news click
        // always rebuilds the list.
        CloseCurrentPanel();
        if (currentPanelState == PanelState.News)
        {
            CloseNews();
        }
        else
        {
            openNewsButton.interactable = false;
            openDocumentButton.interactable = true;
            openCalendarButton.interactable = true;

            // The coroutine starts before the panels are shown; its rows arrive when the request
            // completes, possibly frames later.
            dataRequest = StartCoroutine(GetJSONData(false));
            basePanel.SetActive(true);
            newsPanel.SetActive(true);
            currentPanelState = PanelState.News;
            headTitle.text = "News";
        }
    }

    public void OpenDocuments()
    {
        CloseCurrentPanel();
        if (currentPanelState == PanelState.Documents)
        {
            CloseDocuments();
        }
        else
        {
            openDocumentButton.interactable = false;
            openCalendarButton.interactable = true;
            openNewsButton.interactable = true;

            dataRequest = StartCoroutine(GetJSONData(true));
            basePanel.SetActive(true);
            newsPanel.SetActive(true);
            currentPanelState = PanelState.Documents;
            headTitle.text = "Documenti";
        }
    }

    private void CloseCurrentPanel()
    {
        switch (currentPanelState)
        {
            case PanelState.News:
                CloseNews();
                break;
            case PanelState.Documents:
                CloseDocuments();
                break;
        }
    }

    public void CloseNews()
    {
        if (dataRequest != null) StopCoroutine(dataRequest);
        DestroyContent(newsPanel);
        newsPanel.SetActive(false);
        basePanel.SetActive(false);
        currentPanelState = PanelState.None;
    }

    /// <summary>
    /// Does the same as CloseNews, because documents and news share newsPanel as their container.
    /// </summary>
    public void CloseDocuments()
    {
        if (dataRequest != null) StopCoroutine(dataRequest);
        DestroyContent(newsPanel);
        newsPanel.SetActive(false);
        basePanel.SetActive(false);
        currentPanelState = PanelState.None;
    }
    /// <summary>
    /// isDocument picks which list ParseJSON builds; a null reply skips parsing and leaves the
    /// panel empty.
    /// </summary>
    private IEnumerator GetJSONData(bool isDocument, bool autoPopulate = true)
    {
        Dictionary<string, string> parameters = new()
        {
            { "school_id", StaticSchoolData.id_scuola }
        };
        var task = CreateRequest.Request(Links.GetUrl(newsUrl), parameters);
        // Polls the task once per frame instead of blocking, so StopCoroutine can abandon the
        // wait.
        yield return new WaitUntil(() => task.IsCompleted);

        string respons = task.Result;
        if (respons != null)
        {
            ParseJSON(respons, isDocument);
        }
    }


    private void ParseJSON(string jsonString, bool isDocument)
    {
        // The whole reply is kept even when only one list is shown, which keeps the calendar link
        // available.
        currentData = jsonHandler.DeserializeJSON(jsonString);

        if (!isDocument)
        {
            PopulateNewsPanel(currentData.news);
        }
        else
        {
            PopulateDocumentPanel(currentData.documents);
        }
    }

    private void PopulateNewsPanel(List<JSONHandler.NewsItem> newsList)
    {
        // For example, 25 news items build 10 rows, 3 items build 3 rows and an empty list builds
        // none.
        int maxNews = Mathf.Min(MAX_NEWS, newsList.Count);
        for (int i = 0; i < maxNews; i++)
        {
            GameObject newsObject = Instantiate(newsPrefab, newsPanel.transform);
            NewsItemUI newsItemUI = newsObject.GetComponent<NewsItemUI>();
            newsItemUI.Populate(newsList[i]);
        }
    }

    private void PopulateDocumentPanel(List<JSONHandler.DocumentItem> documentList)
    {
        int maxNews = Mathf.Min(MAX_NEWS, documentList.Count);
        for (int i = 0; i < maxNews; i++)
        {
            GameObject newsObject = Instantiate(documentPrefab, newsPanel.transform);
            DocumentItemUI newsItemUI = newsObject.GetComponent<DocumentItemUI>();
            newsItemUI.Populate(documentList[i]);
        }
    }

    private void DestroyContent(GameObject panel)
    {
        // Elimina ogni figlio del pannello
        foreach (Transform child in panel.transform)
        {
            Destroy(child.gameObject);
        }

        // Trova e distrugge ogni pannello completo aperto
        foreach (FullNewsUI fullNewsPanel in FindObjectsOfType<FullNewsUI>())
        {
            Destroy(fullNewsPanel.gameObject);
        }
    }
    //funzione chiusura pannello news
    public void CloseNewsPanel()
    {
        // Destroys the whole board, not just the lists.
        Destroy(gameObject);
    }

}
