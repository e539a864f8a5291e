/*
 * Detects a climbable ledge in front of the character and pulls the character up onto it. Each
 * Update, while idle and off cooldown, DetectLedge casts forward rays at feet, chest and head
 * height, and a downward ray finds the top. StartGrabbing makes the Rigidbody kinematic, disables
 * the PlayerController and records the start and destination. FixedUpdate then moves the body
 * between them while Update lowers the camera target along a curve. When the timer reaches
 * grabCameraDuration, ClimbUp places the body, restores physics and control, applies an exit
 * impulse and re-enables detection after detectionCooldown.
 */
using UnityEngine;
using UnityEngine.Audio;

public class LedgeGrab : MonoBehaviour
{
    [Header("Paramètres de Détection")]
    public float forwardRayLength = 1.2f;
    public float chestRayHeight = 0.8f;
    public float feetRayHeight = 0.2f;
    public float headRayHeight = 1.8f;
    public float raycastDownDistance = 2f;
    public float detectionCooldown = 1f;
    public float climbSpeed = 5f;
    public LayerMask climbableLayer;

    [Header("Mouvement")]
    public PlayerController controller;

    [Header("Camera - Grab Effect")]
    public float grabCameraDuration = 0.5f;
    public float grabCameraLowerAmount = 0.25f;
    /// <summary>
    /// Maps normalized grab time to the lowering fraction: 0 keeps the original camera height, and
    /// 1 lowers it by the full grabCameraLowerAmount.
    /// </summary>
    public AnimationCurve grabCameraCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Header("Positionnement")]
    public float grabOffsetForward = 0.3f;
    /// <summary>
    /// ledgeDestination is the ledge top plus grabOffsetForward along the wall hit normal plus
    /// grabOffsetUp straight up. For example, a top at (0,2,5) on a wall facing -Z gives
    /// (0,3.2,4.7) with the defaults.
    /// </summary>
    public float grabOffsetUp = 1.2f;

    [Header("Boost de sortie")]
    public float boostImpulseForward = 5f;
    public float boostImpulseUp = 3f;

    [Header("Son")]
    private AudioSource audioSource;
    public AudioClip[] grabSounds;
    public AudioMixerGroup audioMixerGroup;
    [Range(0f, 0.2f)] public float pitchVariability = 0.1f;

    [Header("Debug")]
    public bool debugMode = true;

    /// <summary>
    /// canDetect is false from StartGrabbing until EnableDetection runs, so it covers the whole
    /// grab plus the delay after climbing.
    /// </summary>
    private bool canDetect = true;
    private bool isGrabbing = false;
    private bool isInGrabAnimation = false;
    private Vector3 ledgeDestination;
    private Vector3 grabStartPosition;
    private float grabCameraTimer = 0f;
    private float originalCameraHeight;
    private float targetCameraHeight;
    private float detectionTimer = 0f;
    private float originalLeftHandWeight;
    private Rigidbody rb;
    private Vector3 lastGrabbedPoint;
    private bool wasDynamic;
    private RigidbodyConstraints originalConstraints;
    void Start()
    {
        // The Rigidbody is optional; every use below is null-checked.
        rb = GetComponent<Rigidbody>();
        canDetect = true;
        if (rb != null)
        {
            originalConstraints = rb.constraints;
        }

        // The source is created here and used only by PlayGrabSound, so the random pitch changes
        // affect nothing else.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.outputAudioMixerGroup = audioMixerGroup;
    }

    void Update()
    {
        // The timer keeps counting below zero while idle; detection only needs it to be at or
        // below zero with no grab in progress.
        detectionTimer -= Time.deltaTime;

        if (!isGrabbing && !isInGrabAnimation && canDetect && detectionTimer <= 0)
        {
            DetectLedge();
        }

        if (isInGrabAnimation)
        {
            UpdateGrabCamera();
            // grabCameraTimer advances only in UpdateGrabCamera, so ClimbUp runs on the first
            // Update where that timer reaches the duration.
            if (grabCameraTimer >= grabCameraDuration)
            {
                ClimbUp();
            }
        }
    }

    void FixedUpdate()
    {
        if (isInGrabAnimation)
        {
            // Position follows the same timer as the camera. With a duration of 0.5 and a timer of
            // 0.25, the body sits halfway between start and destination. Writing
            // transform.position works here because the body is kinematic during the grab.
            float t = Mathf.Clamp01(grabCameraTimer / grabCameraDuration);
            Vector3 newPosition = Vector3.Lerp(grabStartPosition, ledgeDestination, t);
            transform.position = newPosition;
        }
    }

    void DetectLedge()
    {
        Vector3 origin = transform.position;
        Vector3 forward = transform.forward;

        RaycastHit headHit;
        // Each ray starts at the pivot plus its height, goes along the facing direction for
        // forwardRayLength, and counts only hits on climbableLayer.
        bool headRay = Physics.Raycast(origin + Vector3.up * headRayHeight, forward, out headHit, forwardRayLength, climbableLayer);

        RaycastHit chestHit;
        bool chestRay = Physics.Raycast(origin + Vector3.up * chestRayHeight, forward, out chestHit, forwardRayLength, climbableLayer);

        RaycastHit feetHit;
        bool feetRay = Physics.Raycast(origin + Vector3.up * feetRayHeight, forward, out feetHit, forwardRayLength, climbableLayer);

        if (debugMode && !headRay && (chestRay || feetRay))
        {
            Debug.Log($"Head: {(headRay ? "HIT" : "EMPTY")}, Chest: {(chestRay ? "HIT" : "EMPTY")}, Feet: {(feetRay ? "HIT" : "EMPTY")}");
        }

        // A blocked chest or feet ray with a clear head ray means the obstacle's top is below head
        // height. A blocked head ray means it reaches head height and is skipped.
        if (!headRay && (chestRay || feetRay))
        {
            // When both lower rays hit, the feet hit is preferred.
            RaycastHit hit = feetRay ? feetHit : chestHit;
            // The probe starts 0.1 past the wall face at head-ray height, which the head ray found
            // clear, so above any top lower than the head, then goes down.
            Vector3 checkPoint = hit.point + forward * 0.1f + Vector3.up * (origin.y + headRayHeight - hit.point.y);

            RaycastHit topHit;
            // Example: with the pivot at y=0 and a feet hit at y=0.2, the probe starts at y=1.8,
            // and with raycastDownDistance 2 any top down to y=-0.2 is found.
            if (Physics.Raycast(checkPoint, Vector3.down, out topHit, raycastDownDistance, climbableLayer))
            {
                // A top point within 0.1 of the last grabbed one is rejected, so the same edge is
                // not grabbed again right away.
                if (Vector3.Distance(topHit.point, lastGrabbedPoint) > 0.1f)
                {
                    StartGrabbing(topHit.point, hit.normal);
                    // This sets the timer, but canDetect, cleared in StartGrabbing, is what
                    // actually blocks detection until EnableDetection.
                    detectionTimer = detectionCooldown;
                }
            }
            else if (debugMode)
            {
                Debug.Log("Pas de rebord détecté en raycast descendant.");
            }
        }
    }

    void PlayGrabSound()
    {
        // With an empty clip array nothing plays. Pitch is randomized per grab; a variability of
        // 0.1 gives a pitch between 0.9 and 1.1.
        if (audioSource != null && grabSounds.Length > 0)
        {
            int index = Random.Range(0,grabSounds.Length);
            AudioClip clip = grabSounds[index];


            audioSource.pitch = Random.Range(1f - pitchVariability, 1f + pitchVariability);

            audioSource.PlayOneShot(clip);
        }
    }

    void StartGrabbing(Vector3 grabPoint, Vector3 wallNormal)
    {
        isGrabbing = true;
        isInGrabAnimation = true;
        grabCameraTimer = 0f;

        lastGrabbedPoint = grabPoint;
        canDetect = false;

        grabStartPosition = transform.position;

        PlayGrabSound();

        SwimmingController swimController = GetComponent<SwimmingController>();
        if (swimController != null && swimController.IsSwimming)
        {
            swimController.ExitWater();
        }

        // A disabled PlayerController gets no update callbacks, so it cannot move the body during
        // the scripted climb; ClimbUp re-enables it.
        if (controller != null)
        {
            controller.enabled = false;
        }

        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            wasDynamic = !rb.isKinematic;
            // Kinematic mode stops gravity and forces from acting, so FixedUpdate alone drives the
            // position.
            rb.isKinematic = true;
        }

        if (controller != null && controller.vcamTarget != null)
        {
            // Heights are captured only when a camera target exists; ClimbUp restores
            // originalCameraHeight under the same check.
            originalCameraHeight = controller.vcamTarget.localPosition.y;
            targetCameraHeight = originalCameraHeight - grabCameraLowerAmount;
        }

        ledgeDestination = grabPoint + (wallNormal * grabOffsetForward) + (Vector3.up * grabOffsetUp);

        if (debugMode)
        {
            Debug.Log($"Accroché au rebord! Position: {ledgeDestination}");
        }
    }

    void UpdateGrabCamera()
    {
        grabCameraTimer += Time.deltaTime;
        float t = Mathf.Clamp01(grabCameraTimer / grabCameraDuration);

        float curveValue = grabCameraCurve.Evaluate(t);

        if (controller != null && controller.vcamTarget != null)
        {
            Vector3 camLocalPos = controller.vcamTarget.localPosition;
            // With the default ease curve, t=0.5 evaluates to 0.5, so the target sits half of
            // grabCameraLowerAmount below its original height.
            camLocalPos.y = Mathf.Lerp(originalCameraHeight, targetCameraHeight, curveValue);
            controller.vcamTarget.localPosition = camLocalPos;
        }
    }

    void ClimbUp()
    {
        isInGrabAnimation = false;
        isGrabbing = false;

        // Snaps to the exact destination, since the last FixedUpdate lerp may have run before t
        // reached 1.
        transform.position = ledgeDestination;

        if (rb != null)
        {
            rb.isKinematic = false;
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;

            // Uses the character's own forward plus world up: 5 forward and 3 up by default. As an
            // impulse, it changes velocity by that vector divided by the body's mass.
            Vector3 boostDirection = (transform.forward * boostImpulseForward) + (Vector3.up * boostImpulseUp);
            rb.AddForce(boostDirection, ForceMode.Impulse);

            if (debugMode)
            {
                Debug.Log($"Boost appliqué! Forward: {boostImpulseForward}, Up: {boostImpulseUp}");
            }
        }

        if (controller != null)
        {
            if (controller.vcamTarget != null)
            {
                Vector3 camLocalPos = controller.vcamTarget.localPosition;
                camLocalPos.y = originalCameraHeight;
                controller.vcamTarget.localPosition = camLocalPos;
            }

            controller.enabled = true;
        }

        // A second exit from swimming is attempted after the next physics step, once the restored
        // physics has run.
        StartCoroutine(EnsureExitWater());
        // Detection stays off for detectionCooldown seconds after landing. EnableDetection also
        // zeroes the timer, so the next check can run at once.
        Invoke("EnableDetection", detectionCooldown);

        if (debugMode)
        {
            Debug.Log("Hissé sur le bloc!");
        }
    }

    private System.Collections.IEnumerator EnsureExitWater()
    {
        yield return new WaitForFixedUpdate();
        SwimmingController swimController = GetComponent<SwimmingController>();
        if (swimController != null && swimController.IsSwimming)
        {
            swimController.ExitWater();
        }
    }

    void EnableDetection()
    {
        canDetect = true;
        detectionTimer = 0;
    }

    /// <summary>
    /// Editor drawing of the three forward probes. The green down ray uses the Default layer and a
    /// fixed 0.5 height rather than climbableLayer and head height as in DetectLedge.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (debugMode)
        {
            Vector3 o = transform.position;
            Vector3 f = transform.forward;

            Gizmos.color = Color.blue;
            Vector3 headPos = o + Vector3.up * headRayHeight;
            Gizmos.DrawRay(headPos, f * forwardRayLength);
            Gizmos.DrawWireSphere(headPos, 0.1f);

            Gizmos.color = Color.red;
            Vector3 chestPos = o + Vector3.up * chestRayHeight;
            Gizmos.DrawRay(chestPos, f * forwardRayLength);
            Gizmos.DrawWireSphere(chestPos, 0.1f);

            Gizmos.color = Color.yellow;
            Vector3 feetPos = o + Vector3.up * feetRayHeight;
            Gizmos.DrawRay(feetPos, f * forwardRayLength);
            Gizmos.DrawWireSphere(feetPos, 0.1f);

            RaycastHit hit;
            if (Physics.Raycast(feetPos, f, out hit, forwardRayLength, LayerMask.GetMask("Default")))
            {
                Gizmos.color = Color.green;
                Gizmos.DrawRay(hit.point + f * 0.1f + Vector3.up * 0.5f, Vector3.down * raycastDownDistance);
                Gizmos.DrawWireSphere(hit.point, 0.15f);
            }

            // The destination marker is drawn only during a grab in Play mode.
            if (Application.isPlaying && isInGrabAnimation)
            {
                Gizmos.color = Color.magenta;
                Gizmos.DrawWireCube(ledgeDestination, Vector3.one * 0.2f);

                Gizmos.color = Color.white;
                Gizmos.DrawLine(transform.position, ledgeDestination);
            }
        }
    }
}
