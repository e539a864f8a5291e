/*
 * Drives player swimming on a Rigidbody once other code calls EnterWater with a surface height,
 * and stops it on ExitWater. FixedUpdate does the physics in a fixed order: head-under-surface
 * state, a buoyancy spring at the surface, camera-relative swim forces, bobbing and one exit jump
 * per surfacing. Update drives the animator and the weapon arm rigs, and the screen materials,
 * which keep running after exit. While swimming it also drives breath and drowning damage, the
 * HDRP underwater volume, global fog, camera tilt and water audio. Input callbacks only set held
 * flags that the physics step reads, and entry is refused until two frames after Start.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using System.Collections;
using UnityEngine.Animations.Rigging;
using UnityEngine.UI;

// ============================================================================
// SwimmingController.cs
// • Progressive immersion: half-submerged (torso up) / fully-submerged (eyes below water)
// • Weapon limbs deactivate when swimming, reactivate on exit
// • Surface bobbing + animator control
// ============================================================================

[RequireComponent(typeof(Rigidbody))]
public class SwimmingController : MonoBehaviour
{
    [Header("Animator")]
    public Animator anim;
    /// <summary>
    /// Animation Rigging rigs whose weights are set to 0 to release the arms and set back to 1 to
    /// restore them.
    /// </summary>
    public Rig Arm1;
    public Rig Arm2;

    [Header("Buoyancy")]
    public float buoyancyForce = 16f;
    public float surfaceDamping = 5f;
    /// <summary>
    /// The body rests at waterSurfaceY minus this value; buoyancy and bobbing both aim at that
    /// height.
    /// </summary>
    public float floatOffset = 0.3f;

    [Header("Water Drag")]
    public float waterLinearDrag = 3f;
    public float waterAngularDrag = 6f;
    [Tooltip("Drag normal hors de l'eau – doit correspondre à la valeur normale du Rigidbody")]
    public float normalLinearDrag;
    public float normalAngularDrag = 0.05f;

    [Header("Swim Movement")]
    public float swimSpeed = 3.5f;
    public float sprintSwimSpeed = 5.5f;
    public float swimAcceleration = 10f;
    public float diveForce = 18f;
    /// <summary>
    /// Vertical speed is clamped to plus or minus this value in both directions during standard
    /// swimming.
    /// </summary>
    public float maxDiveSpeed = 4f;

    [Header("Entry / Exit")]
    [Range(0f, 1f)] public float entrySplashDamping = 0.5f;
    public float exitWaterJumpForce = 8f;
    public float headHeightOffset = 0.9f;   // used for underwater-state threshold

    [Header("Surface Bobbing")]
    public bool enableSurfaceBob = true;
    public float bobFrequency = 1f;
    public float bobAmplitude = 0.05f;

    [Header("Breath System")]
    public float maxBreath = 30f;
    public float breathConsumptionRate = 1f;
    /// <summary>
    /// Units per second; with the defaults a full breath of 30 lasts 30 s underwater and refills
    /// from empty in 3 s at the surface.
    /// </summary>
    public float breathRecoveryRate = 10f;

    [Header("HDRP Underwater Volume")]
    public Volume underwaterVolume;

    // ------------------------------------------------------------------
    // FOG (global volume)
    // ------------------------------------------------------------------
    [Header("Fog Settings")]
    public Volume globalVolume;

    // Cached Fog override from the global volume
    private Fog globalFog;

    [Header("Camera FX")]
    public float swimCameraTiltAmount = 4f;
    public float swimSwayAmplitude = 0.9f;
    public float swimSwaySpeed = 1.3f;
    public float volumeTransitionSpeed = 4f;

    [Header("Audio")]
    public AudioSource waterAudioSource;
    public AudioClip splashEnterClip;
    public AudioClip splashExitClip;
    public AudioClip underwaterAmbientClip;
    public AudioClip swimStrokeClip;
    public AudioClip breathGaspClip;
    public AudioClip drowningDamageClip;
    public AudioClip lowOxygenClip;
    [Range(0f, 1f)] public float swimStrokeVolume = 0.5f;
    [Range(0f, 1f)] public float breathSFXVolume = 0.8f;

    [Header("Breath Vignette")]
    public Material breathVignetteMaterial;

    [Header("Screen Droplets FX")]
    public Material screenDropletsMaterial;
    public float dropletsFadeDuration = 3f;
    /// <summary>
    /// Cached shader property ID for the droplets material: Awake sets it to 1 and
    /// HandleScreenDroplets drives it.
    /// </summary>
    private readonly int IntensityPropertyID = Shader.PropertyToID("_Lorvolia");
    private float currentDropletsIntensity = 0f;
    /// <summary>
    /// Previous frame's IsUnderwater. It is written after the visuals run, so HandleScreenDroplets
    /// can see the frame on which the head surfaced.
    /// </summary>
    private bool prevUnderwaterForVisuals = false;

    // ------------------------------------------------------------------
    // PUBLIC STATE
    // ------------------------------------------------------------------
    public bool IsSwimming { get; private set; }
    public bool IsUnderwater { get; private set; }
    /// <summary>
    /// Tests a point half the head offset above the pivot: with surface 10 and offset 0.9, a pivot
    /// at 9.5 gives 9.95 (true) and a pivot at 9.6 gives 10.05 (false).
    /// </summary>
    public bool IsHalfSubmerged =>
        IsSwimming && (transform.position.y + headHeightOffset * 0.5f) < waterSurfaceY;
    /// <summary>
    /// Stays within 0 to 1 because HandleBreath clamps currentBreath between 0 and maxBreath.
    /// </summary>
    public float BreathNormalized => currentBreath / maxBreath;
    /// <summary>
    /// True for waterExitCooldown seconds (0.4) after ExitWater, counted down in Update.
    /// </summary>
    public bool JustExitedWater => waterExitTimer > 0f;

    // ------------------------------------------------------------------
    // INTERNALS
    // ------------------------------------------------------------------
    Rigidbody rb;
    PlayerController player;
    PlayerInput playerInput;
    InputAction jumpAction;
    InputAction moveAction;
    InputAction sprintAction;
    InputAction crouchAction;

    /// <summary>
    /// Set by EnterWater and refreshed through UpdateWaterSurfaceY; every depth test compares
    /// against it.
    /// </summary>
    float waterSurfaceY;
    float currentBreath;

    /// <summary>
    /// Copied from the inspector's normal values in Awake and restored on ExitWater.
    /// </summary>
    float savedLinearDrag;
    float savedAngularDrag;

    float bobTimer;
    float swayTimer;
    float swimStrokeTimer;

    bool jumpPressedThisFixed = false;
    bool jumpHeld = false;
    bool crouchHeld = false;
    /// <summary>
    /// Allows a single exit jump; it is cleared on entry, on exit and whenever the head rises above
    /// the surface.
    /// </summary>
    bool exitJumpConsumed = false;
    bool isSprintSwimming = false;
    /// <summary>
    /// Stays false for the first two frames after Start, and EnterWater ignores calls until it is
    /// true.
    /// </summary>
    bool readyForWater = false;

    PlayerHealth playerHealth;
    float drowningTimer = 0f;
    float lowOxygenTimer = 0f;
    /// <summary>
    /// Field read by HandleBreath for the gasp sound; the local of the same name in
    /// UpdateUnderwaterState does not touch it.
    /// </summary>
    bool wasUnderwater = false;
    /// <summary>
    /// Limits the gasp to one per surfacing; it is cleared on every underwater breath frame.
    /// </summary>
    bool playedGaspThisCycle = false;
    float waterExitTimer = 0f;
    const float waterExitCooldown = 0.4f;
    
    // Sécurité : le joueur doit être immergé depuis au moins ce délai
    // avant de pouvoir utiliser le jump pour sortir de l'eau
    float timeInWater = 0f;
    const float minTimeInWaterForExitJump = 1f;

    // Détection transition half-submerged pour armes
    bool wasHalfSubmerged = false;

    // ------------------------------------------------------------------
    // INIT
    // ------------------------------------------------------------------
    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        player = GetComponent<PlayerController>();
        playerHealth = GetComponent<PlayerHealth>();
        playerInput = GetComponent<PlayerInput>();

        // The actions are looked up by name, so the PlayerInput asset must define Jump, Move,
        // Sprint and Crouch.
        jumpAction = playerInput.actions["Jump"];
        moveAction = playerInput.actions["Move"];
        sprintAction = playerInput.actions["Sprint"];
        crouchAction = playerInput.actions["Crouch"];

        // The restore values come from the inspector fields rather than the Rigidbody's prior
        // damping, and are applied to the body at once.
        savedLinearDrag = normalLinearDrag;
        savedAngularDrag = normalAngularDrag;
        rb.linearDamping = normalLinearDrag;
        rb.angularDamping = normalAngularDrag;
        currentBreath = maxBreath;

        // Grab the Fog override from the global volume
        if (globalVolume != null)
            globalVolume.profile.TryGet(out globalFog);

        // Underwater volume starts off
        if (underwaterVolume != null)
            underwaterVolume.weight = 0f;

        // Event callbacks capture presses that occur between physics steps; they are removed in
        // OnDestroy.
        jumpAction.started += OnJumpStarted;
        jumpAction.canceled += OnJumpCanceled;
        crouchAction.started += OnCrouchStarted;
        crouchAction.canceled += OnCrouchCanceled;

        // Init half-submerged tracking
        wasHalfSubmerged = IsHalfSubmerged;

        // show water drop fx properly
        if (screenDropletsMaterial != null)
            screenDropletsMaterial.SetFloat(IntensityPropertyID, 1f);
    }

    /// <summary>
    /// Waits two frames before accepting water entry.
    /// </summary>
    IEnumerator Start()
    {
        // Wait changes to the instantiation to be effective
        yield return null;
        yield return null;

        readyForWater = true;
    }

    void OnDestroy()
    {
        jumpAction.started -= OnJumpStarted;
        jumpAction.canceled -= OnJumpCanceled;
        crouchAction.started -= OnCrouchStarted;
        crouchAction.canceled -= OnCrouchCanceled;
    }

    /// <summary>
    /// Only flags are set here; FixedUpdate reads jumpHeld and crouchHeld on the physics step.
    /// </summary>
    void OnJumpStarted(InputAction.CallbackContext ctx) { jumpHeld = true; jumpPressedThisFixed = true; }
    void OnJumpCanceled(InputAction.CallbackContext ctx) => jumpHeld = false;
    void OnCrouchStarted(InputAction.CallbackContext ctx) => crouchHeld = true;
    void OnCrouchCanceled(InputAction.CallbackContext ctx) => crouchHeld = false;

    // ------------------------------------------------------------------
    // UPDATE
    // ------------------------------------------------------------------
    void Update()
    {
        // The swim animation follows the half-submerged test rather than IsSwimming, so wading in
        // shallow water keeps the normal animation.
        anim.SetBool("IsSwimming", IsHalfSubmerged);
        anim.SetBool("IsSprintSwimming", isSprintSwimming);

        // ------------------------------------------------------------------
        // ARMES : désactiver/réactiver au passage half-submerged / sorti de l'eau
        // ------------------------------------------------------------------
        if (IsHalfSubmerged != wasHalfSubmerged)
        {
            // Reacts only on a change from last frame's state: entering disables every weapon and
            // frees the arm rigs, and leaving restores the rigs and the current weapon.
            if (IsHalfSubmerged)
            {
                WeaponInventory.Instance.DisableAllWeapon();
                if (Arm1 != null) Arm1.weight = 0f;
                if (Arm2 != null) Arm2.weight = 0f;
            }
            else
            {
                if (Arm1 != null) Arm1.weight = 1f;
                if (Arm2 != null) Arm2.weight = 1f;
                WeaponInventory.Instance.EnableCurrentWeapon(false);
            }

            wasHalfSubmerged = IsHalfSubmerged;
        }

        // Décrémentation du cooldown de sortie
        if (waterExitTimer > 0f) waterExitTimer -= Time.deltaTime;

        // These two run even out of water so the vignette clears and the droplets can fade after
        // exit.
        HandleBreathVignette();
        HandleScreenDroplets();

        // Must come after HandleScreenDroplets, which needs last frame's value to detect
        // surfacing.
        prevUnderwaterForVisuals = IsUnderwater;

        // Breath, volume, fog, camera and audio updates only run while swimming; ExitWater resets
        // the ones that would otherwise stay stuck.
        if (!IsSwimming) return;

        HandleBreath();
        HandleUnderwaterVolume();
        UpdateFogState();
        HandleSwimCameraFX();
        HandleSwimStrokeAudio();
    }

    /// <summary>
    /// Lets moving or varying water surfaces update the reference height while the player is
    /// already swimming.
    /// </summary>
    public void UpdateWaterSurfaceY(float newSurfaceY)
    {
        waterSurfaceY = newSurfaceY;
    }

    // ------------------------------------------------------------------
    // FOG
    // Global fog is turned off while the head is under water.
    // ------------------------------------------------------------------
    void UpdateFogState()
    {
        if (globalFog == null) return;
        // Fog is on above the surface and off with the head under it; ExitWater calls this after
        // forcing IsUnderwater false so fog comes back.
        globalFog.active = !IsUnderwater;
    }

    // ------------------------------------------------------------------
    // FIXED UPDATE
    // ------------------------------------------------------------------
    void FixedUpdate()
    {
        if (!IsSwimming)
        {
            // The flag is still cleared out of water so a press on land is not carried into the
            // first swim step.
            jumpPressedThisFixed = false;
            return;
        }

        timeInWater += Time.fixedDeltaTime;

        // The underwater state is computed first because buoyancy, bobbing and the exit jump all
        // branch on it this step.
        UpdateUnderwaterState();
        ApplyBuoyancy();
        HandleSwimMovement();
        HandleSurfaceBob();
        HandleExitJump();

        jumpPressedThisFixed = false;
    }

    // ------------------------------------------------------------------
    // ENTER / EXIT
    // ------------------------------------------------------------------
    public void EnterWater(float surfaceY)
    {
        if (!readyForWater) return;

        // A repeated EnterWater while already swimming changes nothing, not even the surface
        // height.
        if (IsSwimming) return;

        IsSwimming = true;
        waterSurfaceY = surfaceY;

        exitJumpConsumed = false;
        timeInWater = 0f;

        Vector3 v = rb.linearVelocity;
        // Example: with damping 0.5, a velocity of (4, -10, 0) becomes (2, -5, 0).
        float s = 1f - entrySplashDamping;
        rb.linearVelocity = new Vector3(v.x * s, v.y * s, v.z * s);

        rb.linearDamping = waterLinearDrag;
        rb.angularDamping = waterAngularDrag;

        // Annulation slide / sprint à l'entrée dans l'eau
        if (player.isSliding) player.isSliding = false;
        // Sprint is stopped on the PlayerController; sprint swimming then comes from
        // player.IsSprint in HandleSwimMovement.
        player.StopSprint();

        PlayOneShot(splashEnterClip);
    }

    public void ExitWater()
    {
        if (!IsSwimming) return;

        IsSwimming = false;
        IsUnderwater = false;
        // Update stops calling UpdateFogState once IsSwimming is false, so fog has to be restored
        // here.
        UpdateFogState();
        exitJumpConsumed = false;

        rb.linearDamping = savedLinearDrag;
        rb.angularDamping = savedAngularDrag;

        // HandleSwimCameraFX no longer runs after exit, so the tilt it was steering is zeroed
        // here.
        player.cameraTilt = 0f;

        if (underwaterVolume != null) underwaterVolume.weight = 0f;

        StopUnderwaterAmbient();
        PlayOneShot(splashExitClip);

        // Starts the JustExitedWater window.
        waterExitTimer = waterExitCooldown;
    }

    // ------------------------------------------------------------------
    // UNDERWATER STATE
    // ------------------------------------------------------------------
    void UpdateUnderwaterState()
    {
        // Full head offset here, half of it in IsHalfSubmerged; full submersion needs the pivot at
        // least 0.9 below the surface by default.
        float headY = transform.position.y + headHeightOffset;
        bool wasUnderwater = IsUnderwater;

        IsUnderwater = headY < waterSurfaceY;

        if (wasUnderwater && !IsUnderwater)
            exitJumpConsumed = false;
    }

    // ------------------------------------------------------------------
    // BUOYANCY
    // ------------------------------------------------------------------
    void ApplyBuoyancy()
    {
        // À la surface seulement : tête sous l'eau, on coule, et seul le saut fait remonter
        // (HandleSwimMovement).
        if (IsUnderwater) return;

        // Below the floating height (surface - floatOffset) gravity is cancelled and a spring of
        // buoyancyForce per metre of depth lifts the body, with surfaceDamping braking its
        // vertical speed; above it gravity brings the body back down.
        float depth = (waterSurfaceY - floatOffset) - transform.position.y;
        if (depth <= 0f) return;

        // Example: surface 10, floatOffset 0.3 and y 9.5 give depth 0.2; at rest the lift is 0.2 ×
        // 16 = 3.2 m/s² upward on top of the gravity cancel, and rising at 1 m/s subtracts 5.
        float lift = depth * buoyancyForce - rb.linearVelocity.y * surfaceDamping;
        rb.AddForce(-Physics.gravity + Vector3.up * lift, ForceMode.Acceleration);
    }

    // ------------------------------------------------------------------
    // SWIM MOVEMENT
    // ------------------------------------------------------------------
    void HandleSwimMovement()
    {
        Vector2 input = moveAction.ReadValue<Vector2>();
        bool sprint = player.IsSprint;
        bool diveDown = crouchHeld;

        Transform cam = player.cameraTransform;

        // The speed target is chosen from player.IsSprint even in the non-sprint branch, so
        // sprinting while strafing or moving back uses sprintSwimSpeed.
        float targetSpeed = sprint ? sprintSwimSpeed : swimSpeed;

        // ---------------------------------------------------------------
        // SPRINT SWIMMING: char faces camera, moves forward only
        // ---------------------------------------------------------------
        // isSprintSwimming is set BEFORE taking the branch so it is always correct
        isSprintSwimming = sprint && input.y > 0.1f;

        if (isSprintSwimming)
        {
            // Force direction = camera forward, uncorrupted by movement input
            Vector3 forceDir = cam.forward.normalized;
            // The force steers the full 3D velocity toward camera forward, so looking down while
            // sprinting dives and looking up rises.
            Vector3 sprintForce = (forceDir * sprintSwimSpeed - rb.linearVelocity) * swimAcceleration;
            rb.AddForce(sprintForce, ForceMode.Acceleration);

            // Optional small lateral strafe (A/D) for fluidity
            if (Mathf.Abs(input.x) > 0.05f)
            {
                Vector3 right = new Vector3(cam.right.x, 0f, cam.right.z).normalized;
                Vector3 planarVel = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
                // Strafe uses half the acceleration gain and only the horizontal velocity, so it
                // does not fight the vertical part of the sprint.
                Vector3 strafe = (right * input.x * sprintSwimSpeed - planarVel) * swimAcceleration * 0.5f;
                rb.AddForce(new Vector3(strafe.x, 0f, strafe.z), ForceMode.Acceleration);
            }
            // Returning here skips ascend, descend and the vertical speed clamp while sprint
            // swimming.
            return;
        }

        // ---------------------------------------------------------------
        // STANDARD SWIM MOVEMENT
        // ---------------------------------------------------------------
        Vector3 forward = new Vector3(cam.forward.x, 0f, cam.forward.z);
        Vector3 flatRight = new Vector3(cam.right.x, 0f, cam.right.z);

        // Guards against normalizing a near-zero vector when the camera looks straight up or down.
        if (forward.sqrMagnitude > 0.001f) forward.Normalize();
        if (flatRight.sqrMagnitude > 0.001f) flatRight.Normalize();

        Vector3 inputDir = forward * input.y + flatRight * input.x;
        // Keeps diagonal input from being faster: input (1, 1) would give length about 1.41 and is
        // scaled back to 1.
        if (inputDir.sqrMagnitude > 1f) inputDir.Normalize();

        Vector3 flatVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        // Proportional control toward the target horizontal velocity: target 3.5 forward with
        // current 1.5 gives (2) × 10 = 20 m/s² forward.
        Vector3 force = (inputDir * targetSpeed - flatVelocity) * swimAcceleration;
        rb.AddForce(new Vector3(force.x, 0f, force.z), ForceMode.Acceleration);

        // Holding jump only lifts while the head is under water; at the surface jump is left to
        // HandleExitJump.
        if (jumpHeld && IsUnderwater)
        {
            // Cancel gravity manually
            rb.AddForce(-Physics.gravity * rb.mass, ForceMode.Force);
            // In Force mode gravity × mass cancels gravity exactly, but the extra diveForce × 1.44
            // acceleration shrinks with a heavier body.
            rb.AddForce(Vector3.up * diveForce * 1.44f, ForceMode.Force);
        }

        if (diveDown)
            rb.AddForce(Vector3.down * diveForce * 1.44f, ForceMode.Force);

        float vy = rb.linearVelocity.y;
        // Example: with maxDiveSpeed 4, a vertical speed of -6 is set to -4 and 3 is left as it
        // is.
        if (Mathf.Abs(vy) > maxDiveSpeed)
            rb.linearVelocity = new Vector3(
                rb.linearVelocity.x,
                Mathf.Sign(vy) * maxDiveSpeed,
                rb.linearVelocity.z);
    }

    // ------------------------------------------------------------------
    // SURFACE BOB
    // ------------------------------------------------------------------
    void HandleSurfaceBob()
    {
        if (!enableSurfaceBob) return;
        // Bobbing only happens with the head out of the water and within 0.5 m of the float
        // height.
        if (IsUnderwater) return;

        float targetY = waterSurfaceY - floatOffset;
        if (Mathf.Abs(transform.position.y - targetY) > 0.5f) return;

        // The phase advances bobFrequency full cycles per second of physics time.
        bobTimer += Time.fixedDeltaTime * bobFrequency * Mathf.PI * 2f;
        // Scaling by mass makes bobAmplitude the peak acceleration in m/s².
        rb.AddForce(Vector3.up * Mathf.Sin(bobTimer) * bobAmplitude * rb.mass, ForceMode.Force);
    }

    void HandleScreenDroplets()
    {
        if (screenDropletsMaterial == null) return;

        //-- instant switch between intensty 0 and 1 when entring/exiting underwater state --
        if (IsUnderwater)
        {
            currentDropletsIntensity = 0f;
        }
        else if (prevUnderwaterForVisuals)
        {
            currentDropletsIntensity = 1f;
        }

        //-- progressive fade only after entring swimming or leaving underwater state --
        else if (currentDropletsIntensity > 0f)
        {
            // Example: with dropletsFadeDuration 3, the intensity falls from 1 to 0 over three
            // seconds after surfacing.
            currentDropletsIntensity -= Time.deltaTime / dropletsFadeDuration;
            currentDropletsIntensity = Mathf.Clamp01(currentDropletsIntensity);
        }

        screenDropletsMaterial.SetFloat(IntensityPropertyID, currentDropletsIntensity);
    }

    // ------------------------------------------------------------------
    // EXIT JUMP
    // ------------------------------------------------------------------
    void HandleExitJump()
    {
        // Le jump de sortie ne s'applique QUE quand on est à la surface (tête hors de l'eau).
        // En immersion complète (IsUnderwater == true), la remontée est gérée par HandleSwimMovement.

        if (IsUnderwater) return;

        // Only one exit jump is allowed until the flag is cleared again by entry, exit or
        // resurfacing.
        if (exitJumpConsumed) return;

        // Ne pas permettre le jump de sortie trop rapidement après l'entrée dans l'eau
        if (timeInWater < minTimeInWaterForExitJump) return;

        // Jump only has to be held, so holding it while rising from below fires the exit jump as
        // soon as the head clears the surface and one second in water has passed.
        if (!jumpHeld) return;

        exitJumpConsumed = true;

        // Zeroing vertical speed first makes the launch the same each time: an impulse of 8
        // changes velocity by 8 divided by mass.
        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        rb.AddForce(Vector3.up * exitWaterJumpForce, ForceMode.Impulse);
    }

    // ------------------------------------------------------------------
    // BREATH SYSTEM
    // ------------------------------------------------------------------
    void HandleBreath()
    {
        // Measured before this frame's consumption or recovery; the gasp check uses it.
        bool lowBreath = currentBreath < maxBreath * 0.25f;

        if (IsUnderwater)
        {
            currentBreath = Mathf.Max(0f, currentBreath - breathConsumptionRate * Time.deltaTime);

            // Low oxygen SFX (toutes les 2 secondes)
            if (currentBreath > 0f && currentBreath <= maxBreath * 0.25f)
            {
                // The warning repeats every 2 s while breath is above 0 and at or below 25%, and
                // the timer resets outside that band.
                lowOxygenTimer += Time.deltaTime;
                if (lowOxygenTimer >= 2f)
                {
                    lowOxygenTimer = 0f;
                    PlayOneShot(lowOxygenClip, breathSFXVolume);
                }
            }
            else
            {
                lowOxygenTimer = 0f;
            }

            // Ne jeter du damage que lorsque le souffle est totalement expiré
            if (currentBreath <= 0f)
            {
                // Once breath is empty, 5 drowning damage lands every second; with the defaults
                // that starts after 30 s under water.
                drowningTimer += Time.deltaTime;
                if (drowningTimer >= 1f)
                {
                    drowningTimer = 0f;
                    if (playerHealth != null) playerHealth.TakeDrowningDamage(5f);
                    PlayOneShot(drowningDamageClip, breathSFXVolume);
                }
            }
            else
            {
                drowningTimer = 0f;
            }

            // Clearing the flag on every underwater frame allows one gasp per surfacing.
            playedGaspThisCycle = false;
        }
        else
        {
            currentBreath = Mathf.Min(maxBreath, currentBreath + breathRecoveryRate * Time.deltaTime);
            drowningTimer = 0f;
            lowOxygenTimer = 0f;

            // Fires on the first frame above water after being under, and only if breath was below
            // 25% at the start of that frame.
            if (wasUnderwater && !playedGaspThisCycle && lowBreath)
            {
                PlayOneShot(breathGaspClip, breathSFXVolume);
                playedGaspThisCycle = true;
            }
        }

        // Recorded last so the next frame's gasp test sees this frame's state.
        wasUnderwater = IsUnderwater;
    }

    // ------------------------------------------------------------------
    // BREATH VIGNETTE
    // ------------------------------------------------------------------
    void HandleBreathVignette()
    {
        if (breathVignetteMaterial == null) return;

        // Intensité : 0 quand breath >= 50%, 1 quand breath = 0
        // On commence à 50% pour que ce soit bien visible dès qu'on manque de souffle
        float breathThreshold = 0.5f;
        float intensity = 0f;
        if (IsSwimming && BreathNormalized <= breathThreshold)
        {
            // Plus on descend sous 50%, plus l'effet est fort (0 à 1)
            intensity = 1f - (BreathNormalized / breathThreshold);
        }

        breathVignetteMaterial.SetFloat("_Intensity", intensity);
    }

    // ------------------------------------------------------------------
    // CAMERA FX — tilt + sway
    // ------------------------------------------------------------------
    void HandleSwimCameraFX()
    {
        Vector2 input = moveAction.ReadValue<Vector2>();

        // Strafing right (x = 1) tilts by -4 degrees with the default amount.
        float targetTilt = -input.x * swimCameraTiltAmount;

        if (IsUnderwater)
        {
            swayTimer += Time.deltaTime * swimSwaySpeed;
            targetTilt += Mathf.Sin(swayTimer) * swimSwayAmplitude;
        }

        // The blend factor is 5 × deltaTime, about 8% of the remaining gap per frame at 60 fps.
        player.cameraTilt = Mathf.Lerp(player.cameraTilt, targetTilt, Time.deltaTime * 5f);
    }

    // ------------------------------------------------------------------
    // HDRP UNDERWATER VOLUME
    // ------------------------------------------------------------------
    void HandleUnderwaterVolume()
    {
        if (underwaterVolume == null) return;

        // With volumeTransitionSpeed 4, a full 0-to-1 fade takes 0.25 s.
        underwaterVolume.weight = Mathf.MoveTowards(
            underwaterVolume.weight,
            IsUnderwater ? 1f : 0f,
            Time.deltaTime * volumeTransitionSpeed);
    }

    // ------------------------------------------------------------------
    // AUDIO
    // ------------------------------------------------------------------
    void HandleSwimStrokeAudio()
    {
        if (waterAudioSource == null) return;

        if (IsUnderwater && underwaterAmbientClip != null)
        {
            // Restarts only when the source is idle or holds another clip, so the loop is not
            // restarted every frame.
            if (!waterAudioSource.isPlaying || waterAudioSource.clip != underwaterAmbientClip)
            {
                waterAudioSource.clip = underwaterAmbientClip;
                waterAudioSource.loop = true;
                waterAudioSource.Play();
            }
        }
        else
        {
            StopUnderwaterAmbient();
        }

        if (swimStrokeClip == null) return;

        bool moving = moveAction.ReadValue<Vector2>().magnitude > 0.1f;

        if (moving)
        {
            swimStrokeTimer += Time.deltaTime;
            // Strokes sound every 1.2 s when sprinting and every 2 s otherwise, while move input
            // exceeds 0.1.
            float interval = player.IsSprint ? 1.2f : 2f;
            if (swimStrokeTimer >= interval)
            {
                swimStrokeTimer = 0f;
                waterAudioSource.PlayOneShot(swimStrokeClip, swimStrokeVolume);
            }
        }
        else
        {
            swimStrokeTimer = 0f;
        }
    }

    /// <summary>
    /// Missing source or clip is silently skipped, so every audio slot is optional.
    /// </summary>
    void PlayOneShot(AudioClip clip, float volume = 1f)
    {
        if (waterAudioSource != null && clip != null)
            waterAudioSource.PlayOneShot(clip, volume);
    }

    void StopUnderwaterAmbient()
    {
        // Stops only when the ambient loop is the assigned clip.
        if (waterAudioSource != null && waterAudioSource.isPlaying
            && waterAudioSource.clip == underwaterAmbientClip)
            waterAudioSource.Stop();
    }


    // Disable the arm for qte event
    public void DisableArmForQte()
    {
        // Releases the arm rigs, fires the punch trigger and restores the rigs after 0.5 s through
        // the coroutine.
        if (Arm1 != null) Arm1.weight = 0f;
        if (Arm2 != null) Arm2.weight = 0f;

        anim.SetTrigger("IsPunch");

        StartCoroutine(EnableArmForQte());
    }

    public IEnumerator EnableArmForQte()
    {
        // Uses scaled time, so the restore is delayed further if Time.timeScale is reduced.
        yield return new WaitForSeconds(0.5f);

        if (Arm1 != null) Arm1.weight = 1f;
        if (Arm2 != null) Arm2.weight = 1f;
    }

}
