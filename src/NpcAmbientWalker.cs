using System;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// A restaurant NPC that wanders the dining room.
///
/// It picks a destination from <see cref="RestaurantAmbience"/>, walks there over the
/// NavMesh, lingers, and moves on. The agent rotates to face its direction of travel.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(NavMeshAgent))]
public sealed class NpcAmbientWalker : MonoBehaviour {

    [SerializeField] private float turnDegreesPerSecond = 420f;
    [Tooltip("How close to the dot counts as standing on it, on top of the agent's own stopping distance.")]
    [SerializeField] private float arrivalTolerance = 0.12f;
    [SerializeField] private float pauseMinSeconds = 1.6f;
    [SerializeField] private float pauseMaxSeconds = 4.5f;
    [SerializeField] private NpcVisualRig visualRig;

    private RestaurantAmbience owner;
    private NavMeshAgent agent;
    private Phase phase;
    private Vector3 target;
    private Vector3 progressPosition;
    private float lastProgress, resumeAt, nextRetry;
    private bool warnedOffNavMesh;

    private enum Phase { Pausing, Walking }

    public bool IsNavigating => agent != null && agent.enabled && agent.isOnNavMesh;

    private void Awake() {
        EnsureAgent();
    }

    private void EnsureAgent() {
        // An NPC prefab built before this component existed still gets an agent.
        if (agent == null) {
            agent = GetComponent<NavMeshAgent>();
        }

        if (agent == null) {
            agent = gameObject.AddComponent<NavMeshAgent>();
        }

        agent.angularSpeed = turnDegreesPerSecond;
        agent.updatePosition = true;
        agent.updateRotation = true;
        agent.autoBraking = true;
    }

    public void Initialize(RestaurantAmbience ambience, NpcLook look, Vector3 spawnPosition) {
        owner = ambience;
        phase = Phase.Pausing;
        // The first pause is random, at least 0.35 s, so walkers spawned together do not all set
        // off at once.
        resumeAt = Time.time + UnityEngine.Random.Range(0.35f, Mathf.Max(0.35f, pauseMaxSeconds));
        target = spawnPosition;
        lastProgress = Time.time;
        progressPosition = spawnPosition;
        EnsureAgent();
        if (visualRig == null) {
            visualRig = GetComponent<NpcVisualRig>();
        }
        if (visualRig != null) {
            visualRig.ApplyLook(look);
        }

        // Falls back to 1.5 m/s when no ambience owner is supplied.
        agent.speed = owner != null ? owner.WalkSpeed : 1.5f;
        transform.position = spawnPosition;
        PlaceOnNavMesh(spawnPosition);
    }

    private void PlaceOnNavMesh(Vector3 position) {
        if (agent == null || !agent.enabled) {
            return;
        }

        if (agent.Warp(position)) {
            return;
        }

        // A dot can sit just off the mesh; warp back on rather than drag.
        if (NavMesh.SamplePosition(position, out NavMeshHit hit, 6f, NavMesh.AllAreas) && agent.Warp(hit.position)) {
            return;
        }

        if (!warnedOffNavMesh) {
            warnedOffNavMesh = true;
            Debug.LogWarning("NpcAmbientWalker could not be placed on a NavMesh. Check the restaurant floor bake and the dining dots.", this);
        }
    }

    private void Update() {
        // Walkers without an owner stay idle, as do all walkers while the game is paused.
        if (owner == null || Time.deltaTime <= 0f) {
            return;
        }

        if (phase == Phase.Pausing) {
            if (Time.time >= resumeAt) {
                PickDestination();
            }
            return;
        }

        // No progress for this long means the agent is stuck against something; give up on the dot.
        if (Time.time - lastProgress > owner.NavigationTimeout) {
            Repause();
            return;
        }

        if (!MoveTowardsTarget()) {
            return;
        }

        phase = Phase.Pausing;
        // Max keeps the range valid if the inspector sets the maximum below the minimum.
        resumeAt = Time.time + UnityEngine.Random.Range(pauseMinSeconds, Mathf.Max(pauseMinSeconds, pauseMaxSeconds));
    }

    private void PickDestination() {
        if (!owner.TryGetAmbientDestination(transform.position, out Vector3 destination)) {
            // With no destination available, the walker waits 1 to 2.5 s and asks again.
            Repause();
            return;
        }

        target = destination;
        lastProgress = Time.time;
        progressPosition = transform.position;
        // The owner may have changed the walk speed since the agent was configured.
        agent.speed = owner.WalkSpeed;
        SetDestination(target);
        phase = Phase.Walking;
    }

    private void Repause() {
        phase = Phase.Pausing;
        resumeAt = Time.time + UnityEngine.Random.Range(1f, 2.5f);
        HoldPosition();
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
        // (squared 0.04).
        if (!agent.pathPending && agent.pathStatus == NavMeshPathStatus.PathComplete && FlatDistance(target) <= reach
            && agent.velocity.sqrMagnitude < 0.04f) {
            return true;
        }

        // Repaths at most once a second, and only when no complete path exists.
        if (!agent.pathPending && Time.time >= nextRetry && (!agent.hasPath || agent.pathStatus != NavMeshPathStatus.PathComplete)) {
            nextRetry = Time.time + 1f;
            SetDestination(target);
        }

        return false;
    }

    /// <summary>
    /// Sends the agent towards a dot along a NavMesh path, which routes around obstacles.
    /// </summary>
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

        // Stopping the agent after clearing its path keeps it from drifting while it pauses.
        agent.isStopped = true;
    }

    private float FlatDistance(Vector3 destination) {
        Vector3 delta = destination - transform.position;
        delta.y = 0f;
        return delta.magnitude;
    }
}
