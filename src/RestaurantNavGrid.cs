using System.Collections.Generic;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// A walkability grid over the restaurant floor with 4-connected A* path finding.
/// Nothing is blocked unless a caller stamps footprints in through BlockFromCounters or
/// CollectCells; cells outside the grid always count as blocked.
/// </summary>
public sealed class RestaurantNavGrid
{
    /// <summary>
    /// The order is also FindPath's neighbour expansion order, which decides between equally short
    /// routes.
    /// </summary>
    public static readonly Vector2Int[] Neighbours =
    {
        new Vector2Int(1, 0), new Vector2Int(-1, 0), new Vector2Int(0, 1), new Vector2Int(0, -1),
    };

    readonly int width;
    readonly int height;
    readonly Vector3 origin;
    readonly float cellSize;
    readonly float planeY;

    /// <summary>
    /// Row-major, index = y * width + x; true means unwalkable.
    /// </summary>
    readonly bool[] blocked;

    public RestaurantNavGrid(int width, int height, Vector3 origin, float cellSize, float planeY)
    {
        // Width and height are clamped to at least 1 and cellSize to at least 0.01. This keeps the
        // array non-empty and stops WorldToCell dividing by zero.
        this.width = Mathf.Max(1, width);
        this.height = Mathf.Max(1, height);
        this.origin = origin;
        this.cellSize = Mathf.Max(0.01f, cellSize);
        this.planeY = planeY;
        blocked = new bool[this.width * this.height];
    }

    public int Width => width;
    public int Height => height;
    public float CellSize => cellSize;

    /// <summary>
    /// Blocking is otherwise only ever added, never cleared. Call Reset before restamping a changed
    /// layout, or old footprints stay blocked.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < blocked.Length; i++)
        {
            blocked[i] = false;
        }
    }

    public bool IsInside(int x, int y)
    {
        return x >= 0 && y >= 0 && x < width && y < height;
    }

    /// <summary>Out-of-bounds cells count as blocked, so paths can never leave the room.</summary>
    public bool IsBlocked(int x, int y)
    {
        return !IsInside(x, y) || blocked[y * width + x];
    }

    public Vector3 CellToWorld(int x, int y)
    {
        return new Vector3(origin.x + x * cellSize, planeY, origin.z + y * cellSize);
    }

    /// <summary>
    /// Rounds to the nearest cell point, so a cell covers half a cell either side of its
    /// CellToWorld point. With origin.x 0 and cellSize 0.5, x 1.3 gives 2.6, so cell 3. The result
    /// can lie outside the grid.
    /// </summary>
    public Vector2Int WorldToCell(Vector3 world)
    {
        return new Vector2Int(
            Mathf.RoundToInt((world.x - origin.x) / cellSize),
            Mathf.RoundToInt((world.z - origin.z) / cellSize));
    }

    /// <summary>
    /// Blocks the footprint of every active counter in the scene.
    /// Returns the number of cells that became blocked by this call.
    /// </summary>
    public int BlockFromCounters()
    {
        BaseCounter[] counters = Object.FindObjectsByType<BaseCounter>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        int blockedCells = 0;
        foreach (BaseCounter counter in counters)
        {
            if (counter == null || !counter.gameObject.activeInHierarchy)
            {
                continue;
            }

            // A counter with neither a solid collider nor a renderer blocks nothing.
            if (TryGetFootprint(counter.gameObject, out Bounds bounds))
            {
                blockedCells += BlockBounds(bounds, null);
            }
        }
        return blockedCells;
    }

    /// <summary>
    /// Blocks the footprint of `source` and adds every cell it covers to `into`.
    /// </summary>
    public void CollectCells(GameObject source, List<Vector2Int> into)
    {
        if (into == null || source == null)
        {
            return;
        }

        if (TryGetFootprint(source, out Bounds bounds))
        {
            BlockBounds(bounds, into);
        }
    }

    /// <summary>
    /// Nudges a blocked or out-of-range cell to the nearest walkable one, so an NPC that
    /// wandered into a corner still gets a path instead of silently standing still.
    /// </summary>
    public Vector2Int NearestWalkable(Vector2Int from)
    {
        if (!IsBlocked(from.x, from.y))
        {
            return from;
        }

        // width + height reaches every grid cell from any cell inside the grid. A point further
        // outside finds nothing and comes back unchanged and still blocked, so FindPath returns an
        // empty list.
        int maxRadius = width + height;
        for (int r = 1; r <= maxRadius; r++)
        {
            // Scans the square ring at Chebyshev radius r, and the first walkable hit in scan
            // order wins. It is nearest by ring, not by straight-line distance.
            for (int d = -r; d <= r; d++)
            {
                if (TryNearest(from.x + d, from.y - r, out Vector2Int found)
                    || TryNearest(from.x + d, from.y + r, out found)
                    || TryNearest(from.x - r, from.y + d, out found)
                    || TryNearest(from.x + r, from.y + d, out found))
                {
                    return found;
                }
            }
        }
        return from;
    }

    /// <summary>
    /// 4-connected A* with a Manhattan heuristic - the heuristic is admissible on a unit-cost
    /// grid, so the returned order is an actual shortest route.
    /// Returns an empty list when no route exists; the End node is included as the last step.
    /// </summary>
    public List<Vector2Int> FindPath(Vector2Int from, Vector2Int to)
    {
        List<Vector2Int> path = new List<Vector2Int>();

        // Both ends are snapped, so the path starts and ends at the snapped cells, which can
        // differ from `from` and `to`.
        Vector2Int start = NearestWalkable(from);
        Vector2Int goal = NearestWalkable(to);
        if (IsBlocked(start.x, start.y) || IsBlocked(goal.x, goal.y))
        {
            return path;
        }

        int startIndex = Index(start.x, start.y);
        int goalIndex = Index(goal.x, goal.y);
        // A one-cell path holding just the goal.
        if (startIndex == goalIndex)
        {
            path.Add(goal);
            return path;
        }

        int total = width * height;
        int[] cameFrom = new int[total];
        float[] gScore = new float[total];
        float[] fScore = new float[total];
        bool[] closed = new bool[total];
        List<int> open = new List<int>();

        for (int i = 0; i < total; i++)
        {
            cameFrom[i] = -1;
            gScore[i] = float.PositiveInfinity;
            fScore[i] = float.PositiveInfinity;
        }

        gScore[startIndex] = 0f;
        fScore[startIndex] = Heuristic(start, goal);
        open.Add(startIndex);

        while (open.Count > 0)
        {
            // Pop the open cell with the lowest f by a linear scan.
            int bestSlot = 0;
            for (int i = 1; i < open.Count; i++)
            {
                if (fScore[open[i]] < fScore[open[bestSlot]])
                {
                    bestSlot = i;
                }
            }

            int current = open[bestSlot];
            // Testing the goal when it is popped, rather than when it is pushed, is what keeps the
            // route shortest.
            if (current == goalIndex)
            {
                return Reconstruct(cameFrom, current);
            }

            open.RemoveAt(bestSlot);
            closed[current] = true;

            int cx = current % width;
            int cy = current / width;
            foreach (Vector2Int delta in Neighbours)
            {
                int nx = cx + delta.x;
                int ny = cy + delta.y;
                if (IsBlocked(nx, ny))
                {
                    continue;
                }

                int next = Index(nx, ny);
                // Skipping closed cells is sound because Manhattan distance is consistent on
                // unit-cost steps, so a closed cell's g cannot improve.
                if (closed[next])
                {
                    continue;
                }

                float tentative = gScore[current] + 1f;
                if (tentative >= gScore[next])
                {
                    continue;
                }

                cameFrom[next] = current;
                gScore[next] = tentative;
                fScore[next] = tentative + Heuristic(new Vector2Int(nx, ny), goal);
                // Contains is a linear search, like the pop scan above.
                if (!open.Contains(next))
                {
                    open.Add(next);
                }
            }
        }

        return path;
    }

    bool TryNearest(int x, int y, out Vector2Int found)
    {
        found = new Vector2Int(x, y);
        return !IsBlocked(x, y);
    }

    /// <summary>
    /// No bounds check; callers check IsInside or IsBlocked first.
    /// </summary>
    int Index(int x, int y)
    {
        return y * width + x;
    }

    static float Heuristic(Vector2Int from, Vector2Int to)
    {
        return Mathf.Abs(from.x - to.x) + Mathf.Abs(from.y - to.y);
    }

    /// <summary>
    /// Walks back until cameFrom is -1, which only the start keeps. The list therefore runs from
    /// start to goal inclusive.
    /// </summary>
    List<Vector2Int> Reconstruct(int[] cameFrom, int node)
    {
        List<Vector2Int> path = new List<Vector2Int>();
        while (node >= 0)
        {
            path.Add(new Vector2Int(node % width, node / width));
            node = cameFrom[node];
        }

        path.Reverse();
        return path;
    }

    /// <summary>
    /// The shared implementation behind BlockFromCounters and CollectCells: blocks every
    /// in-grid cell whose centre lies inside `bounds` and returns how many became blocked.
    /// Pass `collected` = null when only the blocking side effect is wanted.
    /// </summary>
    int BlockBounds(Bounds bounds, List<Vector2Int> collected)
    {
        // Floor and ceil widen the range by up to a cell each side, and Contains makes the real
        // decision. With origin 0, cellSize 1 and bounds x 0.9 to 2.1, x runs 0 to 3 and only
        // cells 1 and 2 pass.
        int minX = Mathf.FloorToInt((bounds.min.x - origin.x) / cellSize);
        int maxX = Mathf.CeilToInt((bounds.max.x - origin.x) / cellSize);
        int minY = Mathf.FloorToInt((bounds.min.z - origin.z) / cellSize);
        int maxY = Mathf.CeilToInt((bounds.max.z - origin.z) / cellSize);

        int blockedCells = 0;
        for (int y = minY; y <= maxY; y++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                if (!IsInside(x, y) || !Contains(bounds, x, y))
                {
                    continue;
                }

                int index = Index(x, y);
                if (!blocked[index])
                {
                    blocked[index] = true;
                    blockedCells++;
                }

                // Cells that were already blocked are still collected but not counted.
                if (collected != null)
                {
                    Vector2Int cell = new Vector2Int(x, y);
                    if (!collected.Contains(cell))
                    {
                        collected.Add(cell);
                    }
                }
            }
        }

        return blockedCells;
    }

    /// <summary>
    /// Tests the cell's CellToWorld point, inclusive on both edges, so a bound lying exactly on a
    /// point blocks that cell.
    /// </summary>
    bool Contains(Bounds bounds, int x, int y)
    {
        float wx = origin.x + x * cellSize;
        float wy = origin.z + y * cellSize;
        return wx >= bounds.min.x && wx <= bounds.max.x
            && wy >= bounds.min.z && wy <= bounds.max.z;
    }

    static bool TryGetFootprint(GameObject source, out Bounds bounds)
    {
        // Zero-size placeholder at the object's position; it matters only when the method returns
        // true.
        bounds = new Bounds(source.transform.position, Vector3.zero);
        bool has = false;

        // Trigger colliders are skipped, and so are disabled or inactive ones, whose bounds are
        // empty at the world origin.
        foreach (Collider collider in source.GetComponentsInChildren<Collider>(true))
        {
            if (collider == null || collider.isTrigger || !collider.enabled || !collider.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!has)
            {
                bounds = collider.bounds;
                has = true;
            }
            else
            {
                // These are world-space axis-aligned boxes, so a rotated counter blocks its whole
                // enclosing box.
                bounds.Encapsulate(collider.bounds);
            }
        }

        if (has)
        {
            return true;
        }

        // Renderers are used only when no solid collider was found.
        foreach (Renderer renderer in source.GetComponentsInChildren<Renderer>(true))
        {
            if (renderer == null)
            {
                continue;
            }

            if (!has)
            {
                bounds = renderer.bounds;
                has = true;
            }
            else
            {
                bounds.Encapsulate(renderer.bounds);
            }
        }

        return has;
    }

}
