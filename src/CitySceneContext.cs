using System;
using KitchenRivals.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Which of the two singleplayer moments loaded scripts are acting for.
/// Everything the rules below depend on lives in the pure state, so it is editor tested away from the scene.
/// </summary>
public static class CitySceneContext
{
    private static readonly CitySceneState State = new CitySceneState();
    private static bool sceneHookInstalled;

    public static CitySceneMode Mode => State.Current;

    public static bool IsCity => State.IsCity;

    public static bool IsRestaurant => State.IsRestaurant;

    /// <summary>
    /// Raised when the mode moves. Listeners drop whatever a menu call may have left behind.
    /// </summary>
    public static event Action<CitySceneMode, CitySceneMode> Changed;

    /// <summary>
    /// A guarded call changes nothing and fires nothing.
    /// </summary>
    public static bool Set(CitySceneMode mode)
    {
        if (!State.TrySet(mode)) return false;
        // Listeners receive the previous mode first, then the new one.
        Changed?.Invoke(State.Previous, State.Current);
        return true;
    }

    // A static field outlives play when domain reload is off, so the first load would otherwise start wearing the previous session's mode.
    // The hook is subscribed once and never removed.
    [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Reset()
    {
        // The flag survives like the field, so re-entering play never adds a second handler.
        if (!sceneHookInstalled)
        {
            sceneHookInstalled = true;
            SceneManager.sceneLoaded += ReleaseContextOnSceneLoaded;
        }

        // Drops listeners left over from the previous play session.
        Changed = null;
        State.Reset();
    }

    private static void ReleaseContextOnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Every scene load, additive ones included, returns the mode to its reset value, so a mode
        // must be set after the load that needs it.
        State.Reset();
    }
}
