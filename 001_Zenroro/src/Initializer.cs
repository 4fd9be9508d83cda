/*
 * Adds a Player component to the Player-tagged object at start.
 */
using UnityEngine;

public class Initializer : MonoBehaviour {
    private void Start() {
        GameObject.FindGameObjectWithTag("Player").AddComponent<Player>();
    }
}
