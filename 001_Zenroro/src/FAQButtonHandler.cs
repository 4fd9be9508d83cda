using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps at most one answer panel open, created under the active FAQ background.
/// </summary>
public class FAQButtonHandler : MonoBehaviour
{
    public GameObject answerPanelPrefab; // Prefab del pannello dettagliato (UnityCanvas) assegnato nell'Inspector
    private GameObject instantiatedPanel; // Panel temporaneo instanziato
    private TMP_Text detailedText;
    private Button linkButton; // Riferimento al bottone del link//

    /// <summary>
    /// GameObject.Find returns only active objects, so a hidden background gives null.
    /// </summary>
    private Transform FindActiveCanvasInfo()
    {
        // Cerca un oggetto attivo con il nome "Image - Background Faq" all'interno della gerarchia
        GameObject obj = GameObject.Find("Image - Background Faq");

        if (obj != null && obj.activeSelf) // Verifica che sia attivo
        {
            return obj.transform; // Restituisce il componente Transform del GameObject
        }

        return null; // Se non trovato, restituisce null
    }

    public void ShowDetailedPanel(string answer, string link = null)
    {
        // Instanzia il pannello come figlio del canvas
        Transform mainCanvas = FindActiveCanvasInfo(); // Trova il canvas per davvero
        if (!mainCanvas)
        {
            Debug.LogError("Nessun CanvasInfo attivo trovato in scena!");
            return;
        }
        // The old panel is destroyed first so that only one answer is shown.
        if (instantiatedPanel)
        {
            Destroy(instantiatedPanel);
        }
        
        instantiatedPanel = Instantiate(answerPanelPrefab, mainCanvas);
        Debug.Log(instantiatedPanel.name);

        // Trova il testo e il bottone del link nel pannello dettagliato
        detailedText = instantiatedPanel.GetComponent<AnswerHandler>().AnswerText;
        // On these early returns the new panel stays in the scene with no text set.
        if (!detailedText)
        {
            Debug.LogError("TextMeshProUGUI non trovato nel pannello dettagliato!");
            return;
        }

        // The child must be named exactly "Button - Link"; Find matches by name.
        linkButton = instantiatedPanel.transform.Find("Button - Link").GetComponent<Button>();
        if (!linkButton)
        {
            Debug.LogError("Bottone del link non trovato nel pannello dettagliato!");
            return;
        }

        // Imposta il testo della risposta
        detailedText.text = answer;

        if (!string.IsNullOrEmpty(link))
        {
            // Attiva il bottone e configura il comportamento al clic
            linkButton.gameObject.SetActive(true);
            // Old listeners are cleared first, so one click opens only the current link.
            linkButton.onClick.RemoveAllListeners();
            linkButton.onClick.AddListener(() => OpenBrowserLink(link));
        }
        else
        {
            // A null or empty link hides the button.
            linkButton.gameObject.SetActive(false);
        }
    }

    private void OpenBrowserLink(string url)
    {
        Application.OpenURL(url); // Apre il link nel browser
    }

    public void CloseDetailedPanel()
    {
        if (instantiatedPanel)
        {
            Destroy(instantiatedPanel); // Rimuove il pannello
            instantiatedPanel = null;
        }
    }
}
