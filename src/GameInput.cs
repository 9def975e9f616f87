/*
 * Wraps the generated PlayerInputActions: Awake enables the Player map and turns its performed
 * callbacks into C# events. Interact, alternative interact and movement are all suppressed while a
 * gameplay modal is open. Pause is never gated, so it can still close the pause menu. OnDestroy
 * unsubscribes the handlers and disposes the actions.
 */
using UnityEngine;
using System;
using UnityEngine.InputSystem;

public class GameInput : MonoBehaviour
{

    public event EventHandler OnInteractAction;

    public event EventHandler OnInteractAlternativeAction;

    public event EventHandler OnPauseAction;

    private PlayerInputActions playerInputActions;

    private void Awake()
    {
        playerInputActions = new PlayerInputActions();

        // The map must be enabled or none of the performed callbacks below fire.
        playerInputActions.Player.Enable();

        playerInputActions.Player.Interact.performed += Interact_performed;
        playerInputActions.Player.InteractAlternative.performed += InteractAlternative_performed;
        playerInputActions.Player.Pause.performed += Pause_performed;

    }

    private void InteractAlternative_performed(InputAction.CallbackContext context)
    {
        if (!GameplayModalPause.IsModalOpen)
        {
            OnInteractAlternativeAction?.Invoke(this, EventArgs.Empty);
        }
    }


    private void Interact_performed(InputAction.CallbackContext obj)
    {
        if (!GameplayModalPause.IsModalOpen)
        {
            OnInteractAction?.Invoke(this, EventArgs.Empty);
        }
    }

    private void Pause_performed(InputAction.CallbackContext context)
    {
        // Pause stays ungated because GameManager uses the same press to close settings or resume.
        OnPauseAction?.Invoke(this, EventArgs.Empty);
    }

    private void OnDestroy()
    {
        playerInputActions.Player.Interact.performed -= Interact_performed;
        playerInputActions.Player.InteractAlternative.performed -= InteractAlternative_performed;
        playerInputActions.Player.Pause.performed -= Pause_performed;

        playerInputActions.Dispose();
    }


    public Vector2 GetMovementVectorNormalized()
    {
        if (GameplayModalPause.IsModalOpen)
        {
            // A zero vector makes the Player stand still and stops it from refreshing its facing
            // direction.
            return Vector2.zero;
        }

        // Two held keys read as (1, 1), which has a length of about 1.414. After normalizing, each
        // axis is about 0.707.
        Vector2 inputVector = playerInputActions.Player.Move.ReadValue<Vector2>();

        // Normalize, to avoid faster diagonal movement
        inputVector.Normalize();

        return inputVector;
    }

}
