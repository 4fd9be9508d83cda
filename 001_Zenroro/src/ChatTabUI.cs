using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChatTabUI : UIBehaviour
{
    // Properties
    #region Properties

    public bool IsShowing { get; private set; }
    public string Channel { get; private set; }
    public string PrivateChatTargetUser { get; private set; }
    /// <summary>
    /// A tab is private whenever a target user is set, whatever Channel holds.
    /// </summary>
    public bool IsPrivateChat => !string.IsNullOrWhiteSpace(PrivateChatTargetUser);
    private bool AcceptedPrivateChat { get; set; }
    private ChatUI ChatUI { get; set; }

    #endregion

    // Settings
    #region Settings

    [Header("Settings")]
    [SerializeField, Min(1)]
    private int maxHistory = 30;

    #endregion

    // Prefabs
    #region Prefabs

    [Header("Prefabs")]
    [SerializeField]
    private ChatMessageUI messageUIPrefab;

    #endregion

    // References
    #region References

    [Header("References")]
    [SerializeField]
    private GameObject notificationObject;

    [SerializeField]
    private GameObject selectedIndicatorObject;

    [SerializeField]
    private TMP_Text channelNameText;

    #endregion

    // Fields
    #region Fields

    private readonly List<ChatMessageUI> spawnedMessages = new();
    private bool hasUnreadMessages;
    private ChatMessagesPanelUI msgPanel;
    private RectTransform messagesScrollViewContainer;
    private GameObject tabPanelObject;
    public bool debug = true;
    private string channelKeyID;

    #endregion

    // Unity
    #region Unity

    protected override void Awake() {
        notificationObject.SetActive(false);
        selectedIndicatorObject.SetActive(false);
    }

    protected override void OnEnable()
    {
        selectedIndicatorObject.SetActive(IsShowing);
    }

    /// <summary>
    /// The messages panel belongs to this tab and goes with it.
    /// </summary>
    protected override void OnDestroy()
    {
        Destroy(msgPanel.gameObject);
    }

    #endregion

    // Public methods
    #region Public methods

    public void SetUp(ChatUI chatUI, ChatMessagesPanelUI messagesPanelUI, string channel = null, string privateChatTargetUser = null, bool isPrivateChatRequest = false, bool autoAccept = false) {
        // Received panelUi
        ChatUI = chatUI;

        msgPanel = messagesPanelUI;
        messagesScrollViewContainer = msgPanel.MessagesScrollViewContainer;
        tabPanelObject = msgPanel.TabPanelObject;

        Channel = channel;
        PrivateChatTargetUser = privateChatTargetUser;

        // Private tabs show the other user's name; channel tabs show the channel key.
        if (!string.IsNullOrWhiteSpace(privateChatTargetUser)) channelNameText.SetText(privateChatTargetUser);
        else {
            channelKeyID = channel;
            // Cache the LocalizationKey so it's accessed easily if the language
            // Ever changes.
            channelNameText.SetText(channelKeyID);
        }

        // The object name uses the user first, falling back to the channel.
        name = $"Tab [{privateChatTargetUser ?? channel}]";

        if (!IsPrivateChat) return;

        // Private Chat-only stuff

        // Exit function if it isn't a chat request.
        if (!isPrivateChatRequest) return;

        // If it is auto accepted since
        // you're the one who initiated the chat,
        // don't wait to accept/decline.
        if (autoAccept) {
            // The initiator sees their own tab immediately; the receiver still has to accept.
            AcceptedPrivateChat = true;
            PrintInfo($"<b>{privateChatTargetUser}</b> won't see you're messages until they accept your chat request.");
            return;
        }

        // The receiver's messages stay hidden until a button is pressed.
        messagesPanelUI.PublishButton("Accept Chat Request", OnPrivateChatRequestAccepted);
        messagesPanelUI.PublishButton("Decline Chat Request", OnPrivateChatRequestDeclined);

        PrintInfo($"Messages from this user will not be shown unless you decide to accept.");
    }

    public void Show() {
        if (debug) Debug.Log($"<color=#FAA>Showing Tab for {Channel ?? PrivateChatTargetUser}</color>\n");

        IsShowing = true;
        tabPanelObject.SetActive(IsShowing);
        
        ClearNotification();
        
        // Private tabs have a null Channel, so CurrentChannel becomes null here.
        ChatManager.CurrentChannel = Channel;

        // The private send target follows the shown tab: its user, or none for a channel tab.
        ChatUI.PrivateChatUser = IsPrivateChat ? PrivateChatTargetUser : null;
        selectedIndicatorObject.SetActive(true);
    }

    public void Hide() {
        if (debug) Debug.Log($"<color=#FAA>Hiding Tab for {Channel ?? PrivateChatTargetUser}</color>\n");
        IsShowing = false;
        tabPanelObject.SetActive(IsShowing);
        // With no tab shown, CurrentChannel is null until another tab is shown.
        ChatManager.CurrentChannel = null;

        // Private chat-only functionality
        if (IsPrivateChat) ChatUI.PrivateChatUser = null;
        selectedIndicatorObject.SetActive(false);
    }

    /// <summary>
    /// Prints a message on screen.
    /// </summary>
    public async void Print(string sender, string message, string fakeChannel = null) {
        // private chat things
        if (IsPrivateChat && !AcceptedPrivateChat) return;
        // The notification is raised only when the tab is hidden.
        ShowNotification();

        // Formatting
        var msg = ChatUtility.FormatChatMessageClassic(message, sender);

        var spawned = Instantiate(messageUIPrefab, messagesScrollViewContainer);
        spawned.SetText(msg);

        spawnedMessages.Add(spawned);
        
        // The wait lets the new entry size itself before the list layout is rebuilt.
        await new WaitForSeconds(0.1f);
        LayoutRebuilder.ForceRebuildLayoutImmediate(spawned.transform.parent.gameObject.GetComponent<RectTransform>());

        // Trimming happens only after the delay and removes one entry per print, so the list holds
        // maxHistory minus one; with 30, the 30th print drops the oldest.
        if (spawnedMessages.Count < maxHistory) return;

        Destroy(spawnedMessages[0].gameObject);
        spawnedMessages.RemoveAt(0);
    }

    /// <summary>
    /// Focuses on the tab. Equivalent to clicking on the button.
    /// </summary>
    public void Open() => ChatUI.FocusTab(this);
    public void Close() => ChatUI.CloseTab(this);

    #endregion

    // Message displaying
    #region Message displaying

    /// <summary>
    /// Prints a system message; a variant of a regular message
    /// with different formatting.
    /// NOTE: Has no notification.
    /// </summary>
    private void PrintInfo(string info) {
        var spawned = Instantiate(messageUIPrefab, messagesScrollViewContainer);
        spawned.SetText(info);
        
        spawnedMessages.Add(spawned);

        // Same cap as Print, but with no delay and no notification.
        if (spawnedMessages.Count < maxHistory) return;

        Destroy(spawnedMessages[0].gameObject);
        spawnedMessages.RemoveAt(0);
    }

    #endregion

    // Notifications
    #region Notifications

    private void ShowNotification() {
        // If there's an existing notification
        // or the user is currently watching this tab,
        // skip
        if (hasUnreadMessages) return;
        // A visible tab never marks itself unread.
        if (IsShowing) return;

        hasUnreadMessages = true;

        notificationObject.SetActive(true);
    }
    public void ClearNotification() {
        if (!hasUnreadMessages) return;

        hasUnreadMessages = false;

        notificationObject.SetActive(false);
    }

    #endregion

    // Chat Requests
    #region Chat Requests

    private void OnPrivateChatRequestAccepted() {
        AcceptedPrivateChat = true;
        // Sent as a private message, so the requester receives it in their own private tab.
        ChatManager.Send($"Accepted your chat request", PrivateChatTargetUser);
        msgPanel.FlushButtons();
    }
    private void OnPrivateChatRequestDeclined() {
        AcceptedPrivateChat = false;
        // A "/Decline" private message tells the requester the request was declined.
        ChatManager.Send("/Decline", PrivateChatTargetUser);

        // Closing the tab also destroys its message panel through OnDestroy.
        ChatUI.CloseTab(this);
    }

    #endregion
}
