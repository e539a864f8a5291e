/*
 * Holds the tuning values for one kind of pack enemy as an editor-created asset. PackAIController,
 * PackAttack and the helpers built from them read these fields at runtime, and the controller
 * copies some of them onto its NavMeshAgent in Awake. Every enemy referencing the same asset
 * shares one instance of these values.
 */
using UnityEngine;

namespace Ennemis
{
    [CreateAssetMenu(fileName = "PackAIData", menuName = "AI/Pack AI Data")]
    public class PackAIData : ScriptableObject
    {
        public LayerMask playerLayer;
		/// <summary>
		/// UI object handed to the reaction QTE in PackAttack.LaunchAttackQTE.
		/// </summary>
		public GameObject QTEui;

        [Header("Sound FX")]
        public AudioClip[] idleSounds;
        public AudioClip walkSound;
        public AudioClip runSound;

        /// <summary>
        /// Read by PackAIController.GetMaxHealth.
        /// </summary>
        [Header("Health")]
        public float health = 80f;

        [Header("Stun")]
        [Tooltip("Duration of stun when hit")]
        public float stunDuration = 0.3f;
        [Header("Patrol")]
        public float patrolSpeed = 2f;
        public float minWaitTime = 1f;
        public float maxWaitTime = 3f;
        public float patrolRadius = 12f;

        [Header("Detection")]
        public float detectionDistance = 18f;
        /// <summary>
        /// Full cone width in degrees. The editor gizmo draws half of it on each side of forward.
        /// </summary>
        public float detectionAngle = 140f;
        public bool useRaycastCheck = true;

        [Header("Chase")]
        public float chaseSpeed = 5.5f;
        public float losePlayerTime = 4f;

        /// <summary>
        /// PackAttack only strikes at or inside this distance, and the controller sets the agent's
        /// stopping distance to 80% of it.
        /// </summary>
        [Header("Attack")]
        public float attackRange = 2f;
        public float attackDamage = 8f;
        /// <summary>
        /// PackAttack seeds its last attack time at minus this value, so the first attack is
        /// allowed at once.
        /// </summary>
        public float attackCooldown = 1.2f;
        /// <summary>
        /// Compared against the time since the last hit by PackAttack.IsInPostAttackStick.
        /// </summary>
        [Tooltip("Temps pendant lequel l'ennemi continue de se coller au joueur après avoir donné un coup")]
        public float postAttackStickDuration = 0.4f;

        [Header("QTE")]
        [Tooltip("Chance par attaque de d�clencher un QTE")]
        public int chanceQTE = 3;
        /// <summary>
        /// Shown as the target count in PackAttack's dodge log.
        /// </summary>
        public int QTEattackNumber = 3;
        public bool QTEloop = true;
        /// <summary>
        /// Damage dealt when a reaction QTE is failed.
        /// </summary>
        public int QTEdamage = 10;
        /// <summary>
        /// Reaction window passed to the QTE manager when a reaction QTE starts.
        /// </summary>
        public float QTEReactionTime = 0.5f;
        public float QTETimeBetweenReaction = 0.8f;

        [Header("Flee Behavior")]
        [Tooltip("Distance to flee from the player when armed")]
        public float fleeDistance = 15f;
        [Tooltip("Speed when fleeing")]
        public float fleeSpeed = 6f;
        [Tooltip("Minimum time to stay in flee state before re-evaluating")]
        public float minFleeTime = 2f;
        [Tooltip("Safe distance to consider fleeing successful")]
        public float safeDistance = 20f;

        /// <summary>
        /// packDetectionRadius is also the radius used when a damaged enemy alerts nearby packs.
        /// </summary>
        [Header("Pack Behavior")]
        [Tooltip("Detection radius for nearby pack members")]
        public float packDetectionRadius = 15f;
        [Tooltip("Minimum allies needed to trigger encirclement")]
        public int minPackSizeForEncirclement = 2;
        [Tooltip("Radius of the encirclement around player")]
        public float encirclementRadius = 5f;
        [Tooltip("Speed of rotation around the player (degrees per second)")]
        public float encirclementRotationSpeed = 30f;
        [Tooltip("Speed when moving to encirclement position")]
        public float encirclementMoveSpeed = 4f;
        [Tooltip("Time to wait before attacking during encirclement")]
        public float encirclementAttackDelay = 1.5f;
        [Tooltip("Minimum distance between pack members")]
        public float minDistanceBetweenMembers = 2f;

        /// <summary>
        /// maxSimultaneousAttackers and coordinatedAttackInterval are passed to
        /// PackCoordinator.CanAttack before each hit.
        /// </summary>
        [Header("Group Attack Coordination")]
        [Tooltip("Maximum number of pack members attacking at once")]
        public int maxSimultaneousAttackers = 2;
        [Tooltip("Time between coordinated attacks")]
        public float coordinatedAttackInterval = 2f;

        [Header("Rush Attack (Encirclement)")]
        [Tooltip("Speed when rushing toward the player")]
        public float rushSpeed = 8f;
        [Tooltip("Time to wait at encirclement position before returning after attack")]
        public float returnDelay = 0.5f;
        [Tooltip("Speed when returning to encirclement position")]
        public float returnSpeed = 5f;

        [Header("Sound Detection")]
        [Tooltip("Rayon de d�tection des sons (AudioSource actifs)")]
        public float soundDetectionRadius = 25f;
        [Tooltip("Volume minimum requis pour d�tecter un AudioSource (0-1)")]
        public float minVolumeThreshold = 0.1f;
        [Tooltip("Vitesse de d�placement lors de l'investigation d'un son")]
        public float investigateSpeed = 3f;
        [Tooltip("Temps d'investigation avant de retourner en patrouille")]
        public float investigationTime = 5f;
        [Tooltip("Temps de regard autour pendant l'investigation")]
        public float lookAroundTime = 2f;
    }
}
