using UnityEngine;
using UnityEngine.AI;

namespace Ennemis
{
    // ==================== DETECTION SYSTEM ====================
    public class ProximityDetection : IAIDetection
    {
        /// <summary>
        /// Sight and hearing for one enemy. The head sweep only turns the cone. Distances are
        /// always measured from the body position.
        /// </summary>
        private Transform ownerTransform;
        private InfectedCadaverData data;
        /// <summary>
        /// Yaw in degrees added to the body's forward. PatrolState updates it and the other states
        /// reset it to zero.
        /// </summary>
        private float visionRotationOffset; // Offset angle pour la rotation de tête
        
        public ProximityDetection(Transform owner, InfectedCadaverData enemyData)
        {
            ownerTransform = owner;
            data = enemyData;
            visionRotationOffset = 0f;
        }
        
        /// Permet de modifier l'angle de vision (pour la rotation de tête en patrouille)
        public void SetVisionRotationOffset(float angleOffset)
        {
            visionRotationOffset = angleOffset;
        }
        
        /// Returns current vision rotation offset
        public float GetVisionRotationOffset()
        {
            return visionRotationOffset;
        }
        
        /// <summary>
        /// Returns the player only when it is in range, inside the cone and, if the raycast option
        /// is on, the first thing the ray hits. It uses GameManager's player, not the one the
        /// controller finds by tag.
        /// </summary>
        public Transform DetectPlayer()
        {
            // Utilise GameManager.Instance.playerController.transform qui récupère
            // le Player transform de manière centralisée (défini dans GameManager Inspector)
            if (!GameManager.Instance.playerController) return null;
            
            Transform playerTransform = GameManager.Instance.playerController.transform;
            
            // Distance check (3D pour gérer les hauteurs)
            float distanceToTarget = Vector3.Distance(ownerTransform.position, playerTransform.position);
            // Strict bound: a player exactly at detectionDistance is not seen.
            if (distanceToTarget >= data.detectionDistance)
                return null;
            
            // Vector vers le joueur
            Vector3 directionToPlayer = (playerTransform.position - ownerTransform.position).normalized;
            
            // Appliquer l'offset de rotation de vision
            Vector3 rotatedForward = Quaternion.Euler(0, visionRotationOffset, 0) * ownerTransform.forward;
            
            // Project on XZ plane (horizontal - verticality independent)
            Vector3 enemyFwdHorizontal = new Vector3(rotatedForward.x, 0, rotatedForward.z).normalized;
            // When the player is straight above or below, this becomes a zero vector.
            // Vector3.Angle then returns 0, so the cone check passes.
            Vector3 dirToTargetHorizontal = new Vector3(directionToPlayer.x, 0, directionToPlayer.z).normalized;
            
            // Angle check on horizontal plane only
            float angle = Vector3.Angle(enemyFwdHorizontal, dirToTargetHorizontal);
            if (angle > data.detectionAngle / 2f)
                return null;
            
            // Optional raycast check for visibility
            if (data.useRaycastCheck)
            {
                RaycastHit hit;
                // No layer mask, so the first collider of any kind along the ray blocks sight, and
                // a miss also returns null. A hit on the player, any child of it or any parent of
                // it counts as seeing the player.
                if (Physics.Raycast(ownerTransform.position, directionToPlayer, out hit, data.detectionDistance))
                {
                    // Check if hit player OR if hit is a child/parent of player
                    if (hit.transform == playerTransform || 
                        hit.transform.IsChildOf(playerTransform) || 
                        playerTransform.IsChildOf(hit.transform))
                    {
                        return playerTransform;
                    }
                }
            }
            else
            {
                return playerTransform;
            }
            
            return null;
        }
        
        private Transform GetPlayerTransform(Transform t)
        {
            Transform current = t;
            while (current != null)
            {
                if (current.CompareTag("Player"))
                {
                    return current;
                }
                current = current.parent;
            }
            return null;
        }
        
        /// <summary>
        /// Détecte le son le plus proche actif dans un rayon donné
        /// </summary>
        public Vector3? DetectSound()
        {
            // Trouver tous les AudioSources dans un rayon
            AudioSource[] allAudioSources = GameObject.FindObjectsOfType<AudioSource>();
            // Every AudioSource in the scene is scanned on each call. The highest perceived
            // loudness wins, and ties go to the nearer source.
            AudioSource closestSound = null;
            // Because this starts at zero, a source exactly on the radius (loudness 0) is still
            // picked through the tie branch when nothing louder exists.
            float maxPerceivedMagnitude = 0f; // magnitude = volume * (1 - distance/maxDist)
            float closestDistance = float.MaxValue;
            
            // Sources on this enemy or its children are ignored, as are sources whose own
            // GameObject is tagged Enemy, so enemies do not react to each other.
            foreach (AudioSource audioSource in allAudioSources)
            {
                // Ignorer les sons qui ne jouent pas
                if (!audioSource.isPlaying || audioSource.volume < data.minVolumeThreshold)
                    continue;
                
                // Ignorer les sons provenant de l'ennemi lui-même
                if (audioSource.transform == ownerTransform || 
                    audioSource.transform.IsChildOf(ownerTransform) ||
                    audioSource.transform.CompareTag("Enemy"))
                    continue;
                
                // Vérifier la distance
                float distance = Vector3.Distance(ownerTransform.position, audioSource.transform.position);
                // Example: volume 0.8 at 10 m with radius 25 gives 0.8 × (1 − 0.4) = 0.48.
                if (distance > data.soundDetectionRadius)
                    continue;
                
                // Calculer l'intensité perçue basée sur le volume et la distance
                float perceivedMagnitude = audioSource.volume * (1f - (distance / data.soundDetectionRadius));
                
                // Prendre le son le plus fort (intensité), avec distance comme tie-breaker
                if (perceivedMagnitude > maxPerceivedMagnitude || 
                    (Mathf.Approximately(perceivedMagnitude, maxPerceivedMagnitude) && distance < closestDistance))
                {
                    maxPerceivedMagnitude = perceivedMagnitude;
                    closestDistance = distance;
                    closestSound = audioSource;
                }
            }
            
            if (closestSound != null)
            {
                return closestSound.transform.position;
            }
            
            return null;
        }
    }
    
    // ==================== ATTACK SYSTEM ====================
    public class MeleeAttack : IAIAttack
    {
        /// <summary>
        /// Holds the cooldown and the target. ChaseState.SetTarget supplies the target.
        /// </summary>
        private Transform ownerTransform;
        private Transform playerTransform;
        private InfectedCadaverData data;
        private float lastAttackTime;
        private EnemyBase enemyBase; // Reference to EnemyBase for animator
        
        public MeleeAttack(Transform owner, InfectedCadaverData enemyData, EnemyBase baseEnemy)
        {
            ownerTransform = owner;
            data = enemyData;
            // Backdating by one cooldown makes the first cooldown check pass at once.
            lastAttackTime = -data.attackCooldown; // Can attack immediately
            enemyBase = baseEnemy;
        }

        // Pour initialiser cibler le joueur pour l'attaque
        public void SetTarget(Transform target)
        {
            playerTransform = target;
        }
        
        public bool TryAttack()
        {
            if (playerTransform == null)
            {
                return false;
            }
                
            float distance = Vector3.Distance(ownerTransform.position, playerTransform.position);
            
            if (distance <= data.attackRange)
            {
                // With cooldown 1.5, a hit at 10.0 s allows the next one at 11.5 s or later.
                if (Time.time >= lastAttackTime + data.attackCooldown)
                {
                    PerformAttack();
                    lastAttackTime = Time.time;
                    return true;
                }
            }
            
            return false;
        }
        
        private void PerformAttack()
        {
            if (playerTransform == null)
                return;
            
            // Trigger animation through EnemyBase
            enemyBase?.UpdateAnimatorAttack(true);

            // Damage goes to PlayerHealth on the root of the target's hierarchy, so that root must
            // carry the component.
            IndicatorInstancier.instance.InstanciateIndicator(ownerTransform.gameObject, playerTransform.gameObject);
            // En utilisant GameManager.Instance.playerController qui référence le Player de manière centralisée
            // on s'assure que TakeDamage est appelé sur le bon transform et on évite les problèmes de racine/enfant
            playerTransform.root.GetComponent<PlayerHealth>().TakeDamage(data.attackDamage);
        }

        public bool IsInAttackRange()
        {
            if (playerTransform == null) return false;
            return Vector3.Distance(ownerTransform.position, playerTransform.position) <= data.attackRange;
        }

        // Exposer dernier temps d'attaque pour la règle "poursuite collée"
        public float LastAttackTime => lastAttackTime;
        
        public bool IsInPostAttackStick(float duration)
        {
            // True for duration seconds after a hit. It starts out false because lastAttackTime is
            // backdated.
            return (Time.time - lastAttackTime) < duration;
        }
        
        // Pour que AttackState suive pendant encore un peu
        public Transform GetTarget()
        {
            return playerTransform;
        }
    }

    // ==================== STATE MANAGER ====================
    public class StateManager
    {
        private IAIState currentState;
        private PatrolState patrolState;
        private ChaseState chaseState;
        private AttackState attackState;
        private InvestigateState investigateState;
        
        /// <summary>
        /// All states are created before the first EnterState, because patrol transitions fetch
        /// them from here.
        /// </summary>
        public StateManager(Transform owner, NavMeshAgent agent, InfectedCadaverData data, IAIDetection detection, DirectAssaultMovement movement, MeleeAttack attack, EnemySoundController soundController = null)
        {
            // Création des états avec les composants
            patrolState = new PatrolState(this, owner, data, detection, movement);
            chaseState = new ChaseState(this, owner, data, detection, movement, attack);
            attackState = new AttackState(this, owner, data, movement, attack, soundController);
            investigateState = new InvestigateState(this, owner, data, detection, movement);
            
            // État initial
            currentState = patrolState;
            currentState.EnterState();
        }
        
        public void Update()
        {
            currentState?.UpdateState();
        }
        
        public void ChangeState(IAIState newState)
        {
            // Exit runs before Enter, and switching to the current state runs both again.
            currentState?.ExitState();
            currentState = newState;
            currentState?.EnterState();
        }
        
        // Getters pour transitions
        public PatrolState GetPatrolState() => patrolState;
        public ChaseState GetChaseState() => chaseState;
        public AttackState GetAttackState() => attackState;
        public InvestigateState GetInvestigateState() => investigateState;
        public IAIState GetCurrentState() => currentState;
    }
}
