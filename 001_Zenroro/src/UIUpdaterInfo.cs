using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq; 

/// <summary>
/// Builds one FAQ button per question for the area matching the info point ID.
/// </summary>
public class UIUpdaterInfo : MonoBehaviour
{
    //panel where the FAQ's buttons are going to spawn
    public GameObject FaqButtonPrefab;
    public Transform faqContainer;
    public FAQButtonHandler faqButtonHandler; // Reference to the new script
    private List<GameObject> instantiatedPanels = new List<GameObject>();
    /// <summary>
    /// The JSON must have a faqs array, or the loop throws on null.
    /// </summary>
    public void UpdateUI(string json, string infoPointID)
    {
        // deserialize the JSON
        RootObject root = JsonConvert.DeserializeObject<RootObject>(json);

        //this is checking everu FAQ ID (instantiate from the json)
        foreach (AreaFAQ areaFAQ in root.faqs)
        {
            //when the ID is the right one we proceed to spawn buttons
            if (areaFAQ.area_id == infoPointID.ToString())
            {
                foreach (FAQ faq in areaFAQ.faq)
                {
                    //import the "preset" FAQbutton
                    GameObject buttonObj = Instantiate(FaqButtonPrefab, faqContainer);
                    // Tracked so that ClearUI can destroy the button later.
                    instantiatedPanels.Add(buttonObj);

                    //for each faq question assigns the question's text
                    Button buttonComponent = buttonObj.GetComponent<Button>();
                    TMP_Text textComponent = buttonComponent.GetComponentInChildren<TextMeshProUGUI>();
                    textComponent.text = faq.question;

                    //add the link
                    string answer = faq.answer;
                    string link = faq.link;

                    // Clears any listener the prefab may carry, so the click only opens this FAQ's
                    // answer.
                    buttonComponent.onClick.RemoveAllListeners();
                    buttonComponent.onClick.AddListener(() => faqButtonHandler.ShowDetailedPanel(answer, link));
                }
                // Stops at the first matching area, so later duplicates of the same ID are never
                // shown.
                return;
            }
        }
    }

    private void AddListenerToButton(Button button, string answer, string link)
    {
        button.onClick.AddListener(() => faqButtonHandler.ShowDetailedPanel(answer, link));

    }

    public void ClearUI()
    {
        //cancel everything before leaving 
        foreach (GameObject obj in instantiatedPanels)
        {
            Destroy(obj);
        }
        instantiatedPanels.Clear();
    }




}
