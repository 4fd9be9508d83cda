// Stand-in for Unity's runtime services (Time, Debug, Application, PlayerPrefs, Screen, legacy
// Input, Resources, yield instructions): plain implementations for the engine stand-in, not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        private static float s_timeScale = 1f;
        /// <summary>
        /// Inside a fixed step this scales fixedDeltaTime by timeScale, while Unity's deltaTime
        /// there returns fixedDeltaTime unchanged.
        /// </summary>
        public static float deltaTime => EngineHost.s_inFixed ? fixedDeltaTime * s_timeScale : EngineHost.s_deltaTime;
        public static float fixedDeltaTime { get; set; } = EngineHost.FrameStep;
        public static float time => EngineHost.s_time;
        public static float unscaledTime => EngineHost.s_unscaledTime;
        public static float timeScale { get => s_timeScale; set => s_timeScale = Math.Max(0f, value); }
    }

    public static class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
        public static void LogException(Exception exception) { EngineHost.Exceptions.Add(exception); Write("Exception: ", exception); }
        public static void LogException(Exception exception, Object context) => LogException(exception);

        private static void Write(string prefix, object message)
        {
            string line = prefix + (message ?? "Null");
            lock (EngineHost.Logs) EngineHost.Logs.Add(line);
            Console.WriteLine(line);
        }
    }

    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        internal static string s_persistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenroro");

        public static string persistentDataPath { get { Directory.CreateDirectory(s_persistentDataPath); return s_persistentDataPath; } }
        public static string version { get; set; } = Environment.GetEnvironmentVariable("UNITY_APP_VERSION") ?? "1.0.0";
        public static RuntimePlatform platform { get; set; } =
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.OSXPlayer;
        public static bool isPlaying => true;

        public static void Quit()
        {
            // Only logs and sets a flag for the host; a Unity player would shut down here.
            Debug.Log("Application.Quit");
            EngineHost.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            // Records and prints the address without opening it, unlike Unity.
            EngineHost.OpenedUrls.Add(url);
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_values;
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Reload() => s_values = null;

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, object>();
                return s_values;
            }
        }

        /// <summary>
        /// Every set rewrites the whole file at once, while Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        private static void Set(string key, object value) { Values[key] = value; Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && !(v is string) ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && !(v is string) ? Convert.ToSingle(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum KeyCode { Space = 32 }

    /// <summary>Legacy input: the host presses keys for the current frame and holds keys down.</summary>
    public static class Input
    {
        private static readonly HashSet<string> s_down = new HashSet<string>();
        private static readonly HashSet<string> s_held = new HashSet<string>();

        /// <summary>Host: the key goes down this frame (and stays held until Release).</summary>
        public static void Press(string key) { s_down.Add(key.ToLowerInvariant()); s_held.Add(key.ToLowerInvariant()); }
        public static void Press(KeyCode key) => Press(Name(key));
        public static void Release(string key) => s_held.Remove(key.ToLowerInvariant());
        public static void Release(KeyCode key) => Release(Name(key));

        public static bool anyKeyDown => s_down.Count > 0;
        /// <summary>
        /// Unity throws for an unknown key name; here any string is accepted and gives false unless
        /// it was pressed.
        /// </summary>
        public static bool GetKeyDown(string name) => s_down.Contains(name.ToLowerInvariant());
        public static bool GetKeyDown(KeyCode key) => GetKeyDown(Name(key));
        public static bool GetKey(string name) => s_held.Contains(name.ToLowerInvariant());
        public static bool GetKey(KeyCode key) => GetKey(Name(key));

        private static string Name(KeyCode key) => key.ToString().ToLowerInvariant();
        internal static void EndFrame() => s_down.Clear();
        internal static void Clear() { s_down.Clear(); s_held.Clear(); }
    }

    public static class Resources
    {
        /// <summary>
        /// Unloads nothing; the returned operation is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Completed();
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        public readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_completed;
        public bool isDone { get; private set; }
        public float progress => isDone ? 1f : 0f;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_completed += value; }
            remove => m_completed -= value;
        }

        internal static AsyncOperation Completed() { var op = new AsyncOperation(); op.Complete(); return op; }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            m_completed?.Invoke(this);
            m_completed = null;
        }
    }
}
