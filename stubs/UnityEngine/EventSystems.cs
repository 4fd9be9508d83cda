// Stand-in for UnityEngine.EventSystems (UIBehaviour, EventSystem, event data, handler interfaces,
// EventTrigger); not Unity. The host delivers pointer events by calling the handlers as the
// EventSystem would.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        /// <summary>
        /// Unity's EventSystem.current returns the first enabled system in this list, while this
        /// stub returns the last one added.
        /// </summary>
        private static readonly List<EventSystem> s_enabled = new List<EventSystem>();

        /// <summary>The last enabled EventSystem.</summary>
        public static EventSystem current => s_enabled.Count > 0 ? s_enabled[s_enabled.Count - 1] : null;
        public GameObject currentSelectedGameObject { get; private set; }

        protected override void OnEnable() => s_enabled.Add(this);
        protected override void OnDisable() => s_enabled.Remove(this);

        /// <summary>Deselects the old object and selects the new one, calling their IDeselectHandler / ISelectHandler.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            // The new object is stored before OnDeselect runs, so deselect handlers already see it
            // as current; Unity deselects first and also blocks reentrant calls.
            GameObject old = currentSelectedGameObject;
            if (old == selected) return;
            var data = new BaseEventData(this);
            currentSelectedGameObject = selected;
            if (old != null) foreach (IDeselectHandler h in old.GetComponents<IDeselectHandler>()) if (Live(h)) h.OnDeselect(data);
            if (selected != null) foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>()) if (Live(h)) h.OnSelect(data);
        }

        private static bool Live(object handler) => !(handler is Behaviour b) || b.isActiveAndEnabled;
    }

    public class BaseEventData
    {
        /// <summary>
        /// The argument is dropped here; Unity keeps it to serve currentInputModule and
        /// selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerDrag { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    /// <summary>
    /// Only three of Unity's values exist, with the same numbers Unity gives them.
    /// </summary>
    public enum EventTriggerType { PointerDown = 2, PointerUp = 3, Drag = 5 }

    /// <summary>Passes the pointer events it receives to the entries registered for them.</summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerDown;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates = new List<Entry>();

        public List<Entry> triggers { get => m_Delegates; set => m_Delegates = value; }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry e in m_Delegates.ToArray()) if (e.eventID == id) e.callback.Invoke(eventData);
        }

        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
    }
}
