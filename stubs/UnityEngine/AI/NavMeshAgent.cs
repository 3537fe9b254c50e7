// Stand-in for the Unity engine's NavMeshAgent: each frame it moves its transform straight towards the destination
// at its speed, facing the way it goes, and stops within stoppingDistance (or at the destination) keeping its path, so
// hasPath with remainingDistance <= stoppingDistance and zero velocity reads as arrived; ResetPath, Warp and
// disabling the agent clear the path.
using System;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, stoppingDistance, radius = 0.5f;
        public int avoidancePriority = 50;
        public bool isStopped, updateRotation = true;
        [NonSerialized] Vector3 target;
        [field: NonSerialized] public bool hasPath { get; private set; }

        public bool pathPending { get { return false; } }
        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        public bool isOnOffMeshLink { get { return false; } }
        public Vector3 destination { get { return hasPath ? target : transform.position; } set { SetDestination(value); } }
        public float remainingDistance { get { return hasPath ? Vector3.Distance(transform.position, target) : 0f; } }
        public Vector3 desiredVelocity { get { return Moving ? (target - transform.position).normalized * speed : Vector3.zero; } }
        public Vector3 velocity { get { return desiredVelocity; } }
        bool Moving { get { return hasPath && !isStopped && isOnNavMesh && remainingDistance > stoppingDistance; } }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            this.target = target;
            return hasPath = true;
        }

        public void ResetPath() { hasPath = false; }
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; hasPath = false; return true; }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            if (!isOnNavMesh) return false;
            path.corners = new[] { transform.position, targetPosition };
            return true;
        }

        public bool SetPath(NavMeshPath path) { return path.corners.Length > 0 && SetDestination(path.corners[path.corners.Length - 1]); }

        void OnDisable() { hasPath = false; }

        void Update()
        {
            if (!Moving) return;
            Vector3 to = target - transform.position;
            float distance = to.magnitude, step = speed * Time.deltaTime;
            if (updateRotation && (to.x != 0f || to.z != 0f)) transform.rotation = Quaternion.LookRotation(new Vector3(to.x, 0f, to.z));
            transform.position = step < distance ? transform.position + to / distance * step : target;
        }
    }
}
