/*
 * Fills one document row from a JSONHandler.DocumentItem: it sets the title and data text, and it
 * shows the link button only when the item has a link.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class DocumentItemUI : MonoBehaviour
{
    [Header("UI Elements")]
    public TMP_Text titleText;
    public TMP_Text dataText;
    public Button linkButton;

    public void Populate(JSONHandler.DocumentItem documentItem)
    {
        titleText.text = documentItem.title;
        dataText.text = documentItem.data;
        if (!String.IsNullOrEmpty(documentItem.link))
        {
            // The lambda captures this item, so a click opens this item's link through
            // Application.OpenURL.
            linkButton.onClick.AddListener(() => Application.OpenURL(documentItem.link));
            linkButton.gameObject.SetActive(true);
        }
        else
        {
            linkButton.gameObject.SetActive(false);
        }
    }
}
