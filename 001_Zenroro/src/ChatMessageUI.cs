/*
 * Displays one chat line, tinting the text and its channel indicator with the same fully opaque
 * channel color from ChatUtility.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChatMessageUI : UIBehaviour
{
    [SerializeField]
    private TMP_Text label;

    [SerializeField]
    private Image channelIndicator;

    public void SetText(string text) { label.SetText(text); }
    public void SetChannel(string channel) { label.color = channelIndicator.color = ChatUtility.ColorByChannel(channel, 1f); }
}
