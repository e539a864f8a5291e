/*
 * Gives the player a short forward burst. Update reads the "Dash" action, fixes the facing
 * direction and turns gravity off, then FixedUpdate calls DashForward each physics step to hold
 * the velocity until dashDuration runs out. Ending the dash turns gravity back on unless the
 * player is climbing, wall running or grappling, and cuts velocity to a fifth. A new dash needs
 * the cooldown to have passed and the player to be grounded; ResetCanDash skips both.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Dash : MonoBehaviour
{
    [SerializeField] private Rigidbody rb;
   [SerializeField] private float dashCooldown = 3f;
    private float currentCooldownTimer;
    private bool canDash = true;

    [SerializeField, Range(10f, 100f)] private float dashSpeed = 50f;
    [SerializeField, Range(0.05f, 0.5f)] private float dashDuration = 0.15f;

    [SerializeField] private bool isDashing = false;
    private InputAction dashAction;
    private float dashTimeLeft;
    private Vector3 dashDirection;
    private bool originalGravity;

[Header("Visual Effects")]
[SerializeField] private Material dashEffectMaterial;

    private PlayerAudio playerAudio;

    private void Awake()
    {
        dashAction = InputSystem.actions["Dash"];
        // Starting the timer full means it never delays the first recharge.
        currentCooldownTimer = dashCooldown;
        playerAudio = GetComponentInParent<PlayerAudio>();
    }

    private void Update()
    {
        PlayerController moveScript = GetComponentInParent<PlayerController>();

        // Gestion de l'input
        if (dashAction.WasPressedThisFrame() && canDash)
        {
            playerAudio.PlayDashClip();
            isDashing = true;
            canDash = false;
            dashTimeLeft = dashDuration;
            // The direction is fixed at the press, so turning mid-dash does not steer it.
            dashDirection = transform.forward;
            originalGravity = rb.useGravity;
            rb.useGravity = false;
            currentCooldownTimer = 0f;
        }

        // The timer is zeroed at the press and paused during the dash, so the cooldown counts from
        // the dash's end. Example: 0.15 s dash plus 3 s cooldown allows a grounded recharge about
        // 3.15 s after pressing.
        if (!isDashing) currentCooldownTimer += Time.deltaTime;
        if (moveScript.IsGrounded() && !isDashing && currentCooldownTimer > dashCooldown) canDash = true;

        // Mise à jour visuelle (Intensité)
        if (dashEffectMaterial != null)
        {
            float current = dashEffectMaterial.GetFloat("_Intensity");
            float target = isDashing ? 1f : 0f;
            // At 60 fps the factor is 0.25, closing a quarter of the remaining gap each frame.
            dashEffectMaterial.SetFloat("_Intensity", Mathf.Lerp(current, target, Time.deltaTime * 15f));
        }
    }

    public void DashForward()
    {
        if (dashTimeLeft > 0)
        {
            rb.linearVelocity = dashDirection * dashSpeed;
            // Example: with a 0.02 fixed step, 0.15 s lasts eight physics steps.
            dashTimeLeft -= Time.fixedDeltaTime;
        }
        else
        {
            // Runs on one step only, since clearing isDashing stops FixedUpdate from calling this
            // again.
            isDashing = false;
            
            // On vérifie si on DOIT remettre la gravité ou non
            bool shouldRestoreGravity = true;

            PlayerController player = GetComponentInParent<PlayerController>();
            if (player != null)
            {
                // Si le joueur escalade, on ne touche pas à la gravité (ClimbUpWall a pris le relais)
                if (player.isClimbing) shouldRestoreGravity = false;

                WallRun wr = player.GetComponent<WallRun>();
                if (wr != null && wr.isWallRunning) shouldRestoreGravity = false;

                GrappleSystem gs = player.GetComponent<GrappleSystem>();
                if (gs != null && gs.IsGrappling) shouldRestoreGravity = false;
            }

            // Application de l'état de gravité
            rb.useGravity = shouldRestoreGravity;
            
            // Petit frein pour garder le contrôle après un dash
            rb.linearVelocity = rb.linearVelocity * 0.2f;
        }
    }
public void ResetCanDash()
{
    // Leaves the cooldown timer and any dash in progress untouched.
    canDash = true;
}

    private void FixedUpdate()
    {
        if (isDashing) DashForward();
    }
}
