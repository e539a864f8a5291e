/*
 * Poses the weapon holder each frame from the player's movement state. One pose is picked by
 * priority (sliding, then aiming, sprinting, crouching and rest), bob and accumulated recoil are
 * added, and the holder's local position and rotation ease toward the result. ApplyWeaponRecoil
 * pushes recoil in, HandleRecoilRecovery decays it every frame, and other code can block aiming
 * through canAim and forceStopAim.
 */
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;

public class WeaponMovement : MonoBehaviour
{
    [Header("References")]
    public PlayerController player;
    public Transform weaponParent;

    [Header("Settings")]
    public float smooth = 10f;
    public bool canAim = true;
    
    [Header("Aiming")]
    public Vector3 aimPosition;
    public Vector3 aimRotation;
    public float aimSpeed = 10f;
    private InputAction aimAction;
    public bool isAiming = false;
    [HideInInspector] public bool forceStopAim = false;

    [Header("Weapon Model Recoil Recovery")]
    [Tooltip("Vitesse de récupération du recul du modèle de l'arme")]
    public float recoilRecoverySpeed = 5f;
    /// <summary>
    /// Recoil offsets in local units and Euler degrees; they build up over shots and fade toward
    /// zero.
    /// </summary>
    private Vector3 currentRecoilPos;
    private Vector3 currentRecoilRot;

    [Header("Sprinting Animation")]
    public Vector3 sprintPosition = new Vector3(0.2f, -0.2f, 0f);
    public Vector3 sprintRotation = new Vector3(-10f, 40f, 0f);

    [Header("Sliding Animation")]
    public Vector3 slidePosition = new Vector3(0f, -0.25f, 0.1f);
    public Vector3 slideRotation = new Vector3(5f, -5f, -25f);
    
    [Header("Crouching Animation")]
    public Vector3 crouchPosition = new Vector3(0.05f, -0.1f, -0.15f);
    public Vector3 crouchRotation = new Vector3(2f, -2f, -15f);
    
    [Header("Arm Bobbing")]
    public float bobAmountX = 0.02f;
    public float bobAmountY = 0.02f;

    // Internal
    private Vector3 initialPosition;
    private Quaternion initialRotation;

    private float bobTimer = 0f;

    void Start()
    {
        if (weaponParent != null)
        {
            initialPosition = weaponParent.localPosition;
            initialRotation = weaponParent.localRotation;
        }

        aimAction = InputSystem.actions.FindAction("Aim");
    }

    void Update()
    {
        if (player == null || weaponParent == null)
            return;

        // --- Aim state (toggle/hold) & lock ---
        isAiming = canAim && !forceStopAim && aimAction != null && aimAction.IsPressed();

        HandleWeaponMovement();
        HandleRecoilRecovery();
    }
    
    public void ApplyWeaponRecoil(float positionForce, float rotationForce)
    {
        // Pushes the weapon back along local -z and adds a negative x rotation; repeated shots
        // accumulate until recovery catches up.
        currentRecoilPos += Vector3.back * positionForce;
        currentRecoilRot += Vector3.left * rotationForce;
    }

    private void HandleRecoilRecovery()
    {
        // Each frame removes a deltaTime * recoilRecoverySpeed share of the recoil: at 60 fps and
        // speed 5, that is about 8% of what remains.
        currentRecoilPos = Vector3.Lerp(currentRecoilPos, Vector3.zero, Time.deltaTime * recoilRecoverySpeed);
        currentRecoilRot = Vector3.Lerp(currentRecoilRot, Vector3.zero, Time.deltaTime * recoilRecoverySpeed);
    }

    void HandleWeaponMovement()
    {
        // ---- Conditions ----
        float speed = new Vector3(player.rb.linearVelocity.x, 0f, player.rb.linearVelocity.z).magnitude;
        bool isGrounded = player.IsGrounded();
        // Bobbing needs ground contact, while the sprint pose needs only the sprint flag, more
        // than 0.1 horizontal speed and no aiming.
        bool isMoving = speed > 0.1f && isGrounded;
        bool isSprinting = player.IsSprint && speed > 0.1f && !isAiming;

        bool sliding = player.isSliding;

        bool shootInput = player.IsShoot;

        bool isCrouching = player.isCrouched;
        
        // ---- Target values ----
        Vector3 targetPos;
        Quaternion targetRot;
        float lerpSpeed = smooth;

        // 1. Shoot Input: faster lerp speed
        if (shootInput)
        {
            targetPos = initialPosition + Vector3.back * 0.05f; // Optional: add slight kickback
            targetRot = initialRotation * Quaternion.Euler(-5f, 0f, 0f); // Rotate only on X

            // At smooth 10 this gives 200, so lerp t reaches 1 and the weapon snaps once a frame
            // takes over 5 ms. The branches below still choose the pose, and sprinting is skipped
            // while shooting.
            lerpSpeed = smooth * 20f;
        }
        // 2. Sliding
        if (sliding)
        {
            targetPos = slidePosition;
            targetRot = Quaternion.Euler(slideRotation);
            lerpSpeed = smooth * 1.5f;
        }
        // 2. Aiming
        else if (isAiming)
        {
            Gun gun = GetComponentInChildren<Gun>();
            // With no Gun below this object, or with one reloading, the method exits and the
            // holder stays still this frame; recoil recovery in Update still runs.
            if (!gun || gun.reloading) return;

            if (gun != null)
            {
                targetPos = gun.aimPosition;
                targetRot = Quaternion.Euler(gun.aimRotation);
            }
            else
            {
                targetPos = aimPosition;
                targetRot = Quaternion.Euler(aimRotation);
            }
            lerpSpeed = aimSpeed;
        }
        // 3. Sprinting
        else if (isSprinting && !shootInput)
        {
            targetPos = sprintPosition;
            targetRot = Quaternion.Euler(sprintRotation);
        }
        // 4. Crouching
        else if (isCrouching)
        {
            targetPos = crouchPosition;
            targetRot = Quaternion.Euler(crouchRotation);
            lerpSpeed = smooth * 1.2f;
        }
        // 5. Default
        else
        {
            targetPos = initialPosition;
            targetRot = initialRotation;
        }
        
        // ---- Bobbing ----
        Vector3 bobOffset = Vector3.zero;

        if (isMoving && !sliding && !isAiming)
        {
            // Sprinting speeds up the bob by a factor of 1.4 and doubles its size.
            float effectiveBobSpeed = isSprinting ? player.bobSpeed * 1.4f : player.bobSpeed;
            bobTimer += Time.deltaTime * effectiveBobSpeed;

            float effectiveBobAmountX = isSprinting ? bobAmountX * 2f : bobAmountX;
            float effectiveBobAmountY = isSprinting ? bobAmountY * 2f : bobAmountY;

            // x runs at half the frequency of y, so the weapon sways side to side once for every
            // two dips; at timer 0 the offset is (bobAmountX, 0).
            bobOffset.x = Mathf.Cos(bobTimer / 2) * effectiveBobAmountX;
            bobOffset.y = Mathf.Sin(bobTimer) * effectiveBobAmountY;
        }
        else
        {
            // Resetting the timer restarts the cycle from its start when movement resumes, and the
            // lerp below softens the jump.
            bobTimer = 0f;
            bobOffset = Vector3.zero;
        }

        // on combine la position de base + bob + recul
        Vector3 finalPos = targetPos + bobOffset + currentRecoilPos;
        Quaternion finalRot = targetRot * Quaternion.Euler(currentRecoilRot);

        // Lerp t is clamped to 1, so a large lerpSpeed or a slow frame lands on the target in a
        // single step.
        weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, finalPos, Time.deltaTime * lerpSpeed);
        weaponParent.localRotation = Quaternion.Slerp(weaponParent.localRotation, finalRot, Time.deltaTime * lerpSpeed);
    }
}
