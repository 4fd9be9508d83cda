/*
 * Holds the player's role; Start always sets isProfessor to true.
 */
using UnityEngine;

public class Player : MonoBehaviour {
    public bool isProfessor { get; private set; }

    private void Start() {
        isProfessor = true;
    }
}
