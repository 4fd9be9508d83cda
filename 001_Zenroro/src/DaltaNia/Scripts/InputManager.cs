/*
 * Keeps a single InputManager as a static Instance. Awake destroys any later duplicate and creates
 * the generated PlayerControls, which OnEnable and OnDisable switch on and off. The getters read
 * the current float of the PlayerCamFixed sprint, move and rotate actions on each call.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace DaltaNia.Scripts
{
    public class InputManager : MonoBehaviour
    {
        private PlayerControls playerControls;
        public static InputManager Instance;
      

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            playerControls = new PlayerControls();
        }

        private void OnDestroy()
        {
            playerControls?.Dispose();
            if (Instance != this)
            {
                return;
            }
            Instance = null;
        }

        public void OnEnable()
        {
            // A duplicate returns from Awake before creating controls but still gets OnEnable
            // before its destruction, so the null-conditional avoids an exception there.
            playerControls?.Enable();
        }

        public void OnDisable()
        {
            playerControls?.Disable();
        }

        public float GetSprint() 
        {
            return playerControls.PlayerCamFixed.Sprint.ReadValue<float>();
        }

        public float GetFixedMovement()
        {
            return playerControls.PlayerCamFixed.Move.ReadValue<float>();
        }
        public float GetFixedRotation()
        {
            return playerControls.PlayerCamFixed.Rotate.ReadValue<float>();
        }
    }

}
