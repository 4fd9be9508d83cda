/*
 * Keeps this object alive across scene loads from Awake onward.
 */
using UnityEngine;

namespace Zenroro.RequestRerouting.Runtime.Components
{
    public sealed class SceneSurvivor : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
