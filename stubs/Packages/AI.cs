// Stand-in for Unity's UnityEngine.AI (NavMesh, NavMeshAgent) and the AI Navigation package (Unity.AI.Navigation.NavMeshSurface).
// The NavMesh is flat and everywhere: sampling returns the given point, every path is the straight segment
// from start to end and complete, and an agent walks straight toward its destination at its speed each frame.
using System;
using UnityEngine;
using UnityEngine.AI;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathInvalid = 2 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentClimb { get; set; }
        public float minRegionArea { get; set; }
        public float voxelSize { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    /// <summary>Walks straight to its destination, moved by the engine once a frame after Update (StandInUpdate).</summary>
    public sealed class NavMeshAgent : Behaviour
    {
        // The path is runtime state: an instantiated copy starts without one.
        [NonSerialized] Vector3 destination;
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool autoBraking { get; set; } = true;
        public bool isStopped { get; set; }
        [field: NonSerialized] public bool hasPath { get; private set; }
        public bool pathPending => false;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;
        [field: NonSerialized] public Vector3 velocity { get; private set; }
        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            destination = target;
            hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            hasPath = false;
            velocity = Vector3.zero;
        }

        internal override void StandInUpdate()
        {
            float dt = Time.deltaTime;
            Vector3 from = transform.position;
            if (!hasPath || isStopped || !updatePosition || dt <= 0f || Vector3.Distance(from, destination) <= stoppingDistance)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 to = Vector3.MoveTowards(from, destination, speed * dt);
            transform.position = to;
            // Within stopping distance the agent has arrived and stands still.
            velocity = Vector3.Distance(to, destination) <= stoppingDistance ? Vector3.zero : (to - from) / dt;
            Vector3 heading = new Vector3(to.x - from.x, 0f, to.z - from.z);
            if (updateRotation && heading.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(heading), angularSpeed * dt);
        }
    }
}

namespace Unity.AI.Navigation
{
    /// <summary>Building does nothing: the stand-in NavMesh is flat and needs no bake.</summary>
    public class NavMeshSurface : MonoBehaviour
    {
        public float minRegionArea { get; set; } = 2f;

        public NavMeshBuildSettings GetBuildSettings() => new NavMeshBuildSettings
        {
            agentTypeID = 0, agentRadius = 0.5f, agentHeight = 2f, agentClimb = 0.75f,
            minRegionArea = minRegionArea, voxelSize = 0.5f / 3f
        };

        public void BuildNavMesh() { }
    }
}
