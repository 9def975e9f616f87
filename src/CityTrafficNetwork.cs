/*
 * Moves a set of vehicles along a graph of one-way lanes and times the intersection signals from
 * one running clock. AuthorGraph installs the lanes, junctions, signals and vehicles and clears
 * the initialized flag. Initialize then runs, from Start or from the next Update: it caches lane
 * lengths, fills in empty ids, gives each vehicle its list index as slot and makes every lens
 * repaint. Each frame, Update advances the clock, repaints any lenses whose phase changed, then
 * ticks each active vehicle. The vehicle calls back into LeadDistance, SignalAllows, PickNextLane
 * and the tuning properties. Lenses and vehicles read the same clock within a frame.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animates the vehicles that make the downtown grid read as inhabited, and
/// drives the intersection signal heads.
///
/// Vehicles follow a lane graph authored once, against the road tiles, by
/// <c>CityGenerator</c>: a network of one-way lanes joined at junctions,
/// driven once per tick.
///
/// Signals run on an accumulated clock that never resets, so the scene keeps
/// showing traffic when the camera is still.
/// </summary>
public class CityTrafficNetwork : MonoBehaviour
{
    [Header("Street graph (authored from the road tiles)")]
    [SerializeField] private List<TrafficLane> lanes = new List<TrafficLane>();
    [SerializeField] private List<TrafficJunction> junctions = new List<TrafficJunction>();
    [SerializeField] private List<TrafficSignal> signals = new List<TrafficSignal>();

    [Header("Driving")]
    [SerializeField] private float minCruiseSpeed = 6f;
    [SerializeField] private float maxCruiseSpeed = 11f;
    [SerializeField] private float acceleration = 4.5f;
    [SerializeField] private float braking = 8f;
    [Tooltip("Centre-to-centre distance a driver keeps from the car ahead. Vehicles are ~4.5 m long.")]
    [SerializeField] private float followGap = 6.5f;
    [Tooltip("How far before the lane exit the stop line sits, measured back from the junction centre.")]
    [SerializeField] private float stopLineBackoff = 8f;
    [Tooltip("A driver waiting at a red halts this far short of the stop line, so it never creeps onto it.")]
    [SerializeField] private float stopLineHoldMargin = 0.5f;
    [Tooltip("Distance before the lane exit at which the next lane is chosen.")]
    [SerializeField] private float nextLaneLookahead = 12f;
    [Tooltip("How quickly a vehicle swings its heading onto a new lane.")]
    [SerializeField] private float turnBlend = 6f;

    [SerializeField] private bool signalsEnabled = true;
    [Header("Signal cycle")]
    [SerializeField] private float greenDuration = 9f;
    [SerializeField] private float amberDuration = 2f;
    [SerializeField] private float allRedDuration = 1f;
    [Tooltip("A driver this close to the stop line clears the junction on amber instead of braking.")]
    [SerializeField] private float amberCommitDistance = 7f;
    [SerializeField] private Color greenLens = new Color(0.10f, 1.00f, 0.28f, 1f);
    [SerializeField] private Color amberLens = new Color(1.00f, 0.62f, 0.06f, 1f);
    [SerializeField] private Color redLens = new Color(1.00f, 0.13f, 0.13f, 1f);
    [SerializeField] private float lensEmission = 2.4f;

    [Header("Vehicles (authored)")]
    [SerializeField] private List<CityTrafficVehicle> vehicles = new List<CityTrafficVehicle>();

    private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");

    private MaterialPropertyBlock lensBlock;
    /// <summary>
    /// Phase last painted on each signal's lenses, indexed like signals; -1 means nothing is
    /// painted yet, so the next UpdateLenses repaints that signal.
    /// </summary>
    private int[] appliedPhase = new int[0];
    /// <summary>
    /// Seconds of signal time; it advances only while signalsEnabled is set and frame time is
    /// positive, so turning signals off freezes every phase where it stands.
    /// </summary>
    private float clock;
    private bool initialized;

    public IReadOnlyList<TrafficLane> Lanes => lanes;
    public IReadOnlyList<TrafficJunction> Junctions => junctions;
    public IReadOnlyList<TrafficSignal> Signals => signals;
    public IReadOnlyList<CityTrafficVehicle> Vehicles => vehicles;

    /// <summary>
    /// Installs the authored graph. Called by <c>CityGenerator</c> so the lane
    /// structure is built in the same pass that lays down the road tiles.
    /// </summary>
    public void AuthorGraph(List<TrafficLane> newLanes, List<TrafficJunction> newJunctions,
        List<TrafficSignal> newSignals, List<CityTrafficVehicle> newVehicles)
    {
        // Null arguments become empty lists, so every loop below can read Count without a null
        // check.
        lanes = newLanes ?? new List<TrafficLane>();
        junctions = newJunctions ?? new List<TrafficJunction>();
        signals = newSignals ?? new List<TrafficSignal>();
        vehicles = newVehicles ?? new List<CityTrafficVehicle>();
        // Clearing the flag makes the next Update, or an explicit Initialize call, recache lengths
        // and rebind the vehicles against the new lists.
        initialized = false;
    }

    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Does nothing once it has run; only AuthorGraph clears the flag again.
    /// </summary>
    public void Initialize()
    {
        if (initialized)
        {
            return;
        }

        // Cache each lane's polyline length so sampling along the lane does not
        // re-walk the path on every vehicle every tick.
        for (int i = 0; i < lanes.Count; i++)
        {
            if (lanes[i] != null)
            {
                // A lane without an id is named from its position, e.g. index 3 becomes "lane_3";
                // ids that are already set are kept.
                if (string.IsNullOrEmpty(lanes[i].id))
                {
                    lanes[i].id = "lane_" + i;
                }

                lanes[i].CacheArcLength();
            }
        }

        // Sized to the current signal list, with -1 entries so that the first UpdateLenses paints
        // each signal.
        appliedPhase = new int[signals.Count];
        for (int i = 0; i < signals.Count; i++)
        {
            appliedPhase[i] = -1;
            if (signals[i] != null && string.IsNullOrEmpty(signals[i].id))
            {
                signals[i].id = "signal_" + i;
            }
        }

        for (int i = 0; i < vehicles.Count; i++)
        {
            var vehicle = vehicles[i];
            if (vehicle == null)
            {
                continue;
            }

            // The slot is the vehicle's index in this list; LeadDistance uses it to break ties
            // between cars at the same distance.
            vehicle.slot = i;
            // A vehicle whose laneIndex does not resolve disables itself here, and Update then
            // skips it.
            vehicle.Initialize(this);
        }

        initialized = true;

        for (int i = 0; i < signals.Count; i++)
        {
            appliedPhase[i] = -1;
        }

        // Paints every lens at once, so the signals show their colours before the clock has
        // advanced.
        UpdateLenses();
    }

    private void Update()
    {
        if (!initialized)
        {
            Initialize();
        }

        float dt = Time.deltaTime;
        // A zero delta, as when time is paused, leaves the clock, the lenses and the vehicles
        // untouched.
        if (dt <= 0f)
        {
            return;
        }

        // Signals advance before vehicles tick, so SignalAllows in this frame reads the same phase
        // the lenses show.
        if (signalsEnabled)
        {
            clock += dt;
            UpdateLenses();
        }

        for (int i = 0; i < vehicles.Count; i++)
        {
            var vehicle = vehicles[i];
            if (vehicle == null || !vehicle.isActiveAndEnabled)
            {
                continue;
            }

            vehicle.Tick(dt, this);
        }
    }

    // --- Runtime surface -------------------------------------------------

    internal TrafficLane LaneAt(int index)
    {
        // Out-of-range indices, including the -1 that PickNextLane returns, give null rather than
        // throwing.
        return index < 0 || index >= lanes.Count ? null : lanes[index];
    }

    internal TrafficJunction JunctionAt(int index)
    {
        return index < 0 || index >= junctions.Count ? null : junctions[index];
    }

    internal float FollowGap => followGap;
    internal float Acceleration => acceleration;
    internal float Braking => braking;
    internal float StopLineBackoff => stopLineBackoff;
    internal float StopLineHoldMargin => stopLineHoldMargin;
    internal float NextLaneLookahead => nextLaneLookahead;
    internal float TurnBlend => turnBlend;

    /// <summary>
    /// Speed from which a constant-deceleration stop at <paramref name="distance"/>
    /// is still achievable: v = sqrt(2 b d).
    /// </summary>
    internal float ApproachSpeed(float distance)
    {
        // Example: with braking 8 and distance 4, the speed is sqrt(64) = 8 m/s. A negative
        // distance clamps to 0 and gives speed 0, so a car already inside its gap is told to stop.
        return Mathf.Sqrt(Mathf.Max(0f, 2f * braking * distance));
    }

    /// <summary>
    /// Distance from <paramref name="me"/> to the nearest vehicle ahead, and
    /// that vehicle's speed. Considers only cars on the same lane, and on the
    /// next lane when one has been committed to.
    /// </summary>
    internal float LeadDistance(CityTrafficVehicle me, out float leadSpeed)
    {
        leadSpeed = 0f;
        if (me.lane == null)
        {
            // MaxValue is the "no leader" result; Tick checks for it before applying any following
            // limit.
            return float.MaxValue;
        }

        float best = float.MaxValue;
        int mySlot = me.slot;

        for (int i = 0; i < vehicles.Count; i++)
        {
            var other = vehicles[i];
            if (other == null || other == me || other.lane != me.lane)
            {
                continue;
            }

            // Only cars at or beyond this car's distance count; a negative gap means the other car
            // is behind.
            float gap = other.distance - me.distance;
            if (gap < 0f)
            {
                continue;
            }

            // Authoring order breaks the tie when two cars share a parameter.
            if (gap == 0f && other.slot >= mySlot)
            {
                // At equal distance, only the car with the lower slot counts as ahead. Because the
                // relation runs one way, two cars side by side never wait on each other.
                continue;
            }

            if (gap < best)
            {
                best = gap;
                leadSpeed = other.speed;
            }
        }

        TrafficLane pending = me.pendingLane;
        if (pending != null)
        {
            // Cars on the pending lane are measured through the junction: the length left on this
            // lane plus their distance into the next one. Example: lane 40, this car at 35, other
            // car at 3, so the gap is 8.
            float toPending = me.lane.length - me.distance;
            for (int i = 0; i < vehicles.Count; i++)
            {
                var other = vehicles[i];
                if (other == null || other == me || other.lane != pending)
                {
                    continue;
                }

                float gap = toPending + other.distance;
                if (gap < best)
                {
                    best = gap;
                    leadSpeed = other.speed;
                }
            }
        }

        // If no car qualifies the result is MaxValue and leadSpeed stays 0.
        return best;
    }

    /// <summary>Chooses the vehicle's next lane, preferring the straight-most onward edge.</summary>
    internal int PickNextLane(CityTrafficVehicle vehicle)
    {
        TrafficLane lane = vehicle.lane;
        if (lane == null || lane.next == null || lane.next.Length == 0)
        {
            // -1 tells the caller there is no onward lane.
            return -1;
        }

        if (lane.next.Length == 1)
        {
            return lane.next[0];
        }

        Vector3 exit;
        // Only the tangent out-parameter is used; the returned position is discarded.
        lane.Sample(lane.length, out exit);

        // Bias toward carrying straight through the junction.
        int straightest = -1;
        for (int i = 0; i < lane.next.Length; i++)
        {
            TrafficLane candidate = LaneAt(lane.next[i]);
            if (candidate == null)
            {
                continue;
            }

            Vector3 departure;
            candidate.Sample(0f, out departure);
            // Compares this lane's end tangent with each candidate's start tangent. The first
            // candidate, in next-array order, with a dot product above 0.7 is taken as straight,
            // and later candidates are not checked.
            if (Vector3.Dot(exit, departure) > 0.7f)
            {
                straightest = lane.next[i];
                break;
            }
        }

        // The straight edge wins 68% of the time. Otherwise, or when no edge qualified, any listed
        // edge is chosen uniformly, which can still be the straight one.
        if (straightest >= 0 && Random.value < 0.68f)
        {
            return straightest;
        }

        return lane.next[Random.Range(0, lane.next.Length)];
    }

    /// <summary>Whether a vehicle approaching on <paramref name="axis"/> may cross now.</summary>
    internal bool SignalAllows(TrafficJunction junction, int axis, float distanceToStopLine)
    {
        if (!signalsEnabled || junction == null)
        {
            // With signals disabled or no junction the vehicle may cross; an out-of-range or null
            // signal below gives the same free passage.
            return true;
        }

        if (junction.signal < 0 || junction.signal >= signals.Count)
        {
            return true;
        }

        TrafficSignal signal = signals[junction.signal];
        if (signal == null)
        {
            return true;
        }

        int phase = PhaseIndex(signal);
        // Axis is compared only with greenAxisA, so any other axis value is treated as axis B.
        bool onA = axis == signal.greenAxisA;

        switch (phase)
        {
            case 0: return onA;            // axis-A green
            // On amber only cars closer than amberCommitDistance may go. Tick asks only while the
            // stop line is still ahead, so a car past the line is never held.
            case 1: return onA && distanceToStopLine < amberCommitDistance; // axis-A amber, commit if close
            case 3: return !onA;           // axis-B green
            case 4: return !onA && distanceToStopLine < amberCommitDistance; // axis-B amber
            // Phases 2 and 5 are the all-red gaps, and they stop both axes.
            default: return false;         // all red clearance between phases
        }
    }

    /// <summary>
    /// Phase 0..5: 0 axis-A green, 1 axis-A amber, 2 all red, 3 axis-B green,
    /// 4 axis-B amber, 5 all red. Derived from the running clock offset by the
    /// signal.
    /// </summary>
    private int PhaseIndex(TrafficSignal signal)
    {
        // With the defaults 9, 2 and 1 the cycle is 24 s. Then t in [0,9) gives phase 0, [9,11)
        // gives 1, [11,12) gives 2, [12,21) gives 3, [21,23) gives 4 and [23,24) gives 5.
        float cycle = (greenDuration + amberDuration + allRedDuration) * 2f;
        if (cycle <= 0.001f)
        {
            // A near-zero cycle would leave nothing to wrap over, so the signal stays in axis-A
            // green.
            return 0;
        }

        // Repeat also wraps negative sums; for example, clock 5 with offset -8 gives t = 21 under
        // the defaults.
        float t = Mathf.Repeat(clock + signal.offset, cycle);
        float greenAEnd = greenDuration;
        float amberAEnd = greenAEnd + amberDuration;
        float allRedAEnd = amberAEnd + allRedDuration;
        float greenBEnd = allRedAEnd + greenDuration;
        float amberBEnd = greenBEnd + amberDuration;

        if (t < greenAEnd) return 0;
        if (t < amberAEnd) return 1;
        if (t < allRedAEnd) return 2;
        if (t < greenBEnd) return 3;
        if (t < amberBEnd) return 4;
        return 5;
    }

    private void UpdateLenses()
    {
        if (lensBlock == null)
        {
            lensBlock = new MaterialPropertyBlock();
        }

        // Rebuilt whenever the signal count no longer matches, with -1 entries so every signal
        // repaints.
        if (appliedPhase == null || appliedPhase.Length != signals.Count)
        {
            appliedPhase = new int[signals.Count];
            for (int i = 0; i < appliedPhase.Length; i++)
            {
                appliedPhase[i] = -1;
            }
        }

        for (int i = 0; i < signals.Count; i++)
        {
            TrafficSignal signal = signals[i];
            if (signal == null || signal.lenses == null || signal.lenses.Count == 0)
            {
                continue;
            }

            int phase = PhaseIndex(signal);
            // Lens colours are written only when a signal's phase changes, not every frame.
            if (phase == appliedPhase[i])
            {
                continue;
            }

            appliedPhase[i] = phase;

            for (int lensIndex = 0; lensIndex < signal.lenses.Count; lensIndex++)
            {
                TrafficSignalLens lens = signal.lenses[lensIndex];
                if (lens == null || lens.renderer == null)
                {
                    continue;
                }

                bool onA = lens.axis == signal.greenAxisA;
                // Each lens follows its own axis. In phase 0, axis-A lenses are green while the
                // others stay red, and in phases 2 and 5 every lens is red.
                bool isGreen = onA ? phase == 0 : phase == 3;
                bool isAmber = onA ? phase == 1 : phase == 4;

                Color lit = isGreen ? greenLens : isAmber ? amberLens : redLens;

                // One block serves every lens; clearing it first stops earlier values carrying
                // over. The lit colour is scaled by lensEmission for the emission property.
                lensBlock.Clear();
                lensBlock.SetColor(EmissionColorId, lit * lensEmission);
                lens.renderer.SetPropertyBlock(lensBlock);
            }
        }
    }
}
