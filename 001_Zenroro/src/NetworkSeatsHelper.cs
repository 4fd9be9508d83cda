/*
 * Keeps one instance per scene and destroys any later duplicate. It relays seat availability
 * through an RPC that raises OnSeatAvailabilityChanged, with the seat index and whether the seat
 * is free, on each client that receives the RPC.
 */
using Fusion;
using UnityEngine;

public class NetworkSeatsHelper : NetworkBehaviour
{
    public event OnSeatAvailabilityChangedDelegate OnSeatAvailabilityChanged;
    public static NetworkSeatsHelper Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance != this)
        {
            return;
        }
        
        Instance = null;
    }

    public override void Spawned()
    {
        Debug.Log($"<b>Network Seats Helper</b> is ready\n", Instance);
    }

    [Rpc]
    public void RPC_SetSeatAvailable(int seatIndex, bool available)
    {
        OnSeatAvailabilityChanged?.Invoke(seatIndex, available);
    }
}
