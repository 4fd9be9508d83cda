/*
 * Spawns a fresh copy of prefabButtons when the object named FPS_Parent enters this trigger and
 * destroys it when that object leaves. Any earlier copy is destroyed first, so only one spawned
 * panel is tracked at a time.
 */
using UnityEngine;

public class NewsTrigger : MonoBehaviour
{
    [Tooltip("NewsPrefab")]
    public GameObject prefabButtons; // Approach news & documents bottoms 
    private GameObject instantiatedPanel; //instantiated news & documents panel 

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name == "FPS_Parent")
        {
            if (instantiatedPanel != null)
            {
                Destroy(instantiatedPanel);
            }

            if (prefabButtons != null)
            {
                instantiatedPanel = Instantiate(prefabButtons);
                instantiatedPanel.SetActive(true);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.name == "FPS_Parent" && instantiatedPanel != null)
        {
            Destroy(instantiatedPanel);
            // Resetting the field means another exit destroys nothing until the next entry spawns
            // a panel.
            instantiatedPanel = null;
        }
    }
}
