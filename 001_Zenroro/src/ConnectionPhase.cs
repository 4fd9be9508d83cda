/// <summary>
/// Connection states, with Connected as the default value 0 rather than Disconnected.
/// </summary>
public enum ConnectionPhase
{
    Connected = 0,
    Disconnected = 1,
    Connecting = 2,
    Disconnecting = 3,
    Failed = 4
}
