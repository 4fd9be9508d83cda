// Stand-in for Photon Fusion's NetworkRunner in Shared mode, with an in-process registry of sessions; not the real SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;

namespace Fusion
{
    /// <summary>
    /// Lobbies and sessions live in this process, so several runners (PeerModes.Multiple) can share a session.
    /// An object spawned by one runner gets a copy on each other runner of the session (also on those that join
    /// later); the copies take the original's [Networked] values each tick and go when it is despawned. [Rpc]
    /// methods are not woven: their body runs on the object it is called on, so nothing else receives it.
    /// One network tick per fixed step: FixedUpdateNetwork, then OnChanged of the changed [Networked] values.
    /// </summary>
    public class NetworkRunner : Behaviour
    {
        private const int DefaultMaxPlayers = 10;
        private static readonly List<SessionInfo> s_sessions = new List<SessionInfo>();
        private readonly List<INetworkRunnerCallbacks> m_callbacks = new List<INetworkRunnerCallbacks>();
        private readonly List<NetworkObject> m_objects = new List<NetworkObject>();
        private string m_lobby;
        private bool m_listPending;

        public static List<NetworkRunner> Instances { get; } = new List<NetworkRunner>();
        public PlayerRef LocalPlayer { get; private set; }
        public bool IsRunning { get; private set; }
        public SessionInfo SessionInfo { get; private set; }

        /// <summary>Host API (tests): forgets every session and runner of the process.</summary>
        public static void ResetSessions()
        {
            s_sessions.Clear();
            Instances.Clear();
        }

        public void AddCallbacks(params INetworkRunnerCallbacks[] callbacks)
        {
            foreach (var cb in callbacks)
                if (!m_callbacks.Contains(cb)) m_callbacks.Add(cb);
        }

        /// <summary>Joins the lobby; its session list reaches OnSessionListUpdated on the next frame.</summary>
        public Task<StartGameResult> JoinSessionLobby(SessionLobby sessionLobby, string customLobbyName = null)
        {
            m_lobby = sessionLobby == SessionLobby.Custom ? customLobbyName : sessionLobby.ToString();
            m_listPending = true;
            return Task.FromResult(new StartGameResult { Ok = true });
        }

        /// <summary>Joins the named session of the registry, or creates it; every runner in it gets PlayerJoined.</summary>
        public Task<StartGameResult> StartGame(StartGameArgs args)
        {
            if (IsRunning) return Failed(ShutdownReason.Error, "The runner is already running.");
            string name = args.SessionName ?? Guid.NewGuid().ToString();
            SessionInfo session = s_sessions.FirstOrDefault(s => s.Name == name);
            if (session == null)
            {
                session = new SessionInfo { Name = name, Lobby = args.CustomLobbyName ?? SessionLobby.Shared.ToString(), MaxPlayers = args.PlayerCount ?? DefaultMaxPlayers };
                s_sessions.Add(session);
            }
            if (session.PlayerCount >= session.MaxPlayers) return Failed(ShutdownReason.GameIsFull, $"Session {name} is full.");
            m_listPending = false;
            SessionInfo = session;
            LocalPlayer = new PlayerRef(++session.LastPlayerId);
            IsRunning = true;
            session.Runners.Add(this);
            Raise(cb => cb.OnConnectedToServer(this));
            foreach (NetworkObject obj in session.Runners.SelectMany(r => r.m_objects).Where(o => o && o.Source == null).ToArray())
                Place(obj.Prefab, obj.transform.position, obj.transform.rotation, obj.InputAuthority, obj);
            foreach (NetworkRunner runner in session.Runners.ToArray())
            {
                if (runner == this) continue;
                PlayerJoined(runner.LocalPlayer);
                runner.PlayerJoined(LocalPlayer);
            }
            PlayerJoined(LocalPlayer);
            return Task.FromResult(new StartGameResult { Ok = true, ShutdownReason = ShutdownReason.Ok });
        }

        /// <summary>Leaves the session (its objects despawned, the others get PlayerLeft), then raises OnShutdown.</summary>
        public Task Shutdown(bool destroyGameObject = true, ShutdownReason shutdownReason = ShutdownReason.Ok, bool forceShutdownProcedure = false)
        {
            Leave();
            Raise(cb => cb.OnShutdown(this, shutdownReason));
            if (destroyGameObject) Destroy(gameObject);
            return Task.CompletedTask;
        }

        /// <summary>Instantiates the prefab for this runner (state authority: the local player), then its copy on the session's other runners.</summary>
        public NetworkObject Spawn(NetworkObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null)
        {
            NetworkObject obj = Place(prefab, position ?? prefab.transform.position, rotation ?? prefab.transform.rotation, inputAuthority ?? default, null);
            foreach (NetworkRunner runner in SessionInfo?.Runners.Where(r => r != this).ToArray() ?? new NetworkRunner[0])
                runner.Place(prefab, obj.transform.position, obj.transform.rotation, obj.InputAuthority, obj);
            return obj;
        }

        /// <summary>This runner's instance of a network object (a copy when source is given), with Spawned called on it.</summary>
        private NetworkObject Place(NetworkObject prefab, Vector3 position, Quaternion rotation, PlayerRef inputAuthority, NetworkObject source)
        {
            NetworkObject obj = Instantiate(prefab, position, rotation);
            obj.Runner = this;
            obj.Prefab = prefab;
            obj.Source = source;
            obj.InputAuthority = inputAuthority;
            obj.Behaviours = obj.GetComponentsInChildren<NetworkBehaviour>(true);
            foreach (NetworkBehaviour b in obj.Behaviours)
            {
                b.Runner = this;
                b.Object = obj;
                b.CheckChanged(false);
            }
            m_objects.Add(obj);
            foreach (ISpawned s in obj.GetComponentsInChildren<ISpawned>(true)) Safe(s.Spawned);
            return obj;
        }

        public T Spawn<T>(T prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null) where T : SimulationBehaviour =>
            Spawn(prefab.GetComponent<NetworkObject>(), position, rotation, inputAuthority).GetComponent<T>();

        /// <summary>
        /// Destroys the object, then its copies on the other runners;
        /// nothing for null or an object already despawned.
        /// </summary>
        public void Despawn(NetworkObject networkObject, bool allowPredicted = false)
        {
            if (networkObject == null || networkObject.Runner == null || !networkObject.Runner.m_objects.Remove(networkObject)) return;
            SessionInfo session = networkObject.Runner.SessionInfo;
            if (session != null)
                foreach (PlayerRef p in session.PlayerObjects.Where(p => p.Value == networkObject).Select(p => p.Key).ToArray()) session.PlayerObjects.Remove(p);
            Destroy(networkObject.gameObject);
            foreach (NetworkRunner runner in session?.Runners.ToArray() ?? new NetworkRunner[0])
                foreach (NetworkObject copy in runner.m_objects.Where(o => o.Source == networkObject).ToArray()) runner.Despawn(copy);
        }

        public void SetPlayerObject(PlayerRef player, NetworkObject networkObject) => SessionInfo.PlayerObjects[player] = networkObject;

        /// <summary>This runner's instance of the player's object: the object itself, or this runner's copy of it.</summary>
        public NetworkObject GetPlayerObject(PlayerRef player)
        {
            if (SessionInfo == null || !SessionInfo.PlayerObjects.TryGetValue(player, out NetworkObject obj)) return null;
            return obj.Runner == this ? obj : m_objects.FirstOrDefault(o => o.Source == obj);
        }

        internal static void Safe(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
        }

        private static Task<StartGameResult> Failed(ShutdownReason reason, string message) =>
            Task.FromResult(new StartGameResult { Ok = false, ShutdownReason = reason, ErrorMessage = message });

        private void Raise(Action<INetworkRunnerCallbacks> call)
        {
            var all = GetComponents<INetworkRunnerCallbacks>().Concat(m_callbacks).Distinct().ToArray();
            foreach (var cb in all)
                if (!(cb is UnityEngine.Object o) || o) Safe(() => call(cb));
        }

        /// <summary>The runner's own behaviours (its object and children) and those of the objects it spawned.</summary>
        private T[] Listeners<T>() =>
            GetComponentsInChildren<T>().Concat(m_objects.Where(o => o).SelectMany(o => o.GetComponentsInChildren<T>())).ToArray();

        private void PlayerJoined(PlayerRef player)
        {
            Raise(cb => cb.OnPlayerJoined(this, player));
            foreach (IPlayerJoined l in Listeners<IPlayerJoined>()) Safe(() => l.PlayerJoined(player));
        }

        private void PlayerLeft(PlayerRef player)
        {
            Raise(cb => cb.OnPlayerLeft(this, player));
            foreach (IPlayerLeft l in Listeners<IPlayerLeft>()) Safe(() => l.PlayerLeft(player));
        }

        private void Leave()
        {
            m_listPending = false;
            SessionInfo session = SessionInfo;
            if (!IsRunning) return;
            foreach (NetworkObject obj in m_objects.ToArray()) Despawn(obj);
            IsRunning = false;
            session.Runners.Remove(this);
            if (session.PlayerCount == 0) s_sessions.Remove(session);
            foreach (NetworkRunner runner in session.Runners.ToArray()) runner.PlayerLeft(LocalPlayer);
            SessionInfo = null;
            LocalPlayer = default;
        }

        private void Awake() => Instances.Add(this);

        private void OnDestroy()
        {
            Leave();
            Instances.Remove(this);
        }

        private void Update()
        {
            if (!m_listPending) return;
            m_listPending = false;
            var list = s_sessions.Where(s => s.Lobby == m_lobby).ToList();
            Raise(cb => cb.OnSessionListUpdated(this, list));
        }

        private void FixedUpdate()
        {
            if (!IsRunning) return;
            foreach (NetworkObject copy in m_objects.Where(o => o && o.Source).ToArray())
                for (int i = 0; i < copy.Behaviours.Length; i++) copy.Behaviours[i].CopyState(copy.Source.Behaviours[i]);
            NetworkBehaviour[] behaviours = m_objects.Where(o => o).SelectMany(o => o.Behaviours).Where(b => b).ToArray();
            foreach (NetworkBehaviour b in behaviours) Safe(b.FixedUpdateNetwork);
            foreach (NetworkBehaviour b in behaviours) b.CheckChanged(true);
        }
    }
}
