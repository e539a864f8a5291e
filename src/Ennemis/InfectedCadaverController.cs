using UnityEngine;
using UnityEngine.AI;

namespace Ennemis
{
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(CapsuleCollider))]
    [RequireComponent(typeof(Rigidbody))]
    // Classe quii a pour but de souligner la dépendence de la classe InfectedCadaverController et EnemyBase.
    public class InfectedCadaverController : EnemyBase
    {
        // Composants
        private NavMeshAgent navMeshAgent;
        private Transform playerTransform;
        
        // Systèmes modulaires (le controller dirige, pas fait le travail)
        private ProximityDetection detection;
        private DirectAssaultMovement movement;
        private MeleeAttack attack;
        private StateManager stateManager;
        private EnemySoundController soundController;
        
        /// <summary>
        /// base.Awake runs first so EnemyBase is set up before GetAudioSource is read below. The
        /// systems are built last, after the agent is configured, because StateManager starts
        /// patrolling as soon as it is created.
        /// </summary>
        protected override void Awake()
        {
            // Appeler le Awake de EnemyBase (gère health, audioSource, etc.)
            base.Awake();
            
            InitializeComponents();
            ConfigureComponents();
            InitializeSystems();
        }
        
        private void InitializeComponents()
        {
            navMeshAgent = GetComponent<NavMeshAgent>();
            
            // Find player
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                playerTransform = playerObj.transform;
            }
            else
            {
                Debug.LogWarning("Player not found! Make sure player has 'Player' tag.");
            }
        }
        
        private void ConfigureComponents()
        {
            // Without data the component disables itself. InitializeSystems also returns early in
            // that case, so every system field stays null and the null checks in OnAliveUpdate
            // skip them.
            if (enemyData == null)
            {
                Debug.LogError("InfectedCadaverData is not assigned!");
                enabled = false;
                return;
            }
            
            navMeshAgent.speed = enemyData.patrolSpeed;
            navMeshAgent.angularSpeed = 120f;
            navMeshAgent.acceleration = 8f;
            // Stopping short of attack range lets IsInAttackRange become true. With attackRange 2
            // the agent halts at 1.6.
            navMeshAgent.stoppingDistance = enemyData.attackRange * 0.8f;
            
            // CRITIQUE : L'agent gère son propre mouvement, pas le Rigidbody
            Rigidbody rb = GetComponent<Rigidbody>();
            // Kinematic so gravity and collisions do not fight the positions the agent writes.
            // Rotation is frozen for the same reason.
            rb.isKinematic = true; // Le NavMeshAgent contrôle le mouvement
            rb.constraints = RigidbodyConstraints.FreezeRotation;
        }
        
        private void InitializeSystems()
        {
            if (enemyData == null) return;
            
            // Création des systèmes modulaires
            detection = new ProximityDetection(transform, enemyData);
            movement = new DirectAssaultMovement(navMeshAgent, transform, enemyData);
            attack = new MeleeAttack(transform, enemyData, this);
            soundController = new EnemySoundController(GetAudioSource(), enemyData.idleSounds, enemyData.walkSound, enemyData.runSound, 4f, 10f);
            
            // Le StateManager orchestre tout
            stateManager = new StateManager(transform, navMeshAgent, enemyData, detection, movement, attack, soundController);
        }
        
        // Le Controller n'est QU'un dispatcheur
        protected override void OnAliveUpdate()
        {
            // Update du StateManager (gère tout automatiquement)
            if (stateManager != null)
            {
                // States pick a destination first, then movement.Update works on what they set
                // this frame.
                stateManager.Update();
            }
            
            // Update du mouvement (anti-drift)
            if (movement != null)
            {
                movement.Update();
            }
            
            // Update animator for smooth locomotion blending
            UpdateAnimatorSpeed(navMeshAgent != null ? navMeshAgent.velocity.magnitude : 0f);
        }
        
        protected override void Die()
        {
            // Stop sounds
            soundController?.StopAll();
            
            // Stop navigation
            if (navMeshAgent != null)
            {
                // isStopped has to be set while the agent is still enabled, because Unity rejects
                // that call on an inactive agent.
                navMeshAgent.isStopped = true;
                navMeshAgent.enabled = false;
            }
            
            // EnemyBase gère le reste (animator, corpse fade, etc.)
            base.Die();
        }
        
        // Visualisation du cône de vision pour debug
        private void OnDrawGizmosSelected()
        {
            if (enemyData == null) return;
            
            // Détection range (sphere)
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, enemyData.detectionDistance);
            
            // Attack range
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, enemyData.attackRange);
            
            // Get current vision rotation offset
            float visionOffset = 0f;
            if (detection != null)
            {
                // detection only exists in play mode, so in the editor the cone is drawn straight
                // ahead.
                visionOffset = detection.GetVisionRotationOffset();
            }
            
            // Détection angle (cône) - with head rotation offset
            Vector3 visionOrigin = transform.position;
            Vector3 rotatedForward = Quaternion.Euler(0, visionOffset, 0) * transform.forward;
            Vector3 forwardDir = rotatedForward * enemyData.detectionDistance;
            // detectionAngle is the full cone width, so 120 draws 60 degrees on either side.
            float halfAngle = enemyData.detectionAngle / 2f;
            
            Gizmos.color = Color.cyan;
            
            // Right boundary
            Vector3 rightBoundary = Quaternion.Euler(0, halfAngle, 0) * forwardDir;
            Gizmos.DrawRay(visionOrigin, rightBoundary);
            
            // Left boundary
            Vector3 leftBoundary = Quaternion.Euler(0, -halfAngle, 0) * forwardDir;
            Gizmos.DrawRay(visionOrigin, leftBoundary);
            
            // Center forward (rotated by head)
            Gizmos.color = Color.blue;
            Gizmos.DrawRay(visionOrigin, forwardDir);
            
            // Head turn range (green lines)
            if (enemyData.enableHeadTurn)
            {
                Gizmos.color = Color.green;
                // These lines are drawn around the body's forward, not the rotated one, so they
                // show the limits the sweep moves between.
                Vector3 maxLeft = Quaternion.Euler(0, -enemyData.maxHeadTurnAngle, 0) * transform.forward * enemyData.detectionDistance;
                Vector3 maxRight = Quaternion.Euler(0, enemyData.maxHeadTurnAngle, 0) * transform.forward * enemyData.detectionDistance;
                Gizmos.DrawRay(visionOrigin, maxLeft);
                Gizmos.DrawRay(visionOrigin, maxRight);
            }
            
            // Jump links
            if (enemyData.canJump)
            {
                Gizmos.color = new Color(1f, 0.5f, 0f, 0.3f); // Orange
                Gizmos.DrawWireSphere(transform.position, enemyData.maxLinkDistance);
            }
            
            // Sound detection radius
            Gizmos.color = new Color(1f, 0.65f, 0f, 0.2f); // Orange transparent
            Gizmos.DrawWireSphere(transform.position, enemyData.soundDetectionRadius);
        }
    }
}
