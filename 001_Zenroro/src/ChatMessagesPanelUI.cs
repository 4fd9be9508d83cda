using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChatMessagesPanelUI : UIBehaviour
{
    [field: SerializeField]
    public RectTransform MessagesScrollViewContainer { get; private set; }
    [field: SerializeField]
    public GameObject TabPanelObject { get; private set; }

    [SerializeField]
    private Button chatButtonPrefab;

    private List<Button> buttons = new();

    /// <summary>
    /// Publishes a button to the chat. Should be used for Friend Invitations and other actions.
    /// </summary>
    /// <param name="text">The text to appear in the button.</param>
    /// <param name="callback">The callback when pressing the button.</param>
    /// <param name="destroyButtonOnClick">Decides if the button should get destroyed on click.</param>
    public void PublishButton(string text, Action callback, bool destroyButtonOnClick = false) {
        // Buttons are spawned inside the message list, so they scroll with messages.
        var btn = Instantiate(chatButtonPrefab, MessagesScrollViewContainer);
        btn.GetComponentInChildren<TMP_Text>().SetText(text);
        // The caller callback is added first, so it runs before the destroy listener.
        btn.onClick.AddListener(callback.Invoke);
        buttons.Add(btn);

        if (!destroyButtonOnClick) return;

        // destroy-on-click implementation
        btn.onClick.AddListener(() =>
        {
            // The destroyed button stays in the buttons list; FlushButtons later calls Destroy on
            // it again.
            btn.onClick.RemoveAllListeners();
            Destroy(btn.gameObject);
        });
    }
    /// <summary>
    /// Removes every published button, including ones from other actions in this panel.
    /// </summary>
    public void FlushButtons() { while (buttons.Any()) { Destroy(buttons[0].gameObject); buttons.RemoveAt(0); } }
}
