// Stand-in for UnityEngine.Object (the engine stand-in, not Unity): destroyed objects equal null,
// Instantiate clones a hierarchy with its serialized field values, Destroy is deferred.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId = 1;
        private readonly int m_id = s_nextId++;
        private string m_name = "";
        internal bool m_destroyed;

        /// <summary>
        /// A destroyed object's name still reads back here, while Unity throws when the name of a
        /// destroyed object is accessed.
        /// </summary>
        public virtual string name { get => m_name; set => m_name = value; }

        public int GetInstanceID() => m_id;
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().Name + ")";

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => EngineHost.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in EngineHost.SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) result.Add(g);
                foreach (Component c in go.Components)
                {
                    if (c is T t && (includeInactive || !(c is Behaviour b) || b.enabled)) result.Add(t);
                }
            }
            return result.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);

        private static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType());
                var map = new Dictionary<object, object>();
                Serialization.CopyFields(so, copy, map);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject root = original as GameObject ?? ((Component)original).gameObject;
            var mapping = new Dictionary<object, object>();
            GameObject clone = Serialization.CloneHierarchy(root, mapping);
            clone.name = root.name + "(Clone)";
            Transform t = clone.transform;
            if (position.HasValue) t.localPosition = position.Value;
            if (rotation.HasValue) t.localRotation = rotation.Value;
            if (parent != null)
            {
                Vector3 pos = t.localPosition;
                Quaternion rot = t.localRotation;
                t.SetParentRaw(parent);
                if (worldStays) { t.position = pos; t.rotation = rot; }
                if (clone.InScene && clone.activeInHierarchy && !EngineHost.Defer(clone)) EngineHost.Activate(clone);
            }
            else clone.AttachToScene(EngineHost.CreationScene);
            return original is GameObject ? clone : (Object)mapping[original];
        }
    }

    /// <summary>Field copying as Unity's serializer does it (stand-in internals).</summary>
    internal static class Serialization
    {
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute))) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType) && f.DeclaringType != typeof(Events.UnityEventBase)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference)) || f.DeclaringType == typeof(Events.UnityEventBase);
        }

        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
            }
        }

        internal static bool IsSerializableClass(Type t) =>
            t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t)
            && (t.IsDefined(typeof(SerializableAttribute), false) || typeof(Events.UnityEventBase).IsAssignableFrom(t))
            && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        /// <summary>Fills null list, array, [Serializable] class and UnityEvent fields with empty instances.</summary>
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 6) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (!IsSerialized(f)) continue;
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                    else if (IsSerializableClass(t) && !t.IsAbstract && !t.IsGenericTypeDefinition) value = Activator.CreateInstance(t, true);
                    else continue;
                    f.SetValue(target, value);
                }
                if (IsSerializableClass(t) && value != null && !(value is IEnumerable)) FillDefaults(value, depth + 1);
            }
        }

        internal static GameObject CloneHierarchy(GameObject root, Dictionary<object, object> map)
        {
            var pairs = new List<(GameObject, GameObject)>();
            GameObject clone = CreateShells(root, null, map, pairs);
            foreach (var (src, dst) in pairs)
            {
                for (int i = 0; i < src.Components.Count; i++)
                {
                    Component sc = src.Components[i];
                    Component dc = dst.Components[i];
                    if (sc is Transform st) ((Transform)dc).CopyLocal(st);
                    else CopyFields(sc, dc, map);
                }
            }
            return clone;
        }

        private static GameObject CreateShells(GameObject src, Transform parent, Dictionary<object, object> map, List<(GameObject, GameObject)> pairs)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform, true);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.m_activeSelf = src.activeSelf;
            map[src] = dst;
            map[src.transform] = dst.transform;
            if (parent != null) dst.transform.SetParentRaw(parent);
            for (int i = 1; i < src.Components.Count; i++)
            {
                Component sc = src.Components[i];
                Component dc = (Component)Activator.CreateInstance(sc.GetType(), true);
                dc.m_gameObject = dst;
                if (sc is Behaviour sb) ((Behaviour)dc).m_enabled = sb.enabled;
                dst.Components.Add(dc);
                map[sc] = dc;
            }
            pairs.Add((src, dst));
            foreach (Transform child in src.transform.Children)
                CreateShells(child.gameObject, dst.transform, map, pairs);
            return dst;
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                if (!IsSerialized(f)) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, 0));
            }
        }

        private static object CopyValue(object value, Type declared, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object uo) return map.TryGetValue(uo, out object m) ? m : value;
            if (value is Delegate d) return Remap(d, map);
            Type t = value.GetType();
            // Structs are returned as they are, so object references inside a serializable struct
            // still point into the original hierarchy, while Unity remaps them like any other
            // serialized reference.
            if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType) return value;
            if (depth > 8) return value;
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CopyValue(item, null, map, depth + 1));
                return copy;
            }
            if (IsSerializableClass(t))
            {
                object copy = Activator.CreateInstance(t, true);
                CopyFields(value, copy, map);
                return copy;
            }
            // A reference of a type Unity does not serialize, such as a class without
            // [Serializable], is shared with the clone here, while in Unity the clone's field
            // keeps whatever its own constructor set.
            return value;
        }

        private static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate one = part.Target != null && map.TryGetValue(part.Target, out object target)
                    ? Delegate.CreateDelegate(part.GetType(), target, part.Method)
                    : part;
                result = Delegate.Combine(result, one);
            }
            return result;
        }
    }
}
