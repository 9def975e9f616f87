/*
 * Moves one vehicle along its lane each Tick. It takes a target speed from its cruise speed, the
 * car ahead and any red signal before the stop line, eases its speed toward that target, picks the
 * next lane near the exit, advances its distance, and then poses the body and wheels. Graph
 * queries and tuning values come from the network passed in. Initialize must run before Tick, and
 * it disables the vehicle if laneIndex does not resolve. The network reads lane, pendingLane,
 * speed and slot when it computes the gaps for other cars.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One vehicle driving the city's street graph.
///
/// It carries no pathfinding of its own — the network moves it along a
/// <see cref="TrafficLane"/>, applies following and signals, and hands it to
/// the next lane when it reaches the exit.
/// </summary>
public class CityTrafficVehicle : MonoBehaviour
{
    [Tooltip("Index into CityTrafficNetwork.lanes.")]
    public int laneIndex;

    [Tooltip("Metres travelled along the current lane, authored so the scene opens already populated.")]
    public float distance;

    [Tooltip("Free-flow speed in metres per second.")]
    public float cruiseSpeed = 8f;

    [Tooltip("Height the vehicle keeps while driving; the car roots sit slightly below the asphalt.")]
    public float rideHeight = -0.1f;

    internal TrafficLane lane;
    /// <summary>
    /// Next lane picked before reaching the exit; LeadDistance also scans it for cars ahead.
    /// </summary>
    internal TrafficLane pendingLane;
    internal float speed;
    internal int slot;

    private int pendingLaneIndex = -1;
    private Transform[] wheels;
    private float wheelRadius = 0.4f;
    private float turnBlend = 6f;
    /// <summary>
    /// Stays false until Initialize finds a lane; until then Tick does nothing.
    /// </summary>
    private bool ready;

    internal void Initialize(CityTrafficNetwork network)
    {
        lane = network.LaneAt(laneIndex);
        if (lane == null)
        {
            ready = false;
            enabled = false;
            return;
        }

        pendingLane = null;
        pendingLaneIndex = -1;
        turnBlend = network.TurnBlend;

        CacheWheels();

        if (cruiseSpeed <= 0f)
        {
            cruiseSpeed = 8f;
        }

        // Starting at cruise speed keeps the pre-placed cars moving from the first frame.
        speed = cruiseSpeed;

        Vector3 tangent;
        lane.Sample(distance, out tangent);
        if (tangent.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(tangent, Vector3.up);
        }

        // A zero dt snaps the rotation onto the lane and skips wheel spin.
        Apply(0f);
        ready = true;
    }

    /// <summary>
    /// Collects the transforms whose names contain "Wheel" and estimates the
    /// wheel radius from their renderer bounds.
    /// </summary>
    private void CacheWheels()
    {
        var found = new List<Transform>();
        float radius = 0.4f;
        CollectWheels(transform, found, ref radius);
        wheels = found.ToArray();
        wheelRadius = Mathf.Max(0.05f, radius);
    }

    private static void CollectWheels(Transform node, List<Transform> found, ref float radius)
    {
        foreach (Transform child in node)
        {
            // A matching node is collected and not searched further, so wheels nested under it are
            // not added. The radius comes from the last renderer, under any wheel, whose
            // half-height lies between 0.05 and 1.
            if (child.name.Contains("Wheel"))
            {
                found.Add(child);

                foreach (Renderer renderer in child.GetComponentsInChildren<Renderer>(true))
                {
                    float r = renderer.bounds.size.y * 0.5f;
                    if (r > 0.05f && r < 1f)
                    {
                        radius = r;
                    }
                }

                continue;
            }

            CollectWheels(child, found, ref radius);
        }
    }

    /// <summary>
    /// One control step along the lane: following, signals, lane hand-over and
    /// pose update.
    /// </summary>
    internal void Tick(float dt, CityTrafficNetwork network)
    {
        if (!ready || lane == null)
        {
            return;
        }

        float target = cruiseSpeed;

        float leadSpeed;
        float gap = network.LeadDistance(this, out leadSpeed);
        if (gap < float.MaxValue)
        {
            // Example: gap 10.5 with follow gap 6.5 leaves 4 m of free space, which caps the
            // target at 8 m/s when braking is 8. A negative free space caps it at 0.
            float free = gap - network.FollowGap;
            float safe = network.ApproachSpeed(free);

            // Match, never exceed, the car ahead once both are close.
            if (safe < target)
            {
                target = safe;
            }

            // Within 25 m of free space the target is also capped at the leader's speed.
            if (free < 25f && leadSpeed < target)
            {
                target = leadSpeed;
            }
        }

        TrafficJunction junction = network.JunctionAt(lane.endJunction);
        // With lane length 40 and backoff 8 the stop line sits at 32, so a car at 20 is 12 m from
        // it.
        float toStopLine = lane.length - network.StopLineBackoff - distance;
        if (toStopLine > 0f && !network.SignalAllows(junction, lane.axis, toStopLine))
        {
            // Stops stopLineHoldMargin short of the line; example: 12 m away with a 0.5 margin
            // brakes toward 11.5 m.
            float hold = Mathf.Max(0f, toStopLine - network.StopLineHoldMargin);
            float limited = network.ApproachSpeed(hold);
            if (limited < target)
            {
                target = limited;
            }
        }

        // Speeds up at the acceleration rate and slows at the braking rate, so each limit on
        // target is approached at its own rate.
        float rate = target > speed ? network.Acceleration : network.Braking;
        speed = Mathf.MoveTowards(speed, target, rate * dt);

        // Choose the next lane once within the lookahead of the exit, so the
        // cars queued on it count as being ahead.
        if (pendingLane == null && distance > lane.length - network.NextLaneLookahead)
        {
            ResolveNextLane(network);
        }

        float length = lane.length;
        distance += speed * dt;

        if (distance >= length)
        {
            int nextIndex = pendingLane != null ? pendingLaneIndex : network.PickNextLane(this);
            if (nextIndex >= 0)
            {
                TransferTo(network, nextIndex);
            }

            // Overshoot carries onto the new lane; for example, length 40 and distance 41.2 give
            // 1.2. With no next lane, the car wraps to the start of the same lane.
            distance = Mathf.Repeat(distance, length);
        }

        Apply(dt);
    }

    private void ResolveNextLane(CityTrafficNetwork network)
    {
        int index = network.PickNextLane(this);
        if (index < 0)
        {
            return;
        }

        pendingLaneIndex = index;
        pendingLane = network.LaneAt(index);
    }

    private void TransferTo(CityTrafficNetwork network, int index)
    {
        TrafficLane next = network.LaneAt(index);
        if (next == null)
        {
            return;
        }

        lane = next;
        laneIndex = index;
        // Clearing the pending lane lets ResolveNextLane choose again near this lane's exit.
        pendingLaneIndex = -1;
        pendingLane = null;
    }

    private void Apply(float dt)
    {
        Vector3 tangent;
        Vector3 position = lane.Sample(distance, out tangent);
        // The lane's own height is replaced, so every car keeps its fixed ride height.
        position.y = rideHeight;
        transform.position = position;

        if (tangent.sqrMagnitude > 0.0001f)
        {
            Quaternion target = Quaternion.LookRotation(tangent, Vector3.up);
            // The exponential factor makes the turn rate independent of frame rate; with turnBlend
            // 6 at 60 fps each frame covers about 9.5% of the remaining angle.
            transform.rotation = dt <= 0f
                ? target
                : Quaternion.Slerp(transform.rotation, target, 1f - Mathf.Exp(-turnBlend * dt));
        }

        if (wheels == null || wheels.Length == 0 || dt <= 0f)
        {
            return;
        }

        // Rolling spin in degrees per frame: 8 m/s on a 0.4 m wheel is 20 rad/s, about 1146°/s, or
        // about 19° at 60 fps.
        float spin = (speed / wheelRadius) * Mathf.Rad2Deg * dt;
        for (int i = 0; i < wheels.Length; i++)
        {
            if (wheels[i] != null)
            {
                wheels[i].Rotate(spin, 0f, 0f, Space.Self);
            }
        }
    }
}
