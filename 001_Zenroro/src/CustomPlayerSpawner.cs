using DaltaNia.Scripts;
using Fusion;
using UnityEngine;

public partial class CustomPlayerSpawner : SimulationBehaviour,IPlayerJoined, IPlayerLeft
{
    
    [SerializeField]private NetworkObject playerPrefab;
    [SerializeField]private Vector3[] spawnPoints;
    public bool debug = true;

    public void PlayerJoined(PlayerRef player)
    {
        if (debug)
        {
            Debug.Log("<color=#8F8>Player Joined:</color>\n"+player);
        }
        
        if (debug)
        {
            Debug.Log("<color=#8F8>Room Name:</color>\n"+Runner.SessionInfo.Name);
        }
        
        // The method to spawn an object for each player.
        // This method is used rather than the runners single player method as we want to manage a player object for each player that joins the session.
        // It is generally worth considering using this method for game modes that lend themselves more towards playerspecific world objects.
        // EG Local wallet. Player / team score.
        // Return early if the player is not the local player.
        if (player != Runner.LocalPlayer)
        {
            if (debug)
            {
                Debug.Log("<color=grey>Should not spawn object for other players.</color>\n");
            }
            return;
        }

        // Only the local player's own avatar is spawned here, so each client spawns exactly one
        // object for itself with itself as input authority.
        Vector3 spawnPoint;
        if (StaticheFusion.LastValidPosition != null)
        {
             // A remembered position wins over the spawn points and also moves this spawner to
             // that spot.
             spawnPoint = transform.position=StaticheFusion.LastValidPosition.Value;
        }
        else
        {
            // Random.Range with ints excludes the upper bound, so any index from 0 to Length-1 can
            // be picked.
            spawnPoint = spawnPoints[Random.Range(0, spawnPoints.Length)];
        }
        
        // Spawn a player object and assign the player to that object.
        Runner.SetPlayerObject(player, Runner.Spawn(playerPrefab, spawnPoint, Quaternion.identity, player));
    }

    public void PlayerLeft(PlayerRef player)
    {
        if (debug)
        {
            Debug.Log("<color=#8F8>Player Left:</color>\n"+player);
        }

        // Every client gets this callback, but only the leaving player's own client registered and
        // owns its object (see PlayerJoined), so only it despawns it.
        if (player != Runner.LocalPlayer)
        {
            return;
        }
        Runner.Despawn(Runner.GetPlayerObject(player), false);
    }
}
