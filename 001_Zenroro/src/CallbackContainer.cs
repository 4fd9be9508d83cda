/*
 * Scene-wide singleton that exposes one Callbacks asset, so scripts reach shared events through
 * CallbackContainer.Instance.callbacks.
 */
using UnityEngine;

public class CallbackContainer : MonoBehaviour {
    // singleton pattern
    public static CallbackContainer Instance { get; private set; }
    public Callbacks callbacks;

    private void Awake() {
        if (Instance != null && Instance != this) {
            Destroy(this);
        }
        else {
            Instance = this;
        }
    }
}
