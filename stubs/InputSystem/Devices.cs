// Stand-in for the Input System's controls, devices (Mouse, Touchscreen), on-screen controls and control state (not the real package).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        /// <summary>The control's path as bindings name it, e.g. "&lt;Mouse&gt;/leftButton".</summary>
        public string path { get; }
        protected InputControl(string path) { this.path = path; }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        private TValue m_value;
        protected InputControl(string path) : base(path) { }

        public TValue ReadValue() => m_value;

        /// <summary>Host: the device reports a new value; actions bound to this control follow.</summary>
        public void SetValue(TValue value)
        {
            m_value = value;
            InputState.Change(path, value);
        }
    }

    public class Pointer
    {
        /// <summary>The pointer used last: here the touchscreen when there is one, else the mouse.</summary>
        public static Pointer current => (Pointer)Touchscreen.current ?? Mouse.current;

        public Vector2Control position { get; }
        public Vector2Control delta { get; }

        protected Pointer(string layout)
        {
            position = new Vector2Control($"<{layout}>/position");
            delta = new Vector2Control($"<{layout}>/delta");
        }
    }

    /// <summary>There is a mouse unless the host sets current to null or another Mouse.</summary>
    public class Mouse : Pointer
    {
        public static Mouse current { get; set; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl("<Mouse>/leftButton");
        public Mouse() : base("Mouse") { }
    }

    /// <summary>No touchscreen unless the host sets current; position is the primary touch's.</summary>
    public class Touchscreen : Pointer
    {
        public static Touchscreen current { get; set; }
        public Touchscreen() : base("Touchscreen") { }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control : InputControl<Vector2>
    {
        public Vector2Control(string path) : base(path) { }
    }

    public class ButtonControl : InputControl<float>
    {
        public ButtonControl(string path) : base(path) { }
        public bool isPressed => ReadValue() >= 0.5f;
        public void Press() => SetValue(1f);
        public void Release() => SetValue(0f);
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public static class InputState
    {
        internal static readonly List<InputAction> s_enabled = new List<InputAction>();

        /// <summary>Host: the control at controlPath now reads value; enabled actions bound to it (or to its /x, /y) receive it.</summary>
        public static void Change(string controlPath, object value)
        {
            if (string.IsNullOrEmpty(controlPath)) return;
            foreach (InputAction action in s_enabled.ToArray()) action.Feed(controlPath, value);
        }

        internal static void Reset()
        {
            foreach (InputAction action in s_enabled) action.Drop();
            s_enabled.Clear();
            Mouse.current = new Mouse();
            Touchscreen.current = null;
        }
    }
}

namespace UnityEngine.InputSystem.Layouts
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InputControlAttribute : PropertyAttribute
    {
        public string layout { get; set; }
    }
}

namespace UnityEngine.InputSystem.OnScreen
{
    /// <summary>A UI control standing in for a device control: values sent go to the actions bound at controlPath.</summary>
    public abstract class OnScreenControl : MonoBehaviour
    {
        public string controlPath { get => controlPathInternal; set => controlPathInternal = value; }
        protected abstract string controlPathInternal { get; set; }

        protected void SendValueToControl<TValue>(TValue value) where TValue : struct => InputState.Change(controlPath, value);
    }
}
