using System;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Bakes the restaurant's walkable NavMesh at game time and rebakes it whenever the
/// layout manager reports a change.
/// </summary>
[DefaultExecutionOrder(50)]
[DisallowMultipleComponent]
public sealed class RestaurantNavMeshBaker : MonoBehaviour
{
    [SerializeField] NavMeshSurface surface;
    [SerializeField] RestaurantLayoutManager layout;

    [Tooltip("Rebake whenever a counter is bought, sold, moved or rotated.")]
    [SerializeField] bool rebuildOnLayoutChange = true;

    bool subscribed;
    int buildCount;

    public NavMeshSurface Surface => surface;
    public int BuildCount => buildCount;

    /// <summary>
    /// Execution order 50 runs this Awake after default-order scripts' Awake. Anything they assign
    /// there, such as the layout Instance, is visible here, and the scene search is the fallback.
    /// </summary>
    void Awake()
    {
        if (surface == null)
        {
            surface = GetComponent<NavMeshSurface>();
        }
        if (layout == null)
        {
            layout = RestaurantLayoutManager.Instance;
        }
        if (layout == null)
        {
            layout = FindAnyObjectByType<RestaurantLayoutManager>();
        }
    }

    /// <summary>
    /// OnEnable runs before Start. The subscribed flag stops the handler being added twice, and
    /// re-enabling subscribes again.
    /// </summary>
    void OnEnable()
    {
        Subscribe();
    }

    void OnDisable()
    {
        Unsubscribe();
    }

    void Start()
    {
        Subscribe();
        // The initial bake happens even when rebuildOnLayoutChange is false.
        Rebuild();
    }

    void Subscribe()
    {
        if (subscribed || layout == null)
        {
            return;
        }

        layout.Changed += Layout_Changed;
        subscribed = true;
    }

    void Unsubscribe()
    {
        if (!subscribed || layout == null)
        {
            return;
        }

        layout.Changed -= Layout_Changed;
        subscribed = false;
    }

    void Layout_Changed(object sender, EventArgs args)
    {
        if (rebuildOnLayoutChange)
        {
            Rebuild();
        }
    }


    /// <summary>
    /// Builds the surface from the current scene geometry and logs the build settings on
    /// the first build.
    /// </summary>
    public void Rebuild()
    {
        if (surface == null)
        {
            Debug.LogWarning("RestaurantNavMeshBaker has no NavMeshSurface to build.", this);
            return;
        }

        // Force minRegionArea to zero so no small walkable region is filtered out of the bake.
        if (surface.minRegionArea != 0f)
        {
            surface.minRegionArea = 0f;
        }

        // The settings are read only for the first-build log.
        NavMeshBuildSettings settings = surface.GetBuildSettings();
        surface.BuildNavMesh();
        // Counts only builds that ran; a missing surface leaves the count unchanged.
        buildCount++;

        if (buildCount == 1)
        {
            Debug.Log(
                "RestaurantNavMeshBaker built the walkable surface with agentTypeID="
                + settings.agentTypeID
                + " agentRadius=" + settings.agentRadius
                + " agentHeight=" + settings.agentHeight
                + " agentClimb=" + settings.agentClimb
                + " minRegionArea=" + settings.minRegionArea
                + " voxelSize=" + settings.voxelSize,
                this);
        }
    }

}
