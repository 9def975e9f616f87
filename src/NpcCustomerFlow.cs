using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using KitchenRivals.Simulation;

/// <summary>Walks later arrivals behind the queue recorded on their turn.</summary>
[DisallowMultipleComponent]
public sealed class NpcCustomerFlow : MonoBehaviour
{
    [Header("Wiring")]
    [SerializeField] private DeliveryManager deliveryManager;
    [SerializeField] private GameObject customerPrefab;
    [Tooltip("Where customers appear. Place it on the street corner.")]
    [SerializeField] private Transform spawnCorner;

    [Header("Wardrobe")]
    [Tooltip("One individual apron texture per NpcClothingStyle, in enum order: Classic, Urban, Casual, Sporty, Formal.")]
    [SerializeField] private Texture2D[] clothTextures = new Texture2D[5];

    [Header("Queue")]
    [Tooltip("Only used until a queue area is painted: how far in front of the counter the fallback line starts.")]
    [SerializeField] private float counterClearance = 1.7f;
    [Tooltip("Only used by the fallback line: spacing between dots.")]
    [SerializeField] private float queueSpacing = 0.9f;
    [Tooltip("Only used by the fallback line: how many dots it lays down.")]
    [SerializeField] private int queueSlots = 8;
    [SerializeField] private NpcBehaviorSettings behavior;

    [Header("Variance")]
    [Range(0f, 1f)]
    [SerializeField] private float hatChance = 0.45f;
    [Tooltip("Required departure destination, separate from the customer spawn anchor.")]
    [SerializeField] private Transform exitPoint;

    /// <summary>
    /// These are customers in the restaurant, in arrival order, whether walking, waiting or
    /// leaving.
    /// </summary>
    private readonly List<NpcAgent> queue = new List<NpcAgent>();
    /// <summary>
    /// Arrivals whose order is not yet placed. Each still holds a reservation with the manager.
    /// </summary>
    private readonly HashSet<NpcAgent> pending = new HashSet<NpcAgent>();
    /// <summary>
    /// World positions of the queue dots, front first.
    /// </summary>
    private readonly List<Vector3> slots = new List<Vector3>();
    private readonly List<Vector2Int> deliveryCells = new List<Vector2Int>();
    private readonly Dictionary<string, CustomerArchetypeSO> archetypes =
        new Dictionary<string, CustomerArchetypeSO>(System.StringComparer.Ordinal);
    private DeliveryManager subscribedManager;

    private static readonly Color[] HatColors =
    {
        new Color(0.18f, 0.20f, 0.24f),
        new Color(0.52f, 0.20f, 0.18f),
        new Color(0.24f, 0.36f, 0.30f),
    };
    private static readonly Color[] SkinTones =
    {
        new Color(1.00f, 0.82f, 0.69f),
        new Color(0.92f, 0.71f, 0.55f),
        new Color(0.72f, 0.52f, 0.38f),
        new Color(0.50f, 0.34f, 0.25f),
        new Color(0.33f, 0.22f, 0.16f),
    };
    private static readonly Color[] HairColors =
    {
        new Color(0.24f, 0.17f, 0.13f),
        new Color(0.09f, 0.07f, 0.06f),
        new Color(0.55f, 0.36f, 0.17f),
        new Color(0.72f, 0.62f, 0.40f),
        new Color(0.60f, 0.24f, 0.18f),
    };
    private RestaurantNavGrid nav;
    private DeliveryCounter counter;
    private float noCounterSeconds;
    private const float RebuildInterval = 0.5f;
    private float rebuildTimer;
    [SerializeField] private Texture2D chestLogo;

    // One-shot warnings for each silent precondition failure: the symptom is
    // otherwise just "no customers ever arrive" with nothing in the console.
    private bool warnedWiring;
    private bool warnedWardrobe;
    private bool warnedNoCounter;
    private bool warnedUnpainted;
    private bool warnedTooFewDots;
    private bool warnedCutOff;

    /// <summary>
    /// These defaults apply when no behaviour settings asset is assigned.
    /// </summary>
    public float ReactionSeconds => behavior != null ? behavior.reactionSeconds : 1.25f;
    public float DepartureSeconds => behavior != null ? behavior.departureSeconds : 3f;
    public float NavigationTimeout => behavior != null ? behavior.navigationTimeout : 30f;

    public bool IsClosing =>
        deliveryManager == null ||
        deliveryManager.DayPhase != BusinessDayPhase.Service;

    private float ServiceRadius => behavior != null ? behavior.serviceRadius : 3.5f;

    public Vector3 ExitPoint
    {
        get
        {
            Vector3 exit = exitPoint != null ? exitPoint.position : transform.position;
            // The exit snaps to NavMesh within 0.75 m. If it cannot snap, the raw position is
            // returned and pathing to it may fail.
            return NavMesh.SamplePosition(exit, out NavMeshHit hit, 0.75f, NavMesh.AllAreas)
                ? hit.position
                : exit;
        }
    }

    private static bool CanWalk(Vector3 from, Vector3 to)
    {
        var path = new NavMeshPath();
        return NavMesh.CalculatePath(from, to, NavMesh.AllAreas, path) &&
               path.status == NavMeshPathStatus.PathComplete;
    }

    private void Update()
    {
        if (deliveryManager == null)
            deliveryManager = DeliveryManager.Instance;

        // The manager lookup runs even while disabled, so the reference is ready when the
        // component is re-enabled.
        if (!isActiveAndEnabled)
            return;

        if (deliveryManager == null || customerPrefab == null || spawnCorner == null || exitPoint == null)
        {
            WarnWiringOnce();
            return;
        }

        BindEvents();
        // A zero delta means the game is paused; no arrivals and no timer progress happen then.
        if (Time.deltaTime <= 0f) return;
        if (!EnsureQueueAnchored() || deliveryManager.DayPhase != BusinessDayPhase.Service)
            return;

        Vector3? slot = FindReachableAvailableSlot();
        if (!slot.HasValue) return;

        // Both directions are checked, so a customer is never sent to a dot it could not walk away
        // from.
        if (!CanWalk(spawnCorner.position, slot.Value) ||
            !CanWalk(slot.Value, ExitPoint))
        {
            WarnIfNoRouteFromCornerOnce();
            return;
        }

        // A successful call reserves a customer with the manager. Spawn hands that reservation
        // back if the slot has vanished by then.
        if (deliveryManager.TryBeginCustomerArrival(out CustomerArchetype archetype))
            Spawn(archetype);
    }

    /// <summary>
    /// Slots follow the counter, not the scene file: the counter
    /// itself is placed at runtime from the saved layout, and every agent
    /// holds a world position it walked to, so a fixed Inspector line would
    /// leave the queue hovering in the wrong place. The counter is found at
    /// runtime, and the nav grid marks it impassable when it is found.
    /// </summary>
    private bool EnsureQueueAnchored()
    {
        if (counter == null || !counter.gameObject.activeInHierarchy)
        {
            counter = FindCounter();
            if (counter == null)
            {
                // Only time spent without a counter counts toward the 3 s grace period, so a brief
                // gap during layout load does not warn.
                noCounterSeconds += Time.deltaTime;
                if (!warnedNoCounter && noCounterSeconds > 3f)
                {
                    warnedNoCounter = true;
                    Debug.LogWarning(
                        "NpcCustomerFlow found no active DeliveryCounter, so the queue cannot be anchored and no customers will arrive. The counter is placed at runtime from the saved layout.",
                        this);
                }
                return false;
            }

            noCounterSeconds = 0f;
            // Zeroing the timer forces an immediate rebuild around a newly found counter.
            rebuildTimer = 0f;
        }

        // Slots are rebuilt at most every RebuildInterval seconds, or at once when the list is
        // empty, so a moved counter is followed within half a second.
        rebuildTimer -= Time.deltaTime;
        if (slots.Count == 0 || rebuildTimer <= 0f)
        {
            rebuildTimer = RebuildInterval;
            RebuildSlots();
        }

        return slots.Count > 0;
    }

    /// <summary>
    /// The queue anchors at a cell the player marked QUEUE: the walkable
    /// cell closest to the delivery counter, because the whole point of the
    /// marking is to put the queue close. Marked cells reachable from the
    /// spawn are laid in order from that front cell out — with a
    /// corridor-shaped road the front of the painted area is not the closest
    /// painted cell — and unpainted queue cells use the old derived spacing
    /// as a fallback for restaurants without painted queue space.
    /// </summary>
    private void RebuildSlots()
    {
        slots.Clear();
        RestaurantLayoutManager layout = RestaurantLayoutManager.Instance;
        RestaurantProfile profile = deliveryManager != null ? deliveryManager.Profile : null;

        if (layout != null && layout.Config != null && profile != null && counter != null)
        {
            EnsureNavGrid(layout);

            foreach (GridCell queueCell in
                OrderQueueCells(RestaurantZoning.GetCellsOfType(profile, LayoutZoneType.Queue)))
            {
                Vector3 anchor = nav.CellToWorld(queueCell.x, queueCell.y);
                if (TryReachableQueuePoint(anchor, out Vector3 walkable))
                    slots.Add(walkable);
            }
        }

        // This is measured before EnsureServiceableQueue may swap in the fallback line, so it
        // records whether the painted cells themselves reached the counter.
        bool usedPainted = slots.Exists(IsWithinServiceRange);
        EnsureServiceableQueue();
        if (usedPainted)
            WarnIfTooFewDotsOnce(slots.Count);
        else
            WarnIfUnpaintedOnce();

        // Runs after every rebuild so agents still without a slot pick up any dot the new layout
        // opened.
        ApplySlots();
    }

    private bool IsWithinServiceRange(Vector3 position)
    {
        if (counter == null) return false;

        Vector3 offset = position - counter.transform.position;
        offset.y = 0f;
        // Only horizontal distance counts, so a floor height difference does not put a customer
        // out of range.
        return offset.sqrMagnitude <= ServiceRadius * ServiceRadius;
    }

    private void EnsureServiceableQueue()
    {
        if (slots.Exists(IsWithinServiceRange)) return;

        // A stale or divorced paint cannot reject customers; derived spacing
        // therefore takes precedence over an unusable marked queue.
        slots.Clear();
        BuildFallbackLine();
    }

    /// <summary>
    /// Counters are static obstacles, and a counter can be MOVED at runtime
    /// (placement dragging): a grid that only stamped them on creation would
    /// route a second queue lane through the counter the first waypoint had
    /// routed around. Resetting every rebuild makes the blocker live.
    /// </summary>
    private void EnsureNavGrid(RestaurantLayoutManager layout)
    {
        // The grid is built once at the spawn corner's height and then reset every rebuild. Its
        // size is fixed at first use, so a layout of another size needs a new grid.
        nav ??= new RestaurantNavGrid(layout.Config.width, layout.Config.height,
                            layout.GridWorldOrigin, layout.CellWorldSize, spawnCorner.position.y);
        nav.Reset();
        nav.BlockFromCounters();

        deliveryCells.Clear();
        // Delivery cells are the counter's own grid cells. They are used to find the painted cell
        // that touches the counter.
        nav.CollectCells(counter.gameObject, deliveryCells);
    }

    private List<GridCell> OrderQueueCells(List<GridCell> painted)
    {
        var ordered = new List<GridCell>();
        var standable = new HashSet<Vector2Int>();
        foreach (GridCell cell in painted)
        {
            // Painted cells under a counter or other blocker are dropped before ordering.
            if (!nav.IsBlocked(cell.x, cell.y))
                standable.Add(new Vector2Int(cell.x, cell.y));
        }

        if (standable.Count == 0)
            return ordered;

        Vector2Int front = FindFrontCell(standable);
        Dictionary<Vector2Int, int> depth = MeasureFromFront(standable, front);

        var cells = new List<Vector2Int>(standable);
        cells.Sort((left, right) => CompareQueueCells(left, right, front, depth));

        foreach (Vector2Int cell in cells)
            ordered.Add(new GridCell(cell.x, cell.y));

        return ordered;
    }

    private Vector2Int FindFrontCell(HashSet<Vector2Int> standable)
    {
        Vector2Int selected = default;
        bool found = false;

        foreach (Vector2Int cell in standable)
        {
            // Painted cells touching the counter win outright. Among them the row-major first one
            // is chosen, whatever its path length.
            if (!TouchesDelivery(cell)) continue;
            if (!found || Precedes(cell, selected))
            {
                selected = cell;
                found = true;
            }
        }

        if (found)
            return selected;

        Vector2Int counterCell = nav.NearestWalkable(CounterCell());
        int bestDistance = int.MaxValue;
        foreach (Vector2Int cell in standable)
        {
            List<Vector2Int> path = nav.FindPath(cell, counterCell);
            // An empty path means the cell cannot reach the counter, so it can never be the front.
            if (path.Count == 0) continue;
            if (!found || path.Count < bestDistance ||
                path.Count == bestDistance && Precedes(cell, selected))
            {
                selected = cell;
                bestDistance = path.Count;
                found = true;
            }
        }

        // If no painted cell reaches the counter, the row-major first cell becomes the front.
        return found ? selected : FirstCell(standable);
    }

    private static Dictionary<Vector2Int, int> MeasureFromFront(
        HashSet<Vector2Int> standable, Vector2Int front)
    {
        // Breadth-first search over painted, standable cells only, so depth counts steps inside
        // the painted area. Cells split off from the front get no entry.
        var depth = new Dictionary<Vector2Int, int> { [front] = 0 };
        var pending = new Queue<Vector2Int>();
        pending.Enqueue(front);

        while (pending.Count > 0)
        {
            Vector2Int current = pending.Dequeue();
            foreach (Vector2Int neighbour in RestaurantNavGrid.Neighbours)
            {
                var next = new Vector2Int(current.x + neighbour.x, current.y + neighbour.y);
                if (!standable.Contains(next) || depth.ContainsKey(next)) continue;

                depth[next] = depth[current] + 1;
                pending.Enqueue(next);
            }
        }

        return depth;
    }

    // Cells connected to the front strictly precede disconnected ones. The
    // remaining Manhattan and x/y rules are the deterministic fallback within
    // the same reachability class.
    private static int CompareQueueCells(
        Vector2Int left, Vector2Int right, Vector2Int front,
        Dictionary<Vector2Int, int> depth)
    {
        bool leftReachable = depth.ContainsKey(left);
        bool rightReachable = depth.ContainsKey(right);
        if (leftReachable != rightReachable)
            return leftReachable ? -1 : 1;

        if (leftReachable)
        {
            int byDepth = depth[left].CompareTo(depth[right]);
            if (byDepth != 0) return byDepth;
        }

        // Ties in depth, and cells that are not connected, fall back to Manhattan distance from
        // the front, then to row-major order.
        int leftDistance = Mathf.Abs(left.x - front.x) + Mathf.Abs(left.y - front.y);
        int rightDistance = Mathf.Abs(right.x - front.x) + Mathf.Abs(right.y - front.y);
        if (leftDistance == rightDistance)
            return Precedes(left, right) ? -1 : 1;

        return leftDistance.CompareTo(rightDistance);
    }

    private bool TouchesDelivery(Vector2Int cell)
    {
        foreach (Vector2Int delivery in deliveryCells)
        {
            foreach (Vector2Int neighbour in RestaurantNavGrid.Neighbours)
            {
                if (delivery.x == cell.x + neighbour.x &&
                    delivery.y == cell.y + neighbour.y)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private Vector2Int CounterCell()
    {
        // This is the first collected counter cell when there are any, otherwise the cell under
        // the counter's pivot.
        return deliveryCells.Count > 0
            ? deliveryCells[0]
            : nav.WorldToCell(counter.transform.position);
    }

    /// <summary>
    /// Row-major order: the lower y comes first, then the lower x.
    /// </summary>
    private static bool Precedes(Vector2Int left, Vector2Int right) =>
        left.y == right.y ? left.x < right.x : left.y < right.y;

    private static Vector2Int FirstCell(HashSet<Vector2Int> cells)
    {
        Vector2Int selected = default;
        bool found = false;

        foreach (Vector2Int cell in cells)
        {
            if (found && !Precedes(cell, selected)) continue;
            selected = cell;
            found = true;
        }
        return selected;
    }

    /// <summary>
    /// An unpainted restaurant still gets a usable line: it starts at a
    /// reachable point near the counter and follows the NavMesh route back
    /// toward the spawn corner, at the spawn corner's ground height.
    /// </summary>
    private void BuildFallbackLine()
    {
        // The fallback line asks for at least two dots, even when queueSlots is smaller.
        int wanted = Mathf.Max(2, queueSlots);
        BuildReachableFallbackLine(wanted);
    }

    private bool TryReachableQueuePoint(Vector3 point, out Vector3 reachable)
    {
        reachable = point;
        if (spawnCorner == null ||
            !NavMesh.SamplePosition(point, out NavMeshHit sample, 0.4f, NavMesh.AllAreas))
        {
            return false;
        }

        if (!CanWalk(spawnCorner.position, sample.position)) return false;
        reachable = sample.position;
        return true;
    }

    /// <summary>
    /// Search the service area for a compact waiting cluster, deliberately
    /// avoiding the narrow corridor between the counter and the station shells.
    /// The first wait point must be routable, and the remaining dots follow
    /// that same NavMesh path behind it.
    /// </summary>
    private void BuildReachableFallbackLine(int wanted)
    {
        if (counter == null || spawnCorner == null) return;

        Vector3 counterWorld = counter.transform.position;
        counterWorld.y = spawnCorner.position.y;

        NavMeshPath bestPath = null;
        float bestCost = float.PositiveInfinity;
        Vector3 bestStart = default;
        bool foundPath = false;

        // With the defaults (1.7 clearance, 3.5 radius) the rings are 1.7, 2.2, 2.7 and 3.2 m. The
        // next step, 3.7, is past the service radius. A clearance larger than the radius starts at
        // the radius itself, so at least one ring is always tried.
        for (float radius = Mathf.Min(counterClearance, ServiceRadius);
             radius <= ServiceRadius;
             radius += 0.5f)
        {
            const int directions = 24;
            for (int index = 0; index < directions; index++)
            {
                // Twenty-four directions put candidates 15° apart (2π/24 radians) around each
                // ring.
                float radians = index * Mathf.PI * 2f / directions;
                var ring = new Vector3(Mathf.Cos(radians), 0f, Mathf.Sin(radians));
                Vector3 candidate = counterWorld + ring * radius;
                if (!TryReachableQueuePoint(candidate, out Vector3 start))
                    continue;

                var path = new NavMeshPath();
                if (!NavMesh.CalculatePath(start, spawnCorner.position, NavMesh.AllAreas, path) ||
                    path.status != NavMeshPathStatus.PathComplete)
                {
                    continue;
                }

                float length = 0f;
                for (int corner = 1; corner < path.corners.Length; corner++)
                    length += Vector3.Distance(path.corners[corner - 1], path.corners[corner]);

                // Clearance dominates, but the tiny path term deterministically
                // selects the shortest reachable cluster at equal radius.
                float cost = Vector3.Distance(start, counterWorld) + length * 0.05f;
                // A strict comparison keeps the first candidate found when costs tie, which makes
                // the result depend only on scan order.
                if (cost >= bestCost) continue;

                bestCost = cost;
                bestStart = start;
                bestPath = path;
                foundPath = true;
            }
        }

        if (!foundPath)
        {
            WarnIfNoRouteFromCornerOnce();
            return;
        }

        slots.Add(bestStart);
        // Spacing is floored at 0.65 m, so a smaller Inspector value still keeps neighbouring
        // customers apart.
        float step = Mathf.Max(0.65f, queueSpacing);
        float distanceUntilNextSlot = step;
        Vector3 walk = bestStart;
        foreach (Vector3 corner in bestPath.corners)
        {
            float remaining = Vector3.Distance(walk, corner);
            while (remaining >= distanceUntilNextSlot && slots.Count < wanted)
            {
                walk = Vector3.MoveTowards(walk, corner, distanceUntilNextSlot);
                distanceUntilNextSlot = step;

                // Never place a wait point so close to the spawn waypoint that
                // the arriving NPC is already effectively holding a slot.
                if (Vector3.Distance(walk, spawnCorner.position) < step)
                    return;

                slots.Add(walk);
                remaining = Vector3.Distance(walk, corner);
            }
            if (slots.Count >= wanted) return;
            distanceUntilNextSlot -= remaining;
            // Leftover distance carries across path corners. With a 0.9 step and a 2.0 m first
            // leg, dots land at 0.9 and 1.8; the 0.2 m left over means the next dot needs only 0.7
            // m into the following leg.
            walk = corner;
        }
    }

    private void WarnIfUnpaintedOnce()
    {
        if (warnedUnpainted) return;

        warnedUnpainted = true;
        Debug.LogWarning(
            "No reachable customer-queue position is within ordering range, so customers are using a queue line derived from the delivery counter and the entrance. Open Layout Mode and use Paint Queue to place the dots yourself.",
            this);
    }

    private void WarnIfTooFewDotsOnce(int dots)
    {
        if (warnedTooFewDots || deliveryManager == null ||
            deliveryManager.ContentCatalog == null ||
            deliveryManager.ContentCatalog.balance == null) return;

        int cap = deliveryManager.ContentCatalog.balance.waitingRecipeMax;
        if (cap <= 0 || dots >= cap) return;

        warnedTooFewDots = true;
        Debug.LogWarning(
            $"The painted customer queue has {dots} usable dot(s) but up to {cap} orders can be open at once, " +
            "so arrivals will wait for a free dot. Paint a longer queue area.",
            this);
    }

    /// <summary>
    /// The first free slot whose walk is separately routable. A dot that is
    /// free but unreachable from the spawn (behind the queue, or across a
    /// painting gap) would otherwise trap a customer forever.
    /// </summary>
    private Vector3? FindReachableAvailableSlot()
    {
        foreach (Vector3 slot in slots)
        {
            bool occupied = queue.Exists(npc =>
                npc != null && (npc.Target - slot).sqrMagnitude < 0.16f);
            if (occupied) continue;
            if (CanWalk(spawnCorner.position, slot)) return slot;
        }
        return null;
    }

    private void ApplySlots()
    {
        // Slots already held are reserved first, so the second pass only hands the remaining dots
        // to agents without one. Agents that hold a slot are never moved.
        var reserved = new List<Vector3>();
        foreach (NpcAgent agent in queue)
        {
            if (agent != null && agent.HoldsSlot)
                reserved.Add(agent.Target);
        }

        foreach (NpcAgent agent in queue)
        {
            if (agent == null || agent.HoldsSlot) continue;
            foreach (Vector3 slot in slots)
            {
                bool occupied = reserved.Exists(position =>
                    (position - slot).sqrMagnitude < 0.16f);
                if (occupied) continue;

                reserved.Add(slot);
                agent.SetSlot(slot);
                break;
            }
        }
    }

    private void BindEvents()
    {
        // Handlers are re-bound only when the manager instance changes, which keeps them from
        // being added twice.
        if (subscribedManager == deliveryManager) return;

        UnbindEvents();
        subscribedManager = deliveryManager;
        subscribedManager.OnRecipeSuccess += OnOrderResolved;
        subscribedManager.OnRecipeExpired += OnOrderResolved;
        subscribedManager.OnDayStarted += OnDayReset;
        subscribedManager.OnDayCompleted += OnDayCompleted;
    }

    // Counts the specific order, so a second customer acting on the same
    // recipe can never be credited for it.
    private void OnOrderResolved(object sender, DeliveryManager.OnRecipeDeliverEventArgs result)
    {
        foreach (NpcAgent agent in queue)
        {
            if (agent != null)
                agent.ResolveOrder(result.orderId, result.isLiked);
        }
    }

    /// <summary>
    /// A day ending clears the customer queue. Everyone in the restaurant
    /// leaves rather than appearing to teleport into a fresh day.
    /// </summary>
    private void OnDayCompleted(object sender, DeliveryManager.OnDayCompletedEventArgs args)
    {
        OnDayReset(sender, args);
    }

    private void OnDayReset(object sender, System.EventArgs args)
    {
        // Clearing pending first means agents leaving at day end do not return arrival
        // reservations through ReleasePending.
        pending.Clear();
        // The queue is iterated from a copy so it can be modified while agents start leaving.
        foreach (NpcAgent agent in queue.ToArray())
        {
            if (agent != null) agent.BeginLeaving();
        }
    }

    private void UnbindEvents()
    {
        if (subscribedManager == null) return;

        subscribedManager.OnRecipeSuccess -= OnOrderResolved;
        subscribedManager.OnRecipeExpired -= OnOrderResolved;
        subscribedManager.OnDayStarted -= OnDayReset;
        subscribedManager.OnDayCompleted -= OnDayCompleted;
        subscribedManager = null;
    }

    private void OnDisable()
    {
        UnbindEvents();
    }

    internal void LeaveQueue(NpcAgent npc)
    {
        queue.Remove(npc);
        ApplySlots();
    }

    private void Spawn(CustomerArchetype customer)
    {
        Vector3? slot = FindReachableAvailableSlot();
        if (!slot.HasValue)
        {
            // Another spawn path may have claimed the last opening at the same
            // instant. Do not leak the reserved customer or its order tickets.
            deliveryManager.ReleasePendingCustomer();
            return;
        }

        CustomerArchetypeSO archetype = customer != null
            ? ResolveArchetype(customer.id)
            : null;

        NpcLook look = archetype != null ? archetype.look : NpcLook.CreateDefault();
        int clothCount = clothTextures != null ? clothTextures.Length : 0;
        // When textures exist, the style is drawn at random over the array's length and replaces
        // the archetype's own style.
        if (clothCount > 0)
            look.clothingStyle = (NpcClothingStyle)Random.Range(0, clothCount);
        look.clothPattern = ResolveCloth(look.clothingStyle);
        look.chestLogo = chestLogo;

        // Appearance cycles through a varied cast instead of one repeated
        // preset per archetype, so a day's rush never looks like a crowd of
        // clones. The archetype keeps its recipes, patience and reactions.
        look.skinTone = SkinTones[Random.Range(0, SkinTones.Length)];
        look.hairColor = HairColors[Random.Range(0, HairColors.Length)];
        look.hasHat = Random.value < hatChance;
        // A hat colour is drawn even without a hat, so every look has a defined value.
        look.hatColor = HatColors[Random.Range(0, HatColors.Length)];

        // Subtle height and build variation, so the room reads as a crowd of
        // individuals rather than identical dummies.
        look.heightScale = Random.Range(0.92f, 1.08f);
        look.widthScale = Random.Range(0.92f, 1.08f);

        GameObject npc = Instantiate(customerPrefab, spawnCorner.position,
                                     spawnCorner.rotation, transform);
        npc.name = archetype != null ? "Npc_" + archetype.displayName : "Npc";
        NpcAgent agent = npc.GetComponent<NpcAgent>();
        if (agent == null)
            agent = npc.AddComponent<NpcAgent>();

        Vector3 target = slot.Value;
        if (!CanWalk(spawnCorner.position, target))
        {
            WarnIfNoRouteFromCornerOnce();
        }

        queue.Add(agent);
        pending.Add(agent);
        agent.Initialize(this, customer, look, spawnCorner.position, target);
    }

    /// <summary>
    /// Called by an arrival that has reached its slot and faced the counter.
    /// The order is placed here rather than at spawn so the in-game clock
    /// measures waiting, not walking; if the restaurant closed meanwhile no
    /// order is placed.
    /// </summary>
    internal void NotifyReachedQueue(NpcAgent agent)
    {
        if (agent == null || deliveryManager == null)
            return;
        if (!queue.Contains(agent) || !agent.ReadyToOrder || IsClosing)
            return;
        if (!IsWithinServiceRange(agent.transform.position))
            return;

        // Removing from pending succeeds only once, so each arrival places at most one order.
        if (!pending.Remove(agent))
            return;

        System.Guid orderId = deliveryManager.PlaceOrderForCustomer(agent.Customer);
        // An empty id means the manager declined the order, so the customer leaves instead of
        // waiting for nothing.
        if (orderId == System.Guid.Empty)
        {
            agent.BeginLeaving();
            return;
        }
        agent.OrderPlaced(orderId);
    }

    internal bool OrderStillWaiting(System.Guid orderId) =>
        deliveryManager != null &&
        orderId != System.Guid.Empty &&
        deliveryManager.IsOrderWaiting(orderId);

    internal void ReleasePending(NpcAgent agent)
    {
        // Only agents still pending hand back their reservation, so it is never released twice.
        if (!pending.Remove(agent)) return;
        if (deliveryManager != null)
            deliveryManager.ReleasePendingCustomer();
    }

    internal void Despawn(NpcAgent agent)
    {
        if (agent == null)
            return;

        queue.Remove(agent);
        ApplySlots();
        Destroy(agent.gameObject);
    }

    private CustomerArchetypeSO ResolveArchetype(string id)
    {
        // The lookup is filled lazily on first use. While it stays empty, every call tries again.
        // For duplicate ids, the last entry wins.
        if (archetypes.Count == 0 &&
            deliveryManager != null &&
            deliveryManager.ContentCatalog != null)
        {
            foreach (CustomerArchetypeSO candidate in
                     deliveryManager.ContentCatalog.customers)
            {
                if (candidate != null && !string.IsNullOrWhiteSpace(candidate.id))
                    archetypes[candidate.id] = candidate;
            }
        }

        // Blank ids are never stored, so a null or blank id always resolves to no archetype.
        return archetypes.TryGetValue(id ?? string.Empty, out CustomerArchetypeSO archetype)
            ? archetype
            : null;
    }

    private Texture2D ResolveCloth(NpcClothingStyle style)
    {
        int wantedSlot = (int)style;
        if (clothTextures == null || clothTextures.Length == 0)
        {
            WarnWardrobeOnce();
            return null;
        }

        // Styles beyond the array's length reuse the last texture.
        int slot = Mathf.Clamp(wantedSlot, 0, clothTextures.Length - 1);
        Texture2D texture = clothTextures[slot];
        if (texture == null)
            WarnWardrobeOnce();
        return texture;
    }

    private static DeliveryCounter FindCounter()
    {
        foreach (DeliveryCounter candidate in
                 FindObjectsByType<DeliveryCounter>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (candidate != null && candidate.gameObject.activeInHierarchy)
                return candidate;
        }

        return null;
    }

    private static Vector3 Flatten(Vector3 value, Vector3 fallback)
    {
        // Returns a horizontal unit direction. If the value is shorter than 0.1 m after dropping
        // y, the flattened fallback is used instead, and if that is near zero too, world forward
        // is returned.
        value.y = 0f;
        if (value.sqrMagnitude <= 0.01f)
        {
            value = fallback;
            value.y = 0f;
        }
        return value.sqrMagnitude <= 0.0001f ? Vector3.forward : value.normalized;
    }

    private void WarnIfNoRouteFromCornerOnce()
    {
        if (warnedCutOff) return;

        warnedCutOff = true;
        Debug.LogWarning(
            "Customer arrivals are paused: the spawn, queue and exit must be connected on the restaurant NavMesh. Open a route around the counters or reposition the customer anchors.",
            this);
    }

    private void WarnWiringOnce()
    {
        if (warnedWiring) return;

        warnedWiring = true;
        Debug.LogWarning(
            "NpcCustomerFlow is not wired: it needs a DeliveryManager, a customer prefab, a spawn corner and an exit. No customers will arrive until all four are assigned.",
            this);
    }

    private void WarnWardrobeOnce()
    {
        if (warnedWardrobe) return;

        warnedWardrobe = true;
        Debug.LogWarning(
            "NpcCustomerFlow has a missing cloth texture in its wardrobe array; those customers will render with the material's default apron.",
            this);
    }
}
