/*
 * Trigger zone around the board. When a Player-tagged collider enters, it raises UI code 0 and
 * shows the upload button only for professors; when it leaves, it raises UI code -1.
 */
using UnityEngine;
using UnityEngine.UI;

public class DigitalBoard : MonoBehaviour {
    [SerializeField] private Button uploadButton;

    public void OnTriggerEnter(Collider other) {
        if (!other.CompareTag("Player")) return;
        CallbackContainer.Instance.callbacks.InvokeCallbackEventUI(0);
        // GetComponent<Player> relies on Initializer having added a Player component to the tagged
        // object.
        if (other.GetComponent<Player>().isProfessor) {
            uploadButton.gameObject.SetActive(true);
        }
        else {
            uploadButton.gameObject.SetActive(false);
        }
    }

    public void OnTriggerExit(Collider other) {
        if (!other.CompareTag("Player")) return;
        CallbackContainer.Instance.callbacks.InvokeCallbackEventUI(-1);
    }
}
