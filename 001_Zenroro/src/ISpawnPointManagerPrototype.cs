/*
 * Contract for gathering spawn points for a runner and picking a player's next one, skipping
 * blocked points by default.
 */
using Fusion;
using UnityEngine;

public interface ISpawnPointManagerPrototype<T> where T : Component, ISpawnPointPrototype
{
    void CollectSpawnPoints(NetworkRunner runner);
    Transform GetNextSpawnPoint(NetworkRunner runner, PlayerRef player, bool skipIfBlocked = true);
}
