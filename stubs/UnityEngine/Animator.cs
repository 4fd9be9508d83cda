// Stand-in for UnityEngine.Animator (the engine stand-in, not Unity): parameter values from its
// controller, triggers that enter and leave the controller's states in simulated time; each frame
// the playing clips' events fire and OnAnimatorMove is called; no poses, no root motion unless the
// host sets deltaPosition.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private Avatar m_Avatar;
        [SerializeField] private bool m_ApplyRootMotion;
        [SerializeField] private float m_Speed = 1f;
        private readonly Dictionary<int, double> m_values = new Dictionary<int, double>();
        private readonly Dictionary<int, (AnimatorControllerState state, float start)> m_layers = new Dictionary<int, (AnimatorControllerState, float)>();
        private readonly Dictionary<int, (AnimatorControllerState state, float time)> m_clipTimes = new Dictionary<int, (AnimatorControllerState, float)>();

        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set { m_Controller = value; Rebind(); } }
        public Avatar avatar { get => m_Avatar; set => m_Avatar = value; }
        public bool applyRootMotion { get => m_ApplyRootMotion; set => m_ApplyRootMotion = value; }
        public float speed { get => m_Speed; set => m_Speed = value; }
        /// <summary>Root motion of the last frame: zero unless the host sets it.</summary>
        public Vector3 deltaPosition { get; set; }
        public AnimatorControllerParameter[] parameters => m_Controller == null ? new AnimatorControllerParameter[0] : m_Controller.Parameters.ToArray();

        /// <summary>CRC-32 of the name, as Unity hashes it.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            return (int)~crc;
        }

        public void SetFloat(string name, float value) => Set(StringToHash(name), name, value);
        public void SetFloat(int id, float value) => Set(id, null, value);
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(StringToHash(name), value, dampTime, deltaTime);

        /// <summary>Moves the value toward the target by deltaTime / dampTime of the way.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(id);
            Set(id, null, dampTime <= 0f ? value : current + (value - current) * Math.Min(1f, deltaTime / dampTime));
        }

        public float GetFloat(string name) => (float)Get(StringToHash(name), name);
        public float GetFloat(int id) => (float)Get(id, null);
        public void SetInteger(string name, int value) => Set(StringToHash(name), name, value);
        public void SetInteger(int id, int value) => Set(id, null, value);
        public int GetInteger(string name) => (int)Get(StringToHash(name), name);
        public int GetInteger(int id) => (int)Get(id, null);
        public void SetBool(string name, bool value) => Set(StringToHash(name), name, value ? 1 : 0);
        public void SetBool(int id, bool value) => Set(id, null, value ? 1 : 0);
        public bool GetBool(string name) => Get(StringToHash(name), name) != 0;
        public bool GetBool(int id) => Get(id, null) != 0;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name), name);
        public void SetTrigger(int id) => SetTrigger(id, null);

        /// <summary>A trigger that leaves the current state or enters a state is consumed; otherwise it stays set.</summary>
        private void SetTrigger(int id, string label)
        {
            if (Find(id, label) == null) return;
            if (isActiveAndEnabled)
            {
                foreach (int layer in m_layers.Keys.ToList())
                {
                    AnimatorControllerState current = Current(layer);
                    if (current?.exitTrigger != null && StringToHash(current.exitTrigger) == id) { m_layers.Remove(layer); return; }
                }
                AnimatorControllerState target = m_Controller.States.FirstOrDefault(s => s.trigger != null && StringToHash(s.trigger) == id);
                if (target != null) { Enter(target, target.layer); return; }
            }
            m_values[id] = 1;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorControllerState state = Current(layerIndex);
            if (state == null) return default;
            return new AnimatorStateInfo(state);
        }

        public void Play(string stateName) => Play(stateName, -1);

        public void Play(string stateName, int layer)
        {
            AnimatorControllerState state = m_Controller?.States.FirstOrDefault(s => s.name == stateName && (layer < 0 || s.layer == layer));
            if (state == null) Debug.LogWarning($"Animator.GotoState: State could not be found: {stateName}");
            else Enter(state, state.layer);
        }

        /// <summary>Back to the controller's default values and states.</summary>
        public void Rebind()
        {
            m_values.Clear();
            m_layers.Clear();
            m_clipTimes.Clear();
        }

        /// <summary>States advance with simulated time, so a manual evaluation has nothing to do.</summary>
        public void Update(float deltaTime) { }

        private void Enter(AnimatorControllerState state, int layer) => m_layers[layer] = (state, Time.time);

        private AnimatorControllerState DefaultState(int layer) =>
            m_Controller?.States.FirstOrDefault(s => s.layer == layer && s.trigger == null && s.whileTrue == null);

        private AnimatorControllerState Current(int layer)
        {
            if (m_layers.TryGetValue(layer, out var c) && !c.state.loop && (Time.time - c.start) * m_Speed >= c.state.length) m_layers.Remove(layer);
            if (m_layers.TryGetValue(layer, out c)) return c.state;
            return m_Controller?.States.FirstOrDefault(s => s.layer == layer && s.whileTrue != null && GetBool(s.whileTrue)) ?? DefaultState(layer);
        }

        /// <summary>
        /// The animation step of a frame (after Update): the events of each playing state's clip
        /// whose time was reached fire on this object, then its scripts' OnAnimatorMove runs.
        /// </summary>
        internal void Tick()
        {
            if (m_Controller == null || !isActiveAndEnabled) return;
            foreach (int layer in m_Controller.States.Select(s => s.layer).Distinct().ToList())
            {
                AnimatorControllerState state = Current(layer);
                float from = m_clipTimes.TryGetValue(layer, out var p) && p.state == state ? p.time : 0f, to = from + Time.deltaTime * m_Speed;
                AnimationClip clip = state?.clip;
                if (clip != null && state.loop && clip.length > 0f && to >= clip.length)
                {
                    FireEvents(clip, from, clip.length);
                    from = 0f;
                    to -= clip.length;
                }
                if (clip != null) FireEvents(clip, from, to);
                m_clipTimes[layer] = (state, to);
            }
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
            {
                MethodInfo move = EngineHost.FindMethod(mb.GetType(), "OnAnimatorMove", 0);
                if (move != null && mb.m_started && mb.isActiveAndEnabled) EngineHost.Call(mb, move, null);
            }
        }

        private void FireEvents(AnimationClip clip, float from, float to)
        {
            foreach (AnimationEvent e in clip.events)
                if (e.time >= from && e.time < to && !m_destroyed) EngineHost.SendMessage(gameObject, e.functionName, null);
        }

        private AnimatorControllerParameter Find(int id, string label)
        {
            AnimatorControllerParameter p = m_Controller?.Parameters.FirstOrDefault(x => x.nameHash == id);
            if (p == null) Debug.LogWarning(m_Controller == null ? "Animator is not playing an AnimatorController" : $"Parameter '{label ?? "hash " + id}' does not exist.");
            return p;
        }

        private void Set(int id, string label, double value)
        {
            if (Find(id, label) != null) m_values[id] = value;
        }

        private double Get(int id, string label)
        {
            AnimatorControllerParameter p = Find(id, label);
            if (p == null) return 0;
            if (m_values.TryGetValue(id, out double v)) return v;
            return p.type == AnimatorControllerParameterType.Float ? p.defaultFloat : p.type == AnimatorControllerParameterType.Int ? p.defaultInt : p.defaultBool ? 1 : 0;
        }
    }
}
