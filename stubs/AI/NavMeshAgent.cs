// Plain stand-in for Unity's NavMeshAgent (UnityEngine AI module): its settings, and a walk straight to the destination (through an off-mesh link when it lies on another baked face) that NavMeshAgentDriver steps each frame.
using System;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool autoTraverseOffMeshLink { get; set; } = true;
        public bool isStopped { get; set; }

        [NonSerialized] internal Vector3 target;
        [NonSerialized] internal bool pathSet;
        [NonSerialized] internal Vector3 currentVelocity;
        [NonSerialized] internal bool onLink;
        [NonSerialized] internal OffMeshLinkData linkData;

        public Vector3 velocity => currentVelocity;
        public bool hasPath => pathSet;
        public bool pathPending => false;
        public bool isOnOffMeshLink => onLink && isActiveAndEnabled;
        public OffMeshLinkData currentOffMeshLinkData => onLink ? linkData : default;

        // The world is flat: the path is the straight line on the agent's own level, so only the horizontal distance counts.
        public float remainingDistance => pathSet ? NavMeshAgentDriver.Flat(target - transform.position).magnitude : 0f;

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            this.target = target;
            pathSet = true;
            return true;
        }

        public void CompleteOffMeshLink() => onLink = false;
    }
}
