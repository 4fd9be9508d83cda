using Fusion;
using UnityEngine;
using UnityEngine.InputSystem;

public class CustomPlayer : NetworkObject, ISpawned
{
    [SerializeField]
    private PlayerInput input;
    [SerializeField]
    private Rigidbody body;

    /// <summary>
    /// Runs in the editor, filling only the references that are still empty.
    /// </summary>
    private void OnValidate()
    {
        // initialize the references from the components the prefab holds
        body ??= GetComponent<Rigidbody>();
        input ??= GetComponent<PlayerInput>();
    }

    private void OnEnable()
    {
        // do not bind the input if it is missing or has been destroyed
        if (!input)
        {
            return;
        }
        
        input.actions["Jump"].started += OnJump;
    }

    private void OnDisable()
    {
        // check if the object is destroyed and not available anymore
        if (!input)
        {
            return;
        }
        
        input.actions["Jump"].started -= OnJump;
    }

    /// <summary>
    /// Clients without input authority lose their PlayerInput, so only the owner's Jump input moves
    /// this body.
    /// </summary>
    public void Spawned()
    {
        // disable player input if the player is not the local player
        if (HasInputAuthority)
        {
            // everything is fine...
            return;
        }

        // destroy input system
        input.enabled = false;
        Destroy(input);
    }

    private void OnJump(InputAction.CallbackContext context)
    {
        // ...so apply the jump
        body.AddForce(Vector3.up * 5, ForceMode.VelocityChange);
    }
}
