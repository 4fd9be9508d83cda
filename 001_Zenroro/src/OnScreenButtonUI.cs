/*
 * Presses the linked Button when the bound input action is cancelled, such as on key release, by
 * sending it a synthetic pointer click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class OnScreenButtonUI : UIBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private InputActionReference input;

    protected override void OnEnable()
    {
        // The action is enabled here, so it fires even if no other code enables it.
        input.action.Enable();
        input.action.canceled += OnClick;
    }

    protected override void OnDisable()
    {
        input.action.canceled -= OnClick;
    }

    private void OnClick(InputAction.CallbackContext context)
    {
        button.OnPointerClick(new PointerEventData(EventSystem.current));
    }
}
