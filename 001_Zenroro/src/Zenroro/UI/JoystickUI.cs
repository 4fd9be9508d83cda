using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Zenroro.UI
{
    public partial class JoystickUI : UIBehaviour
    {
        /// <summary>
        /// Same stick as JoyScreenUI, but it reports its value through the OnValueChanged event
        /// instead of an Input System control.
        /// </summary>
        [HeaderAttribute("References")]
        [SerializeField] private Image m_joystick = default;
        
        /// <summary>
        /// Il pivot è il punto di riferimento che viene creato nel luogo in cui viene avviato il rilevamento del
        /// tocco all'interno dell'area del joystick.
        /// </summary>
        [SerializeField] private Image m_joystickPivot = default;
        [Space]
        [SerializeField] private Color m_normalColor;
        [SerializeField] private Color m_activeColor;
        /// <summary>
        /// Listeners receive zero on press and on release, and the normalized vector on each drag.
        /// </summary>
        public event Action<Vector2> OnValueChanged = null;

        [HeaderAttribute("Settings")]
        [Min(1)]
        [SerializeField] private float m_deadZone = 5f;
        [Min(10)]
        [SerializeField] private float m_maxRadius = 100f;
        private RectTransform _rectTransform = default;
        private RectTransform _joystick = default;
        private Vector2 _originalJoystickPosition;
        private Vector2 _touchStartPos;
        public Vector2 Value { get; private set; } = Vector2.zero;

        protected override void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _joystick = m_joystick.GetComponent<RectTransform>();
            m_joystickPivot.gameObject.SetActive(false);
            // The resting anchored position is saved so OnTouchEnd can put the knob back.
            _originalJoystickPosition = _joystick.anchoredPosition;
            m_joystick.color = m_normalColor; ;

            EventTrigger trigger = gameObject.AddComponent<EventTrigger>();

            EventTrigger.Entry pointerDownEvent = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            pointerDownEvent.callback.AddListener(OnTouchStart);

            EventTrigger.Entry dragEvent = new EventTrigger.Entry { eventID = EventTriggerType.Drag };
            dragEvent.callback.AddListener(OnTouchMove);

            EventTrigger.Entry pointerUpEvent = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
            pointerUpEvent.callback.AddListener(OnTouchEnd);

            trigger.triggers.Add(pointerDownEvent);
            trigger.triggers.Add(dragEvent);
            trigger.triggers.Add(pointerUpEvent);
        }

        /// <summary>
        /// Quando si ha il tocco dello schermo il punto in corrispondendenza del tocco viene messo come posizione
        /// del pivot <see cref="_touchStartPos"/>.
        /// </summary>
        /// <param name="eventArgs"></param>
        private void OnTouchStart(BaseEventData eventArgs)
        {
            // The position is read from the event's pointer, so a mouse works as well as any finger.
            _joystick.position = _touchStartPos = ((PointerEventData)eventArgs).position;
            m_joystick.color = m_activeColor;
            m_joystickPivot.transform.position = _touchStartPos;
            m_joystickPivot.gameObject.SetActive(true);

            Value = Vector2.zero;
            OnValueChanged?.Invoke(Value);
        }

        /// <summary>
        /// Permette di interpretare la posizione del joystick come un vettore.
        /// Il vettore che si ottiene calcolando la differenza tra la posizione attuale del joystick e il punto di 
        /// partenza del movimento <see cref="_touchStartPos"/> permette di ottenere la direzione del movement.
        /// </summary>
        /// <param name="eventArgs"></param>
        private void OnTouchMove(BaseEventData eventArgs)
        {
            Vector2 _direction = ((PointerEventData)eventArgs).position - _touchStartPos;
            // Clamping comes before the dead-zone test, so the magnitude of Value stays between 0
            // and 1.
            _direction = Vector2.ClampMagnitude(_direction, m_maxRadius);

            _joystick.position = _touchStartPos + _direction;

            // Example: with a radius of 100, a drag of (0, 50) gives (0, 0.5); any drag shorter
            // than m_deadZone gives zero.
            Value = _direction.magnitude < m_deadZone ? Vector2.zero : _direction / m_maxRadius;

            OnValueChanged?.Invoke(Value);
        }

        /// <summary>
        /// Il joystick torna nella posizione iniziale e non si genera più alcun vettore che indica la 
        /// direzione del movimento dell'utente.
        /// </summary>
        /// <param name="eventArgs"></param>
        private void OnTouchEnd(BaseEventData eventArgs)
        {
            // The knob returns to the anchored position saved in Awake.
            _joystick.anchoredPosition = _originalJoystickPosition;
            m_joystick.color = m_normalColor;
            m_joystickPivot.gameObject.SetActive(false);

            Value = Vector2.zero;
            OnValueChanged?.Invoke(Value);
        }
    }
}
