using KitchenRivals.UI;
using UnityEngine;

/// <summary>
/// Keeps the city's and the restaurant's world objects and modals from living in the same scene.
///
/// Split them per moment under Kitchen Rivals/City/Split City and Restaurant Contexts.
/// </summary>
[DisallowMultipleComponent]
public sealed class CitySceneContextDriver : MonoBehaviour
{
    [Tooltip(
        "Alive only while the city is open. The city's world and ambience, plus the modals the city owns. " +
        "Leave out anything that must run in both moments.")]
    [SerializeField] private GameObject[] cityRoots;

    [Tooltip(
        "Alive only while the restaurant is open. The interior and its camera, the restaurant's UI, plus the modals the restaurant owns.")]
    [SerializeField] private GameObject[] restaurantRoots;

    private void Awake()
    {
        WarnIfUnassigned(cityRoots, "city");
        WarnIfUnassigned(restaurantRoots, "restaurant");

        // Subscribing first and then applying the current mode covers a mode set both before and
        // after this Awake.
        CitySceneContext.Changed += Context_Changed;
        Apply(CitySceneContext.Mode);
    }

    private void OnDestroy()
    {
        // The event is static and would otherwise outlive this object.
        CitySceneContext.Changed -= Context_Changed;
    }

    // Drops any open pause modal before the other moment's roots come alive.
    private void Context_Changed(CitySceneMode previous, CitySceneMode current)
    {
        GameplayModalPause.ResetForSceneChange();
        Apply(current);
    }

    public void Apply(CitySceneMode mode)
    {
        // Any mode other than City shows the restaurant roots.
        bool city = mode == CitySceneMode.City;
        SetRoots(cityRoots, city);
        SetRoots(restaurantRoots, !city);
    }

    private static void SetRoots(GameObject[] roots, bool active)
    {
        if (roots == null) return;

        foreach (GameObject root in roots)
        {
            // Null entries are skipped, and only a differing state is set, so repeat calls do not
            // fire OnEnable or OnDisable again.
            if (root != null && root.activeSelf != active) root.SetActive(active);
        }
    }

    // An empty array gates nothing.
    private void WarnIfUnassigned(GameObject[] roots, string moment)
    {
        if (roots != null && roots.Length > 0) return;

        Debug.LogWarning(
            "CitySceneContextDriver has no " + moment + " roots assigned, so entering the " + moment + " " +
            "would show nothing. Run Kitchen Rivals/City/Split City and Restaurant Contexts.",
            this);
    }
}
