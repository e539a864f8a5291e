using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Cinemachine 3D · Perfect-match FOV zoom
///
/// How it works:
///   1. Compute the FOV that makes the target fill exactly `targetHeightAtMatch`
///      metres of vertical screen space at the target's distance.
///      Formula:  fov = 2 * atan( targetHeightAtMatch / (2 * dist) )
///   2. SmoothDamp newCam.Lens.FieldOfView toward that value every frame.
/// </summary>
public class TargetingSystem : MonoBehaviour
{
    // ------------------------------------------------------------------ Editor
    [SerializeField] private float zoomFov      = 20f;
    [SerializeField] private float zoomFovLerpSpeed = 2f;
    [SerializeField] private float targetingDamping = 3f;

    [SerializeField] private float targetHeightAtMatch = 2f;  // size of target in screen units
    [SerializeField] private float minFov = 2f;
    [SerializeField] private float maxFov = 60f;

    [Header("Zoom Feel")]
    [SerializeField] private float zoomSmoothTime      = 0.08f;  // lower = snappier, higher = more cinematic
    [SerializeField] private float zoomEntryFovBoost   = 30f;    // extra FOV added on zoom-in, decays to reveal true FOV
    [SerializeField] private float targetSwitchFovKick = 18f;    // FOV kick when Q/E switches target
    /// <summary>
    /// At 0.005, one real second advances 5 ms of game time, a 200x slowdown.
    /// </summary>
    public const float ZoomTimeScale = 0.005f;
    [Header("Material")]
    [SerializeField] private float glowStrenght = 3f;

    [SerializeField] private CinemachineCamera oldCam;
    [SerializeField] public CinemachineCamera newCam;
    [SerializeField] private CinemachineBrain brain;

    [Header("AudioClips")]
    [SerializeField] private AudioClip activationClip;
    [SerializeField] private AudioClip shootClip;
    [SerializeField] private AudioClip travelClip;
    [SerializeField] public AudioSource audioSource;
    


    private AutoHighlight currentHighLight;
    private float fovVelocity;
    private UnityEngine.InputSystem.InputAction zoomAction, swapTarget, shootTarget, swapBodyPart;

    public bool isZooming = false;
    private int currentIndex = 0;
    private int currentBodyPartIndex = 0;

    public Transform defaultTarget;
    public List<Transform> bodyParts = new List<Transform>();

    private List<GameObject> enemyTargets;
    private GameObject currentTarget;
    private PlayerController controller;
    private SeekerBulletManager seekerBulletManager;
    public bool isActive = false;
    private float targetingLockedY;
    /// <summary>
    /// Set in Awake, so the most recently awakened instance wins.
    /// </summary>
    public static TargetingSystem Instance;
    private void Awake()
    {
        Instance = this;
    }
    void Start()
    {
        zoomAction = InputSystem.actions.FindAction("AimAssist");
        swapTarget = InputSystem.actions.FindAction("SwitchWatchMenu");
        shootTarget = InputSystem.actions.FindAction("Attack");
        swapBodyPart = InputSystem.actions.FindAction("SwapBodyParts");

        if (newCam != null)
            defaultTarget = newCam.Target.TrackingTarget;

        controller = GetComponent<PlayerController>();
        seekerBulletManager = GetComponent<SeekerBulletManager>();
    }

    void Update()
    {
        // Fetches CameraDetection's list every frame. That list is cleared and refilled, so its
        // count can change between frames.
        enemyTargets = GetComponent<CameraDetection>().detectedTargets;

        if (enemyTargets == null || enemyTargets.Count == 0)
            currentIndex = 0;

        // Toggling is refused while a shot is in flight or the player is sliding.
        if (zoomAction.WasPressedThisFrame() && !isActive && !controller.isSliding)
        {
            SetZooming(!isZooming);
            audioSource.PlayOneShot(activationClip);
        }

        if (isZooming && newCam)
            HandleZooming();

        // Lock player's Y position while targeting (including zoom-out transition).
        if ((isZooming || isActive) && controller != null)
        {
            Vector3 pos = controller.transform.position;
            // targetingLockedY is recorded when zoom is entered, in SetZooming.
            if (pos.y != targetingLockedY)
                controller.transform.position = new Vector3(pos.x, targetingLockedY, pos.z);
        }
    }

    public void SetZooming(bool value, bool forceDezoom = false)
    {
        // Without detected targets zoom is not entered, so entering zoom always has a target;
        // leaving it always goes through.
        if (enemyTargets.Count <= 0 && value && !forceDezoom) return;

        isZooming = value;

        if (EagleVisionActivator.instance && isZooming)
            EagleVisionActivator.instance.Desactivate();
        GameManager.Instance.playerUI.SetActive(!value);

        // Apply time slow on entry, restore on exit.
        Time.timeScale = isZooming ? ZoomTimeScale : 1f;

        // Glow is cleared on the previous target and every detected one before any is re-applied,
        // so at most one enemy glows.
        if (currentTarget != null)
        {
            var oldHighlight = currentTarget.transform.GetComponentInChildren<AutoHighlight>();
            if (oldHighlight != null)
                oldHighlight.SetGlowingStrenght(0f);
            currentTarget = null;
        }

        foreach(var  target in enemyTargets)
        {
            if (target != null)
            {
                var oldHighlight = target.transform.GetComponentInChildren<AutoHighlight>();
                if (oldHighlight != null)
                    oldHighlight.SetGlowingStrenght(0f);
            }
            
        }
        oldCam.gameObject.SetActive(!isZooming);
        newCam.gameObject.SetActive(isZooming);
        if (isZooming)
        {
            // Records the height that Update holds the player at during targeting.
            targetingLockedY = controller.transform.position.y;
            controller.StopActions();
            controller.GetComponent<PlayerAudio>().StopAllSounds();
        }
        else
            controller.ResumeActions();

        if (isZooming)
        {
            brain.DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.HardIn, 0.2f);
            // Kick FOV above target FOV so the detection cone is wide during the kick
            // window, then SmoothDamp brings it back to targetFov — zoom IN only.
            newCam.Lens.FieldOfView = Mathf.Min(newCam.Lens.FieldOfView + zoomEntryFovBoost, maxFov);
            // Apply immediately: player camera is disabled so Cinemachine's deferred
            // PostUpdate won't push this to OnTopCamera until after our SmoothDamp.
            if (controller != null && controller.OnTopCamera != null)
                controller.OnTopCamera.fieldOfView = newCam.Lens.FieldOfView;
            // Resets SmoothDamp velocity so momentum from earlier frames does not carry into the
            // new zoom.
            fovVelocity = 0f;
        }
        else if (forceDezoom)
        {
            brain.DefaultBlend = new CinemachineBlendDefinition(
                CinemachineBlendDefinition.Styles.EaseInOut, 0.3f);
        }
        else
        {
            brain.DefaultBlend = new CinemachineBlendDefinition(
                CinemachineBlendDefinition.Styles.EaseOut, 0.15f);
        }

        if (isZooming && enemyTargets.Count > 0)
        {
            // Clamping keeps the stored index valid after the detected list has shrunk.
            currentIndex = Mathf.Clamp(currentIndex, 0, enemyTargets.Count - 1);
            currentTarget = enemyTargets[currentIndex];
            var highlight = currentTarget.transform.GetComponentInChildren<AutoHighlight>();
            if (highlight != null) highlight.SetGlowingStrenght(glowStrenght);
            currentBodyPartIndex = 0;
            // A non-empty bodyParts list is used for every target. The enemy's head is tracked
            // only when the list is empty.
            if (bodyParts.Count > 0)
                newCam.Target.TrackingTarget = bodyParts[currentBodyPartIndex];
            else
                newCam.Target.TrackingTarget = currentTarget.GetComponent<Ennemis.EnemyBase>().GetHead();
        }
    }

    public void HandleZooming()
    {
        // With no targets, the glow is dropped but zoom stays on.
        if (enemyTargets == null || enemyTargets.Count == 0)
        {
            if (currentTarget != null)
            {
                var h = currentTarget.transform.GetComponentInChildren<AutoHighlight>();
                if (h != null) h.SetGlowingStrenght(0f);
                currentTarget = null;
            }
            return;
        }

        // Always keep currentIndex valid
        currentIndex = Mathf.Clamp(currentIndex, 0, enemyTargets.Count - 1);

        // Ensure currentTarget always tracks the valid index — recovers from list mutations
        if (currentTarget == null || !enemyTargets.Contains(currentTarget))
        {
            if (currentTarget != null)
            {
                var oldH = currentTarget.transform.GetComponentInChildren<AutoHighlight>();
                if (oldH != null) oldH.SetGlowingStrenght(0f);
            }
            currentTarget = enemyTargets[currentIndex];
            // While a shot is active, the new target gets no glow and the camera is not
            // retargeted.
            if (currentTarget != null && !isActive)
            {
                var h = currentTarget.transform.GetComponentInChildren<AutoHighlight>();
                if (h != null) h.SetGlowingStrenght(glowStrenght);
                currentBodyPartIndex = 0;
                if (bodyParts.Count > 0)
                    newCam.Target.TrackingTarget = bodyParts[currentBodyPartIndex];
                else
                    newCam.Target.TrackingTarget = currentTarget.GetComponent<Ennemis.EnemyBase>().GetHead();
            }
        }

        if (currentTarget == null) return;

        // Distance from camera to target — drives the zoom calculation
        float dist = Vector3.Distance(newCam.transform.position, currentTarget.transform.position);

        // Perfect-match FOV:
        //   fov = 2 * atan( targetHeightAtMatch / (2 * dist) )
        // This guarantees the target always occupies exactly targetHeightAtMatch
        // metres of vertical screen space, at any distance.
        float perfectMatchFov = 2f * Mathf.Atan(targetHeightAtMatch / (2f * dist)) * Mathf.Rad2Deg;
        perfectMatchFov = Mathf.Clamp(perfectMatchFov, minFov, maxFov);

        // SmoothDamp with _unscaledDeltaTime — Time.timeScale is 0.005 during zoom
        // so regular deltaTime would make the lock unusably slow.
        // maxSpeed = infinity removes the speed cap so large kick decays exactly like small ones.
        float current = newCam.Lens.FieldOfView;
        newCam.Lens.FieldOfView = Mathf.SmoothDamp(
            current, perfectMatchFov,
            ref fovVelocity, zoomSmoothTime, float.PositiveInfinity, Time.unscaledDeltaTime);

        // Keep OnTopCamera in sync every frame.
        // On the first frame of zoom this overrides the stale value that
        // Cinemachine pushed via ApplyPositionBlendMethod before SetZooming ran.
        if (controller != null && controller.OnTopCamera != null)
            controller.OnTopCamera.fieldOfView = newCam.Lens.FieldOfView;

        // --- Target switch (Q / E) ---
        if (swapTarget.WasPressedThisFrame())
        {
            if (currentTarget != null)
            {
                var h = currentTarget.transform.GetComponentInChildren<AutoHighlight>();
                if (h != null) h.SetGlowingStrenght(0f);
            }

            // Only the sign of Y matters. Zero leaves the index unchanged, but the current target
            // is still re-selected.
            float value = swapTarget.ReadValue<Vector2>().y;
            if (value > 0)
                currentIndex = (currentIndex + 1) % enemyTargets.Count;
            else if (value < 0)
                currentIndex = (currentIndex - 1 + enemyTargets.Count) % enemyTargets.Count;

            currentTarget = enemyTargets[currentIndex];
            if (currentTarget != null && !isActive)
            {
                newCam.Target.TrackingTarget = currentTarget.GetComponent<Ennemis.EnemyBase>().GetHead();
                var highlight = currentTarget.transform.GetComponentInChildren<AutoHighlight>();
                if (highlight != null) highlight.SetGlowingStrenght(glowStrenght);
                currentBodyPartIndex = 0;
                if (bodyParts.Count > 0)
                    newCam.Target.TrackingTarget = bodyParts[currentBodyPartIndex];
                else
                    newCam.Target.TrackingTarget = currentTarget.GetComponent<Ennemis.EnemyBase>().GetHead();

                // Kick FOV above target FOV for a moment, SmoothDamp decays it back
                fovVelocity = targetSwitchFovKick;
            }
        }

        // --- Body part swap (Z / X) ---
        if (swapBodyPart.WasPressedThisFrame() && bodyParts.Count > 0 && !isActive)
        {
            float value = swapBodyPart.ReadValue<Vector2>().y;
            if (value > 0)
                currentBodyPartIndex = (currentBodyPartIndex + 1) % bodyParts.Count;
            else if (value < 0)
                currentBodyPartIndex = (currentBodyPartIndex - 1 + bodyParts.Count) % bodyParts.Count;
            else
                currentBodyPartIndex = (currentBodyPartIndex + 1) % bodyParts.Count;

            newCam.Target.TrackingTarget = bodyParts[currentBodyPartIndex];
        }

        // --- Shoot ---
        if (shootTarget.WasPressedThisFrame() && !isActive)
        {
            Transform target = bodyParts.Count > 0
                ? bodyParts[currentBodyPartIndex]
                : currentTarget.GetComponent<Ennemis.EnemyBase>().GetHead();

            seekerBulletManager.CreateSeekerBullet(target, brain);
            audioSource.PlayOneShot(shootClip);
            // While isActive is set, swaps and further shots are ignored and toggling zoom is
            // blocked.
            isActive = true;

            if (currentTarget != null)
            {
                var h = currentTarget.transform.GetComponentInChildren<AutoHighlight>();
                if (h != null) h.SetGlowingStrenght(0f);
            }
        }
    }

    private void OnDisable()
    {
        // Restores normal time so disabling or destroying this mid-zoom does not leave the game at
        // 0.005 speed.
        Time.timeScale = 1f;
        isZooming = false;
    }

    private void OnDestroy()
    {
        Time.timeScale = 1f;
    }
}
