/*
 * Each frame, the component reads what the player is holding into one of four carry states and
 * switches two particle emitters on the player's hold point to match. It also spawns ambient NPCs
 * up to a target count, with a minimum gap between arrivals. Dining cells are collected once at
 * Start, from the layout's painted zoning or, when fewer than two are painted, from the grid's two
 * highest-X columns. Both spawn points and later walk targets are drawn from these cells and
 * snapped to the NavMesh. Each walker gets this component, a random look and its start point, and
 * can call back for destinations, walk speed and timeout.
 */
using System.Collections.Generic;
using KitchenRivals.Simulation;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Restaurant life: a small wardrobe of ambient NPCs that come and go, and a cheap
/// read of what the player is carrying.
///
/// Everything here is cosmetic. It never touches the prep/match simulation.
/// </summary>
[DefaultExecutionOrder(60)]
[DisallowMultipleComponent]
public sealed class RestaurantAmbience : MonoBehaviour
{
    /// <summary>
    /// Ordered from empty hands to a plate with at least one ingredient on it; ReadCarryState picks
    /// exactly one of these per call.
    /// </summary>
    public enum CarryState
    {
        Nothing,
        Ingredient,
        EmptyPlate,
        FilledPlate
    }

    /// <summary>
    /// Palettes for BuildLook; each entry is picked uniformly with Random.Range over the array
    /// length.
    /// </summary>
    static readonly Color[] SkinTones =
    {
        new Color(1f, 0.82f, 0.69f),
        new Color(0.92f, 0.71f, 0.55f),
        new Color(0.72f, 0.52f, 0.38f),
        new Color(0.50f, 0.34f, 0.25f),
        new Color(0.33f, 0.22f, 0.16f)
    };

    static readonly Color[] HairColors =
    {
        new Color(0.24f, 0.17f, 0.13f),
        new Color(0.09f, 0.07f, 0.06f),
        new Color(0.55f, 0.36f, 0.17f),
        new Color(0.72f, 0.62f, 0.40f),
        new Color(0.60f, 0.24f, 0.18f)
    };

    /// <summary>
    /// A hat colour is rolled even when hasHat comes out false.
    /// </summary>
    static readonly Color[] HatColors =
    {
        new Color(0.18f, 0.20f, 0.24f),
        new Color(0.52f, 0.20f, 0.18f),
        new Color(0.24f, 0.36f, 0.30f)
    };

    [Header("Wiring")]
    [SerializeField] RestaurantLayoutManager layout;
    [SerializeField] GameObject npcPrefab;

    [Header("Wardrobe")]
    [Tooltip("One apron texture per NpcClothingStyle, in enum order: Classic, Urban, Casual, Sporty, Formal.")]
    [SerializeField] Texture2D[] clothTextures = new Texture2D[5];
    /// <summary>
    /// Compared against Random.value, so 0 gives no hats and the default 0.45 puts a hat on roughly
    /// 45% of arrivals.
    /// </summary>
    [Range(0f, 1f)]
    [SerializeField] float hatChance = 0.45f;

    [Header("Crowd")]
    [Min(0)]
    [SerializeField] int crowdTarget = 3;
    /// <summary>
    /// Values below 0.2 are raised to 0.2 where they are used, so there are at most five arrivals
    /// per second.
    /// </summary>
    [Tooltip("Minimum gap between two ambient arrivals.")]
    [SerializeField] float crowdSpawnInterval = 1.6f;
    [Tooltip("Pace while the player carries a filled plate.")]
    [SerializeField] float servingWalkSpeed = 1.9f;
    [Tooltip("Pace while the player holds nothing, an ingredient, or an empty plate.")]
    [SerializeField] float idleWalkSpeed = 1.4f;
    /// <summary>
    /// Checked as a squared distance, and only for destinations that must be reachable, never for
    /// spawn points.
    /// </summary>
    [Tooltip("How far a new dining dot must be from where the NPC is standing.")]
    [SerializeField] float minimumTravel = 2.2f;
    [SerializeField] float navigationTimeout = 20f;

    [Header("Carry effects")]
    [SerializeField] Color steamColor = new Color(1f, 0.88f, 0.72f, 0.30f);
    [SerializeField] Color cleanGlintColor = new Color(0.74f, 0.92f, 1f, 0.45f);
    [Tooltip("Offset from the player's hold point, so the effect sits above the plate rather than inside it.")]
    [SerializeField] Vector3 carryEmitterOffset = new Vector3(0f, 0.28f, 0f);
    [Tooltip("Shared particle material. Defaults are the URP material the stove sizzle already uses.")]
    [SerializeField] Material particleMaterial;

    [SerializeField] Texture2D chestLogo;

    [Tooltip("Parent for the ambient crowd. Created at runtime when unassigned.")]
    [SerializeField] Transform crowdRoot;

    /// <summary>
    /// Grid coordinates, where x maps to world X and y maps to world Z in CellCentre.
    /// </summary>
    readonly List<Vector2Int> diningCells = new List<Vector2Int>();
    /// <summary>
    /// Destroyed walkers compare equal to null through Unity's equality and are dropped by
    /// PruneCrowd.
    /// </summary>
    readonly List<NpcAmbientWalker> crowd = new List<NpcAmbientWalker>();

    Player player;
    RestaurantNavMeshBaker baker;
    ParticleSystem steamEmitter;
    ParticleSystem cleanEmitter;
    /// <summary>
    /// The state last applied to the emitters; UpdateCarryState acts only when a fresh read differs
    /// from it.
    /// </summary>
    CarryState carry = CarryState.Nothing;
    float nextSpawnTime;
    /// <summary>
    /// One-shot flags, so each warning is logged once per component rather than every frame.
    /// </summary>
    bool warnedWiring;
    bool warnedNoDining;

    public CarryState CurrentCarry
    {
        get { return carry; }
    }

    public float NavigationTimeout
    {
        get { return navigationTimeout; }
    }

    /// <summary>How fast ambient NPCs should walk right now.</summary>
    public float WalkSpeed
    {
        get
        {
            return carry == CarryState.FilledPlate ? servingWalkSpeed : idleWalkSpeed;
        }
    }

    /// <summary>
    /// Layout lookup falls back from the inspector, to the singleton, to a scene search; a missing
    /// baker simply disables the bake check in TickCrowd.
    /// </summary>
    void Awake()
    {
        if (layout == null)
            layout = RestaurantLayoutManager.Instance;
        if (layout == null)
            layout = FindAnyObjectByType<RestaurantLayoutManager>();

        baker = FindAnyObjectByType<RestaurantNavMeshBaker>();
    }

    void Start()
    {
        BuildDiningCells();
        // The first arrival waits one interval, e.g. Start at t=5 with the 1.6 default allows the
        // first spawn at 6.6.
        nextSpawnTime = Time.time + Mathf.Max(0.2f, crowdSpawnInterval);
    }

    void OnDisable()
    {
        SetEmitterActive(steamEmitter, false);
        SetEmitterActive(cleanEmitter, false);
    }

    void Update()
    {
        // While paused with timeScale 0, deltaTime is 0, so carry effects and the crowd freeze.
        if (Time.deltaTime <= 0f)
            return;

        // The player may not exist on early frames, so the lookup is retried each frame until it
        // succeeds.
        if (player == null)
            player = Player.Instance;

        EnsureCarryEmitters();
        UpdateCarryState();
        TickCrowd();
    }

    public CarryState ReadCarryState()
    {
        var held = player != null ? player.GetKitchenObject() : null;
        if (held == null)
            return CarryState.Nothing;

        // Anything held that is not a plate counts as Ingredient.
        if (!held.TryGetPlate(out var plate))
            return CarryState.Ingredient;

        return plate.GetKitchenObjectSOsList().Count > 0
            ? CarryState.FilledPlate
            : CarryState.EmptyPlate;
    }

    /// <summary>Where an ambient NPC should walk to next: a dining dot, never a counter.</summary>
    public bool TryGetAmbientDestination(Vector3 from, out Vector3 destination)
    {
        // The result is at least minimumTravel away from the start and joined to it by a complete
        // NavMesh path.
        return TryFindDot(from, true, out destination);
    }

    void UpdateCarryState()
    {
        CarryState now = ReadCarryState();
        if (now == carry)
            return;

        carry = now;
        SetEmitterActive(steamEmitter, carry == CarryState.FilledPlate);
        SetEmitterActive(cleanEmitter, carry == CarryState.EmptyPlate);
    }

    void EnsureCarryEmitters()
    {
        // Once both emitters exist this returns at once; until then it waits for the player and
        // its hold transform.
        if (steamEmitter != null && cleanEmitter != null)
            return;
        if (player == null)
            return;

        Transform anchor = player.GetKitchenObjectFollowTransform();
        if (anchor == null)
            return;

        steamEmitter = CreateSteamEmitter(anchor);
        cleanEmitter = CreateCleanGlintEmitter(anchor);
        // The carry state may have changed before the emitters existed, and UpdateCarryState
        // reacts only to changes, so the current state is applied here.
        SetEmitterActive(steamEmitter, carry == CarryState.FilledPlate);
        SetEmitterActive(cleanEmitter, carry == CarryState.EmptyPlate);
    }

    ParticleSystem CreateSteamEmitter(Transform anchor)
    {
        // A -90 degree turn about X points the cone's emission axis up, so the steam rises from
        // the plate.
        ParticleSystem ps = CreateEmitter(anchor, "AmbientPlateSteam", steamColor,
            Quaternion.Euler(-90f, 0f, 0f), ParticleSystemShapeType.Cone);
        var main = ps.main;
        main.startLifetime = new ParticleSystem.MinMaxCurve(1.1f, 1.8f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.22f, 0.48f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.07f, 0.19f);
        // A slightly negative gravity makes the steam keep drifting upward after its start speed.
        main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.02f);

        var emission = ps.emission;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(14f);

        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 16f;
        shape.radius = 0.09f;
        // A thickness of 1 emits from the whole cone base rather than only its rim.
        shape.radiusThickness = 1f;

        return ps;
    }

    ParticleSystem CreateCleanGlintEmitter(Transform anchor)
    {
        ParticleSystem ps = CreateEmitter(anchor, "AmbientEmptyPlateGlint", cleanGlintColor,
            Quaternion.identity, ParticleSystemShapeType.Sphere);
        var main = ps.main;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 0.8f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.05f, 0.16f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.02f, 0.05f);
        main.gravityModifier = new ParticleSystem.MinMaxCurve(0f);

        var emission = ps.emission;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(6f);

        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = 0.11f;

        return ps;
    }

    ParticleSystem CreateEmitter(Transform anchor, string name, Color color,
        Quaternion rotation, ParticleSystemShapeType shapeType)
    {
        var go = new GameObject(name);
        // Created inactive with playOnAwake off, so nothing shows until SetEmitterActive turns it
        // on for the matching state.
        go.SetActive(false);
        go.transform.SetParent(anchor, false);
        go.transform.localPosition = carryEmitterOffset;
        go.transform.localRotation = rotation;

        ParticleSystem ps = go.AddComponent<ParticleSystem>();
        var main = ps.main;
        main.loop = true;
        main.playOnAwake = false;
        // World simulation leaves already emitted particles behind as the player moves, so they
        // trail the plate.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = 80;
        main.startColor = color;

        var shape = ps.shape;
        shape.shapeType = shapeType;

        var psRenderer = go.GetComponent<ParticleSystemRenderer>();
        if (psRenderer != null)
        {
            // Without an assigned material, the renderer keeps the material it was created with.
            if (particleMaterial != null)
                psRenderer.sharedMaterial = particleMaterial;
            psRenderer.renderMode = ParticleSystemRenderMode.Billboard;
            psRenderer.sortingOrder = 4;
        }

        return ps;
    }

    static void SetEmitterActive(ParticleSystem system, bool active)
    {
        // The activeSelf check makes repeated calls with the same value do nothing; Play(true)
        // restarts child systems as well.
        if (system == null || system.gameObject.activeSelf == active)
            return;

        system.gameObject.SetActive(active);
        if (active)
            system.Play(true);
    }

    void TickCrowd()
    {
        PruneCrowd();

        if (npcPrefab == null)
        {
            if (!warnedWiring)
            {
                warnedWiring = true;
                Debug.LogWarning("RestaurantAmbience has no ambient NPC prefab assigned, so no background crowd will appear.", this);
            }
            return;
        }

        // With the default target of 3, a crowd of 3 living walkers stops spawning until one is
        // destroyed.
        if (crowd.Count >= Mathf.Max(0, crowdTarget))
            return;

        if (Time.time < nextSpawnTime)
            return;
        // The timer is pushed forward before the bake and dot checks, so a failed attempt still
        // waits a full interval.
        nextSpawnTime = Time.time + Mathf.Max(0.2f, crowdSpawnInterval);

        // No NPC is spawned while the baker reports a BuildCount of zero.
        if (baker != null && baker.BuildCount == 0)
            return;

        Vector3 origin;
        // The origin argument is not used for distance when reachability is off; only NavMesh
        // sampling filters spawn points.
        if (!TryFindDot(Vector3.zero, false, out origin))
            return;

        GameObject go = Instantiate(npcPrefab, origin, Quaternion.identity, CrowdRoot);
        go.name = "AmbientNpc";

        // A prefab without a walker gets one added, so any prefab can serve.
        NpcAmbientWalker walker = go.GetComponent<NpcAmbientWalker>();
        if (walker == null)
            walker = go.AddComponent<NpcAmbientWalker>();

        walker.Initialize(this, BuildLook(), origin);
        crowd.Add(walker);
    }

    void PruneCrowd()
    {
        // The list is walked backwards so that RemoveAt does not shift unvisited entries.
        for (int i = crowd.Count - 1; i >= 0; i--)
        {
            if (crowd[i] == null)
                crowd.RemoveAt(i);
        }
    }

    NpcLook BuildLook()
    {
        var look = NpcLook.CreateDefault();

        int styleCount = clothTextures != null ? clothTextures.Length : 0;
        // With five textures, the index is 0 to 4 and is cast to NpcClothingStyle, with the
        // texture at the same index, matching the tooltip's enum order.
        int styleIndex = styleCount > 0 ? Random.Range(0, styleCount) : 0;
        look.clothingStyle = (NpcClothingStyle) styleIndex;
        look.clothPattern = styleCount > 0 ? clothTextures[Mathf.Clamp(styleIndex, 0, clothTextures.Length - 1)] : null;
        look.chestLogo = chestLogo;
        look.skinTone = SkinTones[Random.Range(0, SkinTones.Length)];
        look.hairColor = HairColors[Random.Range(0, HairColors.Length)];
        look.hasHat = Random.value < hatChance;
        look.hatColor = HatColors[Random.Range(0, HatColors.Length)];
        // Height and width each vary by up to 8% either way, independently.
        look.heightScale = Random.Range(0.92f, 1.08f);
        look.widthScale = Random.Range(0.92f, 1.08f);

        return look;
    }

    Transform CrowdRoot
    {
        get
        {
            // Created under this object on first use and reused after that.
            if (crowdRoot == null)
            {
                var go = new GameObject("AmbientCrowd");
                go.transform.SetParent(transform, false);
                crowdRoot = go.transform;
            }
            return crowdRoot;
        }
    }

    void BuildDiningCells()
    {
        diningCells.Clear();

        RestaurantProfile profile = layout != null ? layout.Profile : null;
        RestaurantLayoutConfig config = layout != null ? layout.Config : null;

        if (profile != null && config != null)
        {
            foreach (GridCell cell in RestaurantZoning.GetCellsOfType(profile, LayoutZoneType.Dining))
            {
                diningCells.Add(new Vector2Int(cell.x, cell.y));
            }
        }

        // Two painted cells are enough. Without a config there is no grid to fall back to, so the
        // list stays empty and TryFindDot returns false.
        if (diningCells.Count >= 2 || config == null)
            return;

        // Nothing painted as dining yet: fall back to the room's dining columns so
        // ambient life still works on a plain default layout.
        diningCells.Clear();
        for (int y = 0; y < config.height; y++)
        {
            // For example, width 10 and height 6 give x = 8 and 9 for every y, which is 12 cells;
            // width 1 gives only column 0.
            for (int x = Mathf.Max(0, config.width - 2); x < config.width; x++)
            {
                diningCells.Add(new Vector2Int(x, y));
            }
        }

        if (!warnedNoDining)
        {
            warnedNoDining = true;
            Debug.Log("RestaurantAmbience found no painted Dining cells, so the ambient crowd walks the room's +X dining columns instead.", this);
        }
    }

    bool TryFindDot(Vector3 from, bool mustBeReachable, out Vector3 dot)
    {
        dot = from;
        if (diningCells.Count == 0)
            return false;

        // There are at most eight random picks, so this can return false even when a valid cell
        // exists.
        for (int attempt = 0; attempt < 8; attempt++)
        {
            Vector2Int cell = diningCells[Random.Range(0, diningCells.Count)];
            Vector3 worldPoint = CellCentre(cell);

            if (mustBeReachable && (worldPoint - from).sqrMagnitude < minimumTravel * minimumTravel)
                continue;

            // The cell centre is snapped to the nearest NavMesh point within 1.5 units; cells
            // farther than that from the mesh are skipped.
            if (NavMesh.SamplePosition(worldPoint, out NavMeshHit hit, 1.5f, NavMesh.AllAreas))
            {
                if (!mustBeReachable || CanWalk(from, hit.position))
                {
                    dot = hit.position;
                    return true;
                }
            }
        }

        return false;
    }

    Vector3 CellCentre(Vector2Int cell)
    {
        // Without a layout, every cell maps to this component's own position.
        if (layout == null)
            return transform.position;

        Vector3 origin = layout.GridWorldOrigin;
        float cellSize = layout.CellWorldSize;
        // For example, origin (0,0,0), cell size 1 and cell (3,2) give (3,0,2).
        return new Vector3(origin.x + cell.x * cellSize, origin.y, origin.z + cell.y * cellSize);
    }

    static bool CanWalk(Vector3 from, Vector3 to)
    {
        var path = new NavMeshPath();
        if (!NavMesh.CalculatePath(from, to, NavMesh.AllAreas, path))
            return false;
        // Partial or invalid paths count as not walkable.
        return path.status == NavMeshPathStatus.PathComplete;
    }
}
