using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.InputSystem.OnScreen;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem;

namespace Zenroro.UI
{
    public partial class JoyScreenUI : OnScreenControl
    {
        /// <summary>
        /// Floating on-screen stick that feeds a Vector2 control of the Input System through the
        /// configured control path.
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

        /// <summary>
        /// The layout attribute limits the path chosen in the inspector to Vector2 controls,
        /// matching the value sent by SendValueToControl.
        /// </summary>
        [InputControl(layout = "Vector2")]
        [SerializeField]
        private string m_ControlPath;

        /// <inheritdoc />
        protected override string controlPathInternal
        {
            get => m_ControlPath;
            set => m_ControlPath = value;
        }

        protected void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _joystick = m_joystick.GetComponent<RectTransform>();
            m_joystickPivot.gameObject.SetActive(false);
            // The resting anchored position is saved so OnTouchEnd can put the knob back.
            _originalJoystickPosition = _joystick.anchoredPosition;
            m_joystick.color = m_normalColor; ;

            // Listeners are added from code, so the object needs no preset EventTrigger, but a
            // second Awake would add another one.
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
            _joystick.position = _touchStartPos =((PointerEventData)eventArgs).position;
            m_joystick.color = m_activeColor;
            m_joystickPivot.transform.position = _touchStartPos;
            m_joystickPivot.gameObject.SetActive(true);

            Value = Vector2.zero;
            SendValueToControl(Value);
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
            // The offset is clamped to m_maxRadius before the dead zone is applied, so Value never
            // exceeds length 1.
            _direction = Vector2.ClampMagnitude(_direction, m_maxRadius);

            _joystick.position = _touchStartPos + _direction;

            // Example with the defaults: an offset of (60, 80) has length 100, which gives (0.6,
            // 0.8); any offset shorter than 5 gives zero.
            Value = _direction.magnitude < m_deadZone ? Vector2.zero : _direction / m_maxRadius;

            SendValueToControl(Value);
        }

        /// <summary>
        /// Il joystick torna nella posizione iniziale e non si genera più alcun vettore che indica la 
        /// direzione del movimento dell'utente.
        /// </summary>
        /// <param name="eventArgs"></param>
        private void OnTouchEnd(BaseEventData eventArgs)
        {
            // The knob is placed back by its anchored position while the drag sets its world
            // position, which is why the two are kept apart.
            _joystick.anchoredPosition = _originalJoystickPosition;
            m_joystick.color = m_normalColor;
            m_joystickPivot.gameObject.SetActive(false);

            Value = Vector2.zero;
            SendValueToControl(Value);
        }
    }
}
