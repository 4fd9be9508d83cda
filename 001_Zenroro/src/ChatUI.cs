using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JetBrains.Annotations;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine.Rendering.Universal;
using Zenroro.SchoolMetaverse.StrutturaBase;

public class ChatUI : UIBehaviour
{
    [SerializeField, Header("Prefabs")] private ChatTabUI chatTabUIPrefab;
    [SerializeField] private ChatMessagesPanelUI chatMessagesPanelUIPrefab;
    [SerializeField] private Transform chatMessagesContainer;

    [SerializeField] private Button OpenCloseChat;
    [SerializeField] private Animator ChatAnimator;

    [Header("Settings")]
    public bool debug = true;

    [SerializeField, Header("References")] private RectTransform tabsContainer;
    [SerializeField] private TMP_InputField messageText;
    [SerializeField] private Image messageTextIndicator;
    [SerializeField] private Button sendButton;

    public List<ChatTabUI> tabs = new List<ChatTabUI>();

    private int currentChannelIndex = -1;

    private int _currentUsersCount;
    private int _realUsersCount;

    public string Message
    {
        get
        {
            return internalMessage;
        }
        set
        {
            internalMessage = value;
            sendButton.interactable = !string.IsNullOrWhiteSpace(value);
        }
    }

    [CanBeNull]
    public string PrivateChatUser { get; set; }

    private string internalMessage;
    private AudioSource _source;

    protected override void Awake()
    {
        // Subscribe to network events
        ChatManager.NotifyChannelJoin(OnChannelJoined);
        ChatManager.NotifyChannelLeft(OnChannelLeft);
        ChatManager.NotifyMessageReceived(OnMessageReceived);
        ChatManager.NotifyChatSystemStatus(OnChatStatusChanges);
        ChatManager.NotifyUserJoinLeave(OnUserJoinLeave);

        sendButton.interactable = false;
        messageText.onValueChanged.AddListener((str) => { Message = str; });

        _source = GetComponent<AudioSource>();

        OpenCloseChat.onClick.AddListener(()=> { OnOpenCloseChat(true); });
    }

    void OnOpenCloseChat(bool isOpen)
    {
        if (isOpen)
        {
            if (currentChannelIndex >= 0 && currentChannelIndex < tabs.Count)
            {
                tabs[currentChannelIndex].ClearNotification();
            }
            ChatAnimator.SetTrigger("Go");
            OpenCloseChat.onClick.RemoveAllListeners();
            OpenCloseChat.onClick.AddListener(() => { OnOpenCloseChat(false); });
        }
        else
        {
            ChatAnimator.SetTrigger("Go");
            OpenCloseChat.onClick.RemoveAllListeners();
            OpenCloseChat.onClick.AddListener(() => { OnOpenCloseChat(true); });
        }
    }

    protected override void OnDestroy()
    {
        ChatManager.ForgetChannelJoin(OnChannelJoined);
        ChatManager.ForgetChannelLeft(OnChannelLeft);
        ChatManager.ForgetMessageReceived(OnMessageReceived);
        ChatManager.ForgetChatSystemStatus(OnChatStatusChanges);
        ChatManager.ForgetUserJoinLeave(OnUserJoinLeave);
        messageText.onValueChanged.RemoveAllListeners();
    }

    #region PUBLIC_AGNOSTIC_METHODS

    public void StartPrivateChat(string channel, string userID, bool isRequest = false, bool autoAccept = false)
    {
        var tab = Instantiate(chatTabUIPrefab, tabsContainer);
        var chatMessingsPanel = Instantiate(chatMessagesPanelUIPrefab, transform);
        tab.SetUp(this, chatMessingsPanel, channel, userID, isRequest, autoAccept);
        tabs.Add(tab);

        if (currentChannelIndex >= 0 && currentChannelIndex < tabs.Count)
        {
            tabs[currentChannelIndex].Hide();
        }

        currentChannelIndex = tabs.Count - 1;
        tabs[currentChannelIndex].Show();
    }

    public void FocusTab(ChatTabUI tab)
    {
        var focusTarget = tabs.FindIndex(t => t.Equals(tab));
        if (focusTarget < 0)
        {
            Debug.LogWarning("<color=#FF2>The given tab was <i>not</i> found to focus</color>\n", this);
            return;
        }

        if (debug)
        {
            Debug.Log($"Index: {currentChannelIndex} -> {focusTarget}\n");
        }

        tabs[currentChannelIndex].Hide();
        currentChannelIndex = focusTarget;
        tabs[currentChannelIndex].Show();
    }

    public void CloseTab(ChatTabUI tab)
    {
        var focusTarget = tabs.FindIndex(t => t.Equals(tab));
        if (focusTarget < 0)
        {
            Debug.LogWarning("<color=#FF2>The given tab was <i>not</i> found to delete</color>\n", this);
            return;
        }

        ChatManager.Instance.LeaveChannel(tabs[focusTarget].Channel);
    }

    public void Send()
    {
        ChatManager.Send(Message, PrivateChatUser);
        Message = null;
        messageText.SetTextWithoutNotify(null);
    }

    public void SetPlayerMovement(bool allow)
    {
    }

    #endregion

    #region EVENT_CALLBACKS

    private void OnChatStatusChanges(bool isConnected)
    {
        for (int i = 0; i < tabs.Count; i--, i++)
        {
            Destroy(tabs[i].gameObject);
            tabs.RemoveAt(i);
        }
    }

    private void OnMessageReceived(string channel, string sender, string message, bool isWhisper)
    {
        var displayName = sender == ChatManager.UserID ? "YOU" : sender;
        if (debug)
        {
            Debug.Log("<color=#FF2>Incoming message...</color>\n" +
                      $"Message: <i>{message}</i>\n" +
                      $"Sender: <i>{sender}</i>\n" +
                      $"Channel: <i>{channel}</i>\n");
        }

        var playerName = channel.Split(':');
        if (playerName.Length > 1)
        {
            if (message.StartsWith('/') && message == "/Decline")
            {
                ChatManager.Instance.LeaveChannel(channel);
                if (sender != ChatManager.UserID)
                {
                    // The notice goes to the school's channel tab (there is no "GLOBAL" tab).
                    tabs.Find(t => t.Channel == StaticSchoolData.id_scuola).Print("SYSTEM",$"<b>{sender}</b> has declined your private chat request", "DEBUG");
                }
                return;
            }
            int privateTab = tabs.FindIndex(t => t.Channel == channel);

            if (privateTab < 0) //se non esiste crea tab
            {
                StartPrivateChat(channel, sender, true);
            }
            else
            {
                tabs[privateTab].Print(displayName, message);
            }
        }
        else
        {
            var targetTab = tabs.FindIndex(t => t.Channel == channel);
            if (targetTab < 0)
            {
                Debug.LogWarning("<color=#FF2>Received message on invalid channel...</color>\n");
                return;
            }
            tabs[targetTab].Print(displayName, message);
        }

        _source.Play();
    }

    private void OnChannelJoined(string channel)
    {
        var tab = Instantiate(chatTabUIPrefab, tabsContainer);
        var chatMessingsPanel = Instantiate(chatMessagesPanelUIPrefab, chatMessagesContainer);
        tab.SetUp(this, chatMessingsPanel, channel);
        tabs.Add(tab);
        sendButton.interactable = !string.IsNullOrWhiteSpace(messageText.text);

        if (currentChannelIndex >= 0 && currentChannelIndex < tabs.Count)
        {
            tabs[currentChannelIndex].Hide();
        }

        currentChannelIndex = tabs.Count - 1;
        tabs[currentChannelIndex].Show();
    }

    private void OnChannelLeft(string channel)
    {
        var targetTab = tabs.FindIndex(t => t.Channel == channel);
        if (targetTab < 0)
        {
            Debug.LogWarning($"<color=#FF2>No tab for channel {channel} was found to delete</color>\n", this);
            return;
        }
        
        Destroy(tabs[targetTab].gameObject);
        tabs.RemoveAt(targetTab);

        if (targetTab < currentChannelIndex) { currentChannelIndex--; return; }
        if (targetTab != currentChannelIndex) { return; }

        currentChannelIndex = targetTab > 0 ? targetTab - 1 : targetTab;
        if (currentChannelIndex >= 0 && currentChannelIndex < tabs.Count)
        {
            tabs[currentChannelIndex].Show();
        }

        sendButton.interactable = !string.IsNullOrWhiteSpace(messageText.text);
    }

    private void OnUserJoinLeave(bool joined, string channel, string sender)
    {
        if (debug)
        {
            Debug.Log($"<color=#FF2>User {sender} joined channel {channel}</color>\n");
        }
    }

    #endregion
}
