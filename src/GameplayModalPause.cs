using KitchenRivals.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Freezes gameplay simulation while a tutorial or layout modal owns the cursor.
/// </summary>
public static class GameplayModalPause
{
    private static readonly ModalInteractionState State = new ModalInteractionState();
    private static float previousTimeScale = 1f;
    private static bool previousCursorVisible;
    private static CursorLockMode previousCursorLockMode = CursorLockMode.None;
    private static bool sceneHookInstalled;

    /// <summary>Exposes modal state for diagnostics and automated verification.</summary>
    public static bool IsModalOpen => State.IsOpen;

    /// <summary>
    /// Opens or reasserts the stable modal owner lease.
    /// </summary>
    /// <param name="modalId">Stable modal identifier.</param>
    /// <returns>True when the owner became active.</returns>
    public static bool TryOpen(string modalId)
    {
        if (!State.TryOpen(modalId))
        {
            return false;
        }

        // Snapshot only while unpaused. A second owner, or a reassert while time is already 0,
        // would otherwise record 0 and the forced cursor, and Close would restore the paused
        // state.
        if (Time.timeScale > 0f)
        {
            previousTimeScale = Time.timeScale;
            previousCursorVisible = Cursor.visible;
            previousCursorLockMode = Cursor.lockState;
        }

        Time.timeScale = 0f;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        return true;
    }

    /// <summary>
    /// Releases a modal owner and restores prior cursor state only for the last owner.
    /// </summary>
    /// <param name="modalId">Stable modal identifier.</param>
    public static void Close(string modalId)
    {
        // When State.Close returns false, time scale and cursor are left untouched; per the
        // summary, only the last owner restores them.
        if (!State.Close(modalId))
        {
            return;
        }

        // A stored scale of 0 or less falls back to 1, so closing never leaves play frozen.
        Time.timeScale = previousTimeScale > 0f ? previousTimeScale : 1f;
        Cursor.visible = previousCursorVisible;
        Cursor.lockState = previousCursorLockMode;
    }

    /// <summary>
    /// Runs before the first scene loads. The static flag survives when domain reload is off, so
    /// the sceneLoaded handler is added only once.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Reset()
    {
        if (!sceneHookInstalled)
        {
            sceneHookInstalled = true;
            SceneManager.sceneLoaded += ReleaseModalOnSceneLoaded;
        }
        State.Reset();
        previousTimeScale = 1f;
        previousCursorVisible = Cursor.visible;
        previousCursorLockMode = Cursor.lockState;
        Time.timeScale = 1f;
    }

    private static void ReleaseModalOnSceneLoaded(Scene scene, LoadSceneMode mode) =>
        ResetForSceneChange();

    /// <summary>Clears stale modal ownership when the scene changes.</summary>
    public static void ResetForSceneChange()
    {
        // Owners from the old scene cannot close their leases, so time and cursor are forced to
        // running, visible and unlocked.
        State.Reset();
        previousTimeScale = 1f;
        previousCursorVisible = true;
        previousCursorLockMode = CursorLockMode.None;
        Time.timeScale = 1f;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }
}
