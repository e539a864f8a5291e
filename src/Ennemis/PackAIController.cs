/*
 * Drives one pack enemy. Awake fetches the NavMeshAgent and the Player-tagged object, tunes the
 * agent and Rigidbody from the PackAIData asset, then builds the detection, movement, attack,
 * sound and state-manager helpers, all sharing that asset and this component. Start makes sure a
 * PackCoordinator exists and registers with it. The public ally callbacks push a patrolling enemy
 * into Chase. Each alive frame ticks the state manager, then movement, then picks an idle, walk or
 * run sound from agent speed and state. During a QTE the enemy leaves the NavMesh and glides onto
 * the player, and ResumeFromQTE later hands control back to the agent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AI;

namespace Ennemis
{
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(CapsuleCollider))]
    [RequireComponent(typeof(Rigidbody))]
    public class PackAIController : EnemyBase
    {
        /// <summary>
        /// Tuning asset shared by every helper built in InitializeSystems. When it is missing,
        /// ConfigureComponents disables this component and no helper is created, so every helper
        /// field stays null and the null checks below skip their work.
        /// </summary>
        [SerializeField] private PackAIData packData;

        private NavMeshAgent navMeshAgent;
        private Transform playerTransform;

        private PackDetection detection;
        private PackMovement movement;
        private PackAttack attack;
        private PackStateManager stateManager;
        private EnemySoundController soundController;

        /// <summary>
        /// Player last reported by an ally or set through SetLastKnownPlayer. OnDamageTaken only
        /// alerts nearby packs once this is set.
        /// </summary>
        private Transform lastKnownPlayer;

        /// <summary>
        /// Falls back to 100 only when no asset is assigned, which differs from the asset's own
        /// default of 80.
        /// </summary>
        protected override float GetMaxHealth()
        {
            return packData != null ? packData.health : 100f;
        }

        protected override float GetStunDuration()
        {
            return packData != null ? packData.stunDuration : 0.3f;
        }

        /// <summary>
        /// The order matters. The agent must be fetched before ConfigureComponents tunes it, and
        /// InitializeSystems hands that agent and the asset to the helpers.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            InitializeComponents();
            ConfigureComponents();
            InitializeSystems();
        }

        void Start()
        {
            // Creates a coordinator object when none exists. Registration below still checks
            // Instance, because this code only reads Instance and never sets it.
            EnsureCoordinatorExists();

            if (PackCoordinator.Instance != null)
            {
                PackCoordinator.Instance.RegisterPack(this);
            }
        }

        void InitializeComponents()
        {
            navMeshAgent = GetComponent<NavMeshAgent>();

            // The tag lookup runs once in Awake, and playerTransform is not refreshed anywhere
            // else in this class.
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

        void ConfigureComponents()
        {
            if (packData == null)
            {
                Debug.LogError("PackAIData is not assigned!");
                // Disabling the component stops Unity from calling its Update. InitializeSystems
                // then returns early on the same null check.
                enabled = false;
                return;
            }

            navMeshAgent.speed = packData.patrolSpeed;
            navMeshAgent.angularSpeed = 180f;
            navMeshAgent.acceleration = 10f;
            // Stopping at 80% of the attack range leaves the agent inside striking distance. With
            // the default attackRange of 2, it halts at 1.6.
            navMeshAgent.stoppingDistance = packData.attackRange * 0.8f;

            Rigidbody rb = GetComponent<Rigidbody>();
            // The body is kinematic with rotation frozen, so physics forces do not push or spin
            // the enemy while the agent moves the transform.
            rb.isKinematic = true;
            rb.constraints = RigidbodyConstraints.FreezeRotation;
        }

        void InitializeSystems()
        {
            if (packData == null) return;

            detection = new PackDetection(transform, packData);
            movement = new PackMovement(navMeshAgent, transform, packData);
            attack = new PackAttack(transform, packData, this);
            soundController = new EnemySoundController(
                GetAudioSource(),
                packData.idleSounds,
                packData.walkSound,
                packData.runSound,
                4f,
                10f
            );

            // Built last because the state manager receives every other helper, including the
            // sound controller.
            stateManager = new PackStateManager(transform, packData, detection, movement, attack, this, soundController);
        }

        void EnsureCoordinatorExists()
        {
            if (PackCoordinator.Instance == null)
            {
                GameObject coordinatorObj = new GameObject("PackCoordinator");
                coordinatorObj.AddComponent<PackCoordinator>();
            }
        }

        void Update()
        {

            // While stunned, base.Update is not called at all for this frame.
            if (isStunned) return;

            base.Update();
        }

        /// <summary>
        /// State logic runs first, then movement, then sounds and the animator. Each step is
        /// guarded because all helpers are null when no asset was assigned.
        /// </summary>
        protected override void OnAliveUpdate()
        {
            if (stateManager != null)
            {
                stateManager.Update();
            }

            if (movement != null)
            {
                movement.Update();
            }

            // Update movement-based sounds
            if (soundController != null)
            {
                EnemySoundController.MoveState moveState = EnemySoundController.MoveState.Idle;

                // Below 0.1 units per second the enemy counts as idle. For example, speed 3 in
                // Chase, Flee or Encirclement picks Run; speed 3 in Patrol, Investigate or Attack
                // picks Walk; speed 0.05 stays Idle.
                if (navMeshAgent != null)
                {
                    // Check if agent is moving
                    if (navMeshAgent.velocity.magnitude > 0.1f)
                    {
                        PackStateType state = GetCurrentStateType();

                        if (state == PackStateType.Chase ||
                            state == PackStateType.Flee ||
                            state == PackStateType.Encirclement)
                        {
                            moveState = EnemySoundController.MoveState.Run;
                        }
                        else
                        {
                            moveState = EnemySoundController.MoveState.Walk;
                        }
                    }
                }

                soundController.Update(moveState);
            }
            // Update animator speed parameter
            UpdateAnimatorSpeed(navMeshAgent != null ? navMeshAgent.velocity.magnitude : 0f);
        }

        protected override void OnDamageTaken(float damage)
        {
            // Alerts only when a player is already known, using the asset's packDetectionRadius
            // (15 by default) as the alert radius.
            if (PackCoordinator.Instance != null && lastKnownPlayer != null)
            {
                PackCoordinator.Instance.AlertNearbyPacks(this, lastKnownPlayer, packData.packDetectionRadius);
            }
        }

        protected override void OnStunStart()
        {
            base.OnStunStart();

            if (movement != null)
            {
                // Halts movement when the stun begins. OnStunEnd adds nothing beyond the base
                // class.
                movement.Stop();
            }
        }

        protected override void OnStunEnd()
        {
            base.OnStunEnd();
        }

        protected override void Die()
        {
            soundController?.StopAll();
            attack?.StopQTE();
            // Clearing stateManager makes GetCurrentStateType report None from here on. The ally
            // callbacks below therefore never see Patrol and stop changing state after death.
            stateManager = null;
            base.Die();
        }

        protected override void OnDeath()
        {
            if (PackCoordinator.Instance != null)
            {
                PackCoordinator.Instance.UnregisterPack(this);
            }

            if (navMeshAgent != null)
            {
                // isStopped is set while the agent is still enabled, before it is switched off.
                navMeshAgent.isStopped = true;
                navMeshAgent.enabled = false;
            }
        }

        /// <summary>
        /// Only a patrolling enemy reacts. It shares the player's position, claims the player as
        /// its target, then switches to Chase. The Patrol test also guarantees stateManager is
        /// non-null, since a null manager reads as None.
        /// </summary>
        public void OnAlertedByAlly(Transform player)
        {
            if (player == null || isStunned) return;

            lastKnownPlayer = player;

            if (GetCurrentStateName() == "Patrol")
            {
                if (PackCoordinator.Instance != null)
                {
                    PackCoordinator.Instance.SharePlayerPosition(player, player.position);
                    PackCoordinator.Instance.NotifyTargetingPlayer(this, player);
                }

                stateManager.GetChaseState().SetTarget(player);
                stateManager.ChangeState(stateManager.GetChaseState());
            }
        }

        /// <summary>
        /// Works like OnAlertedByAlly, except that no position is shared with the coordinator; only
        /// the targeting claim is made.
        /// </summary>
        public void OnAssistRequested(Transform player)
        {
            if (player == null || isStunned) return;

            lastKnownPlayer = player;

            if (GetCurrentStateName() == "Patrol")
            {
                if (PackCoordinator.Instance != null)
                {
                    PackCoordinator.Instance.NotifyTargetingPlayer(this, player);
                }

                stateManager.GetChaseState().SetTarget(player);
                stateManager.ChangeState(stateManager.GetChaseState());
            }
        }

        /// <summary>
        /// fleeingAlly is only null-checked. The actual switch goes through OnAlertedByAlly, which
        /// repeats the stun and Patrol tests.
        /// </summary>
        public void OnAllyRegrouped(PackAIController fleeingAlly, Transform player)
        {
            if (player == null || fleeingAlly == null || isStunned) return;

            lastKnownPlayer = player;

            if (GetCurrentStateName() == "Patrol")
            {
                OnAlertedByAlly(player);
            }
        }

        /// <summary>
        /// Also unregisters here, so an enemy destroyed without going through OnDeath is removed
        /// from the coordinator too.
        /// </summary>
        void OnDestroy()
        {
            if (PackCoordinator.Instance != null)
            {
                PackCoordinator.Instance.UnregisterPack(this);
            }
        }

        public PackAIData GetPackData() => packData;
        public void SetLastKnownPlayer(Transform player) => lastKnownPlayer = player;
        public Transform GetLastKnownPlayer() => lastKnownPlayer;

        public PackStateType GetCurrentStateType()
        {
            if (stateManager == null) return PackStateType.None;
            return stateManager.CurrentStateType;
        }

        /// <summary>
        /// Maps the enum to the names compared in the ally callbacks. None and any unlisted value
        /// give "None".
        /// </summary>
        public string GetCurrentStateName()
        {
            PackStateType stateType = GetCurrentStateType();

            switch (stateType)
            {
                case PackStateType.Patrol:
                    return "Patrol";
                case PackStateType.Chase:
                    return "Chase";
                case PackStateType.Attack:
                    return "Attack";
                case PackStateType.Flee:
                    return "Flee";
                case PackStateType.Encirclement:
                    return "Encirclement";
                case PackStateType.Investigate:
                    return "Investigate";
                default:
                    return "None";
            }
        }

        public void KillAI()
        {
            Die();
        }

        /// <summary>
        /// Stops and disables the cached agent so it no longer drives the transform while the
        /// coroutine moves it. It is stopped before being disabled because isStopped can only be
        /// set on an active agent.
        /// </summary>
        public void PositionOnPlayer(Transform player)
        {
            // Arrêter le NavMeshAgent proprement pendant le QTE
            if (cachedNavMeshAgent != null && cachedNavMeshAgent.isActiveAndEnabled)
            {
                cachedNavMeshAgent.isStopped = true;
                cachedNavMeshAgent.enabled = false;
            }

            StartCoroutine(MoveOntoPlayer(player));
        }

        IEnumerator MoveOntoPlayer(Transform player)
        {
            // Direction vers le joueur sur le plan horizontal
            Vector3 dir = (player.position - transform.position);
            dir.y = 0f;
            // A near-zero horizontal offset would hand LookRotation a zero vector, so the current
            // facing is kept instead.
            if (dir.sqrMagnitude > 0.001f)
                dir.Normalize();
            else
                dir = transform.forward; // fallback si position identique

            // Position cible : légèrement surélevée sur le joueur (buste)
            Vector3 targetPos = player.position + Vector3.up * 0.3f;

            // Rotation cible : face au joueur
            Quaternion targetRot = Quaternion.LookRotation(dir, Vector3.up);

            Vector3 startPos = transform.position;
            Quaternion startRot = transform.rotation;

            float elapsed = 0f;
            float duration = 0.35f;

            // Ease-out curve e = 1 - (1 - t)^2. At t = 0.5 the enemy has already covered 75% of
            // the way over the 0.35 s move.
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // Ease out quadratique : vif au départ, doux à l'arrivée
                float t = elapsed / duration;
                float e = 1f - (1f - t) * (1f - t);

                transform.position = Vector3.Lerp(startPos, targetPos, e);
                transform.rotation = Quaternion.Slerp(startRot, targetRot, e);
                yield return null;
            }

            // The last frame can push elapsed past duration; for example, t = 1.1 gives e = 0.99.
            // The end pose is therefore set exactly here.
            transform.position = targetPos;
            transform.rotation = targetRot;
        }

        /// <summary>
        /// Re-enables the agent before clearing isStopped, since isStopped cannot be set on a
        /// disabled agent. PackAttack.StopQTE calls this.
        /// </summary>
        public void ResumeFromQTE()
        {
            if (cachedNavMeshAgent != null)
            {
                // Réactiver l'agent
                cachedNavMeshAgent.enabled = true;
                cachedNavMeshAgent.isStopped = false;
            }
        }

        public PackStateManager GetStateManager() => stateManager;

        /// <summary>
        /// Editor gizmos. The four spheres show the detection, attack, pack and encirclement radii,
        /// and the rays show the centre and edges of the view cone.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            if (packData == null) return;

            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, packData.detectionDistance);

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, packData.attackRange);

            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, packData.packDetectionRadius);

            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(transform.position, packData.encirclementRadius);

            // The cone angle is split evenly on each side. The default of 140 gives rays at +70
            // and -70 degrees of yaw from forward, each detectionDistance long.
            float halfAngle = packData.detectionAngle / 2f;
            Vector3 forward = transform.forward * packData.detectionDistance;

            Gizmos.color = new Color(1f, 1f, 0f, 0.3f);
            Vector3 leftBoundary = Quaternion.Euler(0, halfAngle, 0) * forward;
            Vector3 rightBoundary = Quaternion.Euler(0, -halfAngle, 0) * forward;

            Gizmos.DrawRay(transform.position, leftBoundary);
            Gizmos.DrawRay(transform.position, rightBoundary);
            Gizmos.DrawRay(transform.position, forward);
        }
    }
}
