using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, as Unity's generated class for PlayerInputActions.inputactions: one
/// "Player" map with Move (WASD and the arrow keys), Interact (E), InteractAlternative (F) and
/// Pause (Escape). The map is built in code rather than read from the asset's JSON.
/// </summary>
public class PlayerInputActions
{
    private readonly InputActionMap m_Player;
    private readonly InputAction m_Player_Move;
    private readonly InputAction m_Player_Interact;
    private readonly InputAction m_Player_InteractAlternative;
    private readonly InputAction m_Player_Pause;

    public PlayerInputActions()
    {
        m_Player = new InputActionMap("Player");
        m_Player_Move = m_Player.AddAction("Move", InputActionType.Value);
        m_Player_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        m_Player_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
            .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
        m_Player_Interact = m_Player.AddAction("Interact", InputActionType.Button, "<Keyboard>/e");
        m_Player_InteractAlternative = m_Player.AddAction("InteractAlternative", InputActionType.Button, "<Keyboard>/f");
        m_Player_Pause = m_Player.AddAction("Pause", InputActionType.Button, "<Keyboard>/escape");
    }

    public void Dispose() => m_Player.Dispose();

    public PlayerActions Player => new PlayerActions(this);

    public struct PlayerActions
    {
        private readonly PlayerInputActions m_Wrapper;

        public PlayerActions(PlayerInputActions wrapper) { m_Wrapper = wrapper; }

        public InputAction Move => m_Wrapper.m_Player_Move;
        public InputAction Interact => m_Wrapper.m_Player_Interact;
        public InputAction InteractAlternative => m_Wrapper.m_Player_InteractAlternative;
        public InputAction Pause => m_Wrapper.m_Player_Pause;

        public void Enable() => m_Wrapper.m_Player.Enable();
    }
}
