/*
 * Runs the Photon Fusion shared-mode connection as a single instance. RunSharedClient makes a
 * runner and joins a custom lobby named after the school; the session-list callback then picks or
 * names a session and starts the game; and StopSharedClient shuts it down on logout. The state
 * field gates these calls, so starting only proceeds from Disconnected or Failed and stopping only
 * from Connected. OnShutdown sends unexpected shutdowns back into RunSharedClient after a delay,
 * and OnConnectionPhaseChangedEvent reports phase changes to listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Plain session record; IsFull and AintFull are exact opposites, so 30 of 30 players is full and
/// 29 of 30 is not.
/// </summary>
[Serializable]
public class SerializableSessionInfo
{
    public string Name;
    public int CurrentPlayers;
    public int MaxPlayers;

    public bool IsFull => CurrentPlayers >= MaxPlayers;
    public bool AintFull => CurrentPlayers < MaxPlayers;

    /// <summary>
    /// Lets code test an instance directly, as in if (!session), with true meaning non-null.
    /// </summary>
    public static implicit operator bool(SerializableSessionInfo sessionInfo) => sessionInfo != null;
}


public class CustomNetController : Fusion.Behaviour, INetworkRunnerCallbacks
{
    /// <summary>
    /// Set in RunSharedClient and reused as CustomLobbyName when starting the game, so the session
    /// is made in the lobby that was joined.
    /// </summary>
    string LOBBY_ID;
    /// <summary>
    /// The first instance to wake keeps this slot; a later one destroys its own GameObject.
    /// </summary>
    public static CustomNetController _instance;
    // an instance of the runner prefab that will be created upon start of the shared client's connection to Photon Cloud
    [SerializeField]
    private NetworkRunner runnerPrefab;

    [Space(3)][SerializeField]
    GameObject m_reconnectionPanel;

    [Space][ReadOnly]
    private NetworkRunner Runner;

    [EditorDisabled, SerializeField] private ConnectionPhase state = ConnectionPhase.Disconnected;

    [SerializeField] public UnityEvent<ConnectionPhase> OnConnectionPhaseChangedEvent;

    public List<SerializableSessionInfo> Sessions = new();

    public string SessionName { get; set; } = "ZenroroScuola";
    public bool IsRunning => state == ConnectionPhase.Connected;
    public bool AintRunning => !IsRunning;
    public bool debug = true;

    public NetworkRunner NetRunner => Runner;

    public bool isGameFocused = false, isGamePaused;
    DateTime dateTimeAtPause;
    DateTime dateTimeAtResume;

    #region Unity_Events
    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
        } else
        {
            _instance =  this;
        }
        // Runs on duplicates too; their OnDestroy removes the handler again.
        Zenroro.SchoolMetaverse.StrutturaBase.SchoolEvents.OnLogout += StopSharedClient;
    }
    private void OnDestroy()
    {
        Zenroro.SchoolMetaverse.StrutturaBase.SchoolEvents.OnLogout -= StopSharedClient;
        // A destroyed duplicate leaves the surviving instance in place.
        if (_instance == this) _instance = null;
    }


    #endregion

    // creates a new Runner prefab if one doesn't exist yet and issues a Join Session Lobby call
    [BehaviourButtonAction("Run Shared Client", true, false, "AintRunning")]
    public async void RunSharedClient()
    {
        var JoinDisconnectedStates = new ConnectionPhase[] { ConnectionPhase.Disconnected, ConnectionPhase.Failed };
        // Any other phase, such as Connecting or Connected, makes a repeat call do nothing.
        if(!JoinDisconnectedStates.Contains(state)) { return; }
        // A runner that has shut down (or never started a game) cannot be started again, so a new
        // one is made.
        if (Runner is null || !Runner.IsRunning)
        {
            Runner = Instantiate(runnerPrefab);
        }
        Runner.AddCallbacks(this);

        // A null school id falls back to a fixed lobby name.
        LOBBY_ID = StaticSchoolData.id_scuola ?? "Zenroro PhotonFusion Scuola";

        // Must run runner in same scene when using scene authority (local mode)
        SceneRef sceneRef = default;
        if (NetworkProjectConfig.Global.PeerMode == NetworkProjectConfig.PeerModes.Multiple)
        {
            TryGetSceneRef(out sceneRef);
        }
        state = ConnectionPhase.Connecting;
        // Listeners hear Connecting before the lobby await starts.
        OnConnectionPhaseChangedEvent?.Invoke(state);
        
        // On success Fusion reports the lobby's sessions through OnSessionListUpdated, which goes
        // on to start the game.
        var res = await Runner.JoinSessionLobby(SessionLobby.Custom, customLobbyName: LOBBY_ID);
        if (!res.Ok)
        {
            Debug.LogError("Failed To Join Lobby");
            // Failed lets the next RunSharedClient through the state guard.
            state = ConnectionPhase.Failed;
        }
        if (string.IsNullOrWhiteSpace(StaticheFusion.id_userChat))
        {
            // Takes the first five characters of a new GUID, giving for example User#3f9a1; an id
            // that is already set is kept.
            StaticheFusion.id_userChat = $"User#{Guid.NewGuid().ToString()[..5]}";
        }
        if (debug)
        {
            Debug.Log($"<color=#F8F><i>Application running in Editor</i></color>\n" +
                      $"Generating unique UserID: <b>{StaticheFusion.id_userChat}</b>\n");
        }
    }

    #region INetworkRunnerCallbacks

    public void OnPlayerJoined(NetworkRunner runner, PlayerRef player) { }
    public void OnPlayerLeft(NetworkRunner runner, PlayerRef player) { }
    public void OnInput(NetworkRunner runner, NetworkInput input) { }
    public void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input) { }
    /// <summary>
    /// Ok, and GameClosed as passed by StopSharedClient, end quietly. Every other reason shows the
    /// reconnection panel and, after awaiting a seven-second WaitForSeconds, calls RunSharedClient,
    /// whose guard passes because state was just set to Disconnected.
    /// </summary>
    public async void OnShutdown(NetworkRunner runner, Fusion.ShutdownReason shutdownReason)
    {
        state = ConnectionPhase.Disconnected;
        switch (shutdownReason)
        {
            case ShutdownReason.Ok:
            case ShutdownReason.GameClosed:
                return;
            case ShutdownReason.Error:
            case ShutdownReason.MaxCcuReached:
            case ShutdownReason.ConnectionTimeout:
            default:
                m_reconnectionPanel.SetActive(true);
                await new WaitForSeconds(7f);
                RunSharedClient();
                break;
        }
    }
    public void OnConnectedToServer(NetworkRunner runner) {
        // The reconnection panel shown by OnShutdown is hidden once a server connection is made.
        m_reconnectionPanel.SetActive(false);
        
    }
    public void OnDisconnectedFromServer(NetworkRunner runner) { }
    public void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token) { }
    public void OnConnectFailed(NetworkRunner runner, NetAddress remoteAddress, NetConnectFailedReason reason) { }
    public void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message) { }
    public async void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList)
    {
        if (debug)
        {
            Debug.Log("<color=#8AF>Sessions list updated...</color>\n");
        }
        if (debug)
        {
            Debug.Log($"<color=#8AF>Session: {runner.SessionInfo}</color>\n");
        }

        // Kept only if the list is empty; a null school id gives a fixed name.
        var sessionName = StaticSchoolData.id_scuola ?? "ZenroroSchool";
        foreach (var session in sessionList)
        {
            if (debug)
            {
                Debug.Log(session);
            }
            // Takes the first session under 30 players; if every one is at 30 or more, the last
            // one's name gets #1 appended. E.g. A with 30 and B with 12 picks B; A and B both with
            // 30 gives B#1.
            if(session.PlayerCount < 30)
            {
                sessionName = session.Name;
                break;
            }
            else
            {
                if(session == sessionList.Last())
                {
                    sessionName = session.Name + "#1";
                }
            }
        }
        // Must run runner in same scene when using scene authority (local mode)
        SceneRef sceneRef = default;
        // The scene reference is only looked up in Multiple peer mode and stays default otherwise.
        if (NetworkProjectConfig.Global.PeerMode == NetworkProjectConfig.PeerModes.Multiple)
        {
            TryGetSceneRef(out sceneRef);
        }
       

        var sceneManager = Runner.GetComponent<NetworkSceneManagerDefault>();
        // PlayerCount 30 matches the threshold used above to pick a session, and CustomLobbyName
        // keeps the game in the joined lobby.
        var mode = new StartGameArgs()
        {
            GameMode = GameMode.Shared,
            PlayerCount = 30,
            CustomLobbyName = LOBBY_ID,
            Scene = sceneRef,
            SceneManager = sceneManager,
            SessionName = sessionName
        };

        try { 
            var result = await Runner.StartGame(mode);

            if (debug)
            {
                Debug.Log($"<color=#F8F>Result: {result}</color>\n", this);
            }

            if (!result.Ok)
            {
                if (debug)
                {
                    Debug.Log("<color=#F8F>Result NOT OK</color>\n", this);
                }

                // Dropping the runner makes RunSharedClient create a fresh one, and Failed lets
                // its guard pass, so a rejected start retries at once.
                state = ConnectionPhase.Failed;
                Runner = null;
                RunSharedClient();
                return;
            }
        }catch
        {
            if (debug)
            {
                Debug.Log($"<color=#F8F>Caught</color>\n", this);
            }
            // After an exception the runner is dropped and the start counts as failed.
            Runner = null;
            state = ConnectionPhase.Failed;
            return;
        }

        // Connected is reached only when StartGame returned Ok without throwing.
        state = ConnectionPhase.Connected;

        OnConnectionPhaseChangedEvent?.Invoke(state);

    }
    public void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data) { }
    public void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken) { }
    public void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ArraySegment<byte> data) { }

    public void OnSceneLoadDone(NetworkRunner runner)
    {
    }

    public void OnSceneLoadStart(NetworkRunner runner)
    {
    }
    #endregion


    [BehaviourButtonAction("Stop Shared Client", true, false, "IsRunning")]
    public async void StopSharedClient()
    {
        // Only a connected client is stopped; other phases return at once.
        if (state != ConnectionPhase.Connected) { return; }
        state = ConnectionPhase.Disconnecting;
        OnConnectionPhaseChangedEvent?.Invoke(state);
        // GameClosed tells OnShutdown not to start a reconnection.
        await Runner.Shutdown(false, ShutdownReason.GameClosed, false);
        // Clean up scene objects since they will not be cleaned up by Fusion without an active session
        SceneManager.MoveGameObjectToScene(Runner.gameObject, SceneManager.GetActiveScene());
        state = ConnectionPhase.Disconnected;
        OnConnectionPhaseChangedEvent?.Invoke(state);
    }

    private bool TryGetSceneRef(out SceneRef sceneRef)
    {
        var activeScene = SceneManager.GetActiveScene();

        // A buildIndex of -1 means the active scene is not in the build settings, so no scene
        // reference can be made from it.
        if (activeScene.buildIndex == -1 || activeScene.buildIndex >= SceneManager.sceneCountInBuildSettings)
        {
            sceneRef = default;
            return false;
        }

        // SceneRef is built from the build index here.
        sceneRef = activeScene.buildIndex;
        return true;
    }

    public string GetFirstValidSession()
    {
        // An empty list gives the default name; otherwise the first non-null session with room
        // wins.
        if (!Sessions.Any()) { return "ZenroroScuola"; }
        var session = Sessions.Where(s => s != null).FirstOrDefault(s => s.AintFull);
        if (!session)
        {
            // With every session full, a random five-character GUID suffix makes a new name such
            // as ZenroroScuola#3f9a1.
            return $"ZenroroScuola#{Guid.NewGuid().ToString()[..5]}";
        }
        return session.Name;

    }
}
