using UnityEngine;

namespace Ennemis
{
    /// <summary>
    /// Implementation of direct assault movement - runs straight towards target with NavMeshLink jumps
    /// </summary>
    public class DirectAssaultMovement : IAIMovement
    {
        private UnityEngine.AI.NavMeshAgent navMeshAgent;
        private InfectedCadaverData data;
        private Transform ownerTransform;
        private Rigidbody ownerRigidbody;
        
        private bool isJumping;
        private bool isTraversingOffMeshLink;
        private Vector3 lastDestination;
        private bool hasDestination;

        public DirectAssaultMovement(UnityEngine.AI.NavMeshAgent agent, Transform owner, InfectedCadaverData enemyData)
        {
            navMeshAgent = agent;
            ownerTransform = owner;
            data = enemyData;
            ownerRigidbody = owner.GetComponent<Rigidbody>();
            
            isJumping = false;
            isTraversingOffMeshLink = false;
            hasDestination = false;
            
            // Configure NavMeshAgent for off-mesh link handling
            if (data.canJump)
            {
                // We need to handle off-mesh links manually for custom jump mechanics
                navMeshAgent.autoTraverseOffMeshLink = false;
            }
        }

        public void SetDestination(Vector3 position)
        {
            lastDestination = position;
            hasDestination = true;
            
            // During a jump only the destination is stored. It is re-applied after landing.
            if (navMeshAgent.isActiveAndEnabled && !isTraversingOffMeshLink)
            {
                navMeshAgent.isStopped = false;
                navMeshAgent.SetDestination(position);
            }
        }

        public void Stop()
        {
            hasDestination = false;
            if (navMeshAgent.isActiveAndEnabled)
            {
                navMeshAgent.isStopped = true;
            }
        }

        public bool IsAtDestination()
        {
            // Check if agent is close to destination
            if (!navMeshAgent.pathPending && navMeshAgent.isActiveAndEnabled)
            {
                if (navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance)
                {
                    // Also check if agent has actually stopped
                    if (!navMeshAgent.hasPath || navMeshAgent.velocity.sqrMagnitude == 0f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public Vector3 GetRandomPointOnNavMesh(Vector3 center, float radius)
        {
            // After 30 misses this returns center, which may not lie on the NavMesh.
            const int maxAttempts = 30;
            
            for (int i = 0; i < maxAttempts; i++)
            {
                Vector3 randomDirection = Random.insideUnitSphere * radius;
                Vector3 randomPoint = center + randomDirection;
                
                UnityEngine.AI.NavMeshHit hit;
                // The search radius equals the spread radius, so a hit can lie up to twice the
                // radius from center.
                if (UnityEngine.AI.NavMesh.SamplePosition(randomPoint, out hit, radius, UnityEngine.AI.NavMesh.AllAreas))
                {
                    return hit.position;
                }
            }
            
            // If no valid point found, return center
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
        /// Update method to check for off-mesh link traversal.
        /// This should be called from Update() in the AI
        /// </summary>
        public void Update()
        {
            if (!data.canJump || !navMeshAgent.isActiveAndEnabled)
                return;

            // Check if agent is on an off-mesh link and not already handling it
            if (navMeshAgent.isOnOffMeshLink && !isTraversingOffMeshLink)
            {
                HandleOffMeshLink();
            }
        }
        
        /// <summary>
        /// Handle off-mesh link traversal with jump physics
        /// </summary>
        private void HandleOffMeshLink()
        {
            if (isTraversingOffMeshLink || isJumping)
                return;
                
            var linkData = navMeshAgent.currentOffMeshLinkData;
            
            // Start the traversal coroutine
            MonoBehaviourHelper helper = ownerTransform.GetComponent<MonoBehaviourHelper>();
            if (helper == null)
            {
                helper = ownerTransform.gameObject.AddComponent<MonoBehaviourHelper>();
            }
            
            // StartCoroutine runs the coroutine up to its first yield right away.
            // isTraversingOffMeshLink is therefore already true when this returns, so the next
            // Update does not start a second jump.
            helper.StartCoroutine(TraverseOffMeshLink(linkData));
        }
        
        /// <summary>
        /// Coroutine to handle physics-based jump from the current position to the link end
        /// </summary>
        private System.Collections.IEnumerator TraverseOffMeshLink(UnityEngine.AI.OffMeshLinkData linkData)
        {
            isTraversingOffMeshLink = true;
            isJumping = true;
            
            Vector3 startPos = ownerTransform.position;
            Vector3 endPos = linkData.endPos;
            
            // Calculate jump trajectory
            Vector3 direction = (endPos - startPos).normalized;
            float distance = Vector3.Distance(startPos, endPos);
            float heightDiff = endPos.y - startPos.y;
            
            // Calculate rotation to face destination
            Vector3 horizontalDirection = new Vector3(direction.x, 0, direction.z);
            Quaternion targetRotation = ownerTransform.rotation;
            if (horizontalDirection.magnitude > 0.01f)
            {
                targetRotation = Quaternion.LookRotation(horizontalDirection);
            }
            
            // Disable NavMeshAgent positioning during jump
            navMeshAgent.updatePosition = false;
            navMeshAgent.updateRotation = false;
            
            // If we have a rigidbody, use it for physics-based jump
            if (ownerRigidbody != null)
            {
                // Make rigidbody non-kinematic temporarily
                ownerRigidbody.isKinematic = false;
                
                // Calculate jump velocity using a gravity parabola
                Vector3 jumpVelocity = CalculateJumpVelocity(
                    ownerTransform.position, 
                    endPos, 
                    data.jumpForce
                );
                
                // Apply jump
                ownerRigidbody.linearVelocity = jumpVelocity;
            }
            else
            {
                // Fallback: manual arc movement with slow turning
                float duration = distance / data.offMeshLinkSpeed;
                float elapsed = 0f;
                
                while (elapsed < duration)
                {
                    elapsed += Time.deltaTime;
                    // Clamped so the last frame ends on the link's end, not below it.
                    float t = Mathf.Min(1f, elapsed / duration);
                    
                    // Smoothly rotate towards destination during jump
                    ownerTransform.rotation = Quaternion.Slerp(
                        ownerTransform.rotation, 
                        targetRotation, 
                        Time.deltaTime * 8f
                    );
                    
                    // Parabolic arc
                    float arcHeight = Mathf.Sin(t * Mathf.PI) * Mathf.Max(2f, Mathf.Abs(heightDiff) + 1f);
                    Vector3 currentPos = Vector3.Lerp(startPos, endPos, t);
                    currentPos.y += arcHeight;
                    
                    ownerTransform.position = currentPos;
                    
                    yield return null;
                }
            }
            
            // Wait a bit for landing, checking if we're grounded
            float timeout = 5f;
            float timer = 0f;
            bool hasLanded = false;
            
            // Without a Rigidbody the arc above has already set the body down, so touching ground
            // is enough; without ground the loop runs the full 5 s.
            while (timer < timeout && !hasLanded)
            {
                timer += Time.deltaTime;
                
                // Continue rotating during landing
                ownerTransform.rotation = Quaternion.Slerp(
                    ownerTransform.rotation, 
                    targetRotation, 
                    Time.deltaTime * 8f
                );
                
                // Check if we're grounded (raycast down)
                Vector3 checkPos = ownerTransform.position + Vector3.up * 0.1f;
                // The ray starts 0.1 above the pivot and reaches 0.3 below it.
                if (Physics.Raycast(checkPos, Vector3.down, 0.4f))
                {
                    // Check if rigidbody has stabilized (low downward velocity)
                    if (ownerRigidbody == null || ownerRigidbody.linearVelocity.y <= 0.1f)
                    {
                        hasLanded = true;
                        break;
                    }
                }
                
                // This check only applies after 0.3 s.
                if (ownerRigidbody != null && timer > 0.3f)
                {
                    // Also consider landed if velocity is very low
                    if (ownerRigidbody.linearVelocity.magnitude < 0.3f)
                    {
                        hasLanded = true;
                        break;
                    }
                }
                
                yield return null;
            }
            
            // Reset rigidbody
            if (ownerRigidbody != null)
            {
                // Dampen horizontal velocity to stop overshooting
                Vector3 currentVelocity = ownerRigidbody.linearVelocity;
                Vector3 dampedVelocity = new Vector3(
                    currentVelocity.x, 
                    0f, // Stop vertical movement
                    currentVelocity.z
                );
                ownerRigidbody.linearVelocity = dampedVelocity * 0.5f; // Additional horizontal damping
                ownerRigidbody.angularVelocity = Vector3.zero;
                // The body is left kinematic afterwards, whatever it was before the jump.
                ownerRigidbody.isKinematic = true;
            }
            
            // Re-enable NavMeshAgent
            navMeshAgent.updatePosition = true;
            navMeshAgent.updateRotation = true;
            // Completing the link clears isOnOffMeshLink, so Update does not restart the same
            // jump.
            navMeshAgent.CompleteOffMeshLink();
            
            isTraversingOffMeshLink = false;
            isJumping = false;
            
            // Resume movement to destination
            if (hasDestination && navMeshAgent.isActiveAndEnabled)
            {
                navMeshAgent.isStopped = false;
                navMeshAgent.SetDestination(lastDestination);
            }
        }
        
        /// <summary>
        /// Calculate the initial velocity needed to reach a target with a given jump force
        /// </summary>
        private Vector3 CalculateJumpVelocity(Vector3 start, Vector3 end, float jumpForce)
        {
            // Direction and distance calculations
            Vector3 toTarget = end - start;
            Vector3 toTargetXZ = new Vector3(toTarget.x, 0, toTarget.z);
            float verticalDistance = toTarget.y;
            
            // Get gravity
            float gravity = Mathf.Abs(Physics.gravity.y);
            
            // Time up: jump force over gravity
            float timeUp = jumpForce / gravity;
            
            // Maximum height: h_max = v_initial^2 / (2 * g)
            float maxHeight = (jumpForce * jumpForce) / (2f * gravity);
            
            if (verticalDistance > 0)
            {
                // Landing above start (uphill jump)
                timeUp = Mathf.Sqrt(2 * (maxHeight + verticalDistance) / gravity);
            }
            
            // Time down from the apex to the landing height
            float timeDown = Mathf.Sqrt(2 * Mathf.Max(0.1f, maxHeight - verticalDistance) / gravity);
            // On level ground (0 rise), 1.02 + 1.02 gives a total of about 2.04 s. With a 2-unit
            // rise, 1.20 + 0.80 gives about 2.0 s.
            float totalTime = timeUp + timeDown;
            
            // Clamp total time to reasonable values
            totalTime = Mathf.Clamp(totalTime, 0.5f, 3f);
            
            // Calculate velocities
            Vector3 horizontalVelocity = toTargetXZ / totalTime;
            
            // Vertical velocity needed to reach the target height in the total time
            float finalVerticalVelocity = verticalDistance / totalTime + 0.5f * gravity * totalTime;
            
            return new Vector3(horizontalVelocity.x, finalVerticalVelocity, horizontalVelocity.z);
        }

        public bool IsJumping()
        {
            return isJumping;
        }
    }
    
    /// <summary>
    /// Helper MonoBehaviour to enable coroutines on components that don't have MonoBehaviour
    /// </summary>
    public class MonoBehaviourHelper : MonoBehaviour
    {
    }
}
