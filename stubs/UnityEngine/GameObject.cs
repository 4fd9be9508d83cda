// Stand-in for UnityEngine.GameObject (the engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool m_activeSelf = true;
        internal Scene m_scene;
        internal bool IsAsset;
        private string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, false) { AttachToScene(EngineHost.CreationScene); }

        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)), false)
        {
            AttachToScene(EngineHost.CreationScene);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, bool rect, bool detached)
        {
            this.name = name;
            Transform t = rect ? new RectTransform() : new Transform();
            t.m_gameObject = this;
            Components.Add(t);
        }

        public Transform transform => (Transform)Components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined in its tag list.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value; }
        public int layer { get; set; }
        public Scene scene => transform.root.gameObject.m_scene;

        /// <summary>True when this object lives in a loaded scene (not a prefab asset).</summary>
        internal bool InScene => !m_destroyed && !transform.root.gameObject.IsAsset && transform.root.gameObject.m_scene.IsValid();

        internal void AttachToScene(Scene scene)
        {
            if (transform.parent != null) return;
            m_scene = scene;
            if (!scene.IsValid()) return;
            scene.Data.Roots.Add(this);
            if (!EngineHost.Defer(this)) EngineHost.Activate(this);
        }

        internal void MoveToScene(Scene scene)
        {
            if (m_scene.IsValid()) m_scene.Data.Roots.Remove(this);
            m_scene = scene;
            if (scene.IsValid() && !scene.Data.Roots.Contains(this)) scene.Data.Roots.Add(this);
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            if (!value) EngineHost.Deactivate(this);
            m_activeSelf = value;
            if (value) EngineHost.Activate(this);
        }

        public bool CompareTag(string tag) => m_tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(RectTransform) == type)
            {
                if (!(transform is RectTransform)) transform.ReplaceWithRect();
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            Components.Add(c);
            Serialization.FillDefaults(c);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            }
            if (c is MonoBehaviour mb && InScene && activeInHierarchy && !EngineHost.Defer(this)) EngineHost.Awaken(mb);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => Components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && o == null); }
        public T[] GetComponents<T>() => Components.Where(c => !c.m_destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.Children) Collect(child.gameObject, includeInactive, result);
        }

        /// <summary>
        /// Inactive parents are searched too; Unity's parameterless GetComponentInParent skips
        /// components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>
        /// Components on inactive objects are included, which Unity's parameterless overload leaves
        /// out.
        /// </summary>
        public T[] GetComponentsInParent<T>()
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent) result.AddRange(t.gameObject.GetComponents<T>());
            return result.ToArray();
        }

        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject go in EngineHost.SceneObjects())
            {
                if (go.activeInHierarchy && go.name == path[path.Length - 1] && MatchesPath(go.transform, path)) return go;
            }
            return null;
        }

        private static bool MatchesPath(Transform t, string[] path)
        {
            for (int i = path.Length - 1; i >= 0; i--, t = t.parent)
            {
                if (t == null || t.name != path[i]) return false;
            }
            return true;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// An undefined tag gives an empty result here; Unity throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineHost.SceneObjects().Where(g => g.activeInHierarchy && g.CompareTag(tag)).ToArray();
    }
}
