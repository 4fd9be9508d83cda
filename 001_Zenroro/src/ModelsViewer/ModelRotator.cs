/*
 * Rotates this object while the left mouse button is held. Input callbacks record whether the
 * button is down and the latest pointer movement. Update then turns the object around the camera's
 * axes each frame, scaled by speed and frame time.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace ModelsViewer
{
    public class ModelRotator : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private InputActionReference m_mouseLeft;
        [SerializeField] private InputActionReference m_mouseMove;
        [Header("References")]
        [SerializeField] private float m_rotateSpeed = 6f;

        private Transform _camera;
        private bool _dragging;
        private Vector2 _dragInput;

        private void OnEnable()
        {
            // The main camera is cached here, and the rotation is reset, so each enable starts
            // from the identity orientation.
            _camera = Camera.main.transform;

            transform.localRotation = Quaternion.identity;

            // Handlers are attached and the actions enabled here; OnDisable undoes both in the
            // same order.
            m_mouseLeft.action.started += OnMouseDownInput;
            m_mouseLeft.action.canceled += OnMouseDownInput;

            m_mouseMove.action.started += OnMouseMoveInput;
            m_mouseMove.action.performed += OnMouseMoveInput;
            m_mouseMove.action.canceled += OnMouseMoveInput;

            m_mouseLeft.action.Enable();
            m_mouseMove.action.Enable();
        }

        private void Update()
        {
            if (!_dragging) return;
            // Horizontal drag turns the object around the camera's up axis and vertical drag
            // around its right axis, in world space. The turn follows the screen whatever the
            // model's current orientation.
            transform.Rotate(-_dragInput.x * m_rotateSpeed * Time.deltaTime * _camera.up, Space.World);
            transform.Rotate(_dragInput.y * m_rotateSpeed * Time.deltaTime * _camera.right, Space.World);
        }

        private void OnDisable()
        {
            m_mouseLeft.action.started -= OnMouseDownInput;
            m_mouseLeft.action.canceled -= OnMouseDownInput;

            m_mouseMove.action.started -= OnMouseMoveInput;
            m_mouseMove.action.performed -= OnMouseMoveInput;
            m_mouseMove.action.canceled -= OnMouseMoveInput;

            m_mouseLeft.action.Disable();
            m_mouseMove.action.Disable();
        }

        private void OnMouseDownInput(InputAction.CallbackContext ctx)
        {
            // ctx.started is true on the press and false on the cancel at release, so the flag
            // follows the button.
            _dragging = ctx.started;
        }

        private void OnMouseMoveInput(InputAction.CallbackContext ctx)
        {
            // The started, performed and canceled phases all overwrite the stored delta, so Update
            // always uses the latest reported movement.
            _dragInput = ctx.ReadValue<Vector2>();
        }
    }
}
