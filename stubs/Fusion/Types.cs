// Stand-in for Photon Fusion's plain types (PlayerRef, SessionInfo, start/shutdown arguments, callback interfaces); not the real SDK.
using System;
using System.Collections.Generic;

namespace Fusion
{
    /// <summary>
    /// Only Single and Shared exist in this stub; Fusion's GameMode also has Server, Host, Client
    /// and AutoHostOrClient.
    /// </summary>
    public enum GameMode { Single, Shared }
    public enum SessionLobby { Shared, Custom }
    public enum ShutdownReason { Ok, Error, GameClosed, GameIsFull, MaxCcuReached, ConnectionTimeout }
    public enum NetConnectFailedReason { Timeout }
    public enum RpcSources { All, InputAuthority, StateAuthority }
    public enum RpcTargets { All, InputAuthority, StateAuthority }

    public struct NetAddress { }
    public struct NetworkInput { }
    public struct SimulationMessagePtr { }
    public struct RpcInfo { }
    public class HostMigrationToken { }
    public static class NetworkRunnerCallbackArgs { public class ConnectRequest { } }
    public interface ISpawnPointPrototype { }
    public interface INetworkSceneManager { }

    public readonly struct PlayerRef : IEquatable<PlayerRef>
    {
        private readonly int m_raw; // 0 is no player

        internal PlayerRef(int id) => m_raw = id + 1;

        public int PlayerId => m_raw - 1;
        public bool Equals(PlayerRef other) => m_raw == other.m_raw;
        public override bool Equals(object obj) => obj is PlayerRef p && Equals(p);
        public override int GetHashCode() => m_raw;
        public override string ToString() => m_raw == 0 ? "[Player:None]" : $"[Player:{PlayerId}]";
        public static bool operator ==(PlayerRef a, PlayerRef b) => a.m_raw == b.m_raw;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a.m_raw != b.m_raw;
    }

    /// <summary>A session of the in-process registry: its lobby, its runners (one per player) and their player objects.</summary>
    public class SessionInfo
    {
        internal string Lobby;
        internal int LastPlayerId;
        internal readonly List<NetworkRunner> Runners = new List<NetworkRunner>();
        internal readonly Dictionary<PlayerRef, NetworkObject> PlayerObjects = new Dictionary<PlayerRef, NetworkObject>();

        public string Name { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public int PlayerCount => Runners.Count;
        public override string ToString() => $"[SessionInfo: Name={Name}, Lobby={Lobby}, PlayerCount={PlayerCount}, MaxPlayers={MaxPlayers}]";
    }

    public struct SceneRef
    {
        public int Index;
        public static implicit operator SceneRef(int index) => new SceneRef { Index = index };
    }

    public class StartGameArgs
    {
        public GameMode GameMode;
        public string SessionName;
        public string CustomLobbyName;
        public int? PlayerCount;
        public SceneRef? Scene;
        public INetworkSceneManager SceneManager;
    }

    public class StartGameResult
    {
        public bool Ok { get; internal set; }
        public ShutdownReason ShutdownReason { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public override string ToString() => $"[StartGameResult: Ok={Ok}, ShutdownReason={ShutdownReason}, ErrorMessage={ErrorMessage}]";
    }

    public class NetworkProjectConfig
    {
        public enum PeerModes { Single, Multiple }
        public static NetworkProjectConfig Global { get; } = new NetworkProjectConfig();
        public PeerModes PeerMode = PeerModes.Single;
    }

    /// <summary>
    /// The body is empty in this stub, so no scene is loaded or unloaded, unlike Fusion's
    /// NetworkSceneManagerDefault, which loads the runner's scenes.
    /// </summary>
    public class NetworkSceneManagerDefault : Behaviour, INetworkSceneManager { }

    public interface IPlayerJoined { void PlayerJoined(PlayerRef player); }
    public interface IPlayerLeft { void PlayerLeft(PlayerRef player); }
    public interface ISpawned { void Spawned(); }

    public interface INetworkRunnerCallbacks
    {
        void OnPlayerJoined(NetworkRunner runner, PlayerRef player);
        void OnPlayerLeft(NetworkRunner runner, PlayerRef player);
        void OnInput(NetworkRunner runner, NetworkInput input);
        void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input);
        void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason);
        void OnConnectedToServer(NetworkRunner runner);
        void OnDisconnectedFromServer(NetworkRunner runner);
        void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token);
        void OnConnectFailed(NetworkRunner runner, NetAddress remoteAddress, NetConnectFailedReason reason);
        void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message);
        void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList);
        void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data);
        void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken);
        void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ArraySegment<byte> data);
        void OnSceneLoadDone(NetworkRunner runner);
        void OnSceneLoadStart(NetworkRunner runner);
    }

    /// <summary>
    /// Nothing reads this attribute in this stub, so a marked property stays a plain local
    /// property; in Fusion the weaver turns it into networked state that is replicated to other
    /// peers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NetworkedAttribute : Attribute { public string OnChanged { get; set; } }

    /// <summary>
    /// The length is ignored in this stub; Fusion uses it to size networked arrays, dictionaries
    /// and strings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class CapacityAttribute : Attribute { public CapacityAttribute(int length) { } }

    /// <summary>Nothing to weave here: an [Rpc] method's body runs where it is called.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute { public RpcAttribute(RpcSources sources = RpcSources.All, RpcTargets targets = RpcTargets.All) { } }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class EditorDisabledAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class BehaviourButtonActionAttribute : Attribute
    {
        public BehaviourButtonActionAttribute(string buttonName, bool executeInRuntime = true, bool executeInEditMode = true, string conditionMember = null) { }
    }
}
