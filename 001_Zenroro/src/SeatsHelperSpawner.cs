using Fusion;
using UnityEngine;

public class SeatsHelperSpawner : SimulationBehaviour,IPlayerJoined
{
    [SerializeField]private NetworkSeatsHelper seatsHelperPrefab;
    public bool debug = true;

    /// <summary>
    /// Spawns the seats helper when a player joins and the session has none yet.
    /// </summary>
    public void PlayerJoined(PlayerRef player)
    {
        if (!NetworkSeatsHelper.Instance) Runner.Spawn(seatsHelperPrefab);
    }
}
