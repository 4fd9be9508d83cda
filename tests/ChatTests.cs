/*
 * Runs the chat stack end to end inside the simulated engine. Each test calls Start, which resets
 * the engine, the relay and ChatManager's static state, builds a scene holding only a
 * ChatActivator that carries a ChatUI prefab made in code, and ends the arrival cutscene so chat
 * can begin. The nested Peer acts as a second user on the same relay. Run advances frames and
 * pumps that peer's client until a condition holds, failing on timeout or on any engine exception.
 * Helpers read tabs, rendered lines, unread marks and request buttons through reflection, so
 * assertions check what a user would see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Chat;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValroMex.Scripts.Runtime;
using Xunit;
using Zenroro.SchoolMetaverse.StrutturaBase;

public class ChatTests
{
    /// <summary>
    /// School is written into StaticSchoolData as the school id, and the tests expect it to become
    /// the first channel. Bob is the user id the Peer authenticates with.
    /// </summary>
    private const string School = "ZNK3NV", Bob = "User#b0b00";
    /// <summary>
    /// Receives every bool that ChatManager reports through NotifyChatSystemStatus, in arrival
    /// order. Tests compare it as a whole sequence, for example { true, false, true } for connect,
    /// server drop and reconnect.
    /// </summary>
    private readonly List<bool> _status = new List<bool>();
    private ChatUI _ui;
    /// <summary>
    /// Set by the Peer constructor itself, so a bare "new Peer(this)" is enough. It stays null
    /// until a test creates a peer, and Run's null-conditional call copes with that.
    /// </summary>
    private Peer _peer;

    /// <summary>
    /// Read live from ChatManager, so it only means something after Start. The first test checks
    /// that it has the form "User#" followed by five lowercase hex digits.
    /// </summary>
    private static string Me => ChatManager.UserID;
    /// <summary>
    /// The private channel name the local tabs are expected to use: the local id, a colon, then the
    /// peer id. From the peer's side the same conversation arrives on "{Bob}:{Me}", as the
    /// assertions show.
    /// </summary>
    private string Private => Me + ":" + Bob;

    /// <summary>Another user: a second chat client of the relay, pumped by Run.</summary>
    private sealed class Peer : IChatClientListener
    {
        public readonly ChatClient Client;
        /// <summary>
        /// Every received message is stored as "channel sender: message", which is the exact shape
        /// the tests search for.
        /// </summary>
        public readonly List<string> Got = new List<string>();

        /// <summary>
        /// Issues Connect and Subscribe back to back. Their effects and callbacks only arrive when
        /// Client.Service is called, and Run does that every frame.
        /// </summary>
        public Peer(ChatTests test)
        {
            Client = new ChatClient(this);
            Client.Connect("app", "1", new AuthenticationValues(Bob));
            Client.Subscribe(School);
            test._peer = this;
        }

        public void OnGetMessages(string channelName, string[] senders, object[] messages)
        {
            // senders and messages are parallel arrays, so each index gives one entry in Got.
            for (int i = 0; i < senders.Length; i++) Got.Add($"{channelName} {senders[i]}: {messages[i]}");
        }

        /// <summary>
        /// A private message is stored in the same format. Its channel is the private channel, for
        /// example "{Bob}:{Me} {Me}: bene".
        /// </summary>
        public void OnPrivateMessage(string sender, object message, string channelName) => Got.Add($"{channelName} {sender}: {message}");
        /// <summary>
        /// The tests only observe received messages, so the other listener callbacks do nothing.
        /// </summary>
        public void OnChatStateChange(ChatState state) { }
        public void OnConnected() { }
        public void OnDisconnected() { }
        public void OnSubscribed(string[] channels, bool[] results) { }
        public void OnUnsubscribed(string[] channels) { }
        public void OnUserSubscribed(string channel, string user) { }
        public void OnUserUnsubscribed(string channel, string user) { }
    }

    /// <summary>Fresh engine and chat state, the BaseScene's ChatActivator, then the arrival cutscene's end.</summary>
    private void Start(bool multiplayer = true)
    {
        EngineHost.Reset();
        ChatRelay.Reset();
        TestWorld.ClearSchoolEvents();
        // Empties every non-public static field of ChatManager. Queues and lists are cleared in
        // place, bools are set to false, and any other field is set to null, so nothing carries
        // over from an earlier test.
        foreach (FieldInfo f in typeof(ChatManager).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
        {
            object value = f.GetValue(null);
            if (value is Queue<string> queue) queue.Clear();
            else if (value is List<string> list) list.Clear();
            else f.SetValue(null, f.FieldType == typeof(bool) ? (object)false : null);
        }
        // Starts from "GLOBAL" so that ChatStartsWhenTheArrivalCutsceneEnds can see the current
        // channel move to School.
        ChatManager.CurrentChannel = "GLOBAL";
        StaticSchoolData.id_scuola = School;
        StaticSchoolData.name_scuola = "Liceo Galileo";
        // When this is false, SinglePlayerSchoolGetsNoChat expects that no "# Chat Manager" object
        // and no ChatUI appear.
        StaticheFusion.isMultiplayerActive = multiplayer;
        EngineHost.Build(() => EngineHost.SetField(TestWorld.Add<ChatActivator>("Chat Activator"), "chatPrefabDesktop", ChatPrefab()));
        // Subscribes before the cutscene ends, so the very first status report is recorded.
        ChatManager.NotifyChatSystemStatus(_status.Add);
        // Ending the cutscene is what starts chat. _ui is looked up only afterwards and stays null
        // when no window was spawned.
        SchoolEvents.CutsceneEnded();
        _ui = UnityEngine.Object.FindObjectOfType<ChatUI>();
    }

    /// <summary>The chat window prefab with its tab, messages panel, message and button prefabs.</summary>
    private static ChatUI ChatPrefab()
    {
        // Parents with worldPositionStays set to false, so each child keeps its default local
        // transform under its parent.
        GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
        void Set(object target, params (string field, object value)[] fields)
        {
            foreach (var (field, value) in fields) EngineHost.SetField(target, field, value);
        }

        GameObject line = EngineHost.MarkPrefab(new GameObject("Message"));
        var message = line.AddComponent<ChatMessageUI>();
        Set(message, ("label", line.AddComponent<TextMeshProUGUI>()));

        GameObject tabObject = EngineHost.MarkPrefab(new GameObject("Tab"));
        var tab = tabObject.AddComponent<ChatTabUI>();
        // maxHistory of 4 is the limit HiddenTabGetsAnUnreadMarkAndKeepsItsMaximumHistory relies
        // on. After six messages at most four lines may remain, and "1" must be gone.
        Set(tab, ("maxHistory", 4), ("messageUIPrefab", message), ("notificationObject", Child(tabObject, "Unread")),
            ("selectedIndicatorObject", Child(tabObject, "Selected")), ("channelNameText", Child(tabObject, "Name").AddComponent<TextMeshProUGUI>()));

        GameObject buttonObject = EngineHost.MarkPrefab(new GameObject("Chat Button"));
        var button = buttonObject.AddComponent<Button>();
        Child(buttonObject, "Text").AddComponent<TextMeshProUGUI>();

        GameObject panelObject = EngineHost.MarkPrefab(new GameObject("Messages Panel"));
        var panel = panelObject.AddComponent<ChatMessagesPanelUI>();
        // The names in angle brackets are compiler backing fields of auto-properties, so SetField
        // can assign properties that have no public setter.
        Set(panel, ("<TabPanelObject>k__BackingField", panelObject), ("chatButtonPrefab", button),
            ("<MessagesScrollViewContainer>k__BackingField", Child(panelObject, "Content").AddComponent<RectTransform>()));

        GameObject window = EngineHost.MarkPrefab(new GameObject("Chat UI"));
        var chat = window.AddComponent<ChatUI>();
        window.AddComponent<AudioSource>();
        // Builds two states. The single "Go" trigger both enters and leaves the looping Open
        // state, so repeated clicks on the toggle alternate Open, Closed, Open, as
        // ChatButtonOpensAndClosesTheWindow asserts.
        var controller = new RuntimeAnimatorController("Chat", ("Go", AnimatorControllerParameterType.Trigger));
        controller.States.Add(new AnimatorControllerState { name = "Closed" });
        controller.States.Add(new AnimatorControllerState { name = "Open", trigger = "Go", exitTrigger = "Go", loop = true });
        var animator = window.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        var send = Child(window, "Send").AddComponent<Button>();
        // Wires the send button straight to ChatUI.Send, so Say and direct clicks go through the
        // window's own send path.
        send.onClick.AddListener(chat.Send);
        Set(chat, ("chatTabUIPrefab", tab), ("chatMessagesPanelUIPrefab", panel), ("chatMessagesContainer", Child(window, "Panels").transform),
            ("OpenCloseChat", Child(window, "Open Close").AddComponent<Button>()), ("ChatAnimator", animator),
            ("tabsContainer", Child(window, "Tabs").AddComponent<RectTransform>()), ("messageText", Child(window, "Input").AddComponent<TMP_InputField>()),
            ("sendButton", send));
        return chat;
    }

    /// <summary>Runs frames (the other user's client pumped too) until the condition holds, with no exception caught.</summary>
    private void Run(Func<bool> until)
    {
        // Pumps the peer before each condition check, so messages it has queued can arrive within
        // the same frame.
        Assert.True(EngineHost.RunUntil(() => { _peer?.Client.Service(); return until(); }, 10f));
        // Exceptions are checked even when the condition was met, because a frame may have thrown
        // while still reaching the goal.
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// "Connected" here means the school tab exists and is the one showing, not just that
    /// ChatManager reports a connection.
    /// </summary>
    private void Connected() => Run(() => Tab(School)?.IsShowing == true);

    /// <summary>
    /// Returns null when no tab exists for the channel. The tests use that null to detect that a
    /// tab was closed.
    /// </summary>
    private ChatTabUI Tab(string channel) => _ui.tabs.Find(t => t.Channel == channel);

    /// <summary>
    /// Reaches into the tab's private msgPanel to find the container where message objects are
    /// spawned.
    /// </summary>
    private static Transform Content(ChatTabUI tab) => ((ChatMessagesPanelUI)EngineHost.GetField(tab, "msgPanel")).MessagesScrollViewContainer;

    /// <summary>
    /// Passing true includes inactive message objects, so hidden tabs still report their lines.
    /// </summary>
    private static string[] Lines(ChatTabUI tab) => Content(tab).GetComponentsInChildren<ChatMessageUI>(true).Select(m => m.GetComponent<TMP_Text>().text).ToArray();

    /// <summary>
    /// Builds the expected text with the same FormatChatMessageClassic the UI uses. Own messages
    /// appear under "YOU" and notices under "SYSTEM".
    /// </summary>
    private static bool Has(ChatTabUI tab, string sender, string message) => Lines(tab).Contains(message.FormatChatMessageClassic(sender));

    /// <summary>
    /// A tab counts as unread exactly when its notificationObject is active.
    /// </summary>
    private static bool Unread(ChatTabUI tab) => ((GameObject)EngineHost.GetField(tab, "notificationObject")).activeSelf;

    /// <summary>
    /// Matches buttons by label text. SingleOrDefault returns null when none match and throws if
    /// two buttons share a label.
    /// </summary>
    private static Button ButtonIn(ChatTabUI tab, string text) =>
        Content(tab).GetComponentsInChildren<Button>(true).SingleOrDefault(b => b.GetComponentInChildren<TMP_Text>().text == text);

    /// <summary>Types the message and clicks send.</summary>
    private void Say(string text)
    {
        ((TMP_InputField)EngineHost.GetField(_ui, "messageText")).text = text;
        // The text is set before the click because the send button is only interactable while the
        // input holds text, as TwoClientsTalkInTheSchoolChannelAndPrivately shows.
        TestWorld.Click((Button)EngineHost.GetField(_ui, "sendButton"));
    }

    [Fact]
    public void ChatStartsWhenTheArrivalCutsceneEnds()
    {
        Start();
        // The manager is spawned as an object named "# Chat Manager", and that component is the
        // one exposed as Instance.
        Assert.Same(GameObject.Find("# Chat Manager").GetComponent<ChatManager>(), ChatManager.Instance);
        Assert.Matches("^User#[0-9a-f]{5}$", Me);
        Assert.NotNull(_ui);
        Connected();
        Assert.True(ChatManager.IsConnected);
        // A single true means exactly one status report was made during startup.
        Assert.Equal(new[] { true }, _status);
        Assert.Equal(new[] { School }, ChatManager.Channels);
        Assert.Equal(School, ChatManager.CurrentChannel);
    }

    [Fact]
    public void SinglePlayerSchoolGetsNoChat()
    {
        Start(multiplayer: false);
        EngineHost.RunFrames(5);
        Assert.Null(GameObject.Find("# Chat Manager"));
        Assert.Null(_ui);
    }

    [Fact]
    public void TwoClientsTalkInTheSchoolChannelAndPrivately()
    {
        Start();
        Connected();
        new Peer(this);
        var send = (Button)EngineHost.GetField(_ui, "sendButton");
        // The send button follows the input: disabled while it is empty, enabled once text is set,
        // and disabled again right after sending.
        Assert.False(send.interactable);
        ((TMP_InputField)EngineHost.GetField(_ui, "messageText")).text = "ciao a tutti";
        Assert.True(send.interactable);
        TestWorld.Click(send);
        Assert.False(send.interactable);
        // Locally your own line is shown under "YOU", while the peer receives it under the local
        // user id.
        Run(() => Has(Tab(School), "YOU", "ciao a tutti") && _peer.Got.Contains($"{School} {Me}: ciao a tutti"));
        _peer.Client.PublishMessage(School, "ciao!");
        Run(() => Has(Tab(School), Bob, "ciao!"));

        // A first private message from the peer opens a request tab. The message text stays hidden
        // and Accept and Decline buttons are shown instead.
        _peer.Client.SendPrivateMessage(Me, "parliamo?");
        Run(() => Tab(Private)?.IsShowing == true);
        Assert.DoesNotContain(Lines(Tab(Private)), l => l.Contains("parliamo?"));
        Assert.NotNull(ButtonIn(Tab(Private), "Decline Chat Request"));
        TestWorld.Click(ButtonIn(Tab(Private), "Accept Chat Request"));
        // Accepting sends "Accepted your chat request" back on the private channel, which the peer
        // sees as "{Bob}:{Me}".
        Run(() => _peer.Got.Contains($"{Bob}:{Me} {Me}: Accepted your chat request"));
        _peer.Client.SendPrivateMessage(Me, "come va?");
        Run(() => Has(Tab(Private), Bob, "come va?"));
        Say("bene");
        Run(() => Has(Tab(Private), "YOU", "bene") && _peer.Got.Contains($"{Bob}:{Me} {Me}: bene"));
        // Once the request is accepted and messages flow, the Accept button is no longer present.
        Assert.Null(ButtonIn(Tab(Private), "Accept Chat Request"));
    }

    [Fact]
    public void HiddenTabGetsAnUnreadMarkAndKeepsItsMaximumHistory()
    {
        Start();
        Connected();
        new Peer(this);
        // Joining Aula1 makes its tab the one shown, which hides the school tab so messages there
        // count as unread.
        ChatManager.Instance.JoinChannel("Aula1");
        Run(() => Tab("Aula1")?.IsShowing == true);
        ChatTabUI school = Tab(School);
        _peer.Client.PublishMessage(School, "1");
        Run(() => Has(school, Bob, "1"));
        Assert.True(Unread(school));
        Assert.False(Unread(Tab("Aula1")));
        // Opening the school tab clears its unread mark straight away, with no frame run.
        school.Open();
        Assert.False(Unread(school));

        // Five more messages make six in total against a history limit of 4. The extra half second
        // lets any trimming finish before lines are counted.
        for (int i = 2; i <= 6; i++) _peer.Client.PublishMessage(School, i.ToString());
        Run(() => Has(school, Bob, "6"));
        EngineHost.RunFor(0.5f);
        Assert.InRange(Lines(school).Length, 1, 4);
        Assert.False(Has(school, Bob, "1"));
    }

    [Fact]
    public void ChannelsWaitForTheConnectionAndTheSendTargetFollowsTheShownTab()
    {
        Start();
        // Joining before the connection exists adds nothing yet. The channel is subscribed after
        // the school channel, which gives the order { School, "Aula1" }.
        ChatManager.Instance.JoinChannel("Aula1");
        Assert.Empty(ChatManager.Channels);
        Run(() => Tab("Aula1")?.IsShowing == true);
        Assert.Equal(new[] { School, "Aula1" }, ChatManager.Channels);
        new Peer(this);
        _peer.Client.Subscribe("Aula1");

        // Each Say goes to whichever tab is showing. Closing Aula1 brings the school tab back and
        // drops Aula1 from Channels, so the peer receives three messages in the channels shown.
        Tab(School).Open();
        Say("a scuola");
        Tab("Aula1").Open();
        Say("in aula");
        Tab("Aula1").Close();
        Say("di nuovo a scuola");
        Run(() => _peer.Got.Count == 3 && Tab("Aula1") == null);
        Assert.Equal(new[] { $"{School} {Me}: a scuola", $"Aula1 {Me}: in aula", $"{School} {Me}: di nuovo a scuola" }, _peer.Got);
        Assert.True(Tab(School).IsShowing);
        Assert.Equal(new[] { School }, ChatManager.Channels);
    }

    [Fact]
    public void DeclinedPrivateChatClosesOnBothSides()
    {
        Start();
        Connected();
        new Peer(this);
        _peer.Client.SendPrivateMessage(Me, "parliamo?");
        Run(() => Tab(Private) != null);
        // Declining closes the private tab, sends "/Decline" to the peer and returns the view to
        // the school tab.
        TestWorld.Click(ButtonIn(Tab(Private), "Decline Chat Request"));
        Run(() => Tab(Private) == null && _peer.Got.Contains($"{Bob}:{Me} {Me}: /Decline"));
        Assert.True(Tab(School).IsShowing);
        Say("tutto chiaro");
        Run(() => _peer.Got.Contains($"{School} {Me}: tutto chiaro"));

        // Here the request starts on the local side. When the peer replies "/Decline", the tab
        // closes and a SYSTEM line naming the peer appears in the school tab.
        _ui.StartPrivateChat(Private, Bob, true, true);
        Say("parliamo?");
        Run(() => _peer.Got.Contains($"{Bob}:{Me} {Me}: parliamo?"));
        _peer.Client.SendPrivateMessage(Me, "/Decline");
        Run(() => Tab(Private) == null && Tab(School).IsShowing);
        Assert.True(Has(Tab(School), "SYSTEM", $"<b>{Bob}</b> has declined your private chat request"));
    }

    [Fact]
    public void PresenceIsPrintedAndCommandsGoToTheirListeners()
    {
        Start();
        Connected();
        var commands = new List<string>();
        ChatManager.NotifyCommandReceived(commands.Add);
        new Peer(this);
        // A peer joining is printed in the school tab as a "Connected" line under its id.
        Run(() => Has(Tab(School), Bob, "Connected"));
        // A message starting with "~" is passed to the command listeners and is not printed. The
        // "Disconnected" line comes from the unsubscribe that follows.
        _peer.Client.PublishMessage(School, "~wave");
        _peer.Client.Unsubscribe(new[] { School });
        Run(() => Has(Tab(School), Bob, "Disconnected"));
        Assert.Equal(new[] { "~wave" }, commands);
        Assert.DoesNotContain(Lines(Tab(School)), l => l.Contains("~wave"));
    }

    [Fact]
    public void ChatButtonOpensAndClosesTheWindow()
    {
        Start();
        Connected();
        var toggle = (Button)EngineHost.GetField(_ui, "OpenCloseChat");
        var animator = _ui.GetComponent<Animator>();
        TestWorld.Click(toggle);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Open"));
        TestWorld.Click(toggle);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Closed"));
        TestWorld.Click(toggle);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Open"));
    }

    [Fact]
    public void ChatButtonWorksBeforeAnyTabAndAfterAnEarlierTabLeaves()
    {
        Start();
        var toggle = (Button)EngineHost.GetField(_ui, "OpenCloseChat");
        // Two clicks before any tab exists must not throw; Run inside Connected checks the
        // collected exceptions.
        TestWorld.Click(toggle);
        TestWorld.Click(toggle);
        Connected();
        ChatManager.Instance.JoinChannel("Aula1");
        Run(() => Tab("Aula1")?.IsShowing == true);
        // Closing the tab that was created first must leave the toggle and the later tab working.
        Tab(School).Close();
        Run(() => Tab(School) == null);
        TestWorld.Click(toggle);
        Tab("Aula1").Open();
        Assert.True(Tab("Aula1").IsShowing);
    }

    [Fact]
    public void ChatGoesOnWithoutTheWindowAndBesideADuplicateManager()
    {
        Start();
        Connected();
        // A second manager is added and the window is destroyed. The status list stays at one
        // true, so neither change reports anything.
        new GameObject("# Chat Manager").AddComponent<ChatManager>();
        UnityEngine.Object.Destroy(_ui.gameObject);
        EngineHost.RunFrames(3);
        Assert.Equal(new[] { true }, _status);
        new Peer(this);
        // After a drop, the first manager still reports false and then true without any window,
        // giving three entries.
        ChatRelay.Drop(Me);
        Run(() => _status.Count == 3);
    }

    [Fact]
    public void ServerDropReconnectsAndDisablingDisconnects()
    {
        Start();
        Connected();
        ChatClient first = ChatManager.Client;
        // A server drop reports false and then true, and reconnecting replaces ChatManager.Client
        // with a new client.
        ChatRelay.Drop(Me);
        Run(() => _status.Count == 3 && Tab(School)?.IsShowing == true);
        Assert.Equal(new[] { true, false, true }, _status);
        Assert.NotSame(first, ChatManager.Client);

        ChatClient second = ChatManager.Client;
        ChatManager.Instance.enabled = false;
        // A disabled manager gets no Update, so nothing else pumps its client.
        second.Service();
        // Disabling reports false and disconnects, but keeps the same client object.
        Assert.Equal(new[] { true, false, true, false }, _status);
        Assert.False(ChatManager.IsConnected);
        Assert.Same(second, ChatManager.Client);
    }
}
