// Stand-in for Photon Fusion's Behaviour, SimulationBehaviour, NetworkBehaviour, NetworkObject and Changed<T>; not the real SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Fusion
{
    public class Behaviour : MonoBehaviour { }

    public class SimulationBehaviour : Behaviour
    {
        private NetworkRunner m_runner;

        /// <summary>The runner that spawned this behaviour's object, or the runner this behaviour sits under.</summary>
        public NetworkRunner Runner { get => m_runner ??= GetComponentInParent<NetworkRunner>(); internal set => m_runner = value; }
    }

    public class NetworkObject : Behaviour
    {
        internal NetworkBehaviour[] Behaviours = new NetworkBehaviour[0];
        /// <summary>The prefab it was spawned from, and on another runner's copy the state authority's object it copies.</summary>
        internal NetworkObject Prefab, Source;

        public NetworkRunner Runner { get; internal set; }
        public PlayerRef InputAuthority { get; internal set; }
        public bool HasInputAuthority => Runner != null && Runner.IsRunning && InputAuthority == Runner.LocalPlayer;
    }

    public struct Changed<T> where T : NetworkBehaviour
    {
        internal Changed(T behaviour) => Behaviour = behaviour;
        public T Behaviour { get; }
    }

    /// <summary>
    /// [Networked] state lives in this behaviour (MakeRef); each tick the runner calls FixedUpdateNetwork, then
    /// the OnChanged method of every [Networked(OnChanged = ...)] property whose value changed since the last tick.
    /// A copy on another runner takes the state authority's values at the start of each tick.
    /// </summary>
    public class NetworkBehaviour : SimulationBehaviour, ISpawned
    {
        private interface IBox { object Clone(); }

        private sealed class Box<T> : IBox
        {
            public T Value;
            public object Clone() => new Box<T> { Value = Value is INetworkedStorage s ? (T)s.Copy() : Value };
        }

        private static readonly Dictionary<Type, (PropertyInfo property, MethodInfo onChanged)[]> s_watched = new Dictionary<Type, (PropertyInfo, MethodInfo)[]>();
        private readonly Dictionary<string, object> m_state = new Dictionary<string, object>();
        private readonly Dictionary<PropertyInfo, object> m_last = new Dictionary<PropertyInfo, object>();
        private NetworkObject m_object;

        public NetworkObject Object { get => m_object ??= GetComponentInParent<NetworkObject>(); internal set => m_object = value; }

        public virtual void Spawned() { }
        public virtual void FixedUpdateNetwork() { }

        /// <summary>Storage of the [Networked] property that calls it (`ref T X => ref MakeRef&lt;T&gt;()`).</summary>
        protected ref T MakeRef<T>([CallerMemberName] string property = null)
        {
            if (!m_state.TryGetValue(property, out object box))
            {
                T initial = default;
                if (initial is INetworkedStorage storage) initial = (T)storage.Create();
                m_state[property] = box = new Box<T> { Value = initial };
            }
            return ref ((Box<T>)box).Value;
        }

        internal void CopyState(NetworkBehaviour source)
        {
            foreach (var pair in source.m_state) m_state[pair.Key] = ((IBox)pair.Value).Clone();
        }

        /// <summary>Records the [Networked] values; with notify, calls OnChanged for those that differ from the last record.</summary>
        internal void CheckChanged(bool notify)
        {
            foreach (var (property, onChanged) in Watched(GetType()))
            {
                object now = property.GetValue(this);
                if (now is INetworkedStorage storage) now = storage.Copy();
                if (m_last.TryGetValue(property, out object last) && Equals(last, now)) continue;
                m_last[property] = now;
                if (!notify) continue;
                object changed = Activator.CreateInstance(onChanged.GetParameters()[0].ParameterType,
                    BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
                NetworkRunner.Safe(() => onChanged.Invoke(null, new[] { changed }));
            }
        }

        private static (PropertyInfo, MethodInfo)[] Watched(Type type)
        {
            if (s_watched.TryGetValue(type, out var watched)) return watched;
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var list = new List<(PropertyInfo, MethodInfo)>();
            for (Type t = type; t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                foreach (PropertyInfo p in t.GetProperties(all | BindingFlags.Instance))
                {
                    string name = p.GetCustomAttribute<NetworkedAttribute>()?.OnChanged;
                    if (name == null) continue;
                    MethodInfo m = null;
                    for (Type d = t; m == null && d != null; d = d.BaseType)
                        m = d.GetMethods(all | BindingFlags.Static).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 1);
                    if (m != null) list.Add((p, m));
                }
            }
            return s_watched[type] = list.ToArray();
        }
    }
}
