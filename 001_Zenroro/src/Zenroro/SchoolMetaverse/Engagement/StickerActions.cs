// The game's input action wrapper for StickerActions.inputactions (the class the Input System generates from it).
using UnityEngine.InputSystem;

namespace Zenroro.SchoolMetaverse.Engagement
{
    /// <summary>
    /// Unlike PlayerControls, only the Selection map and its Select action are kept, and enabling
    /// goes through the map rather than an asset-wide call.
    /// </summary>
    public class StickerActions
    {
        private readonly InputActionMap m_Selection;
        private readonly InputAction m_Selection_Select;

        public StickerActions()
        {
            // The asset is a local here and is reached later only through the map. Select is a
            // button that fires on a left mouse click or on a touchscreen press.
            InputActionAsset asset = InputActionAsset.FromJson(@"{
    ""name"": ""StickerActions"",
    ""maps"": [
        {
            ""name"": ""Selection"",
            ""actions"": [
                { ""name"": ""Select"", ""type"": ""Button"", ""expectedControlType"": ""Button"" }
            ],
            ""bindings"": [
                { ""name"": """", ""path"": ""<Mouse>/leftButton"", ""action"": ""Select"" },
                { ""name"": """", ""path"": ""<Touchscreen>/press"", ""action"": ""Select"" }
            ]
        }
    ]
}");
            m_Selection = asset.FindActionMap("Selection", throwIfNotFound: true);
            m_Selection_Select = m_Selection.FindAction("Select", throwIfNotFound: true);
        }

        /// <summary>
        /// Each read makes a new struct that only points back to this wrapper; its Enable and
        /// Disable switch the map that owns Select.
        /// </summary>
        public SelectionActions Selection => new SelectionActions(this);

        public readonly struct SelectionActions
        {
            private readonly StickerActions m_Wrapper;
            public SelectionActions(StickerActions wrapper) { m_Wrapper = wrapper; }
            public InputAction Select => m_Wrapper.m_Selection_Select;
            /// <summary>
            /// A disabled map gives no Select presses, so callers enable it before they listen.
            /// </summary>
            public void Enable() => m_Wrapper.m_Selection.Enable();
            public void Disable() => m_Wrapper.m_Selection.Disable();
        }
    }
}
