// Stand-in for UnityEngine.SceneManagement (the engine stand-in, not Unity): named scenes that are
// empty unless the host registered a builder for the name; loads finish on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string Name;
        public int BuildIndex;
        public readonly List<GameObject> Roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int handle;
        internal SceneData Data => SceneManager.s_scenes.TryGetValue(handle, out SceneData d) ? d : null;

        public string name => Data?.Name;
        public int buildIndex => Data?.BuildIndex ?? -1;
        public bool isLoaded => Data != null;
        public bool IsValid() => Data != null;
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, SceneData> s_scenes = new Dictionary<int, SceneData>();
        internal static readonly Dictionary<string, Action<Scene>> s_builders = new Dictionary<string, Action<Scene>>();
        private static readonly List<Action> s_pending = new List<Action>();
        private static int s_nextHandle = 1;
        private static Scene s_active;
        internal static Scene DontDestroyScene;

        public static int sceneCount => s_scenes.Count - 1;
        public static int sceneCountInBuildSettings => s_builders.Count;

        internal static IEnumerable<Scene> AllScenes() => s_scenes.Keys.ToArray().Select(h => new Scene { handle = h });

        internal static void Reset(string first)
        {
            s_scenes.Clear();
            s_builders.Clear();
            s_pending.Clear();
            DontDestroyScene = Create("DontDestroyOnLoad");
            s_active = Create(first);
        }

        private static Scene Create(string name)
        {
            int index = s_builders.Keys.ToList().IndexOf(name);
            var scene = new Scene { handle = s_nextHandle++ };
            s_scenes[scene.handle] = new SceneData { Name = name, BuildIndex = index };
            return scene;
        }

        public static Scene GetActiveScene() => s_active;
        public static Scene GetSceneAt(int index) => AllScenes().Where(s => s != DontDestroyScene).ElementAt(index);

        public static Scene GetSceneByName(string name) =>
            AllScenes().FirstOrDefault(s => s != DontDestroyScene && s.name == name);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || scene == DontDestroyScene) return false;
            s_active = scene;
            return true;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            go.MoveToScene(scene);
        }

        public static void LoadScene(string name) => LoadSceneAsync(name, LoadSceneMode.Single);
        public static void LoadScene(string name, LoadSceneMode mode) => LoadSceneAsync(name, mode);
        public static AsyncOperation LoadSceneAsync(string name) => LoadSceneAsync(name, LoadSceneMode.Single);

        /// <summary>
        /// Any name gets a scene here, and it is empty when no builder is registered for it.
        /// Unity's LoadSceneAsync and LoadScene instead log an error for a scene missing from the
        /// build settings, and LoadSceneAsync returns null.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_pending.Add(() => { LoadSceneNow(name, mode); op.Complete(); });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string name) => UnloadSceneAsync(GetSceneByName(name));

        /// <summary>
        /// Unloading the last scene other than DontDestroyOnLoad is allowed here and leaves no
        /// valid active scene. Unity refuses to unload the last loaded scene and returns null.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid()) return null;
            var op = new AsyncOperation();
            s_pending.Add(() => { Unload(scene); op.Complete(); });
            return op;
        }

        internal static void ProcessPending()
        {
            Action[] work = s_pending.ToArray();
            s_pending.Clear();
            foreach (Action a in work) a();
        }

        internal static Scene LoadSceneNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (Scene s in AllScenes().Where(s => s != DontDestroyScene).ToList()) Unload(s);
            }
            Scene scene = Create(name);
            if (mode == LoadSceneMode.Single || !s_active.IsValid()) s_active = scene;
            Scene? previous = EngineHost.s_buildingScene;
            EngineHost.s_buildingScene = scene;
            try
            {
                if (s_builders.TryGetValue(name, out Action<Scene> builder)) EngineHost.Build(() => builder(scene));
            }
            finally
            {
                EngineHost.s_buildingScene = previous;
            }
            Debug.Log($"[Scene] loaded {name} ({mode})");
            return scene;
        }

        private static void Unload(Scene scene)
        {
            if (!scene.IsValid()) return;
            foreach (GameObject root in scene.Data.Roots.ToList()) EngineHost.DestroyNow(root);
            string name = scene.name;
            s_scenes.Remove(scene.handle);
            if (s_active == scene) s_active = AllScenes().FirstOrDefault(s => s != DontDestroyScene);
            Debug.Log($"[Scene] unloaded {name}");
        }
    }
}
