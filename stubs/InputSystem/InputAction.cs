// Stand-in for the Input System's InputAction and its callback context (not the real package): the host sets values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public sealed class InputAction
    {
        private sealed class Binding
        {
            public string Path, Part;
            public float Value;
            public bool Invert;
        }

        private readonly List<Binding> m_bindings = new List<Binding>();
        private object m_value;

        public string name { get; }
        public InputActionType type { get; }
        public InputActionPhase phase { get; private set; }
        public bool enabled => phase != InputActionPhase.Disabled;
        public event Action<CallbackContext> started, performed, canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) AddBinding(binding, null);
        }

        internal void AddBinding(string path, string part, bool invert = false) => m_bindings.Add(new Binding { Path = path, Part = part, Invert = invert });

        /// <summary>
        /// This stub converts between value types through ChangeType, so a float can be read as an
        /// int; Unity's ReadValue throws InvalidOperationException when TValue does not match the
        /// value type of the action's control.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct => enabled ? Convert<TValue>(m_value) : default;

        public void Enable()
        {
            if (enabled) return;
            phase = InputActionPhase.Waiting;
            InputState.s_enabled.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed) Raise(InputActionPhase.Canceled, canceled);
            phase = InputActionPhase.Disabled;
            InputState.s_enabled.Remove(this);
        }

        internal void Drop() => phase = InputActionPhase.Disabled;

        /// <summary>Host: the bound control now reads value; the phases follow as a device would drive them.</summary>
        public void SetValue(object value)
        {
            m_value = value;
            if (!enabled) return;
            bool active = type == InputActionType.Button ? Convert<float>(value) >= 0.5f : !IsDefault(value);
            bool inProgress = phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
            if (active && !inProgress)
            {
                Raise(InputActionPhase.Started, started);
                Raise(InputActionPhase.Performed, performed);
            }
            else if (active && type == InputActionType.Value) Raise(InputActionPhase.Performed, performed);
            else if (!active && inProgress)
            {
                Raise(InputActionPhase.Canceled, canceled);
                phase = InputActionPhase.Waiting;
            }
        }

        public void Press() => SetValue(1f);
        public void Release() => SetValue(0f);

        /// <summary>A control at path changed: bindings to it (or to its x/y, or 1D-axis parts) pass the value on.</summary>
        internal void Feed(string path, object value)
        {
            foreach (Binding b in m_bindings)
            {
                object v = Match(b.Path, path, value);
                if (v == null) continue;
                if (b.Invert) v = -Convert<float>(v);
                if (b.Part == null) { SetValue(v); continue; }
                b.Value = Convert<float>(v);
                SetValue(m_bindings.Where(p => p.Part == "positive").Sum(p => p.Value) - m_bindings.Where(p => p.Part == "negative").Sum(p => p.Value));
            }
        }

        private static object Match(string binding, string path, object value)
        {
            if (string.Equals(binding, path, StringComparison.OrdinalIgnoreCase)) return value;
            if (!(value is Vector2 v) || !binding.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)) return null;
            string axis = binding.Substring(path.Length + 1).ToLowerInvariant();
            return axis == "x" ? v.x : axis == "y" ? (object)v.y : null;
        }

        private void Raise(InputActionPhase p, Action<CallbackContext> handlers)
        {
            phase = p;
            if (handlers == null) return;
            var context = new CallbackContext(this, p, m_value);
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(context); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static bool IsDefault(object v) => v == null || (v.GetType().IsValueType && v.Equals(Activator.CreateInstance(v.GetType())));

        internal static T Convert<T>(object v)
        {
            if (v == null) return default;
            if (v is T t) return t;
            if (v is bool b) v = b ? 1f : 0f;
            return (T)System.Convert.ChangeType(v, typeof(T));
        }

        public readonly struct CallbackContext
        {
            private readonly object m_value;
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                this.action = action;
                this.phase = phase;
                m_value = value;
            }

            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_value);
        }
    }
}
