/*
 * A first-person controller for a Rigidbody body. It reads move, look, jump, sprint and crouch
 * input, and in FixedUpdate it drives walking, sliding and extra fall gravity. It layers camera
 * effects (recoil spring, noise shake, pitch impulse, damped bounce, FOV kicks, head bob, slide
 * rumble) onto the virtual camera's target transform. Update advances each effect's timers and
 * offsets, and LateUpdate sums them into the final pitch and roll. StartQTE or StopActions enter a
 * QTE mode: the body turns kinematic, its colliders are disabled, Update and FixedUpdate return
 * early and LateUpdate only aims at a target, until StopQTE or ResumeActions restore it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Awake reads the Rigidbody without a null check, and this attribute makes Unity add one when the
/// component is attached.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PlayerController : MonoBehaviour
{
    [Header("Settings")]
    public float moveSpeed = 5f;
    /// <summary>
    /// Mouse sensitivity multiplies the per-frame mouse delta directly. Controller sensitivity is
    /// multiplied by 100 and deltaTime in HandleRotation.
    /// </summary>
    public float mouseSensitivity = 0.1f;
    /// <summary>
    /// While aiming, HandleDynamicFOV uses the aim values outright. Otherwise it blends toward them
    /// as horizontal speed rises from walk to sprint speed.
    /// </summary>
    public float aimMouseSensitivity = 0.1f;
    public float controllerSensitivity = 1.5f;
    public float aimControllerSensitivity = 1.5f;
    public float jumpForce = 5f;
    public float sprintMultiplier = 1.5f;

    /// <summary>
    /// crouchHeight is the camera target's local Y while crouched, not a collider size. standHeight
    /// is the length of the upward ray that CanUncrouch casts.
    /// </summary>
    public float crouchHeight = 0.1f;
    public float standHeight = 1.8f;

    [Header("Physics")]
    public float gravityMultiplier = 3f;

    /// <summary>
    /// SetCrouchState keeps exactly one of these two objects active. Awake dereferences both
    /// without a check, so both must be assigned.
    /// </summary>
    public GameObject collisionCrouch, collisionStandup;

    [Header("Dynamic FOV Settings")]
    public float baseFOV = 60f;
    public float maxFOV = 75f;
    /// <summary>
    /// The per-second lerp rate of the camera FOV toward its target. It is raised by half while
    /// aiming.
    /// </summary>
    public float fovSensitivity = 10f;

    [Header("Aim Settings")]
    public float aimFOV = 20f;

    [Header("Head Bob Settings")]
    public float bobSpeed = 10f;
    public float bobAmount = 0.05f;

    [Header("Landing & Impact")]
    public float landingStiffness = 5f;
    /// <summary>
    /// The dip equals the fall speed times this value, capped at 0.4. A 12 m/s landing gives 0.6,
    /// which is clamped to 0.4.
    /// </summary>
    public float landingImpactStrength = 0.05f;
    /// <summary>
    /// IsGrounded reports false for 0.15 s after this time, so a ray still touching the floor just
    /// after launch doesn't count as ground. The start value of -1 means no suppression at startup.
    /// </summary>
    private float lastJumpTime = -1f;

    [Header("References")]
    public Transform cameraTransform;
    public Camera OnTopCamera;
    public LayerMask ground;
    /// <summary>
    /// Set from outside. It makes IsGrounded false and makes FixedUpdate skip both the extra
    /// gravity and HandlePhysicsMovement.
    /// </summary>
    [HideInInspector] public bool isClimbing = false;

    [System.Serializable]
    public class SlideSettings
    {
        /// <summary>
        /// StartSlide adds this to the current flat speed, then caps the result at maxSlideSpeed.
        /// </summary>
        public float slideForce = 18f;
        public float slideDuration = 1.5f;
        public float slideJumpBoost = 1.3f;
        public float maxSlideSpeed = 28f;
        /// <summary>
        /// A slide ends as soon as flat speed drops below this or slideTimer runs out.
        /// </summary>
        public float slideMinSpeed = 3.5f;
        /// <summary>
        /// Flat speed lost per second during a slide, applied with MoveTowards so it never
        /// overshoots zero.
        /// </summary>
        public float slideDeceleration = 3.5f;
        /// <summary>
        /// Scaled by slope steepness (1 minus the cosine of the slope angle) to give the extra
        /// acceleration along the slope.
        /// </summary>
        public float slideSlopeFactor = 10f;
        public float slideCameraTilt = 14f;
        public float slideFovKick = 8f;
        /// <summary>
        /// After a slide ends, ordinary jumps are refused for this long. Slide jumps are handled
        /// before that check.
        /// </summary>
        public float postSlideJumpCooldown = 0.1f;

        [Header("Slide VFX")]
        public float slideSpeedFovBoost = 22f;
        public float slideForwardTilt = 6f;
        public float slideVibrateIntensity = 0.45f;

        [HideInInspector] public float slideFovBoost;
        [HideInInspector] public float slideForwardTiltCurrent;
        [HideInInspector] public Vector3 slideRumble = Vector3.zero;
        /// <summary>
        /// Awake randomizes these noise seeds so the two rumble axes don't move in lockstep.
        /// </summary>
        [HideInInspector] public float slideRumbleNoiseX, slideRumbleNoiseY;
    }

    [SerializeField] public SlideSettings slideSetting;

    public bool isSliding;
    float slideTimer;
    /// <summary>
    /// Counts down in Update and blocks ordinary jumps in OnJump while above zero.
    /// </summary>
    float postSlideJumpTimer;
    /// <summary>
    /// Fixed when the slide starts. Later slope forces follow it, not current input.
    /// </summary>
    Vector3 slideDirection;
    /// <summary>
    /// While true, the slide timer is frozen at a minimum of 0.1 s and StopSlide returns without
    /// ending the slide.
    /// </summary>
    bool slidePlatformActive;

    /// <summary>
    /// OnJump invokes this once on a slide jump and then clears it, so each subscription fires at
    /// most once.
    /// </summary>
    [HideInInspector] public System.Action onSlidePlatformJump;

    [Header("Cinemachine")]
    public Transform vcamTarget;
    public Unity.Cinemachine.CinemachineCamera vCam;

    [Header("Camera Recoil Limits")]
    [Tooltip("Angle maximum ABSOLU de la caméra vers le haut (limite pour ne pas regarder en arrière)")]
    [Range(60f, 150f)]
    public float maxCameraRecoilAngle = 90f;

    [Tooltip("Délai avant que le recul commence à revenir (en secondes)")]
    public float recoilRecoveryDelay = 0.08f;

    /// <summary>
    /// These defaults hold only until AddCameraRecoil, TriggerCameraShake, TriggerRecoilImpulse,
    /// TriggerFovKick or TriggerCameraBounce overwrite them with per-call values.
    /// </summary>
    private float cameraRecoilRecoverySpeed = 8f;
    private float shakeDuration = 0.2f;
    private Vector3 shakeRotation = Vector3.zero;
    private float impulseDuration = 0.06f;
    private float fovKickRecoverySpeed = 15f;
    /// <summary>
    /// Used as an angular rate in Sin(frequency × time), so 25 gives a period of about 0.25 s.
    /// </summary>
    private float bounceFrequency = 25f;
    private float bounceDamping = 8f;
    private float springReturnSpeed = 15f;
    private float springOvershoot = 0.15f;

    private float defaultPosY;
    float bobTimer;
    /// <summary>
    /// The vertical speed from the previous Update. On a landing frame, OnLand receives this value,
    /// which was recorded before ground contact.
    /// </summary>
    private float lastVelocityY;
    /// <summary>
    /// Update compares this with the current IsGrounded result to detect the frame on which the
    /// player lands.
    /// </summary>
    private bool wasGrounded;

    [Header("QTE Dodge Camera Effect")]
    public float dodgeCameraAngle = 8f;
    public float dodgeSideDistance = 0.2f;
    public float dodgeCameraDuration = 0.12f;
    public float dodgeCameraReturnSpeed = 12f;
    public float qteArmTrackingSpeed = 25f;

    /// <summary>
    /// Roll and sideways offsets written by DodgeCameraCoroutine. The roll is added in both
    /// LateUpdate branches, but the side offset is applied only in the QTE branch.
    /// </summary>
    private float dodgeCameraOffset = 0f;
    private float dodgeSideOffset = 0f;
    private bool isDodgingCamera = false;
    private float currentQTEXRotation;

    /// <summary>
    /// Roll lerped by HandleCameraJuice toward the strafe or slide tilt, then added into the final
    /// roll.
    /// </summary>
    [HideInInspector] public float cameraTilt;
    private float recoilRecoveryTimer;
    /// <summary>
    /// The upward recoil kick not yet recovered. HandleCameraRecoil springs it back to zero, and
    /// HandleRotation widens its upward clamp by it.
    /// </summary>
    private float appliedRecoilX;
    /// <summary>
    /// StopActions saves the velocity here and ResumeActions restores it. Zero means there is
    /// nothing to restore.
    /// </summary>
    private Vector3 savedVelocity = Vector3.zero;

    [Header("Momentum Settings")]
    public float groundAcceleration = 100f;
    /// <summary>
    /// When ground speed exceeds the target, this is the per-second lerp rate back toward the
    /// target, so momentum bleeds off gradually instead of snapping.
    /// </summary>
    public float momentumDecay = 5f;

    [Header("Camera Shake Limits")]
    float shakeTimer;
    float shakeIntensity;
    float shakeNoiseOffsetX, shakeNoiseOffsetY, shakeNoiseOffsetZ;

    /// <summary>
    /// Impulse state. The offset follows a half-sine over impulseDuration and is added to pitch.
    /// </summary>
    float impulseTimer;
    float impulseForce;
    float currentImpulseOffset;

    /// <summary>
    /// An extra FOV in degrees added by slides and TriggerFovKick, then decayed by HandleFovKick.
    /// </summary>
    float fovKickOffset;

    /// <summary>
    /// Bounce state. The amplitude decays each frame, and the offset is a damped sine added to
    /// pitch.
    /// </summary>
    float bounceAmplitude;
    float bounceTimer;
    float currentBounceOffset;
    /// <summary>
    /// The recoil spring's current angular speed in degrees per second.
    /// </summary>
    float recoilVelocity;

    Animator anim;

    [Header("State")]
    public bool playerCantMove;
    bool lightFlashOn = true;

    PlayerInput playerInput;
    InputAction sprintAction;
    InputAction crouchAction;
    InputAction moveAction;
    /// <summary>
    /// Read in Update and consumed by HandlePhysicsMovement in FixedUpdate.
    /// </summary>
    public Vector2 moveInput;
    Vector2 lookInput;
    public Rigidbody rb { get; private set; }
    /// <summary>
    /// The camera's base pitch in degrees. Negative values look up, and the downward limit is 60.
    /// </summary>
    float xRotation = 0f;
    bool inQTE = false;
    /// <summary>
    /// The standing camera target's local Y, used as the uncrouched target height.
    /// </summary>
    float originalCameraHeight;
    Vector3 qteTargetPosition;
    /// <summary>
    /// When true, LateUpdate re-aims the body and pitch at qteTargetPosition every frame during a
    /// QTE.
    /// </summary>
    bool trackingTarget = false;
    /// <summary>
    /// The height that StandPlayerUp returns the body to after the lay-down move lowered it.
    /// </summary>
    float qteOriginalPositionY;
    Quaternion qteOriginalRotation;
    /// <summary>
    /// A toggle, not a hold. Update clears it when the stick is released or the player is fully
    /// submerged.
    /// </summary>
    public bool IsSprint { get; private set; }
    public bool IsShoot { get; set; }
    public bool isCrouched;
    /// <summary>
    /// targetCameraY is the height the camera target aims for, and currentCrouchY is the smoothed
    /// value HandleCameraJuice follows.
    /// </summary>
    float targetCameraY, currentCrouchY;
    /// <summary>
    /// A downward camera offset set by OnLand and eased back to zero.
    /// </summary>
    float impactOffset;

    float rippleTimer;
    [Header("Water Ripple")]
    public float rippleMinInterval = 0.35f;
    public float rippleMaxInterval = 0.08f;
    public float rippleReferenceSpeed = 8f;
    /// <summary>
    /// Runs after Awake, so playerInput is already set when moveAction is looked up here.
    /// </summary>
    private void Start()
    {
        if (vcamTarget != null)
        {
            defaultPosY = vcamTarget.localPosition.y;
        }
        // The SpawnPoint object is used only once the GameManager reports the tutorial finished.
        Transform sp = GameObject.Find("SpawnPoint")?.transform;
        if (sp && GameManager.Instance.finishedTuto)
        {
            transform.position = sp.position;
            transform.rotation = sp.rotation;
        }

        // In this scene, the previous scene picks a door to spawn at. A door lookup that finds
        // nothing sets sp to null and the player isn't moved. If no name matches, sp keeps the
        // SpawnPoint, and the player is placed there even before the tutorial is done.
        if (SceneManager.GetActiveScene().name == "Zone Prof")
        {
            if (GameManager.Instance.previousScene == "Merge")
            {
                sp = GameObject.Find("RedDoor")?.transform;
            }
            if (GameManager.Instance.previousScene == "Zone Obj1")
            {
                sp = GameObject.Find("GreenDoor")?.transform;
            }
            if (GameManager.Instance.previousScene == "Zone Parcours qui va faire quoi mtn")
            {
                sp = GameObject.Find("YellowDoor")?.transform;
            }
            if (GameManager.Instance.previousScene == "Sous L'ocean")
            {
                sp = GameObject.Find("PurpleDoor")?.transform;
            }
            if (sp)
            {
                transform.rotation = sp.rotation;
                transform.position = sp.position;
            }
        }

        // Update reads this action every frame, so Update must not run before Start.
        moveAction = playerInput.actions["Move"];
        playerAudio = GetComponent<PlayerAudio>();
    }
    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // Yaw comes from transform.Rotate, so physics must not spin the body.
        rb.freezeRotation = true;
        Cursor.lockState = CursorLockMode.Locked;

        anim = GetComponent<Animator>();

        collisionStandup.SetActive(true);
        collisionCrouch.SetActive(false);
        // The camera target's height takes precedence when assigned, because that is the transform
        // the crouch and bob code moves.
        originalCameraHeight = cameraTransform.localPosition.y;
        playerInput = GetComponent<PlayerInput>();
        sprintAction = playerInput.actions["Sprint"];
        sprintAction.performed += OnSprintPerformed;
        sprintAction.canceled += OnSprintCanceled;
        crouchAction = playerInput.actions["Crouch"];
        crouchAction.performed += OnCrouchPerformed;
        crouchAction.canceled += OnCrouchCanceled;

        // The camera target's height takes precedence when assigned, because that is the transform
        // the crouch and bob code moves.
        if (vcamTarget != null)
        {
            originalCameraHeight = vcamTarget.localPosition.y;
        }
        else
        {
            originalCameraHeight = cameraTransform.localPosition.y;
        }
        targetCameraY = originalCameraHeight;
        currentCrouchY = originalCameraHeight;

        // Random phases for each shake axis, so pitch, yaw and roll noise don't move together.
        shakeNoiseOffsetX = Random.Range(0f, 100f);
        shakeNoiseOffsetY = Random.Range(0f, 100f);
        shakeNoiseOffsetZ = Random.Range(0f, 100f);

        slideSetting.slideRumbleNoiseX = Random.Range(0f, 100f);
        slideSetting.slideRumbleNoiseY = Random.Range(0f, 100f);

        // Uses the sprite shader when no material is assigned in the Inspector.
        Material trajMat = trajectoryMaterial != null
            ? trajectoryMaterial
            : new Material(Shader.Find("Sprites/Default"));

        // The line starts white and fades into trajectoryColor by a fifth of its length, and its
        // alpha falls from 1 to 0.2.
        Gradient grad = new Gradient();
        grad.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(Color.white, 0f),
                new GradientColorKey(trajectoryColor, 0.2f),
                new GradientColorKey(trajectoryColor, 1f)
            },
            new GradientAlphaKey[]
            {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(0.8f, 0.5f),
                new GradientAlphaKey(0.2f, 1f)
            }
        );

        // The width multiplier tapers from full width at the throw point to 15% at the far end.
        AnimationCurve curve = new AnimationCurve(
            new Keyframe(0f, 1.0f),
            new Keyframe(0.6f, 0.6f),
            new Keyframe(1f, 0.15f)
        );

        // ── Preview de la trajectoire (avant les rebonds) ───────
        GameObject trajObj = new GameObject("GrenadeTrajectoryPreview");
        // Parented to the player so the preview object is destroyed with it.
        trajObj.transform.SetParent(transform);

        trajectoryRenderer = trajObj.AddComponent<LineRenderer>();
        trajectoryRenderer.useWorldSpace = true;
        trajectoryRenderer.widthMultiplier = trajectoryWidth;
        trajectoryRenderer.widthCurve = curve;
        trajectoryRenderer.colorGradient = grad;
        // The point count is fixed here, so the preview line always has trajectoryResolution
        // points.
        trajectoryRenderer.positionCount = trajectoryResolution;
        trajectoryRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        trajectoryRenderer.receiveShadows = false;
        trajectoryRenderer.material = trajMat;
        // Both previews start hidden.
        trajectoryRenderer.enabled = false;

        // The bounce segment shifts from white through orange to the opaque trajectory color, and
        // its alpha fades to zero at the end.
        Gradient bouncePreviewGradient = new Gradient();
        bouncePreviewGradient.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(Color.white, 0f),
                new GradientColorKey(new Color(1f, 0.55f, 0f), 0.25f),
                new GradientColorKey(new Color(trajectoryColor.r, trajectoryColor.g, trajectoryColor.b), 1f)
            },
            new GradientAlphaKey[]
            {
                new GradientAlphaKey(0.85f, 0f),
                new GradientAlphaKey(0.45f, 0.5f),
                new GradientAlphaKey(0f, 1f)
            }
        );

        // Starts slightly wider than the main line and narrows to nothing.
        AnimationCurve bounceCurve = new AnimationCurve(
            new Keyframe(0f, 1.2f),
            new Keyframe(0.3f, 0.7f),
            new Keyframe(1f, 0.0f)
        );

        GameObject bounceTrajObj = new GameObject("GrenadeBouncePretview");
        bounceTrajObj.transform.SetParent(transform);

        bounceTrajectoryRenderer = bounceTrajObj.AddComponent<LineRenderer>();
        bounceTrajectoryRenderer.useWorldSpace = true;
        bounceTrajectoryRenderer.widthMultiplier = trajectoryWidth;
        bounceTrajectoryRenderer.widthCurve = bounceCurve;
        bounceTrajectoryRenderer.colorGradient = bouncePreviewGradient;
        bounceTrajectoryRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        bounceTrajectoryRenderer.receiveShadows = false;
        bounceTrajectoryRenderer.material = new Material(Shader.Find("Sprites/Default"));
        bounceTrajectoryRenderer.enabled = false;
    }

    /// <summary>
    /// Removes the handlers so the input actions don't call into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        sprintAction.performed -= OnSprintPerformed;
        sprintAction.canceled -= OnSprintCanceled;
        crouchAction.performed -= OnCrouchPerformed;
        crouchAction.canceled -= OnCrouchCanceled;
    }

    void Update()
    {
        // During a QTE, no input is read and every camera effect timer is frozen.
        if (inQTE) { return; }
        moveInput = moveAction.ReadValue<Vector2>();

        // Releasing the stick below 0.1 magnitude ends the sprint toggle.
        if (IsSprint && moveInput.magnitude < 0.1f)
            IsSprint = false;

        SwimmingController swimCtrl = GetComponent<SwimmingController>();
        // Sprint is cancelled while swimming fully submerged. It is allowed when only half
        // submerged.
        if ((IsSprint) && swimCtrl != null && swimCtrl.IsSwimming && !swimCtrl.IsHalfSubmerged)
            IsSprint = false;

        if (postSlideJumpTimer > 0f)
            postSlideJumpTimer -= Time.deltaTime;

        // These handlers only update offsets and timers. LateUpdate combines them into the final
        // rotation.
        HandleRotation();
        HandleCameraRecoil();
        HandleCameraShake();
        HandleRecoilImpulse();
        HandleCameraBounce();
        HandleFovKick();
        HandleSlideVFX();
        // FOV and sensitivity targets are left untouched while the targeting system zooms.
        if (!GetComponent<TargetingSystem>().isZooming) HandleDynamicFOV();
        HandleCameraJuice();
        if (IsGrounded())
        {
            HandleRippleWater();
        }

        // A landing is the first frame that is grounded after an airborne one.
        bool groundedNow = IsGrounded();
        if (groundedNow && !wasGrounded)
        {
            OnLand(lastVelocityY);
        }

        // A stand-up that was blocked by a ceiling is retried every frame until head room appears.
        if (wantsToUncrouch && CanUncrouch())
        {
            isCrouched = false;
            wantsToUncrouch = false;
            playerAudio.PlayUnCrouchAudio();
            SetCrouchState(false);
        }

        // Stored for the next frame's landing check and OnLand's fall speed.
        wasGrounded = groundedNow;
        lastVelocityY = rb.linearVelocity.y;
    }

    void FixedUpdate()
    {
        if (inQTE) { return; }

        // While swimming, another component owns the movement, so both gravity and walking are
        // skipped.
        SwimmingController swimCtrl = GetComponent<SwimmingController>();
        if (swimCtrl != null && swimCtrl.IsSwimming)
        {
            return;
        }


        WallRun wr = GetComponent<WallRun>();
        bool wallRunning = wr != null && wr.isWallRunning;
        
        var grapple = GetComponent<GrappleSystem>();
        bool grappling = grapple != null && grapple.IsGrappling;

        
        if (!IsGrounded() && !wallRunning && !grappling && !isClimbing && rb.useGravity)
        {
            // Adds (gravityMultiplier - 1) times gravity on top of the Rigidbody's own, so never
            // to a body whose gravity is off (a zipline ride). With the default 3, falls run at
            // three times normal gravity.
            rb.AddForce(Physics.gravity * (gravityMultiplier - 1), ForceMode.Acceleration);
        }

        // Climbing also skips gravity through the condition above, so the body gets only the
        // Rigidbody's own gravity.
        if (isClimbing) return;

        HandlePhysicsMovement();
    }

    void LateUpdate()
    {
        // A QTE uses only the tracked pitch, the dodge roll and the side offset. Shake, recoil and
        // bounce are ignored.
        if (inQTE)
        {
            if (trackingTarget)
            {
                UpdateCameraToTarget(qteTargetPosition);
            }

            float currentTilt = cameraTilt + dodgeCameraOffset;
            vcamTarget.localRotation = Quaternion.Euler(xRotation, 0f, currentTilt);
            Vector3 currentLocalPos = vcamTarget.localPosition;
            vcamTarget.localPosition = new Vector3(dodgeSideOffset, currentLocalPos.y, currentLocalPos.z);
            return;
        }
        // HandleRotation already wrote a rotation this frame. This one runs later and is final,
        // and it adds the slide tilt and rumble that the earlier one leaves out.
        float finalPitch = xRotation + shakeRotation.x + currentImpulseOffset + currentBounceOffset
                           + slideSetting.slideForwardTiltCurrent + slideSetting.slideRumble.x;
        // With maxCameraRecoilAngle at 90, the final pitch stays within -90 (up) and 60 (down).
        finalPitch = Mathf.Clamp(finalPitch, -maxCameraRecoilAngle, 60f);
        float finalRoll = cameraTilt + dodgeCameraOffset + shakeRotation.z + slideSetting.slideRumble.y;

        vcamTarget.localRotation = Quaternion.Euler(finalPitch, shakeRotation.y, finalRoll);
    }

    public bool IsGrounded()
    {
        if (isClimbing) return false;
        if (Time.time - lastJumpTime < 0.15f) return false;
        // A ray 1.05 m down from the pivot, tested only against the ground layers.
        return Physics.Raycast(transform.position, Vector3.down, 1.05f, ground);
    }

    public void StopSprint()
    {
        IsSprint = false;
    }

    /// <summary>
    /// A press toggles sprint, and the cancel handler does nothing, so releasing the button doesn't
    /// stop sprinting.
    /// </summary>
    void OnSprintPerformed(InputAction.CallbackContext context)
    {
        SwimmingController swimCtrl = GetComponent<SwimmingController>();
        // Sprint can't be toggled while fully submerged.
        if (swimCtrl != null && swimCtrl.IsSwimming && !swimCtrl.IsHalfSubmerged) return;
        IsSprint = !IsSprint;
    }

    void OnSprintCanceled(InputAction.CallbackContext context) { }

     /// <summary>
     /// Pressing crouch during a slide ends the slide instead of crouching again.
     /// </summary>
     void OnCrouchPerformed(InputAction.CallbackContext context)
    {
        if (isSliding) { StopSlide(); return; }
        if (isCrouched) return;

        isCrouched = true;
        wantsToUncrouch = false;
        playerAudio.PlayOnCrouchAudio();
        // A slide starts only when sprinting, grounded and moving. The crouch state below is still
        // applied, so the slide uses the crouch colliders and camera height.
        if (IsSprint && IsGrounded() && moveInput.magnitude > 0f)
            StartSlide();

        SetCrouchState(true);
    }

    /// <summary>
    /// Releasing crouch stands the player up, unless a slide is running or the ceiling blocks it. A
    /// blocked stand-up is queued.
    /// </summary>
    void OnCrouchCanceled(InputAction.CallbackContext context)
    {
        if (isSliding) return;
        if (!isCrouched) return;

        if (!CanUncrouch())
        {
            wantsToUncrouch = true;
            return;
        }

        isCrouched = false;
        playerAudio.PlayUnCrouchAudio();
        SetCrouchState(false);
    }


    /// <summary>
    /// Only the camera target height changes at once. HandleCameraJuice eases the camera toward it.
    /// </summary>
    void SetCrouchState(bool crouched)
    {
        targetCameraY = crouched ? crouchHeight : originalCameraHeight;
        collisionStandup.SetActive(!crouched);
        collisionCrouch.SetActive(crouched);
    }

    bool CanUncrouch()
    {
        // Casts against every layer, ignoring triggers, from the pivot up by standHeight.
        bool obstruction = Physics.Raycast(transform.position, Vector3.up, out RaycastHit hit, standHeight, ~0, QueryTriggerInteraction.Ignore);
        
        // Visible only in the Scene view: red when blocked, green when clear.
        Debug.DrawRay(transform.position, Vector3.up * standHeight, obstruction ? Color.red : Color.green);
        
        return !obstruction;
    }

    void StartSlide()
    {
        isSliding = true;
        slideTimer = slideSetting.slideDuration;
        playerAudio.PlaySlideAudio();

        Vector3 inputDir = transform.right * moveInput.x + transform.forward * moveInput.y;
        // Falls back to the body's forward when input is too small to give a direction.
        slideDirection = inputDir.magnitude > 0.1f ? inputDir.normalized : transform.forward;

        Vector3 flatVel = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        // At 7 m/s, 7 + 18 = 25, which is under the 28 cap. At 12 m/s the result is 30, clamped to
        // 28.
        float boostedSpeed = Mathf.Clamp(flatVel.magnitude + slideSetting.slideForce, 0f, slideSetting.maxSlideSpeed);
        rb.linearVelocity = new Vector3(slideDirection.x * boostedSpeed, rb.linearVelocity.y, slideDirection.z * boostedSpeed);

        // Adds to any running kick rather than replacing it, and HandleFovKick decays it.
        fovKickOffset += slideSetting.slideFovKick;
    }

    void StopSlide()
    {
        // A slide platform keeps the slide going. OnJump clears the flag before calling this.
        if (slidePlatformActive) return;

        isSliding = false;
        GetComponent<PlayerAudio>().StopSlideAudio();
        isCrouched = false;
        postSlideJumpTimer = slideSetting.postSlideJumpCooldown;

        // Stands up first, then reverts to crouch and queues the stand-up if the head is blocked,
        // so the player never stands into a ceiling.
        SetCrouchState(false);
        if (!CanUncrouch())
        {
            wantsToUncrouch = true;
            isCrouched = true;
            SetCrouchState(true);
        }
    }
    /// <summary>
    /// Extends the remaining slide time to at least minTime and never shortens it. It does nothing
    /// when not sliding.
    /// </summary>
    public void MaintainSlide(float minTime)
    {
        if (!isSliding) return;
        slideTimer = Mathf.Max(slideTimer, minTime);
    }
    public void SetSlidePlatformActive(bool isActive) => slidePlatformActive = isActive;

    /// <summary>
    /// An Input System message. The value is stored and applied in HandleRotation.
    /// </summary>
    public void OnLook(InputValue value)
    {
        lookInput = value.Get<Vector2>();
    }

    public void OnJump(InputValue value)
    {
        if (playerCantMove)
        {
            return;
        }
        SwimmingController swimCtrl = GetComponent<SwimmingController>();
        if (swimCtrl != null)
        {
            // No jumping while swimming or on the frame window just after leaving water.
            if (swimCtrl.IsSwimming || swimCtrl.JustExitedWater) return;
        }
        // A slide jump. Vertical speed is zeroed and horizontal speed capped at maxSlideSpeed, so
        // every slide jump starts from the same vertical state.
        if (value.isPressed && isSliding && IsGrounded())
        {
            onSlidePlatformJump?.Invoke();
            onSlidePlatformJump = null;
            // Must be cleared before StopSlide, which returns early while a slide platform is
            // active.
            slidePlatformActive = false;
            StopSlide();

            Vector3 hVel = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
            hVel = Vector3.ClampMagnitude(hVel, slideSetting.maxSlideSpeed);
            rb.linearVelocity = new Vector3(hVel.x, 0f, hVel.z);

            playerAudio.PlayJumpAudio();
            // With the defaults, the impulse is 5 × 1.3 = 6.5, a velocity change of 6.5 divided by
            // the body's mass.
            rb.AddForce(Vector3.up * jumpForce * slideSetting.slideJumpBoost, ForceMode.Impulse);
            // Starts the 0.15 s window in which IsGrounded returns false.
            lastJumpTime = Time.time;
            return;
        }
        // The post-slide cooldown blocks only ordinary jumps.
        if (postSlideJumpTimer > 0f) return;

        if (value.isPressed && IsGrounded())
        {
            // A crouched jump stands the player up first and is refused when the ceiling is too
            // low.
            if (isCrouched)
            {
                if (!CanUncrouch()) return;
                isCrouched = false;
                SetCrouchState(false);
            }
            // Vertical speed is zeroed so the jump height doesn't depend on any downward speed at
            // takeoff.
            rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
            playerAudio.PlayJumpAudio();
            rb.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);
            lastJumpTime = Time.time;
        }
    }

    void HandlePhysicsMovement()
    {
        var grapple = GetComponent<GrappleSystem>();
        if (grapple != null && grapple.IsGrappling) return;

        // The check below is from the existing comment; nothing to add.
        if (playerCantMove)
        {
            // Only horizontal speed is zeroed, and only on the ground, so the body keeps falling
            // and an airborne one keeps its momentum (a vine swing) while input is locked.
            if (IsGrounded()) rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, 0f);
            return;
        }

        // A slide ignores walking input completely. Only slope force, deceleration and the end
        // checks run.
        if (isSliding)
        {
            if (!slidePlatformActive)
            {
                slideTimer -= Time.fixedDeltaTime;

                // The ray is longer than IsGrounded's so slopes under the player are still found.
                if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, 1.6f, ground))
                {
                    // A 20° slope has a normal with y ≈ 0.940, so steepness is 0.060 and the
                    // default factor gives 0.6 m/s² of push. The 0.05 threshold starts near 18°.
                    float slopeDot = Vector3.Dot(hit.normal, Vector3.up);
                    float slopeSteepness = 1f - slopeDot;
                    if (slopeSteepness > 0.05f)
                    {
                        // The force follows slideDirection projected onto the slope plane,
                        // whichever way that points on it.
                        Vector3 downhill = Vector3.ProjectOnPlane(slideDirection, hit.normal).normalized;
                        rb.AddForce(downhill * slideSetting.slideSlopeFactor * slopeSteepness, ForceMode.Acceleration);
                    }
                }

                Vector3 flatVel = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
                // At a 0.02 s fixed step with the default 3.5, flat speed drops by 0.07 m/s per
                // step.
                flatVel = Vector3.MoveTowards(flatVel, Vector3.zero, slideSetting.slideDeceleration * Time.fixedDeltaTime);
                rb.linearVelocity = new Vector3(flatVel.x, rb.linearVelocity.y, flatVel.z);

                if (slideTimer <= 0f || flatVel.magnitude < slideSetting.slideMinSpeed)
                    StopSlide();
            }
            else
            {
                // Keeps at least 0.1 s on the timer so the slide doesn't end the moment the
                // platform releases it.
                slideTimer = Mathf.Max(slideTimer, 0.1f);
            }
            return;
        }

        Vector3 moveDir = transform.right * moveInput.x + transform.forward * moveInput.y;

        float currentSpeed = moveSpeed;
        if (IsSprint) currentSpeed *= sprintMultiplier;
        // With the defaults, a walk targets 5 m/s, a sprint 7.5 and a crouched sprint 3.0.
        if (isCrouched) currentSpeed *= 0.4f;

        Vector3 flatHorizontalVel = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        float currentMagnitude = flatHorizontalVel.magnitude;

        if (IsGrounded())
        {
            // Above the target (after a slide or launch), the gap closes by momentumDecay × step
            // each tick. That is 10% per 0.02 s step with the default 5, instead of snapping.
            if (currentMagnitude > currentSpeed + 0.1f)
            {
                var decelVel = Vector3.Lerp(flatHorizontalVel, moveDir * currentSpeed, Time.fixedDeltaTime * momentumDecay);
                rb.linearVelocity = new Vector3(decelVel.x, rb.linearVelocity.y, decelVel.z);
            }
            else
            {
                // At or under the target, speed changes by at most 100 × 0.02 = 2 m/s per step, so
                // walking from rest reaches 5 m/s in three steps.
                Vector3 targetVelocity = moveDir * currentSpeed;
                var accelVel = Vector3.MoveTowards(flatHorizontalVel, targetVelocity, groundAcceleration * Time.fixedDeltaTime);
                rb.linearVelocity = new Vector3(accelVel.x, rb.linearVelocity.y, accelVel.z);
            }
        }
        else
        {
            // In the air, input adds an uncapped acceleration of half the target speed instead of
            // setting velocity.
            if (moveInput.magnitude > 0.1f)
            {
                rb.AddForce(moveDir * currentSpeed * 0.5f, ForceMode.Acceleration);
            }
        }
    }

    void HandleCameraJuice()
    {
        if (inQTE) { return; };
        float currentSpeed = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z).magnitude;

        // impactOffset decays toward zero from its landing value.
        impactOffset = Mathf.Lerp(impactOffset, 0f, Time.deltaTime * landingStiffness);

        // The camera height eases toward the crouch or stand target at rate 10.
        currentCrouchY = Mathf.Lerp(currentCrouchY, targetCameraY, Time.deltaTime * 10f);

        float finalY = currentCrouchY - impactOffset;

        // Bob plays only while grounded, moving faster than 0.1 m/s and not sliding. Sprint raises
        // its speed by 1.4× and size by 1.2×.
        if (IsGrounded() && currentSpeed > 0.1f && !isSliding)
        {
            float currentBobSpeed = IsSprint ? bobSpeed * 1.4f : bobSpeed;
            float currentBobAmount = IsSprint ? bobAmount * 1.2f : bobAmount;
            bobTimer += Time.deltaTime * currentBobSpeed;

            float bobY = finalY + Mathf.Sin(bobTimer) * currentBobAmount;
            // The sideways sway uses half the phase rate, so one side-to-side cycle spans two
            // vertical bobs.
            float bobX = Mathf.Cos(bobTimer / 2f) * currentBobAmount * 0.5f;
            vcamTarget.localPosition = new Vector3(bobX, bobY, vcamTarget.localPosition.z);
        }
        else
        {
            // The timer resets, so the next bob starts from the middle of the cycle.
            bobTimer = 0;
            vcamTarget.localPosition = new Vector3(
                Mathf.Lerp(vcamTarget.localPosition.x, 0, Time.deltaTime * 5f),
                finalY,
                vcamTarget.localPosition.z
            );
        }

        // A slide holds a fixed roll. Otherwise strafing rolls the camera 2° against the stick
        // direction.
        float targetTilt = isSliding ? slideSetting.slideCameraTilt : -moveInput.x * 2f;
        cameraTilt = Mathf.Lerp(cameraTilt, targetTilt, Time.deltaTime * 5f);

        float targetForwardTilt = isSliding ? slideSetting.slideForwardTilt : 0f;
        slideSetting.slideForwardTiltCurrent = Mathf.Lerp(slideSetting.slideForwardTiltCurrent, targetForwardTilt, Time.deltaTime * 8f);
    }

    void OnLand(float fallVelocity)
    {
        // The ripple is placed 0.9 m below the pivot.
        Vector3 waterPos = new Vector3(transform.position.x, transform.position.y - 0.9f, transform.position.z);
        GetComponent<EmitWaterParticle>().MakeRipple(waterPos);

        playerAudio.OnLandedOnGround(fallVelocity);
        // The dip is capped at 0.4 whatever the fall speed.
        impactOffset = Mathf.Clamp(Mathf.Abs(fallVelocity) * landingImpactStrength, 0f, 0.4f);
    }

    /// <summary>
    /// Sets the camera FOV and the look-sensitivity targets that HandleRotation uses. With no
    /// virtual camera assigned, neither is updated.
    /// </summary>
    void HandleDynamicFOV()
    {
        if (vCam == null) return;

        float targetFOV;
        WeaponMovement wm = GetComponentInChildren<WeaponMovement>();
        bool isAiming = wm != null && wm.isAiming;

        if (isAiming)
        {
            targetFOV = aimFOV;
            targetMouseSensitivity = aimMouseSensitivity;
            targetControllerSensitivity = aimControllerSensitivity;
        }
        else
        {
            float currentSpeed = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z).magnitude;
            float maxHorizontalSpeed = moveSpeed * sprintMultiplier;
            // With walk 5 and sprint 7.5, a speed of 6.25 gives t = 1.25 / 2.6 ≈ 0.48, so FOV ≈ 60
            // + 15 × 0.48 ≈ 67.2. The +0.1 keeps the divisor non-zero when sprintMultiplier is 1.
            float t = Mathf.Clamp01((currentSpeed - moveSpeed) / ((maxHorizontalSpeed - moveSpeed) + 0.1f));
            targetMouseSensitivity = Mathf.Lerp(mouseSensitivity, aimMouseSensitivity, t);
            targetControllerSensitivity = Mathf.Lerp(controllerSensitivity, aimControllerSensitivity, t);
            targetFOV = Mathf.Lerp(baseFOV, maxFOV, t);
        }

        float currentFovSensitivity = isAiming ? fovSensitivity * 1.5f : fovSensitivity;
        // Slide and kick offsets are added on top of the aim or speed target.
        float finalTargetFOV = targetFOV + fovKickOffset + slideSetting.slideFovBoost;
        vCam.Lens.FieldOfView = Mathf.Lerp(vCam.Lens.FieldOfView, finalTargetFOV, Time.deltaTime * currentFovSensitivity);

        // An overlay camera is kept at the same FOV so its layer lines up with the main view.
        if (OnTopCamera != null)
            OnTopCamera.fieldOfView = vCam.Lens.FieldOfView;
    }

    void HandleRotation()
    {
        if (playerCantMove) { return; };

        // Stick input is a rate, so it is scaled by deltaTime. Mouse input is already a per-frame
        // delta, so it is not. Look input takes the stick path while the gamepad's right stick is
        // pushed, however small a mouse delta is. At 60 fps a full stick with sensitivity 1.5
        // turns 1 * 150 * 0.0167 ≈ 2.5° per frame.
        float sens = (Gamepad.current != null && Gamepad.current.rightStick.ReadValue().sqrMagnitude > 0)
                        ? targetControllerSensitivity * 100f * Time.deltaTime
                        : targetMouseSensitivity;

        float mouseX = lookInput.x * sens;
        float mouseY = lookInput.y * sens;

        // Pushing up lowers pitch, since negative values look up.
        xRotation -= mouseY;

        // Recoil may push the view past -90. With 10° of unrecovered recoil the limit becomes
        // -100, floored at -maxCameraRecoilAngle.
        float dynamicUpLimit = -90f - appliedRecoilX;
        float clampLimit = Mathf.Max(-maxCameraRecoilAngle, dynamicUpLimit);
        xRotation = Mathf.Clamp(xRotation, clampLimit, 60f);

        float finalPitch = xRotation + shakeRotation.x + currentImpulseOffset + currentBounceOffset;
        float finalRoll = cameraTilt + shakeRotation.z;

        // This value is provisional, because LateUpdate overwrites it later in the same frame.
        vcamTarget.localRotation = Quaternion.Euler(finalPitch, shakeRotation.y, finalRoll);
        // Yaw turns the whole body, while pitch stays on the camera target.
        transform.Rotate(Vector3.up * mouseX);
    }

    /// <summary>
    /// Kicks pitch up by vertical and records it in appliedRecoilX so the spring can return it. The
    /// horizontal yaw stays. Each call replaces the spring tuning, restarts the delay and zeroes
    /// the spring speed.
    /// </summary>
    public void AddCameraRecoil(float vertical, float horizontal, float recoverySpeed, float springSpeed, float overshoot)
    {
        xRotation -= vertical;
        appliedRecoilX += vertical;

        transform.Rotate(Vector3.up * horizontal);

        cameraRecoilRecoverySpeed = recoverySpeed;
        springReturnSpeed = springSpeed;
        springOvershoot = overshoot;

        recoilRecoveryTimer = recoilRecoveryDelay;
        recoilVelocity = 0f;
    }

    /// <summary>
    /// A damped spring pulls appliedRecoilX back to zero after the delay. Each step adds the same
    /// delta to xRotation that it removes from appliedRecoilX.
    /// </summary>
    void HandleCameraRecoil()
    {
        if (recoilRecoveryTimer > 0f)
        {
            recoilRecoveryTimer -= Time.deltaTime;
            return;
        }

        if (Mathf.Abs(appliedRecoilX) > 0.01f || Mathf.Abs(recoilVelocity) > 0.01f)
        {
            // Acceleration is stiffness × offset minus damping × speed.
            float springForce = appliedRecoilX * springReturnSpeed;
            float velocityDamping = recoilVelocity * cameraRecoilRecoverySpeed;
            float acceleration = springForce - velocityDamping;

            recoilVelocity += acceleration * Time.deltaTime;
            // Speed is capped at the offset's spring force scaled by 1 + overshoot. With offset 4,
            // stiffness 15 and overshoot 0.15, the cap is 69°/s.
            float maxVelocity = Mathf.Abs(appliedRecoilX * springReturnSpeed * (1f + springOvershoot));
            recoilVelocity = Mathf.Clamp(recoilVelocity, -maxVelocity, maxVelocity);

            float deltaX = recoilVelocity * Time.deltaTime;

            xRotation += deltaX;
            appliedRecoilX -= deltaX;
        }
        else
        {
            // Near zero, both values are snapped to exactly zero so the branch stops running.
            appliedRecoilX = 0f;
            recoilVelocity = 0f;
        }
    }

    /// <summary>
    /// Restarts the shake. The stored duration has a 0.01 floor because it is used as a divisor.
    /// </summary>
    public void TriggerCameraShake(float intensity, float duration)
    {
        shakeTimer = duration;
        shakeDuration = Mathf.Max(duration, 0.01f);
        shakeIntensity = intensity;
    }

    void HandleCameraShake()
    {
        if (shakeTimer > 0)
        {
            shakeTimer -= Time.deltaTime;
            // Intensity fades linearly to zero as the timer runs out.
            float currentIntensity = shakeIntensity * Mathf.Clamp01(shakeTimer / shakeDuration);

            float time = Time.time * 25f;

            // Perlin noise is remapped to roughly -1..1 and sampled at 25 units per second, so the
            // shake changes smoothly rather than jumping each frame.
            float rx = (Mathf.PerlinNoise(shakeNoiseOffsetX + time, 0) * 2 - 1) * currentIntensity;
            float ry = (Mathf.PerlinNoise(shakeNoiseOffsetY + time, 0) * 2 - 1) * currentIntensity;
            float rz = (Mathf.PerlinNoise(shakeNoiseOffsetZ + time, 0) * 2 - 1) * currentIntensity;

            // Yaw shakes at half strength and roll at 0.3, so pitch dominates.
            shakeRotation = new Vector3(rx, ry * 0.5f, rz * 0.3f);
        }
        else
        {
            // After the timer ends, the offset eases out and snaps to zero.
            shakeRotation = Vector3.Lerp(shakeRotation, Vector3.zero, Time.deltaTime * 10f);
            if (shakeRotation.magnitude < 0.001f) shakeRotation = Vector3.zero;
        }
    }

    /// <summary>
    /// Restarts the pitch impulse, with a 0.01 floor on the duration used as a divisor.
    /// </summary>
    public void TriggerRecoilImpulse(float force, float duration)
    {
        impulseForce = force;
        impulseDuration = Mathf.Max(duration, 0.01f);
        impulseTimer = impulseDuration;
    }

    void HandleRecoilImpulse()
    {
        if (impulseTimer > 0f)
        {
            impulseTimer -= Time.deltaTime;
            float t = 1f - Mathf.Clamp01(impulseTimer / impulseDuration);

            // A half sine rises to its peak at mid-duration and returns to zero. A 0.06 s impulse
            // peaks at 0.03 s with a pitch of -force, which looks up.
            float pulse = Mathf.Sin(t * Mathf.PI);
            currentImpulseOffset = -impulseForce * pulse;
        }
        else
        {
            currentImpulseOffset = Mathf.Lerp(currentImpulseOffset, 0f, Time.deltaTime * 30f);
            if (Mathf.Abs(currentImpulseOffset) < 0.001f) currentImpulseOffset = 0;
        }
    }

    /// <summary>
    /// Replaces any running kick outright, while StartSlide adds to it. HandleFovKick handles the
    /// recovery.
    /// </summary>
    public void TriggerFovKick(float amount, float duration, float recoverySpeed)
    {
        fovKickOffset = amount;
        fovKickRecoverySpeed = recoverySpeed;
    }

    void HandleFovKick()
    {
        // Decays exponentially and snaps to zero below 0.01.
        if (fovKickOffset > 0.01f)
        {
            fovKickOffset = Mathf.Lerp(fovKickOffset, 0f, Time.deltaTime * fovKickRecoverySpeed);
            if (fovKickOffset < 0.01f) fovKickOffset = 0f;
        }
    }

    void HandleSlideVFX()
    {
        float targetFovBoost = 0f;

        if (isSliding)
        {
            Vector3 flatVel = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
            // At 14 m/s with max 28, the ratio is 0.5, giving an 11° FOV boost and 0.225° rumble
            // intensity.
            float speedRatio = Mathf.Clamp01(flatVel.magnitude / slideSetting.maxSlideSpeed);
            targetFovBoost = slideSetting.slideSpeedFovBoost * speedRatio;

            float t = Time.time * 28f;
            float intensity = slideSetting.slideVibrateIntensity * speedRatio;
            float rumbleX = (Mathf.PerlinNoise(slideSetting.slideRumbleNoiseX + t, 0f) - 0.5f) * 2f * intensity;
            // Different noise rows and seeds for each axis. The roll rumble is at half strength.
            float rumbleY = (Mathf.PerlinNoise(slideSetting.slideRumbleNoiseY + t, 1f) - 0.5f) * 2f * intensity * 0.5f;
            slideSetting.slideRumble = new Vector3(rumbleX, rumbleY, 0f);
        }
        else
        {
            slideSetting.slideRumble = Vector3.Lerp(slideSetting.slideRumble, Vector3.zero, Time.deltaTime * 14f);
        }

        slideSetting.slideFovBoost = Mathf.Lerp(slideSetting.slideFovBoost, targetFovBoost, Time.deltaTime * 10f);
    }

    /// <summary>
    /// Restarts the bounce from time zero with new parameters.
    /// </summary>
    public void TriggerCameraBounce(float amplitude, float frequency, float damping)
    {
        bounceAmplitude = amplitude;
        bounceFrequency = frequency;
        bounceDamping = damping;
        bounceTimer = 0f;
    }

    void HandleCameraBounce()
    {
        if (bounceAmplitude > 0.001f)
        {
            bounceTimer += Time.deltaTime;
            // Amortissement exponentiel — la caméra revient naturellement à 0
            float damper = Mathf.Exp(-bounceDamping * bounceTimer);
            float sine = Mathf.Sin(bounceFrequency * bounceTimer);
            // Negative means the first swing pitches up.
            currentBounceOffset = -bounceAmplitude * damper * sine;
            // Décroissance de l'amplitude
            bounceAmplitude *= (1f - Time.deltaTime * bounceDamping * 0.5f);
            if (bounceAmplitude < 0.001f)
            {
                bounceAmplitude = 0f;
                currentBounceOffset = 0f;
            }
        }
        else
        {
            currentBounceOffset = Mathf.Lerp(currentBounceOffset, 0f, Time.deltaTime * 20f);
            if (Mathf.Abs(currentBounceOffset) < 0.001f) currentBounceOffset = 0f;
        }
    }

    /// <summary>
    /// Order matters: weapons go away, physics and movement freeze, then the lay-down move runs and
    /// turns on target tracking when it ends.
    /// </summary>
    public void StartQTE(Vector3 enemyPosition)
    {
        WeaponInventory.Instance.DisableAllWeapon();
        StopActions();

        qteTargetPosition = enemyPosition;
        qteOriginalPositionY = transform.position.y;
        qteOriginalRotation = transform.rotation;

        StartCoroutine(LayPlayerDown(enemyPosition));
    }

    public void StopActions()
    {
        // Saved before zeroing so ResumeActions can restore it.
        savedVelocity = rb.linearVelocity;
        
        inQTE = true;
        playerCantMove = true;
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        rb.isKinematic = true;
        SetColliders(false);
    }

    public bool IsInQTE() { return inQTE; }

    /// <summary>
    /// Turns the body to face the target on the flat plane, then sets pitch from the camera's
    /// height to the target.
    /// </summary>
    public void UpdateCameraToTarget(Vector3 targetPosition)
    {
        qteTargetPosition = targetPosition;

        Vector3 direction = (qteTargetPosition - transform.position).normalized;
        direction.y = 0;

        Quaternion targetBodyRotation = Quaternion.LookRotation(direction);
        transform.rotation = targetBodyRotation;

        Vector3 cameraPos = transform.position + new Vector3(0, vcamTarget.localPosition.y, 0);
        Vector3 target = qteTargetPosition - cameraPos;

        float horizontalDist = new Vector2(target.x, target.z).magnitude;
        // A target 2 m above the camera and 2 m away horizontally gives atan2 = 45°, so the pitch
        // is -45° (looking up).
        float targetXRotation = -Mathf.Atan2(target.y, horizontalDist) * Mathf.Rad2Deg;

        xRotation = Mathf.Clamp(targetXRotation, -90f, 60f);
    }

    /// <summary>
    /// Eases the body and camera pitch toward the target over 0.3 s with a quadratic ease-out, then
    /// starts tracking.
    /// </summary>
    private IEnumerator RotateCameraToEnemy(Vector3 targetPosition)
    {
        Vector3 direction = (targetPosition - transform.position).normalized;
        direction.y = 0;
        Quaternion targetBodyRotation = Quaternion.LookRotation(direction);

        Vector3 cameraPos = transform.position + new Vector3(0, vcamTarget.localPosition.y, 0);
        Vector3 target = targetPosition - cameraPos;

        float horizontalDist = new Vector2(target.x, target.z).magnitude;
        float targetXRotation = -Mathf.Atan2(target.y, horizontalDist) * Mathf.Rad2Deg;
        targetXRotation = Mathf.Clamp(targetXRotation, -90f, 60f);

        Quaternion startBodyRotation = transform.rotation;
        float startXRotation = xRotation;

        float duration = 0.3f;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            float easeT = 1f - (1f - t) * (1f - t);

            transform.rotation = Quaternion.Slerp(startBodyRotation, targetBodyRotation, easeT);
            xRotation = Mathf.Lerp(startXRotation, targetXRotation, easeT);
            vcamTarget.localRotation = Quaternion.Euler(xRotation, 0f, cameraTilt);

            yield return null;
        }

        transform.rotation = targetBodyRotation;
        xRotation = targetXRotation;
        vcamTarget.localRotation = Quaternion.Euler(xRotation, 0f, cameraTilt);
        trackingTarget = true;
    }

    /// <summary>
    /// Waits half a second, brings the current weapon back, then plays the stand-up move.
    /// </summary>
    public IEnumerator WaitForStandUp()
    {
        yield return new WaitForSeconds(0.5f);
        WeaponInventory.Instance.EnableCurrentWeapon(false);
        StartCoroutine(StandPlayerUp());
    }
    
    /// <summary>
    /// The stand-up coroutine starts only if a QTE was running, so repeated calls don't start it
    /// twice. The body turns non-kinematic when that coroutine ends.
    /// </summary>
    public void StopQTE()
    {
        playerCantMove = false;
        trackingTarget = false;
        dodgeCameraOffset = 0f;
        dodgeSideOffset = 0f;
        isDodgingCamera = false;

        if (inQTE)
        {
            StartCoroutine(WaitForStandUp());
        }

        inQTE = false;
    }

    /// <summary>
    /// Restores physics and colliders at once with no stand-up animation, and reapplies the saved
    /// velocity.
    /// </summary>
    public void ResumeActions()
    {
        rb.isKinematic = false;
        SetColliders(true);

        inQTE = false;
        playerCantMove = false;
        trackingTarget = false;
        dodgeCameraOffset = 0f;
        dodgeSideOffset = 0f;
        isDodgingCamera = false;

        if (savedVelocity != Vector3.zero)
        {
            rb.linearVelocity = savedVelocity;
            savedVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Moves the body 1.15 m away from the enemy and 0.8 m lower, easing the body to lie pitched
    /// -90° and the camera pitch to 0 over 0.4 s.
    /// </summary>
    private IEnumerator LayPlayerDown(Vector3 enemyPosition)
    {
        Vector3 startPos = transform.position;
        Quaternion startRot = transform.rotation;
        float startXRotation = xRotation;

        Vector3 toEnemy = (enemyPosition - transform.position).normalized;
        toEnemy.y = 0;

        Vector3 backDirection = -toEnemy;

        Vector3 targetPos = startPos + backDirection * 1.15f;
        targetPos.y = startPos.y - 0.8f;

        Quaternion layRotation = Quaternion.Euler(-90f, Quaternion.LookRotation(toEnemy).eulerAngles.y, 0f);

        float targetXRotation = 0f;

        float elapsed = 0f;
        float duration = 0.4f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // A quadratic ease-out. The assignments after the loop set the exact end pose whatever
            // the last frame's time step.
            float t = 1f - (1 - elapsed / duration) * (1 - elapsed / duration);

            transform.position = Vector3.Lerp(startPos, targetPos, t);
            transform.rotation = Quaternion.Slerp(startRot, layRotation, t);

            xRotation = Mathf.Lerp(startXRotation, targetXRotation, t);

            yield return null;
        }

        transform.position = targetPos;
        transform.rotation = layRotation;
        xRotation = targetXRotation;

        qteTargetPosition = enemyPosition;
        currentQTEXRotation = xRotation;

        // From here, LateUpdate calls UpdateCameraToTarget every frame, which sets the body
        // rotation itself.
        trackingTarget = true;
    }
    private IEnumerator StandPlayerUp()
    {
        Vector3 startPos = transform.position;
        Quaternion startRot = transform.rotation;

        // Returns to the height recorded by StartQTE. Horizontal position stays where the lay-down
        // left it.
        Vector3 targetPos = new Vector3(startPos.x, qteOriginalPositionY, startPos.z);
        // Keeps only the yaw, so the body stands upright facing the same way.
        Quaternion standRot = Quaternion.Euler(0f, startRot.eulerAngles.y, 0f);

        float elapsed = 0f;
        float duration = 0.35f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = 1f - (1 - elapsed / duration) * (1 - elapsed / duration);

            transform.position = Vector3.Lerp(startPos, targetPos, t);
            transform.rotation = Quaternion.Slerp(startRot, standRot, t);

            yield return null;
        }
        transform.position = targetPos;
        transform.rotation = standRot;
        rb.isKinematic = false;
        SetColliders(true);
    }

    /// <summary>
    /// Covers colliders on the root and directly on the two crouch objects, not on their own
    /// children.
    /// </summary>
    public void SetColliders(bool state)
    {
        Collider[] colliders = GetComponents<Collider>();
        foreach (Collider c in colliders)
        {
            c.enabled = state;
        }

        if (collisionStandup != null)
        {
            Collider[] standColliders = collisionStandup.GetComponents<Collider>();
            foreach (Collider c in standColliders)
            {
                c.enabled = state;
            }
        }

        if (collisionCrouch != null)
        {
            Collider[] crouchColliders = collisionCrouch.GetComponents<Collider>();
            foreach (Collider c in crouchColliders)
            {
                c.enabled = state;
            }
        }
    }

    /// <summary>
    /// Ignored while a dodge effect is already running.
    /// </summary>
    public void TriggerDodgeCameraEffect(int direction)
    {
        if (!isDodgingCamera)
        {
            StartCoroutine(DodgeCameraCoroutine(direction));
        }
    }

    private IEnumerator DodgeCameraCoroutine(int direction)
    {
        isDodgingCamera = true;

        // 0 gives a negative tilt and side offset, and any other value gives a positive one.
        float dir = direction == 0 ? -1f : 1f;
        float targetTilt = dir * dodgeCameraAngle;
        float targetSide = dir * dodgeSideDistance;

        float elapsed = 0f;

        while (elapsed < dodgeCameraDuration)
        {
            elapsed += Time.deltaTime;
            // A quarter sine eases out to the full offset over dodgeCameraDuration.
            float t = elapsed / dodgeCameraDuration * Mathf.PI * 0.5f;
            float easeT = Mathf.Sin(t);

            dodgeCameraOffset = Mathf.Lerp(0f, targetTilt, easeT);
            dodgeSideOffset = Mathf.Lerp(0f, targetSide, easeT);

            yield return null;
        }

        dodgeCameraOffset = targetTilt;
        dodgeSideOffset = targetSide;

        // Then eases back at dodgeCameraReturnSpeed, snapping each value to zero below its
        // threshold so the loop ends.
        while (Mathf.Abs(dodgeCameraOffset) > 0.01f || Mathf.Abs(dodgeSideOffset) > 0.001f)
        {
            float t = Time.deltaTime * dodgeCameraReturnSpeed;
            dodgeCameraOffset = Mathf.Lerp(dodgeCameraOffset, 0f, t);
            dodgeSideOffset = Mathf.Lerp(dodgeSideOffset, 0f, t);

            if (Mathf.Abs(dodgeCameraOffset) < 0.01f) dodgeCameraOffset = 0f;
            if (Mathf.Abs(dodgeSideOffset) < 0.001f) dodgeSideOffset = 0f;

            yield return null;
        }

        dodgeCameraOffset = 0f;
        dodgeSideOffset = 0f;
        isDodgingCamera = false;
    }

    /// <summary>
    /// Update calls this only while grounded.
    /// </summary>
    public void HandleRippleWater()
    {
        Vector3 flatVel = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        float speed = flatVel.magnitude;

        if (speed < 0.1f)
        {
            // The timer is zeroed while standing still, so the first step emits a ripple
            // immediately.
            rippleTimer = 0f;
            return;
        }

        float t = Mathf.Clamp01(speed / rippleReferenceSpeed);

        float currentInterval = Mathf.Lerp(rippleMinInterval, rippleMaxInterval, t);

        rippleTimer -= Time.deltaTime;
        if (rippleTimer > 0f) return;

        // The interval is chosen from the current speed only when a ripple fires.
        rippleTimer = currentInterval;

        Vector3 pos = new Vector3(transform.position.x, transform.position.y - 0.9f, transform.position.z);
        GetComponent<EmitWaterParticle>().MakeRipple(pos);
    }

    /// <summary>
    /// Draws a 0.7 m ray down from the pivot. During play it is green when IsGrounded is true, red
    /// otherwise, and yellow in edit mode.
    /// </summary>
    void OnDrawGizmos()
    {
        Vector3 origin = transform.position;
        Vector3 dir = Vector3.down * 0.7f;

        if (Application.isPlaying)
        {
            Gizmos.color = IsGrounded() ? Color.green : Color.red;
        }
        else
        {
            Gizmos.color = Color.yellow;
        }

        Gizmos.DrawRay(origin, dir);

        if (Application.isPlaying && IsGrounded())
        {
            Gizmos.DrawSphere(origin + dir, 0.05f);
        }
    }

    /// <summary>
    /// One throwable kind: its prefab, count, display name and a selection flag.
    /// </summary>
    [System.Serializable]
    public class GrenadeType
    {
        public GameObject grenadePrefab;
        public int quantity;
        public string grenadeTypeName = "Grenade";
        public bool isSelected;
    }

    [SerializeField] float grenadeThrowForce = 35f;
    [Header("Grenade System")]
    [SerializeField] GrenadeType[] grenadeTypes;
    [SerializeField] int currentGrenadeIndex = 0;

    [SerializeField] Material trajectoryMaterial;

    [Header("Grenade – Cooldown & Trajectory")]
    [SerializeField] float grenadeCooldown = 1f;
    /// <summary>
    /// The main preview line's point count, applied once in Awake.
    /// </summary>
    [SerializeField] int trajectoryResolution = 60;
    [SerializeField] float trajectoryTimeStep = 0.05f;
    [SerializeField] Color trajectoryColor = new Color(1f, 0.85f, 0f, 0.8f);
    [SerializeField] float trajectoryWidth = 0.035f;
    [Tooltip("Bounciness utilisé pour simuler le rebond dans le preview (doit correspondre au Projectile)")]
    [SerializeField, Range(0f, 1f)] float trajectoryBounceBounciness = 0.15f;
    /// <summary>
    /// -1 means no grenade is being cooked.
    /// </summary>
    int cookingGrenadeIndex = -1;

    bool isCookingGrenade = false;
    float cookStartTime = 0f;
    float lastGrenadeThrowTime = -999f;

    LineRenderer trajectoryRenderer;
    LineRenderer bounceTrajectoryRenderer;
    /// <summary>
    /// Assigned in Start. Crouch, slide, jump and landing code calls it.
    /// </summary>
    PlayerAudio playerAudio;

    /// <summary>
    /// Set when a stand-up is blocked by a ceiling. Update retries it each frame until CanUncrouch
    /// succeeds.
    /// </summary>
    bool wantsToUncrouch = false;
    /// <summary>
    /// Written by HandleDynamicFOV and read by HandleRotation. They keep their last value, 0 before
    /// the first write, whenever HandleDynamicFOV doesn't run.
    /// </summary>
    float targetMouseSensitivity;
    float targetControllerSensitivity;
}
