/*
 * Keeps a single Photon Chat client for the app and relays its callbacks to static subscriber
 * lists that other code registers through the Notify and Forget methods. Awake makes the first
 * instance the singleton, OnEnable starts the connection, and Update pumps the client so callbacks
 * fire. Channel joins asked for while offline are queued and run in OnConnected, after the debug
 * and school channels. Incoming lines starting with "~" go to command subscribers and all others
 * to message subscribers. A disconnect not caused by this client starts a new JoinChatSystem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using ExitGames.Client.Photon;
using Photon.Chat;
using AuthenticationValues = Photon.Chat.AuthenticationValues;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>Main script to handle Photon Chat Connection and chat behaviour.</summary>
public class ChatManager : MonoBehaviour, IChatClientListener
{
    public delegate void NetworkChatCommandDelegate          (string command);
    /// <summary>
    /// isWhisper is true only for messages coming from OnPrivateMessage.
    /// </summary>
    public delegate void NetworkChatMessageDelegate          (string channel, string sender, string message, bool isWhisper = false);
    public delegate void NetworkChannelJoinedDelegate        (string channel);
    public delegate void NetworkChannelLeftDelegate          (string channel);
    public delegate void NetworkChatStatusChangeDelegate     (bool isConnected);
    /// <summary>
    /// joined is true when raised from OnUserSubscribed and false when raised from
    /// OnUserUnsubscribed.
    /// </summary>
    public delegate void NetworkUserChannelJoinLeaveDelegate (bool joined, string channel, string sender);

    /// <summary>
    /// Becomes the ChatRegion of each client built in JoinChatSystem; the inspector limits it to
    /// the three listed values.
    /// </summary>
    [Header("Settings")]
    [SerializeField, StringAsEnum(new string[] { "EU", "US", "ASIA" })]
    private string serverRegion = "EU";

    /// <summary>
    /// Sent as the authentication user id on connect; JoinChatSystem refuses to connect while it is
    /// null or whitespace.
    /// </summary>
    [SerializeField, EditorOnly]
    private string userID = "";

    [SerializeField]
    public bool allowDebugChannel;
    /// <summary>
    /// When set, OnConnected joins the channel named by StaticSchoolData.id_scuola, not a channel
    /// literally called GLOBAL.
    /// </summary>
    [SerializeField]
    public bool automaticallyJoinGlobal = true;
    public bool debug;
    /// <summary>
    /// Skips the repeated TryConnecting schedule and connects at once under the fixed id "User".
    /// </summary>
    public bool useDirectConnection;

    [field: SerializeField]
    public SerializableDictionary<string, string> ZonesNamesDict { get; private set; } = new();

    /// <summary>
    /// Raised with the new IsConnected value on connect and on disconnect, before the static status
    /// delegate.
    /// </summary>
    [Header("Events")]
    [SerializeField]
    private UnityEvent<bool> OnChatStatusChangedEvent;

    /// <summary>
    /// Holds channel names asked for while offline; OnConnected drains it, and JoinChannel skips
    /// names already in Channels.
    /// </summary>
    private static readonly Queue<string> channelsToJoinQueue = new();
    public static bool IsConnected { get; private set; } = false;
    /// <summary>
    /// Names are added when the subscribe request is sent, not when the server confirms it;
    /// OnDisconnected clears the list.
    /// </summary>
    public static List<string> Channels { get; private set; } = new();
    /// <summary>
    /// Target channel for Send when no receiver is given.
    /// </summary>
    public static string CurrentChannel { get; set; } = "GLOBAL";

    public static ChatManager Instance { get; private set; }
    public static ChatClient Client => chatClient;
    /// <summary>
    /// Reads through Instance, so it needs Awake to have run.
    /// </summary>
    public static string UserID => Instance.userID;

    private static ChatClient chatClient;
    private static NetworkChatCommandDelegate OnChatCommandEvent;
    private static NetworkChatMessageDelegate OnChatMessageEvent;
    private static NetworkChannelJoinedDelegate OnChannelJoinEvent;
    private static NetworkChannelLeftDelegate OnChannelLeftEvent;
    private static NetworkChatStatusChangeDelegate OnChatSystemStatusChangedEvent;
    private static NetworkUserChannelJoinLeaveDelegate OnUserJoinLeaveChannel;

    /// <summary>
    /// The first instance becomes the singleton and is moved to the scene root; later copies
    /// destroy their own GameObject.
    /// </summary>
    private void Awake() {
        if (Instance) {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        transform.parent = null;
    }

    private void OnEnable()
    {
        // A duplicate that the singleton guard destroys leaves the shared client alone.
        if (Instance != this) return;
        if (useDirectConnection)
        {
            SetUserID("User");
            JoinChatSystem();
            return;
        }

        // First call after 1 second, then every 0.5 seconds.
        InvokeRepeating(nameof(TryConnecting), 1f, 0.5f);        
    }
    /// <summary>
    /// The client only sends, receives and dispatches listener callbacks while Service is called,
    /// so every event in this class depends on this per-frame call.
    /// </summary>
    private void Update(){chatClient?.Service();}

    private void OnDisable() {
        // Disconnecting here raises OnDisconnected with client-logic cause, so no reconnect
        // follows. A destroyed duplicate does not disconnect the shared client.
        if (Instance == this) LeaveChatSystem();
    }

    // Public Methods
    #region Public Methods

    /// <summary>
    /// Sets the User ID.
    /// Should be the player's Network Profile ID.
    /// NOTE: MUST be called before the Chat System is instantiated (Before JoinChat);
    /// </summary>
    public void SetUserID(string id) { userID = id; }

    /// <summary>
    /// Send a message to a channel or to a user.
    /// </summary>
    public static void Send(string message, string receiver = null) {
        // A null receiver logs CurrentChannel as the target.
        if (Instance.debug) Debug.Log($"<color=#F88>Sending message to <b>{receiver ?? CurrentChannel}</b>:</color>\n{message}\n");

        // Sending a message to a channel
        if (string.IsNullOrWhiteSpace(receiver)) {
            // Null, empty or whitespace receivers all publish to the current channel.
            chatClient.PublishMessage(CurrentChannel, message);
            return;
        }

        // Sending a message to a private chat
        chatClient.SendPrivateMessage(receiver, message);
    }

    #region Event Notification

    /// <summary>
    /// Removing before adding keeps at most one copy of the callback, so calling Notify twice still
    /// gives one delivery per event; the matching Forget does nothing for an unregistered callback.
    /// </summary>
    public static void NotifyCommandReceived(NetworkChatCommandDelegate callback) {
        OnChatCommandEvent -= callback;
        OnChatCommandEvent += callback;
    }
    public static void ForgetCommandReceived(NetworkChatCommandDelegate callback) { OnChatCommandEvent -= callback; }
    public static void NotifyMessageReceived(NetworkChatMessageDelegate callback) {
        OnChatMessageEvent -= callback;
        OnChatMessageEvent += callback;
    }
    public static void ForgetMessageReceived(NetworkChatMessageDelegate callback) { OnChatMessageEvent -= callback; }
    public static void NotifyChannelJoin(NetworkChannelJoinedDelegate callback) {
        OnChannelJoinEvent -= callback;
        OnChannelJoinEvent += callback;
    }
    public static void ForgetChannelJoin(NetworkChannelJoinedDelegate callback) { OnChannelJoinEvent -= callback; }
    public static void NotifyChannelLeft(NetworkChannelLeftDelegate callback) {
        OnChannelLeftEvent -= callback;
        OnChannelLeftEvent += callback;
    }
    public static void ForgetChannelLeft(NetworkChannelLeftDelegate callback) { OnChannelLeftEvent -= callback; }
    public static void NotifyChatSystemStatus(NetworkChatStatusChangeDelegate callback) {
        OnChatSystemStatusChangedEvent -= callback;
        OnChatSystemStatusChangedEvent += callback;
    }
    public static void ForgetChatSystemStatus(NetworkChatStatusChangeDelegate callback) { OnChatSystemStatusChangedEvent -= callback; }
    public static void NotifyUserJoinLeave(NetworkUserChannelJoinLeaveDelegate callback) {
        OnUserJoinLeaveChannel -= callback;
        OnUserJoinLeaveChannel += callback;
    }
    public static void ForgetUserJoinLeave(NetworkUserChannelJoinLeaveDelegate callback) {
        OnUserJoinLeaveChannel -= callback;
    }

    #endregion

    #endregion

    // Private Methods
    #region Private Methods

    private void TryConnecting()
    {
    }

    /// <summary>Sets up the connection for the chat.</summary>
    public static void JoinChatSystem() {
        // With no valid id no client is built, so chatClient keeps its earlier value or stays
        // null.
        if (string.IsNullOrWhiteSpace(Instance.userID)) {
            Debug.LogWarning($"<color=#F88><b>UserID</b> wasn't a valid one.\nMake sure to set a valid UserID before joining the chat.</color>\n");
            return;
        }

        if (Instance.debug) Debug.Log($"<color=#F88>Joining Chat with user id: <b>{UserID}</b></color>\n");

        // Each call replaces any earlier client; callbacks go to the singleton, and
        // Application.version is passed as the app version.
        chatClient = new ChatClient(listener: Instance, ConnectionProtocol.Udp){ ChatRegion = Instance.serverRegion };
       chatClient.Connect("YOUR_PHOTON_CHAT_APP_ID", Application.version, new AuthenticationValues(Instance.userID));
    }
    /// <summary>
    /// Does nothing while no client exists.
    /// </summary>
    public static void LeaveChatSystem() { chatClient?.Disconnect(); }

    /// <summary>Connects to a specified channel within the message system.</summary>
    public void JoinChannel(string channelName)
    {
        // Offline requests are queued and joined once OnConnected runs.
        if (!IsConnected) {
            channelsToJoinQueue.Enqueue(channelName);
            return;
        }

        // Prevents a second subscribe for a channel already requested.
        if (Channels.Contains(channelName)) return;

        // No history is fetched, and PublishSubscribers asks the server to report users joining
        // and leaving, which drives OnUserSubscribed and OnUserUnsubscribed.
        chatClient.Subscribe(channelName, messagesFromHistory: 0, creationOptions: new ChannelCreationOptions{PublishSubscribers = true });
        Channels.Add(channelName);
    }
    /// <summary>
    /// Leaves a specified channel.
    /// </summary>
    public void LeaveChannel(string channelName) {
        // Removal from Channels happens at once; OnUnsubscribed notifies subscribers when the
        // server confirms.
        chatClient.Unsubscribe(new []{ channelName });
        // Leaving the shown channel switches the send target to the school's channel (joined by id).
        if (CurrentChannel == channelName) CurrentChannel = StaticSchoolData.id_scuola;
        Channels.Remove(channelName);
    }

    #endregion
    
    // IChatClient and callbacks
    #region IChatClient and callbacks

    public void DebugReturn(DebugLevel level, string message) { }

    public void OnDisconnected() {
        if (debug) Debug.Log($"<color=#F88>Left the chat</color>\n");

        // Clearing Channels here lets the next connection subscribe again to the same names.
        IsConnected = false;
        OnChatStatusChangedEvent?.Invoke(IsConnected);
        Channels.Clear();

        OnChatSystemStatusChangedEvent?.Invoke(IsConnected);

        // LeaveChatSystem disconnects with client-logic cause, which ends here; any other cause,
        // such as a server timeout, posts a notice and calls JoinChatSystem to build a new client.
        if (chatClient.DisconnectedCause == ChatDisconnectCause.DisconnectByClientLogic) {
            OnChatMessageEvent?.Invoke("DEBUG", "YOU", "Left the chat");
            return;
        }

        OnChatMessageEvent?.Invoke("DEBUG", "YOU", "Lost connection to the chat, reconnecting...");
        JoinChatSystem();
    }
    public void OnConnected() {
        if (debug) Debug.Log($"<color=#F88>Joined the chat</color>\n");

        // Set before the joins below, or JoinChannel would queue them again.
        IsConnected = true;
        OnChatStatusChangedEvent?.Invoke(IsConnected);

        if (allowDebugChannel) JoinChannel("DEBUG");
        if (automaticallyJoinGlobal) JoinChannel(StaticSchoolData.id_scuola);

        OnChatSystemStatusChangedEvent?.Invoke(IsConnected);

        // Runs after the automatic joins, so a queued name matching one of them is skipped by
        // JoinChannel.
        while (channelsToJoinQueue.Count > 0)
            JoinChannel(channelsToJoinQueue.Dequeue());
    }

    public void OnChatStateChange(ChatState state) {
        if (debug) Debug.Log(state);
    }

    public void OnGetMessages(string channelName, string[] senders, object[] messages) {
        // senders and messages are paired by index.
        for (var i = 0; i < senders.Length; i++) {
            // For example "~mute" goes whole, tilde included, to command subscribers, while
            // "hello" goes to message subscribers with its channel and sender.
            if (messages[i].ToString().StartsWith("~")) {
                OnChatCommandEvent?.Invoke(messages[i].ToString());
                continue;
            }
            OnChatMessageEvent?.Invoke(channelName, senders[i], messages[i].ToString());
        }
    }

    public void OnPrivateMessage(string sender, object message, string channelName) {
        // channelName here is the private channel Photon assigns to the conversation.
        OnChatMessageEvent?.Invoke(channelName, sender, message.ToString(), true);
    }

    public void OnSubscribed(string[] channels, bool[] results) {
        foreach (var channel in channels) {
            if (debug) Debug.Log($"<color=#F88>Joined channel {channel}</color>\n");

            // Raised for each name in channels whatever its entry in results holds.
            OnChannelJoinEvent?.Invoke(channel);
        }
    }

    public void OnUnsubscribed(string[] channels) {
        foreach (var channel in channels) {
            if (debug) Debug.Log($"<color=#F88>Left channel {channel}</color>\n");

            OnChannelLeftEvent?.Invoke(channel);
        }
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message) {}
    public void OnUserSubscribed(string channel, string user) {
        if (debug) Debug.Log($"User {user} joined {channel}\n");

        // A join shows up both as a "Connected" chat line and as a join event.
        OnChatMessageEvent?.Invoke(channel, user, "Connected");
        OnUserJoinLeaveChannel?.Invoke(true, channel, user);
    }

    public void OnUserUnsubscribed(string channel, string user) {
        if (debug) Debug.Log($"User {user} left {channel}\n");

        // A leave shows up both as a "Disconnected" chat line and as a leave event.
        OnChatMessageEvent?.Invoke(channel, user, "Disconnected");
        OnUserJoinLeaveChannel?.Invoke(false, channel, user);
    }

    #endregion
}
