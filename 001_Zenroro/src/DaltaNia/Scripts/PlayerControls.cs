// The game's input action wrapper for PlayerControls.inputactions (the class the Input System generates from it).
using UnityEngine.InputSystem;

/// <summary>
/// Each instance parses its own copy of the embedded JSON, so every PlayerControls has separate
/// action state; the three actions are looked up once here and then served from fields, and Enable,
/// Disable and Dispose act on the whole asset.
/// </summary>
public class PlayerControls
{
    private InputActionAsset asset { get; }
    private readonly InputAction m_PlayerCamFixed_Move, m_PlayerCamFixed_Rotate, m_PlayerCamFixed_Sprint;

    public PlayerControls()
    {
        // Move is a 1D composite where S gives -1 and W gives +1, with the gamepad left stick's y
        // axis as a second binding. Rotate puts D at -1 and A at +1, and the stick's x axis is
        // inverted to match, so pushing the stick right (+1) reads -1, the same as D.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""PlayerControls"",
    ""maps"": [
        {
            ""name"": ""PlayerCamFixed"",
            ""actions"": [
                { ""name"": ""Move"", ""type"": ""Value"", ""expectedControlType"": ""Axis"" },
                { ""name"": ""Rotate"", ""type"": ""Value"", ""expectedControlType"": ""Axis"" },
                { ""name"": ""Sprint"", ""type"": ""Button"", ""expectedControlType"": ""Button"" }
            ],
            ""bindings"": [
                { ""name"": ""1D Axis"", ""path"": ""1DAxis"", ""action"": ""Move"", ""isComposite"": true },
                { ""name"": ""negative"", ""path"": ""<Keyboard>/s"", ""action"": ""Move"", ""isPartOfComposite"": true },
                { ""name"": ""positive"", ""path"": ""<Keyboard>/w"", ""action"": ""Move"", ""isPartOfComposite"": true },
                { ""name"": """", ""path"": ""<Gamepad>/leftStick/y"", ""action"": ""Move"" },
                { ""name"": ""1D Axis"", ""path"": ""1DAxis"", ""action"": ""Rotate"", ""isComposite"": true },
                { ""name"": ""negative"", ""path"": ""<Keyboard>/d"", ""action"": ""Rotate"", ""isPartOfComposite"": true },
                { ""name"": ""positive"", ""path"": ""<Keyboard>/a"", ""action"": ""Rotate"", ""isPartOfComposite"": true },
                { ""name"": """", ""path"": ""<Gamepad>/leftStick/x"", ""action"": ""Rotate"", ""processors"": ""invert"" },
                { ""name"": """", ""path"": ""<Keyboard>/leftShift"", ""action"": ""Sprint"" },
                { ""name"": """", ""path"": ""<Gamepad>/leftStickPress"", ""action"": ""Sprint"" }
            ]
        }
    ]
}");
        // throwIfNotFound makes the constructor throw if a map or action name here drifts from the
        // JSON, rather than leaving a null action to fail later.
        InputActionMap m_PlayerCamFixed = asset.FindActionMap("PlayerCamFixed", throwIfNotFound: true);
        m_PlayerCamFixed_Move = m_PlayerCamFixed.FindAction("Move", throwIfNotFound: true);
        m_PlayerCamFixed_Rotate = m_PlayerCamFixed.FindAction("Rotate", throwIfNotFound: true);
        m_PlayerCamFixed_Sprint = m_PlayerCamFixed.FindAction("Sprint", throwIfNotFound: true);
    }

    /// <summary>
    /// Disabled actions do not fire or report input, so callers enable the asset before reading
    /// Move, Rotate or Sprint.
    /// </summary>
    public void Enable() => asset.Enable();
    public void Disable() => asset.Disable();
    /// <summary>
    /// Dispose destroys the asset that owns the cached actions, so the wrapper is not used after
    /// it.
    /// </summary>
    public void Dispose() => UnityEngine.Object.Destroy(asset);

    /// <summary>
    /// Each read makes a new struct that holds only a reference back to this wrapper, so it is
    /// cheap and keeps no state of its own.
    /// </summary>
    public PlayerCamFixedActions PlayerCamFixed => new PlayerCamFixedActions(this);

    public readonly struct PlayerCamFixedActions
    {
        private readonly PlayerControls m_Wrapper;
        public PlayerCamFixedActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction Move => m_Wrapper.m_PlayerCamFixed_Move;
        public InputAction Rotate => m_Wrapper.m_PlayerCamFixed_Rotate;
        public InputAction Sprint => m_Wrapper.m_PlayerCamFixed_Sprint;
    }
}
