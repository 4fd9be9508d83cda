// Stand-in for Photon Chat (ChatClient and its types) as an in-process relay; not the real SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol { Udp, Tcp }

    public enum DebugLevel { OFF, ERROR, WARNING, INFO, ALL }
}

namespace Photon.Chat
{
    public enum ChatState { Uninitialized, ConnectedToFrontEnd, Disconnected }

    public enum ChatDisconnectCause { None, DisconnectByClientLogic, DisconnectByServerLogic }

    public interface IChatClientListener
    {
        void OnChatStateChange(ChatState state);
        void OnConnected();
        void OnDisconnected();
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnUserSubscribed(string channel, string user);
        void OnUserUnsubscribed(string channel, string user);
    }

    public class AuthenticationValues
    {
        public AuthenticationValues(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; set; }
    }

    public class ChannelCreationOptions
    {
        public bool PublishSubscribers { get; set; }
    }

    // The relay: connected clients and channels, shared by every ChatClient in the process.
    public static class ChatRelay
    {
        internal sealed class Channel
        {
            public bool PublishSubscribers;
            public readonly List<ChatClient> Subscribers = new();
        }

        internal static readonly List<ChatClient> Clients = new();
        internal static readonly Dictionary<string, Channel> Channels = new();

        internal static Channel Find(string name) => name != null && Channels.TryGetValue(name, out var c) ? c : null;

        // Forgets every client, channel and undelivered callback (between tests).
        public static void Reset()
        {
            foreach (var c in Clients) c.Forget();
            Clients.Clear();
            Channels.Clear();
        }

        // Drops a user's connections as the server would: cause DisconnectByServerLogic.
        public static void Drop(string userId)
        {
            foreach (var c in Clients.Where(c => c.UserId == userId).ToList()) c.Drop(ChatDisconnectCause.DisconnectByServerLogic);
        }
    }

    public class ChatClient
    {
        private readonly IChatClientListener listener;
        private readonly Queue<Action<IChatClientListener>> pending = new();
        private bool connected;

        /// <summary>
        /// The protocol is ignored in this stub, because clients meet in the in-process ChatRelay
        /// instead of connecting to Photon's servers.
        /// </summary>
        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            this.listener = listener;
        }

        public string ChatRegion { get; set; } = "EU";
        public ChatDisconnectCause DisconnectedCause { get; private set; }
        internal string UserId { get; private set; }

        /// <summary>
        /// The appId and appVersion are ignored in this stub, so any value connects; Photon Chat
        /// authenticates with the AppId.
        /// </summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (connected) return false;
            UserId = authValues?.UserId ?? Guid.NewGuid().ToString();
            connected = true;
            DisconnectedCause = ChatDisconnectCause.None;
            ChatRelay.Clients.Add(this);
            pending.Enqueue(l => { l.OnChatStateChange(ChatState.ConnectedToFrontEnd); l.OnConnected(); });
            return true;
        }

        public void Disconnect() => Drop(ChatDisconnectCause.DisconnectByClientLogic);

        // Delivers the callbacks queued before this call, on the caller's thread.
        public void Service()
        {
            for (var n = pending.Count; n > 0 && pending.Count > 0; n--) pending.Dequeue()(listener);
        }

        /// <summary>
        /// The messagesFromHistory argument is ignored in this stub, which keeps no history, so a
        /// new subscriber gets no earlier messages; Photon Chat delivers up to that many cached
        /// messages.
        /// </summary>
        public bool Subscribe(string channel, int messagesFromHistory = 0, ChannelCreationOptions creationOptions = null)
        {
            if (!connected || string.IsNullOrEmpty(channel)) return false;
            var ch = ChatRelay.Find(channel);
            if (ch == null) ChatRelay.Channels[channel] = ch = new ChatRelay.Channel { PublishSubscribers = creationOptions?.PublishSubscribers ?? false };
            if (!ch.Subscribers.Contains(this))
            {
                var user = UserId;
                if (ch.PublishSubscribers) foreach (var other in ch.Subscribers) other.pending.Enqueue(l => l.OnUserSubscribed(channel, user));
                ch.Subscribers.Add(this);
            }
            pending.Enqueue(l => l.OnSubscribed(new[] { channel }, new[] { true }));
            return true;
        }

        public bool Unsubscribe(string[] channels)
        {
            if (!connected) return false;
            foreach (var name in channels) Leave(name);
            pending.Enqueue(l => l.OnUnsubscribed(channels));
            return true;
        }

        public bool PublishMessage(string channelName, object message)
        {
            var ch = ChatRelay.Find(channelName);
            if (!connected || ch == null || !ch.Subscribers.Contains(this)) return false;
            var user = UserId;
            foreach (var s in ch.Subscribers) s.pending.Enqueue(l => l.OnGetMessages(channelName, new[] { user }, new[] { message }));
            return true;
        }

        public bool SendPrivateMessage(string target, object message)
        {
            if (!connected || string.IsNullOrEmpty(target)) return false;
            var user = UserId;
            // Each side names the private channel "<own id>:<other id>", so both directions share one name per side.
            foreach (var c in ChatRelay.Clients.Where(c => c.UserId == target && c != this)) c.pending.Enqueue(l => l.OnPrivateMessage(user, message, target + ":" + user));
            pending.Enqueue(l => l.OnPrivateMessage(user, message, user + ":" + target));
            return true;
        }

        internal void Drop(ChatDisconnectCause cause)
        {
            if (!connected) return;
            foreach (var name in ChatRelay.Channels.Where(p => p.Value.Subscribers.Contains(this)).Select(p => p.Key).ToList()) Leave(name);
            ChatRelay.Clients.Remove(this);
            connected = false;
            DisconnectedCause = cause;
            pending.Enqueue(l => { l.OnChatStateChange(ChatState.Disconnected); l.OnDisconnected(); });
        }

        internal void Forget()
        {
            pending.Clear();
            connected = false;
        }

        private void Leave(string name)
        {
            var ch = ChatRelay.Find(name);
            if (ch == null || !ch.Subscribers.Remove(this)) return;
            var user = UserId;
            if (ch.PublishSubscribers) foreach (var other in ch.Subscribers) other.pending.Enqueue(l => l.OnUserUnsubscribed(name, user));
            if (ch.Subscribers.Count == 0) ChatRelay.Channels.Remove(name);
        }
    }
}
