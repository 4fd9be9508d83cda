/*
 * Moves a target window with the pointer when this element is dragged. The press stores an offset,
 * and each drag event keeps that offset constant.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Zenroro.RequestRerouting.Runtime.Components
{
    public sealed class HeaderDrag : UIBehaviour,
        IPointerDownHandler, IDragHandler
    {
        [SerializeField]
        private RectTransform m_targetWindow;

        private Canvas _canvas;
        private Vector3 _dragOffset;

        protected override void Awake()
        {
            _canvas = GetComponentInParent<Canvas>();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Keeping this offset stops the window's pivot from snapping to the pointer on the
            // first drag.
            _dragOffset = (Vector3)eventData.position - m_targetWindow.position;
        }

        public void OnDrag(PointerEventData eventData)
        {
            m_targetWindow.position = (Vector3)eventData.position - _dragOffset;
        }
    }
}
