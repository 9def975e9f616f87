using System;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Drives a single customer agent over a NavMesh.
///
/// The agent owns its own lifetime: it walks to its queue slot, holds there until it
/// either orders or gives up, then walks out and asks <see cref="NpcCustomerFlow"/> to
/// remove it. Movement is NavMesh-based, so seats never need to know about corridors.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(NavMeshAgent))]
public sealed class NpcAgent : MonoBehaviour {

    [Tooltip("Kept in sync with the NavMeshAgent speed.")]
    [SerializeField] private float moveSpeed = 2.6f;
    [SerializeField] private float turnDegreesPerSecond = 540f;
    [Tooltip("How close to the destination counts as standing on it, on top of the agent's own stopping distance.")]
    [SerializeField] private float arrivalTolerance = 0.12f;
    [SerializeField] private NpcVisualRig visualRig;

    private NpcCustomerFlow flow;
    private CustomerArchetype customer;
    private NavMeshAgent agent;
    private Vector3 target;
    private Phase phase;
    private Guid orderId;
    private bool warnedOffNavMesh;
    private float phaseStarted, nextRetry, lastProgress;
    private Vector3 progressPosition;

    private enum Phase { WalkingToQueue, WaitingInQueue, Ordered, Reacting, Leaving }

    /// <summary>
    /// Once ordered or reacting, the agent keeps its queue spot and ignores slot reassignment.
    /// </summary>
    public bool HoldsSlot => phase == Phase.Ordered || phase == Phase.Reacting;
    public bool ReadyToOrder => phase == Phase.WaitingInQueue && !HasOrdered;
    public CustomerArchetype Customer => customer;
    public bool HasOrdered => orderId != Guid.Empty;
    public NavMeshAgent Agent => agent;
    public Vector3 Target => target;
    public bool IsNavigating => agent != null && agent.enabled && agent.isOnNavMesh;

    private void OnDestroy() {
        if (flow != null) {
            // Destruction from outside still frees any pending reservation and queue spot held in
            // the flow.
            flow.ReleasePending(this);
            flow.LeaveQueue(this);
        }
    }

    private void Awake() {
        EnsureAgent();
    }

    private void EnsureAgent() {
        if (agent == null) {
            agent = GetComponent<NavMeshAgent>();
        }

        // The agent can be absent on blockouts built before this component existed.
        if (agent == null) {
            agent = gameObject.AddComponent<NavMeshAgent>();
        }

        // Speed and turn rate are copied onto the agent here, so inspector edits take effect only
        // when this runs again.
        agent.speed = moveSpeed;
        agent.angularSpeed = turnDegreesPerSecond;
        agent.updatePosition = true;
        agent.updateRotation = true;
        agent.autoBraking = true;
    }

    public void Initialize(NpcCustomerFlow owner, CustomerArchetype archetype, NpcLook look, Vector3 spawnPosition, Vector3 slotPosition) {
        flow = owner;
        customer = archetype;
        orderId = Guid.Empty;
        phase = Phase.WalkingToQueue;
        // Stall timing starts fresh at spawn so the navigation timeout counts from this moment.
        lastProgress = Time.time;
        progressPosition = spawnPosition;
        EnsureAgent();
        if (visualRig == null) {
            visualRig = GetComponent<NpcVisualRig>();
        }
        if (visualRig != null) {
            visualRig.ApplyLook(look);
        }

        transform.position = spawnPosition;
        target = slotPosition;
        // Placement on the mesh must come before SetDestination, which does nothing while the
        // agent is off the mesh.
        PlaceOnNavMesh(spawnPosition);
        FaceTowards(slotPosition, 0f);
        SetDestination(slotPosition);
    }

    private void PlaceOnNavMesh(Vector3 position) {
        if (agent == null || !agent.enabled) {
            return;
        }

        if (agent.Warp(position)) {
            return;
        }

        // A spawn point can sit just off the mesh; warp a short distance back onto it.
        if (NavMesh.SamplePosition(position, out NavMeshHit hit, 6f, NavMesh.AllAreas) && agent.Warp(hit.position)) {
            return;
        }

        if (!warnedOffNavMesh) {
            warnedOffNavMesh = true;
            Debug.LogWarning("NpcAgent could not be placed on a NavMesh. Check the restaurant floor bake and spawn anchor.", this);
        }
    }

    /// <summary>
    /// Points this agent at a new queue slot. It keeps walking from wherever it is,
    /// so a line shuffling forward never looks like customers teleporting.
    /// </summary>
    public void SetSlot(Vector3 worldPosition) {
        // Slot changes under about 3 cm (squared distance 0.001) are ignored to avoid repathing
        // every frame as the line shuffles.
        if (HoldsSlot || phase == Phase.Leaving || (target - worldPosition).sqrMagnitude < 0.001f) {
            return;
        }

        target = worldPosition;
        phase = Phase.WalkingToQueue;
        lastProgress = Time.time;
        SetDestination(target);
    }

    /// <summary>The counter reported how the customer's dish went.</summary>
    internal void ResolveOrder(Guid id, bool liked) {
        // Stale or unrelated order ids are ignored, so only the matching pending order triggers a
        // reaction.
        if (phase != Phase.Ordered || id != orderId) {
            return;
        }

        phase = Phase.Reacting;
        phaseStarted = Time.time;
        HoldPosition();
        if (visualRig != null) {
            visualRig.SetMood(liked ? NpcMood.Happy : NpcMood.Angry);
        }
    }

    internal void OrderPlaced(Guid id) {
        orderId = id;
        phase = Phase.Ordered;
        HoldPosition();
    }

    internal void BeginLeaving() {
        if (phase == Phase.Leaving) {
            return;
        }

        // A customer leaving without an order frees its pending arrival so another customer can be
        // admitted.
        if (orderId == Guid.Empty && flow != null) {
            flow.ReleasePending(this);
        }

        phase = Phase.Leaving;
        phaseStarted = lastProgress = Time.time;
        if (flow != null) {
            flow.LeaveQueue(this);
        }

        // Without a flow the agent has nowhere to go and targets its current position.
        target = flow != null ? flow.ExitPoint : transform.position;
        SetDestination(target);
    }

    private void Update() {
        // Paused time and orphaned agents are frozen.
        if (Time.deltaTime <= 0f || flow == null) {
            return;
        }

        switch (phase) {
            case Phase.Ordered:
                // A delivery normally resolves the order before the next frame; this is a safety net.
                if (flow == null || !flow.OrderStillWaiting(orderId)) {
                    BeginLeaving();
                    return;
                }

                UpdateMoodFromOrder();
                return;
            case Phase.Reacting:
                if (Time.time - phaseStarted >= flow.ReactionSeconds) {
                    BeginLeaving();
                }
                return;
            case Phase.Leaving:
                // Despawns once the exit is reached and the departure delay has passed, or
                // unconditionally after the navigation timeout, so a blocked exit cannot keep the
                // agent alive.
                if ((MoveTowardsTarget() && Time.time - phaseStarted >= flow.DepartureSeconds)
                    || Time.time - phaseStarted >= flow.NavigationTimeout) {
                    flow.Despawn(this);
                }
                return;
            default:
                if (flow.IsClosing) {
                    BeginLeaving();
                    return;
                }

                // A slot the agent can no longer reach must not pin it in the world forever.
                if (phase == Phase.WalkingToQueue && Time.time - lastProgress > flow.NavigationTimeout) {
                    BeginLeaving();
                    return;
                }

                if (MoveTowardsTarget() && phase == Phase.WalkingToQueue) {
                    phase = Phase.WaitingInQueue;
                    if (flow != null) {
                        flow.NotifyReachedQueue(this);
                    }
                }

                if (phase == Phase.WaitingInQueue) {
                    // Repeated each frame while waiting so the flow can hand out an order whenever
                    // it becomes ready.
                    flow.NotifyReachedQueue(this);
                }
                return;
        }
    }

    /// <returns>True once the agent has actually reached its destination.</returns>
    private bool MoveTowardsTarget() {
        // Movement over 10 cm (squared 0.01) counts as progress and resets the stall clock.
        if ((transform.position - progressPosition).sqrMagnitude > 0.01f) {
            progressPosition = transform.position;
            lastProgress = Time.time;
        }

        if (!IsNavigating) {
            return false;
        }

        float reach = Mathf.Max(agent.stoppingDistance, arrivalTolerance);
        // Arrival needs a complete path, flat distance within reach, and speed under 0.2 m/s
        // (squared 0.04), so an agent still braking past the spot does not count.
        if (!agent.pathPending && agent.pathStatus == NavMeshPathStatus.PathComplete && FlatDistance(target) <= reach
            && agent.velocity.sqrMagnitude < 0.04f) {
            return true;
        }

        // A path can slip off the prepared surface if the floor is edited mid-wait; re-ask rarely, never per frame.
        if (!agent.pathPending && Time.time >= nextRetry && (!agent.hasPath || agent.pathStatus != NavMeshPathStatus.PathComplete)) {
            nextRetry = Time.time + 1f;
            SetDestination(target);
        }

        return false;
    }

    private void SetDestination(Vector3 worldPosition) {
        if (!IsNavigating) {
            return;
        }

        agent.isStopped = false;
        agent.SetDestination(worldPosition);
    }

    private void HoldPosition() {
        if (!IsNavigating) {
            return;
        }

        if (agent.hasPath) {
            agent.ResetPath();
        }

        agent.isStopped = true;
    }

    private void UpdateMoodFromOrder() {
        if (visualRig == null || DeliveryManager.Instance == null) {
            return;
        }

        if (DeliveryManager.Instance.TryGetOrderTiming(orderId, out float requestTime, out float patience) && patience > 0f) {
            // Fraction of patience left, clamped to 0..1; with 20 s patience and 5 s elapsed it
            // gives 0.75.
            float remaining = Mathf.Clamp01(1f - (Time.time - requestTime) / patience);
            visualRig.SetMoodFromPatience(remaining);
        }
    }

    private float FlatDistance(Vector3 destination) {
        Vector3 delta = destination - transform.position;
        delta.y = 0f;
        return delta.magnitude;
    }

    private void FaceTowards(Vector3 destination, float maxDegrees) {
        Vector3 delta = destination - transform.position;
        delta.y = 0f;
        if (delta.sqrMagnitude <= 0.0001f) {
            return;
        }

        // A maxDegrees of 0 leaves rotation unchanged.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(delta, Vector3.up), maxDegrees);
    }
}
