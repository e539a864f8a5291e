/*
 * Holds the tuning values for the infected cadaver enemy as an editor-created asset. The
 * controller uses them to set up its NavMeshAgent and sounds. The patrol, chase, attack and
 * investigate states and the detection and melee systems read them every frame. Changing a value
 * therefore changes every enemy using that asset.
 */
using UnityEngine;

namespace Ennemis
{
    [CreateAssetMenu(fileName = "InfectedCadaverData", menuName = "AI/Infected Cadaver Data")]
    public class InfectedCadaverData : ScriptableObject
    {
        public LayerMask playerLayer;
        
        [Header("Sound FX")]
        public AudioClip[] idleSounds;
        public AudioClip walkSound;
        public AudioClip runSound;
        
        [Header("Health")]
        public float health = 100f;

        [Header("Stun")]
        [Tooltip("Base duration of stun when hit by bullets")]
        public float stunDuration = 0.5f;

        [Header("Patrol")]
        public float patrolSpeed = 2f;
        /// <summary>
        /// PatrolState waits a random time between these two at each reached point, for example 2
        /// to 4 seconds.
        /// </summary>
        public float minWaitTime = 2f;
        public float maxWaitTime = 4f;
        /// <summary>
        /// Patrol points are picked within this radius of the position the enemy had when
        /// PatrolState was built.
        /// </summary>
        public float patrolRadius = 15f;
        
        [Header("Detection")]
        public float detectionDistance = 15f;
        /// <summary>
        /// This is the full cone width: DetectPlayer compares the horizontal angle with half of it,
        /// so 120 allows 60 degrees each side of the head-offset forward.
        /// </summary>
        public float detectionAngle = 120f;
        public bool useRaycastCheck = true;
        
        [Header("Vision Rotation (Head Turn)")]
        [Tooltip("Enable head turning while patrolling")]
        public bool enableHeadTurn = true;
        [Tooltip("Maximum angle the head can turn left/right")]
        public float maxHeadTurnAngle = 60f;
        [Tooltip("Speed of head rotation in degrees per second")]
        public float headTurnSpeed = 30f;
        [Tooltip("Time to pause at each extreme angle")]
        public float headTurnPauseTime = 0.5f;
        
        [Header("Chase")]
        public float chaseSpeed = 5f;
        /// <summary>
        /// After sight is lost, ChaseState follows the live target for this long. It then heads to
        /// the last known position. It returns to patrol within 1 unit of that position or at three
        /// times this value (9 seconds).
        /// </summary>
        public float losePlayerTime = 3f;
        
        [Header("Attack")]
        public float attackRange = 2f;
        public float attackDamage = 10f;
        public float attackCooldown = 1.5f;
        [Tooltip("Temps pendant lequel l'ennemi continue de se coller au joueur après avoir donné un coup")]
        public float postAttackStickDuration = 0.4f;
        
        [Header("Jump / OffMeshLink")]
        [Tooltip("Enable jumping between NavMesh surfaces")]
        public bool canJump = true;
        [Tooltip("Auto-generate NavMeshLinks at runtime")]
        public bool autoGenerateLinks = true;
        [Tooltip("Maximum horizontal distance for auto-generated links")]
        public float maxLinkDistance = 5f;
        [Tooltip("Maximum height difference for jumping up")]
        public float maxJumpHeight = 3f;
        [Tooltip("Maximum height to fall down")]
        public float maxFallHeight = 6f;
        [Tooltip("Force applied when jumping")]
        public float jumpForce = 8f;
        [Tooltip("Speed of OffMeshLink traversal")]
        public float offMeshLinkSpeed = 3f;
        [Tooltip("Minimum edge distance to detect gaps")]
        public float edgeDetectionThreshold = 0.5f;
        
        [Header("Sound Detection")]
        [Tooltip("Rayon de détection des sons (AudioSource actifs)")]
        public float soundDetectionRadius = 25f;
        [Tooltip("Volume minimum requis pour détecter un AudioSource (0-1)")]
        public float minVolumeThreshold = 0.1f;
        [Tooltip("Vitesse de déplacement lors de l'investigation d'un son")]
        public float investigateSpeed = 3f;
        [Tooltip("Temps d'investigation avant de retourner en patrouille")]
        public float investigationTime = 5f;
        [Tooltip("Temps de regard autour pendant l'investigation")]
        public float lookAroundTime = 2f;
    }
}
