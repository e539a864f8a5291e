/*
 * Drives a creature that wanders to random points inside a box zone, chases the player once it is
 * spotted, and attacks when close. Each Update first retries the player lookup and runs detection.
 * It then casts avoidance rays, picks a new target if needed, and finally moves, with the position
 * clamped to the zone bounds. LateUpdate sways the tail bones around the rest rotations captured
 * in Start, and zero-scales the leg and shlong transforms. Start must build rayDirections and
 * initialTailRotations before the per-frame methods can use them, and without a wanderZone Update
 * does nothing.
 */
using UnityEngine;

public class MonsterWander : MonoBehaviour
{
    [Header("Paramètres du Monstre")]
    public float moveSpeed = 2f;
    public float chaseSpeed = 5f;
    [Tooltip("Vitesse de rotation globale du corps")]
    public float rotationSpeed = 3f;
    [Tooltip("Lissage de l'esquive des murs (Steering)")]
    public float steerSpeed = 1.5f; 
    public float distanceTolerance = 0.5f;
    public float changeCooldown = 0.5f;

    [Header("Zone de déplacement")]
    public BoxCollider wanderZone;

    [Header("Détection d'obstacles (Raycast 360°)")]
    public Transform rayOrigin;

    [Header("Détection du Joueur (Cône)")]
    [Tooltip("Distance de détection du cône")]
    public float coneDistance = 5f;
    [Tooltip("Angle d'ouverture du cône (en degrés)")]
    [Range(0, 180)]
    public float coneAngle = 60f;
    [Tooltip("Ajustement de la rotation du cône (pour l'aligner avec le visuel du modèle)")]
    public Vector3 coneRotationOffset = new Vector3(0, -90f, 0);
    [Tooltip("Temps avant de perdre de vue le joueur après qu'il soit sorti du cône")]
    public float loseTargetDelay = 2f;

    [Header("Attaque & Proximité")]
    [Tooltip("Distance de détection par proximité (ignorant le cône)")]
    public float proximityDistance = 3f;
    [Tooltip("Distance à laquelle l'ennemi peut attaquer le joueur")]
    public float attackRange = 1.5f;
    [Tooltip("Dégâts infligés par attaque")]
    public float attackDamage = 10f;
    [Tooltip("Temps entre deux attaques (cooldown)")]
    public float attackCooldown = 1.5f;

    [Header("Leg Late Update scale")]
    public Transform legRight;
    public Transform legLeft;
    public Transform shlong;

    [Header("Animation de la Queue (Bones)")]
    [Tooltip("Vitesse du battement de queue")]
    public float tailWaveSpeed = 5f;
    [Tooltip("Amplitude de la rotation gauche/droite")]
    public float tailWaveAmount = 15f;
    [Tooltip("Décalage de l'onde entre chaque os (Propagation)")]
    public float tailWaveFrequency = 0.5f;
    public Transform[] tailBones; 

    public Animator animator;

    public float raycastDistance = 2f;
    public int raysPerRing = 8;
    public int ringCount = 3;

    [Range(0f, 1f)]
    public float avoidanceWeight = 0.8f; 
    public LayerMask obstacleLayer;      

    /// <summary>
    /// Time of the last retarget. With changeCooldown, it limits obstacle-triggered retargets to
    /// one per 0.5 s at the default.
    /// </summary>
    private float lastChangeTime;
    private Vector3 targetPosition;
    private Vector3 avoidanceDirection;
    private Collider[] selfColliders;
    /// <summary>
    /// Local-space unit vectors built once. ComputeAvoidance rotates them into world space every
    /// frame, so the ray pattern turns with the body.
    /// </summary>
    private Vector3[] rayDirections;
    /// <summary>
    /// Smoothed heading that actually moves the body; it is slerped toward the desired direction
    /// rather than snapped to it.
    /// </summary>
    private Vector3 currentDirection;
    /// <summary>
    /// Rest local rotations indexed like tailBones; the wave is multiplied onto these so it never
    /// accumulates between frames.
    /// </summary>
    private Quaternion[] initialTailRotations;

    private Transform player;
    private bool isChasing = false;
    private float lastSeenTime;
    private float lastAttackTime = 0f;
    private PlayerHealth playerHealth;

    void Start()
    {
        if (wanderZone == null)
        {
            Debug.LogError("Wander Zone manquante sur " + gameObject.name);
        }

        if (rayOrigin == null)
        {
            rayOrigin = this.transform;
        }

        TryInitializePlayer();

        // Includes colliders on children, so rays that hit the creature's own body parts can be
        // ignored.
        selfColliders = GetComponentsInChildren<Collider>();
        PrecomputeRayDirections();

        PickNewRandomTarget();
        currentDirection = transform.forward;
        InitializeTailRotations();
    }

    void PrecomputeRayDirections()
    {
        // With the defaults this gives 3 × 8 + 2 = 26 rays.
        int totalRays = ringCount * raysPerRing + 2; // +2 pour haut et bas
        rayDirections = new Vector3[totalRays];
        int index = 0;

        for (int ring = 0; ring < ringCount; ring++)
        {
            // Rings spread evenly in elevation from -60° to 60°, so 3 rings sit at -60°, 0° and
            // 60°. A single ring uses 0°, which avoids dividing by zero.
            float verticalAngle = ringCount > 1
                ? Mathf.Lerp(-60f, 60f, (float)ring / (ringCount - 1))
                : 0f;

            float verticalRad = verticalAngle * Mathf.Deg2Rad;

            for (int i = 0; i < raysPerRing; i++)
            {
                // Azimuth step is 360 / raysPerRing, so 8 rays are 45° apart.
                float azimut = i * (360f / raysPerRing) * Mathf.Deg2Rad;

                // Spherical to Cartesian: y is the sine of the elevation, and both horizontal
                // parts are scaled by its cosine, giving unit length.
                rayDirections[index++] = new Vector3(
                    Mathf.Cos(verticalRad) * Mathf.Cos(azimut),
                    Mathf.Sin(verticalRad),
                    Mathf.Cos(verticalRad) * Mathf.Sin(azimut)
                ).normalized;
            }
        }

        rayDirections[index++] = Vector3.up;
        rayDirections[index++] = Vector3.down;
    }

    void Update()
    {
        if (wanderZone == null)
        {
            return;
        }

        // Retried every frame while null, so a player registered with GameManager later is still
        // picked up.
        if (player == null) TryInitializePlayer();

        CheckForPlayer();

        bool hitAny = false;
        // Computed even while chasing, and stored in the field that MoveAndRotateBody and the
        // gizmos read.
        avoidanceDirection = ComputeAvoidance(out hitAny);

        if (!isChasing) 
        {
            // Measured from the pivot, which the zone clamps, so a target near its edge stays reachable.
            float wanderDistanceToTarget = Vector3.Distance(transform.position, targetPosition);
            // Retarget on arrival, or when any ray hit an obstacle and the cooldown since the last
            // change has passed.
            if (wanderDistanceToTarget <= distanceTolerance || (hitAny && Time.time > lastChangeTime + changeCooldown))
            {
                PickNewRandomTarget();
                lastChangeTime = Time.time;
            }
        }

        MoveAndRotateBody();
    }

    void LateUpdate()
    {
        AnimateTailBones();

        // Runs after the Animator has written this frame's pose, so the zero scale is not
        // overwritten by animation.
        if (legLeft != null) legLeft.localScale = Vector3.zero;
        if (legRight != null) legRight.localScale = Vector3.zero;
        if (shlong != null) shlong.localScale = Vector3.zero;
    }

    Vector3 GetConeForward()
    {
        // Body rotation followed by the offset. With the default (0, -90, 0), the cone points
        // along the body's local -X axis.
        return transform.rotation * Quaternion.Euler(coneRotationOffset) * Vector3.forward;
    }

    void CheckForPlayer()
    {
        if (player == null) return;

        bool playerSpotted = false;

        float distToPlayer = Vector3.Distance(rayOrigin.position, player.position);
        // The player is only noticed while inside the zone's bounds, for both the proximity test
        // and the cone test.
        bool isPlayerInZone = wanderZone != null && wanderZone.bounds.Contains(player.position);

        // Proximity ignores angle and line of sight. The cone test also needs an angle within half
        // of coneAngle (30° for 60) and a Linecast clear of obstacleLayer.
        if (isPlayerInZone && distToPlayer <= proximityDistance)
        {
            playerSpotted = true; 
            isChasing = true;
            lastSeenTime = Time.time;
        }
        else if (isPlayerInZone && distToPlayer <= coneDistance)
        {
            Vector3 dirToPlayer = (player.position - rayOrigin.position).normalized;
            Vector3 coneForward = GetConeForward();

            float angle = Vector3.Angle(coneForward, dirToPlayer);

            if (angle <= coneAngle / 2f)
            {
                if (!Physics.Linecast(rayOrigin.position, player.position, obstacleLayer, QueryTriggerInteraction.Ignore))
                {
                    playerSpotted = true;
                    isChasing = true;
                    lastSeenTime = Time.time;
                }
            }
        }

        // A chase ends only after loseTargetDelay seconds without any sighting, and a fresh random
        // target then resumes wandering.
        if (!playerSpotted && isChasing)
        {
            if (Time.time - lastSeenTime > loseTargetDelay)
            {
                isChasing = false;
                PickNewRandomTarget(); 
            }
        }
    }

    void MoveAndRotateBody()
    {
        Vector3 desiredDir;
        float currentSpeed;

        if (isChasing && player != null)
        {
            float distToPlayer = Vector3.Distance(rayOrigin.position, player.position);

            // Inside attackRange the creature stops but keeps facing the player, and TryAttack
            // applies its own cooldown.
            if (distToPlayer <= attackRange)
            {
                desiredDir = (player.position - rayOrigin.position).normalized;
                currentSpeed = 0f; 
                TryAttack();
            }
            else
            {
                desiredDir = (player.position - rayOrigin.position).normalized;
                // Chase speed is moveSpeed × 1.5, so it is 3 with the default of 2.
                currentSpeed = moveSpeed * 1.5f;
            }
        }
        else
        {
            desiredDir = (targetPosition - transform.position).normalized;
            currentSpeed = moveSpeed;
        }

        if (avoidanceDirection != Vector3.zero)
        {
            // Weighted blend: at 0.8 the result leans 80% toward avoidance and 20% toward the
            // goal, then it is renormalized.
            desiredDir = Vector3.Lerp(desiredDir, avoidanceDirection, avoidanceWeight).normalized;
        }

        // Turns by a fraction deltaTime × steerSpeed of the remaining angle; at 60 fps with 1.5
        // that is about 2.5% per frame.
        currentDirection = Vector3.Slerp(currentDirection, desiredDir, Time.deltaTime * steerSpeed);

        // LookRotation needs a non-zero vector, and a zero heading also skips movement and
        // clamping for this frame.
        if (currentDirection != Vector3.zero)
        {
            Quaternion targetRotation = Quaternion.LookRotation(currentDirection);
            // The body faces the heading combined with a fixed Euler(180, 90, 0), so
            // transform.forward is not the travel direction; movement uses currentDirection
            // directly.
            Quaternion forcedOffset = Quaternion.Euler(180f, 90f, 0f);
            
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation * forcedOffset, Time.deltaTime * rotationSpeed);
            transform.position += currentDirection * currentSpeed * Time.deltaTime;

            if (wanderZone != null)
            {
                // Clamps each axis into the zone box after moving, so neither chasing nor
                // avoidance can carry the creature outside it.
                Bounds b = wanderZone.bounds;
                Vector3 clampedPos = transform.position;
                clampedPos.x = Mathf.Clamp(clampedPos.x, b.min.x, b.max.x);
                clampedPos.y = Mathf.Clamp(clampedPos.y, b.min.y, b.max.y);
                clampedPos.z = Mathf.Clamp(clampedPos.z, b.min.z, b.max.z);
                transform.position = clampedPos;
            }
        }
    }

    void TryAttack()
    {
        // At most one hit per attackCooldown. A missing PlayerHealth returns before the timer is
        // reset, so no cooldown starts.
        if (Time.time - lastAttackTime < attackCooldown) return;
        if (playerHealth == null) return;

        lastAttackTime = Time.time;
        if (animator != null) animator.SetTrigger("Attack");

        playerHealth.TakeDamage(attackDamage);
    }

    void AnimateTailBones()
    {
        if (tailBones == null || tailBones.Length == 0) return;
        if (initialTailRotations == null) return;

        // The tail beats 1.5 times faster while chasing.
        float currentWaveSpeed = isChasing ? tailWaveSpeed * 1.5f : tailWaveSpeed;

        for (int i = 0; i < tailBones.Length; i++)
        {
            if (tailBones[i] == null) continue;

            // Each bone lags the one before it by tailWaveFrequency radians, so bone 2 lags bone 0
            // by 1 rad at 0.5, which makes a travelling wave.
            float phaseOffset = i * tailWaveFrequency;
            float sineValue = Mathf.Sin((Time.time * currentWaveSpeed) - phaseOffset);

            // Swings around local up by up to ±tailWaveAmount degrees (±15° by default).
            Quaternion waveRotation = Quaternion.AngleAxis(sineValue * tailWaveAmount, Vector3.up);

            tailBones[i].localRotation = initialTailRotations[i] * waveRotation;
        }
    }

    void InitializeTailRotations()
    {
        if (tailBones != null && tailBones.Length > 0)
        {
            initialTailRotations = new Quaternion[tailBones.Length];
            for (int i = 0; i < tailBones.Length; i++)
            {
                // Null bones leave their array slot at the default value; AnimateTailBones skips
                // those bones.
                if (tailBones[i] != null)
                {
                    initialTailRotations[i] = tailBones[i].localRotation;
                }
            }
        }
    }

    void TryInitializePlayer()
    {
        // If GameManager or its player controller is absent, player stays null and CheckForPlayer
        // and chasing are skipped.
        if (GameManager.Instance != null && GameManager.Instance.playerController != null)
        {
            PlayerController pc = GameManager.Instance.playerController;
            playerHealth = pc.GetComponent<PlayerHealth>();
            player = pc.transform;
        }
    }

    Vector3 ComputeAvoidance(out bool hitAny)
    {
        Vector3 avoidanceSum = Vector3.zero;
        hitAny = false;

        if (rayDirections == null) return Vector3.zero;

        foreach (Vector3 localDir in rayDirections)
        {
            Vector3 worldDir = transform.TransformDirection(localDir);
            Ray ray = new Ray(rayOrigin.position, worldDir);

            RaycastHit hitInfo;
            if (Physics.Raycast(ray, out hitInfo, raycastDistance, obstacleLayer, QueryTriggerInteraction.Ignore))
            {
                // Hits on the creature's own colliders neither push nor count toward hitAny.
                if (IsOwnCollider(hitInfo.collider)) continue;

                hitAny = true;
                // Linear falloff: a hit at 0.5 with raycastDistance 2 gives strength 0.75, pushing
                // opposite the ray.
                float strength = 1f - (hitInfo.distance / raycastDistance);
                avoidanceSum += -worldDir * strength;
            }
        }

        // Zero means no obstacle, which MoveAndRotateBody treats as no avoidance; otherwise only
        // the summed direction matters.
        if (!hitAny) return Vector3.zero;
        return avoidanceSum.normalized;
    }

    void PickNewRandomTarget()
    {
        if (wanderZone == null) return;

        Bounds bounds = wanderZone.bounds;
        // Uniform over the whole box, including height, so a target can lie anywhere in the zone's
        // vertical range.
        targetPosition = new Vector3(
            Random.Range(bounds.min.x, bounds.max.x),
            Random.Range(bounds.min.y, bounds.max.y),
            Random.Range(bounds.min.z, bounds.max.z)
        );
    }

    bool IsOwnCollider(Collider col)
    {
        foreach (var selfCol in selfColliders)
            if (selfCol == col) return true;
        return false;
    }

    void OnDrawGizmos()
    {
        if (rayOrigin == null) return;
        // In edit mode Start has not run, so the ray directions are built here just for drawing.
        if (rayDirections == null || rayDirections.Length == 0) PrecomputeRayDirections();

        Gizmos.color = new Color(1f, 0.8f, 0f, 0.2f);
        foreach (Vector3 localDir in rayDirections)
        {
            Vector3 worldDir = transform.TransformDirection(localDir);
            Gizmos.DrawRay(rayOrigin.position, worldDir * raycastDistance);
        }

        // The cone, target and heading gizmos depend on runtime state, so they are drawn only in
        // play mode.
        if (!Application.isPlaying) return;

        Gizmos.color = isChasing ? new Color(1f, 0f, 0f, 0.3f) : new Color(0f, 0.5f, 1f, 0.2f);
        Quaternion baseRot = transform.rotation * Quaternion.Euler(coneRotationOffset);
        Vector3 coneForward = baseRot * Vector3.forward; 

        // Four edge points tilted by half the cone angle up, down, left and right. The rim is then
        // traced by rotating topPoint around the cone axis in 24 steps of 15°.
        Vector3 topPoint = rayOrigin.position + (baseRot * Quaternion.Euler(-coneAngle / 2f, 0, 0) * Vector3.forward) * coneDistance;
        Vector3 bottomPoint = rayOrigin.position + (baseRot * Quaternion.Euler(coneAngle / 2f, 0, 0) * Vector3.forward) * coneDistance;
        Vector3 leftPoint = rayOrigin.position + (baseRot * Quaternion.Euler(0, -coneAngle / 2f, 0) * Vector3.forward) * coneDistance;
        Vector3 rightPoint = rayOrigin.position + (baseRot * Quaternion.Euler(0, coneAngle / 2f, 0) * Vector3.forward) * coneDistance;

        Gizmos.DrawLine(rayOrigin.position, topPoint);
        Gizmos.DrawLine(rayOrigin.position, bottomPoint);
        Gizmos.DrawLine(rayOrigin.position, leftPoint);
        Gizmos.DrawLine(rayOrigin.position, rightPoint);

        int segments = 24;
        Vector3 previousPoint = topPoint;
        for (int i = 1; i <= segments; i++)
        {
            Quaternion rotation = Quaternion.AngleAxis((float)i / segments * 360f, coneForward);
            Vector3 nextPoint = rayOrigin.position + rotation * (topPoint - rayOrigin.position);
            Gizmos.DrawLine(previousPoint, nextPoint);
            previousPoint = nextPoint;
        }

        if (wanderZone != null)
        {
            if (isChasing && player != null)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(player.position, 0.5f);
                Gizmos.DrawLine(rayOrigin.position, player.position);
            }
            else
            {
                Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
                Gizmos.DrawWireSphere(targetPosition, 0.3f);
                Gizmos.DrawLine(rayOrigin.position, targetPosition);
            }
        }

        if (avoidanceDirection != Vector3.zero)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawRay(rayOrigin.position, avoidanceDirection * 2f);
        }

        Gizmos.color = Color.cyan;
        Gizmos.DrawRay(rayOrigin.position, currentDirection * 2f);
    }
}
