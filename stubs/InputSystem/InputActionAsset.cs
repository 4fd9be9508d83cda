// Stand-in for the Input System's action maps, assets, references and PlayerInput (not the real package).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap
    {
        internal readonly List<InputAction> m_actions = new List<InputAction>();

        public InputActionMap(string name) { this.name = name; }

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => m_actions;
        public bool enabled => m_actions.Any(a => a.enabled);

        public InputAction FindAction(string actionName, bool throwIfNotFound = false) =>
            m_actions.FirstOrDefault(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase))
            ?? (throwIfNotFound ? throw new ArgumentException($"No action '{actionName}' in map '{name}'") : (InputAction)null);

        public void Enable() => m_actions.ForEach(a => a.Enable());
        public void Disable() => m_actions.ForEach(a => a.Disable());
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> m_maps = new List<InputActionMap>();
        private string m_json;

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        /// <summary>Builds the asset from its .inputactions JSON (maps, actions, bindings; 1D-axis composites; the invert processor).</summary>
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            JObject root = JObject.Parse(json);
            asset.name = (string)root["name"] ?? "";
            asset.m_json = json;
            foreach (JToken m in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)m["name"]) { asset = asset };
                foreach (JToken a in m["actions"] ?? new JArray())
                    map.m_actions.Add(new InputAction((string)a["name"], Enum.Parse<InputActionType>((string)a["type"] ?? "Value")));
                foreach (JToken b in m["bindings"] ?? new JArray())
                {
                    if ((bool?)b["isComposite"] == true) continue;
                    // This stub feeds the parts of any composite into one positive-minus-negative
                    // sum and leaves out parts named otherwise; Unity builds the named composite,
                    // such as 2DVector with its up, down, left and right parts.
                    string part = (bool?)b["isPartOfComposite"] == true ? ((string)b["name"]).ToLowerInvariant() : null;
                    // Only a processors string exactly equal to "invert" has an effect in this
                    // stub; Unity parses and applies a whole processor list, such as
                    // "invert,scale(factor=2)".
                    map.FindAction((string)b["action"], true).AddBinding((string)b["path"], part, (string)b["processors"] == "invert");
                }
                asset.m_maps.Add(map);
            }
            return asset;
        }

        internal InputActionAsset Copy() => FromJson(m_json);

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            m_maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase))
            ?? (throwIfNotFound ? throw new ArgumentException($"No action map '{nameOrId}' in '{name}'") : (InputActionMap)null);

        /// <summary>"Action" (first match in any map) or "Map/Action".</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only names are matched in this stub; Unity also accepts an action's ID in place of
            // its name.
            int slash = actionNameOrId.IndexOf('/');
            InputAction found = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : m_maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'");
            return found;
        }

        public void Enable() => m_maps.ForEach(m => m.Enable());
        public void Disable() => m_maps.ForEach(m => m.Disable());
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            reference.name = action?.name ?? "";
            return reference;
        }
    }

    /// <summary>Enables its actions while it is enabled; as in Unity, a player whose actions asset another player uses gets its own copy.</summary>
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;
        private bool m_initialized;

        public InputActionAsset actions { get { Initialize(); return m_Actions; } set => m_Actions = value; }

        private void OnEnable()
        {
            Initialize();
            m_Actions?.Enable();
        }

        private void OnDisable() => m_Actions?.Disable();

        private void Initialize()
        {
            if (m_initialized || m_Actions == null) return;
            m_initialized = true;
            if (FindObjectsOfType<PlayerInput>().Any(p => p != this && p.m_Actions == m_Actions)) m_Actions = m_Actions.Copy();
        }
    }
}
