using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.VFX;

/// <summary>
/// Système de grappin avec lock-on cursor (style Ghostrunner).
/// Détecte les surfaces grapplables et utilise un VFX Graph pour la corde d'énergie.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class GrappleSystem : MonoBehaviour
{
    /// <summary>
    /// Every grapple needs cameraTransform. Start only fills it in from Camera.main when that
    /// exists.
    /// </summary>
    [Header("References")]
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private LayerMask grappableMask;
    
    [Header("VFX Settings")]
    [SerializeField] private VisualEffect grappleVFX; // Ton VFX Graph
    [SerializeField] private Transform vfxSpawnPoint; // Depuis le bras/l'arme
    
    [Tooltip("Doit correspondre à la vitesse de tes particules dans le VFX Graph !")]
    [SerializeField] private float vfxTravelSpeed = 50f;

    [Header("Grapple Detection")]
    [SerializeField] private float maxGrappleDistance = 50f;
    [SerializeField] private float minGrappleDistance = 2f;
    
    [Header("Aim Assist (Ghostrunner Style)")]
    [Tooltip("Angle du cône de détection autour du centre de l'écran (degrés)")]
    [SerializeField] private float aimAssistAngle = 25f;
    
    [Tooltip("Nombre de raycasts dans le cône (plus = plus précis mais plus coûteux)")]
    [SerializeField] private int aimAssistRayCount = 16;
    
    [Tooltip("Refresh rate de la détection de lock (secondes)")]
    [SerializeField] private float lockRefreshRate = 0.05f;
    
    [Header("Grapple Physics")]
    [SerializeField] private float grappleSpeed = 25f;
    [SerializeField] private float maxGrappleDuration = 3f;
    [SerializeField] private float arrivalBoostForce = 20f;
    [SerializeField] private bool disableGravityDuringGrapple = true;
    
    private Rigidbody rb;
    private InputAction interactAction;
    
    // États internes
    private Vector3 grappleTarget;
    private bool isShootingHook;
    private bool isPulling;
    private float hookTravelTimer;
    private float grappleTimer;
    
    // Lock-on détection
    private bool hasLockedTarget;
    private Vector3 lockedTargetPoint;
    private float lockRefreshTimer;
    private PlayerHealth playerHealth;

    #region Unity Methods

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Start()
    {
        interactAction = InputSystem.actions["Interact"];
        playerHealth = GetComponent<PlayerHealth>();
        
        if (cameraTransform == null && Camera.main != null)
        {
            cameraTransform = Camera.main.transform;
        }
    }

    void Update()
    {
        // Mort check
        if (playerHealth.IsDead) return;

        // 1. Détection continue de la cible (quand on ne grappe pas)
        if (!isShootingHook && !isPulling)
        {
            // Throttled scan. A lock stays valid between scans, so a press can use a point up to
            // lockRefreshRate seconds old.
            lockRefreshTimer -= Time.deltaTime;
            if (lockRefreshTimer <= 0f)
            {
                lockRefreshTimer = lockRefreshRate;
                ScanForLockTarget();
            }
        }
        else
        {
            // The refresh timer is left as is, so the first frame after a grapple ends rescans at
            // once.
            hasLockedTarget = false;
        }

        // Lancer le grappin
        if (interactAction.WasPressedThisFrame())
        {
            TryStartGrapple();
        }

        // Gérer le trajet du VFX
        if (isShootingHook)
        {
            // Without grappleVFX or vfxSpawnPoint the timer is never set and keeps its last value
            // of zero or below, so pulling starts in the same Update as the press.
            hookTravelTimer -= Time.deltaTime;
            if (hookTravelTimer <= 0f)
            {
                StartPulling();
                if (grappleVFX != null) grappleVFX.Stop();
            }
        }

        // Gérer le grappin pendant la tension
        if (isPulling)
        {
            // Hard cap on pull time. The pull ends after maxGrappleDuration even if the target was
            // never reached.
            grappleTimer -= Time.deltaTime;
            if (grappleTimer <= 0f)
            {
                EndGrapple();
            }
        }
    }

    void FixedUpdate()
    {
        // Forces are applied here rather than in Update so they run at the physics step.
        if (isPulling)
        {
            ApplyGrapplePhysics();
        }
    }

    #endregion

    #region Public API

    /// <summary>
    /// True during the hook's travel as well as the pull.
    /// </summary>
    public bool IsGrappling => isPulling || isShootingHook;
    public bool HasLockTarget => hasLockedTarget;
    public Vector3 LockedTargetPoint => lockedTargetPoint;
    public Transform CameraTransform => cameraTransform;
    public float MaxGrappleDistance => maxGrappleDistance;
    public float AimAssistAngle => aimAssistAngle;

    /// <summary>
    /// Force l'arrêt du grappin (utilisé par le wall jump).
    /// </summary>
    public void ForceEndGrapple()
    {
        EndGrapple();
    }

    /// <summary>
    /// Réinitialise l'état du grappin (utilisé pour les respawns).
    /// </summary>
    public void ResetGrapple()
    {
        EndGrapple();
        hasLockedTarget = false;
    }

    #endregion

    #region Detection System (Ghostrunner Style)

    /// <summary>
    /// Scanne en continu pour trouver la meilleure cible via lock-on cursor.
    /// Utilise un cône de détection + raycast pour une visée précise.
    /// </summary>
    private void ScanForLockTarget()
    {
        if (cameraTransform == null) return;

        Vector3 origin = cameraTransform.position;
        Vector3 lookDir = cameraTransform.forward;

        // 1. Raycast direct au centre de la caméra (priorité absolue)
        if (TryRaycast(lookDir, origin, out RaycastHit centerHit))
        {
            // A grappable surface straight under the crosshair always beats any aim-assist
            // candidate.
            hasLockedTarget = true;
            lockedTargetPoint = centerHit.point;
            return;
        }

        // 2. Cône de détection autour du centre (aim assist)
        Collider[] nearby = Physics.OverlapSphere(origin, maxGrappleDistance, grappableMask);
        Vector3 bestPoint = Vector3.zero;
        float bestScore = float.MaxValue;
        bool found = false;

        foreach (Collider col in nearby)
        {
            // Skips the player's own body.
            if (col.attachedRigidbody == rb) continue;

            // Aims at the part of the collider nearest the far end of the view line, so long
            // surfaces lock near where the player looks.
            Vector3 toTarget = (col.ClosestPoint(origin + lookDir * maxGrappleDistance)) - origin;
            float distance = toTarget.magnitude;

            if (distance < minGrappleDistance || distance > maxGrappleDistance) continue;

            // Vérifier si dans le cône
            float angle = Vector3.Angle(lookDir, toTarget);
            if (angle > aimAssistAngle) continue;

            // Raycast de vérification de ligne de vue
            Vector3 targetDir = toTarget.normalized;
            // Checked against every layer, with triggers ignored. A non-grappable blocker rejects
            // the candidate, and the point kept is the ray's hit, which may lie on a different
            // grappable collider.
            if (Physics.Raycast(origin, targetDir, out RaycastHit hit, distance, ~0, QueryTriggerInteraction.Ignore))
            {
                if (IsGrappable(hit.collider))
                {
                    // Score basé sur angle + distance
                    float score = angle + (hit.distance / maxGrappleDistance) * 5f;
                    if (score < bestScore)
                    {
                        bestScore = score;
                        bestPoint = hit.point;
                        found = true;
                    }
                }
            }
        }

        // No candidate clears the lock.
        hasLockedTarget = found;
        if (found)
        {
            lockedTargetPoint = bestPoint;
        }
    }

    /// <summary>
    /// Tente un raycast et retourne true si la surface est grapplable.
    /// </summary>
    private bool TryRaycast(Vector3 direction, Vector3 origin, out RaycastHit hit)
    {
        // Only the first thing hit counts, so a grappable surface behind a non-grappable one
        // fails.
        if (!Physics.Raycast(origin, direction, out hit, maxGrappleDistance, ~0, QueryTriggerInteraction.Ignore))
            return false;

        return IsGrappable(hit.collider);
    }

    /// <summary>
    /// Vérifie si le collider est sur un layer grappable.
    /// </summary>
    private bool IsGrappable(Collider col)
    {
        // Layer bit test. The collider counts when its layer is set in grappableMask.
        return (grappableMask.value & (1 << col.gameObject.layer)) != 0;
    }

    #endregion

    #region Grapple Execution

    private void TryStartGrapple()
    {
        // The target cannot change while the hook travels or pulls.
        if (isShootingHook || isPulling) return;

        if (hasLockedTarget)
        {
            StartGrapple(lockedTargetPoint);
        }
    }

    private void StartGrapple(Vector3 targetPoint)
    {
        grappleTarget = targetPoint;
        isShootingHook = true;
        isPulling = false;

        if (grappleVFX != null && vfxSpawnPoint != null)
        {
            grappleVFX.transform.position = vfxSpawnPoint.position;
            
            Vector3 direction = (grappleTarget - vfxSpawnPoint.position).normalized;

            // These names must match the properties exposed on the VFX Graph.
            grappleVFX.SetVector3("InitialPos", vfxSpawnPoint.position);
            grappleVFX.SetVector3("DirectionTarget", direction);
            grappleVFX.SetFloat("Speed", vfxTravelSpeed);
            grappleVFX.SendEvent("OnGrapple");

            // Calcul du temps avant l'impact
            float distance = Vector3.Distance(vfxSpawnPoint.position, targetPoint);
            // The travel time comes from the spawn point, not the body: 30 m at 50 gives 0.6 s.
            // vfxTravelSpeed must be above zero, since at zero the timer is infinite and the pull
            // never starts.
            hookTravelTimer = distance / vfxTravelSpeed;
            
            // Particles live exactly as long as the hook travels, so they die at the target.
            grappleVFX.SetFloat("Lifetime", hookTravelTimer);
        }
    }

    private void StartPulling()
    {
        isShootingHook = false;
        isPulling = true;
        grappleTimer = maxGrappleDuration;

        // Suspendre la gravité pour le rail physique
        if (disableGravityDuringGrapple)
        {
            rb.useGravity = false;
        }
    }

    private void ApplyGrapplePhysics()
    {
        Vector3 dirToTarget = (grappleTarget - transform.position).normalized;
        float distToTarget = Vector3.Distance(transform.position, grappleTarget);

        // Tolérance (zone de destruction)
        if (distToTarget <= minGrappleDistance)
        {
            rb.linearVelocity = Vector3.zero;
            rb.AddForce(cameraTransform.forward * arrivalBoostForce, ForceMode.VelocityChange);
            EndGrapple();
            return;
        }
        
        // Slows down over the last 8 m. With grappleSpeed 25: 25 at 8 m or more, 12.5 at 4 m, 6.25
        // at 2 m. The floor of 4 only applies below 1.28 m.
        float dynamicSpeed = grappleSpeed * Mathf.Clamp01(distToTarget / 8f);
        dynamicSpeed = Mathf.Max(dynamicSpeed, 4f);

        // La tension ne doit agir que sur la vitesse dans l'axe du grappin
        // pour éviter d'annuler l'input du joueur ou les autres forces.
        float velocityInTargetDir = Vector3.Dot(rb.linearVelocity, dirToTarget);
        
        // Si on va plus vite que la vitesse cible dans la direction du grappin, on freine l'excès
        if (velocityInTargetDir > dynamicSpeed)
        {
            // Removes only the excess along the rope, so sideways velocity from input or other
            // forces is kept.
            Vector3 correction = dirToTarget * (velocityInTargetDir - dynamicSpeed);
            rb.linearVelocity -= correction;
        }

        // On garde la force pour accélérer vers la cible, mais on évite l'overshoot
        Vector3 tensionForce = dirToTarget * (dynamicSpeed - velocityInTargetDir) * 15f;
        rb.AddForce(tensionForce, ForceMode.Acceleration);

        // --- VFX OS SUPPORT ---
        float remainingTime = distToTarget / grappleSpeed;
        if (grappleVFX != null) grappleVFX.SetFloat("LifetimeOS", remainingTime);
    }

    private void OnTriggerEnter(Collider other)
    {
        // On ignore tout si le grappin n'est pas actif
        if (!isPulling && !isShootingHook) return;

        // Si pendant la tension du grappin le joueur rencontre des murs (les colliders physiques où se tire le VFX)...
        if ((grappableMask.value & (1 << other.gameObject.layer)) == 0) return;
        
        // ... il arrive à destination, on détruit l'inertie, et on lui applique l'éjection avant de couper le grappin.
        rb.linearVelocity = Vector3.zero;
        // Touching a grappable trigger ends the grapple with the same boost as arrival, and this
        // can happen while the hook is still in flight.
        rb.AddForce(cameraTransform.forward * arrivalBoostForce, ForceMode.VelocityChange);
        
        EndGrapple();
    }

    /// <summary>
    /// Also runs when no grapple is active. With the flag set, gravity is always switched back on,
    /// which respawns rely on.
    /// </summary>
    private void EndGrapple()
    {
        isShootingHook = false;
        isPulling = false;

        if (disableGravityDuringGrapple)
        {
            rb.useGravity = true;
        }

        // Arrêter le VFX s'il était actif
        if (grappleVFX != null)
        {
            grappleVFX.Stop();
        }
    }

    #endregion

    #region Debug Visualization

    private void OnDrawGizmos()
    {
        if (hasLockedTarget)
        {
            // Cible verrouillée
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(lockedTargetPoint, 0.3f);
        }

        if (isShootingHook || isPulling)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, grappleTarget);
            Gizmos.DrawSphere(grappleTarget, 0.2f);
        }
    }

    #endregion
}
