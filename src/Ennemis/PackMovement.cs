/*
 * Drives a NavMeshAgent for a pack enemy in two modes. In the ordinary mode, SetDestination,
 * FleeFrom and Stop hand targets straight to the agent, snapped onto the NavMesh where possible.
 * In encirclement mode, MoveToEncirclementPosition only records a target. Update, which the owner
 * must run each frame, pushes that target to the agent at most every 0.1 s, unless the target
 * jumps by more than 1 unit. The isEncircling flag decides which target IsAtDestination,
 * GetDistanceToDestination and HasPath report on, and any SetDestination, Stop or FleeFrom call
 * ends encirclement mode.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Ennemis
{
    /// <summary>
    /// Handles navigation for the Pack enemy using NavMesh
    /// </summary>
    public class PackMovement : IAIMovement
    {
        private NavMeshAgent navMeshAgent;
        private PackAIData data;
        private Transform ownerTransform;
        
        private Vector3 lastDestination;
        /// <summary>
        /// Set by SetDestination and MoveToEncirclementPosition and cleared only by Stop;
        /// ExitEncirclementMode leaves it set.
        /// </summary>
        private bool hasDestination;
        
        // Encirclement state for smooth movement
        private bool isEncircling;
        /// <summary>
        /// currentEncirclementTarget is the snapped point the agent should reach;
        /// lastEncirclementTarget is the one last sent to the agent, so UpdateEncirclementMovement
        /// can measure how far the target has jumped since.
        /// </summary>
        private Vector3 currentEncirclementTarget;
        private Vector3 lastEncirclementTarget;
        private float positionUpdateTimer;
        /// <summary>
        /// In seconds; at 60 fps the agent is re-routed about every sixth frame instead of every
        /// frame.
        /// </summary>
        private const float POSITION_UPDATE_INTERVAL = 0.1f;
        
        public PackMovement(NavMeshAgent agent, Transform owner, PackAIData packData)
        {
            navMeshAgent = agent;
            ownerTransform = owner;
            data = packData;
            hasDestination = false;
            isEncircling = false;
            positionUpdateTimer = 0f;
        }
        
        public void SetDestination(Vector3 position)
        {
            lastDestination = position;
            hasDestination = true;
            // A plain destination always ends encirclement mode, so the arrival and distance
            // queries go back to the agent's own path.
            isEncircling = false;
            
            // The fields above are updated even while the agent is disabled; only the agent calls
            // are skipped.
            if (!navMeshAgent.isActiveAndEnabled)
                return;
            
            // Ensure agent is ready
            navMeshAgent.isStopped = false;
            navMeshAgent.updatePosition = true;
            navMeshAgent.updateRotation = true;
            
            // Sample the position to ensure it's on the NavMesh
            NavMeshHit hit;
            // Looks for the closest NavMesh point within 5 units; a target further off the mesh is
            // passed to the agent unchanged.
            if (NavMesh.SamplePosition(position, out hit, 5f, NavMesh.AllAreas))
            {
                navMeshAgent.SetDestination(hit.position);
            }
            else
            {
                navMeshAgent.SetDestination(position);
            }
        }
        
        public void Stop()
        {
            // Until the next destination is set, GetDistanceToDestination returns float.MaxValue.
            hasDestination = false;
            isEncircling = false;
            
            if (!navMeshAgent.isActiveAndEnabled)
                return;
            
            // Only movement halts here; SetDestination clears isStopped again.
            navMeshAgent.isStopped = true;
            navMeshAgent.updatePosition = true;
            navMeshAgent.updateRotation = true;
        }
        
        public bool IsAtDestination()
        {
            // In encirclement mode, arrival is a straight-line check within 1 unit of the recorded
            // target, whatever the agent's path is.
            if (isEncircling)
            {
                return Vector3.Distance(ownerTransform.position, currentEncirclementTarget) <= 1f;
            }
            
            if (!navMeshAgent.isActiveAndEnabled)
                return false;
            
            // While a path is still being computed, remainingDistance is not reliable, so arrival
            // is reported as false.
            if (navMeshAgent.pathPending)
                return false;
            
            // Arrival needs both: within stopping distance, and either no path left or a velocity
            // of exactly zero, so any residual drift keeps this false.
            return navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance &&
                   (!navMeshAgent.hasPath || navMeshAgent.velocity.sqrMagnitude == 0f);
        }
        
        public Vector3 GetRandomPointOnNavMesh(Vector3 center, float radius)
        {
            // Up to 30 random tries. Each point lies in a sphere of the given radius around
            // center, flattened to center's height, then snapped within the same radius. If every
            // try fails, center itself is returned, even if it is off the mesh.
            for (int i = 0; i < 30; i++)
            {
                Vector3 randomPoint = center + Random.insideUnitSphere * radius;
                randomPoint.y = center.y;
                
                NavMeshHit hit;
                if (NavMesh.SamplePosition(randomPoint, out hit, radius, NavMesh.AllAreas))
                {
                    return hit.position;
                }
            }
            
            return center;
        }
        
        public void SetSpeed(float speed)
        {
            if (navMeshAgent.isActiveAndEnabled)
            {
                navMeshAgent.speed = speed;
            }
        }
        
        /// <summary>
        /// Flee from a threat position and go far away
        /// </summary>
        public void FleeFrom(Vector3 threatPosition, float fleeDistance)
        {
            isEncircling = false;
            
            // If the owner stands exactly on the threat, the normalized zero vector is zero and
            // the flee target is the owner's own position. Example: threat (0,0,0), owner (3,0,4)
            // and fleeDistance 10 give direction (0.6,0,0.8) and target (9,0,12).
            Vector3 directionAwayFromThreat = (ownerTransform.position - threatPosition).normalized;
            Vector3 fleeTarget = ownerTransform.position + directionAwayFromThreat * fleeDistance;
            
            // Sample position to ensure it's on the NavMesh
            NavMeshHit hit;
            // The sampling radius equals fleeDistance, so the snapped point can be up to
            // fleeDistance away from the ideal target.
            if (NavMesh.SamplePosition(fleeTarget, out hit, fleeDistance, NavMesh.AllAreas))
            {
                SetDestination(hit.position);
            }
            else
            {
                // Try alternative directions if primary direction is blocked
                for (int i = 0; i < 8; i++)
                {
                    // Tries 0, 45 … 315 degrees around the vertical axis, so the first try repeats
                    // the primary direction. If none samples, no destination is set and the agent
                    // keeps its previous one.
                    float angle = (i * 45f);
                    Quaternion rotation = Quaternion.Euler(0, angle, 0);
                    Vector3 altDirection = rotation * directionAwayFromThreat;
                    Vector3 altTarget = ownerTransform.position + altDirection * fleeDistance;
                    
                    if (NavMesh.SamplePosition(altTarget, out hit, fleeDistance, NavMesh.AllAreas))
                    {
                        SetDestination(hit.position);
                        return;
                    }
                }
            }
        }
        
        /// <summary>
        /// Move to an encirclement position with smooth interpolation
        /// </summary>
        public void MoveToEncirclementPosition(Vector3 position)
        {
            // Only records the target; the agent is routed to it in Update, not here.
            isEncircling = true;
            currentEncirclementTarget = position;
            hasDestination = true;
            
            // Sample the position to ensure it's on the NavMesh
            NavMeshHit hit;
            // A point with no NavMesh within 3 units stays as given and is still the reference for
            // arrival and distance.
            if (NavMesh.SamplePosition(position, out hit, 3f, NavMesh.AllAreas))
            {
                currentEncirclementTarget = hit.position;
            }
        }
        
        /// <summary>
        /// Called every frame to update encirclement movement smoothly
        /// </summary>
        public void Update()
        {
            // Nothing else sends the encirclement target to the agent, so encirclement movement
            // happens only while this is called.
            if (isEncircling && navMeshAgent.isActiveAndEnabled)
            {
                UpdateEncirclementMovement();
            }
        }
        
        /// <summary>
        /// Update encirclement movement with smoothing
        /// </summary>
        private void UpdateEncirclementMovement()
        {
            positionUpdateTimer += Time.deltaTime;
            
            // Check if target has moved significantly
            float distanceToNewTarget = Vector3.Distance(lastEncirclementTarget, currentEncirclementTarget);
            
            // Only update destination at intervals to reduce jitter
            if (positionUpdateTimer >= POSITION_UPDATE_INTERVAL || distanceToNewTarget > 1f)
            {
                positionUpdateTimer = 0f;
                lastEncirclementTarget = currentEncirclementTarget;
                
                NavMeshHit hit;
                // A target off the mesh is not sent but still counts as handled, so it is retried
                // only after the next interval or jump.
                if (NavMesh.SamplePosition(currentEncirclementTarget, out hit, 3f, NavMesh.AllAreas))
                {
                    navMeshAgent.isStopped = false;
                    navMeshAgent.SetDestination(hit.position);
                }
            }
            
            // Ensure agent keeps moving
            navMeshAgent.isStopped = false;
        }
        
        /// <summary>
        /// Smoothly rotate to face a target on the horizontal plane
        /// </summary>
        public void SmoothLookAt(Vector3 targetPosition, float rotationSpeed = 5f)
        {
            Vector3 lookDirection = targetPosition - ownerTransform.position;
            lookDirection.y = 0;
            
            // Directions shorter than 0.1 units are ignored to avoid spinning on a near-zero
            // vector. The Slerp factor depends on frame time: at 60 fps and speed 5, each frame
            // covers about 8% of the remaining angle, so the turn eases out rather than running at
            // a fixed rate.
            if (lookDirection.magnitude > 0.1f)
            {
                Quaternion targetRotation = Quaternion.LookRotation(lookDirection);
                ownerTransform.rotation = Quaternion.Slerp(
                    ownerTransform.rotation,
                    targetRotation,
                    Time.deltaTime * rotationSpeed
                );
            }
        }
        
        public float GetDistanceToDestination()
        {
            // The encirclement distance is straight-line, the normal distance is the agent's
            // remaining path; float.MaxValue means no destination or a disabled agent.
            if (isEncircling)
            {
                return Vector3.Distance(ownerTransform.position, currentEncirclementTarget);
            }
            
            if (navMeshAgent.isActiveAndEnabled && hasDestination)
            {
                return navMeshAgent.remainingDistance;
            }
            return float.MaxValue;
        }
        
        public bool HasPath()
        {
            if (isEncircling)
            {
                // In encirclement mode this only says a target was recorded, not that the agent
                // has computed a path.
                return hasDestination;
            }
            return navMeshAgent.isActiveAndEnabled && navMeshAgent.hasPath;
        }
        
        public bool IsEncircling()
        {
            return isEncircling;
        }
        
        public void ExitEncirclementMode()
        {
            // Neither stops the agent nor clears hasDestination; the agent keeps heading for the
            // last encirclement point it was sent until a new destination is given.
            isEncircling = false;
            positionUpdateTimer = 0f;
            
            // Restore normal NavMesh control
            if (navMeshAgent.isActiveAndEnabled)
            {
                navMeshAgent.updatePosition = true;
                navMeshAgent.updateRotation = true;
            }
        }
    }
}
