using Fusion;
using UnityEngine;

public class SeatsHelperSpawner : SimulationBehaviour,IPlayerJoined
{
    [SerializeField]private NetworkSeatsHelper seatsHelperPrefab;
    public bool debug = true;

    /// <summary>
    /// Does nothing when a player joins.
    /// </summary>
    public void PlayerJoined(PlayerRef player)
    {
        
    }
}
