using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Vertical input starts a climb with gravity off, velocity is set each physics step, and Jump
/// pushes the player back and up.
/// </summary>
public class Ladder : MonoBehaviour
{
    [Header("Ladder Settings")]
    public float climbSpeed = 5f;
    public float horizontalSpeed = 2f;
    public float jumpOffForce = 5f;

    private PlayerController currentPlayer;
    private PlayerAudio playerAudio;  // Pour gérer les sons
    /// <summary>
    /// Kept apart from currentPlayer so a climb that ends inside the trigger keeps the reference
    /// and can start again; after a jump off, only once the trigger has been left.
    /// </summary>
    private bool isPlayerInRange = false;

    void OnTriggerEnter(Collider other)
    {
        var controller = other.GetComponentInParent<PlayerController>();
        if (controller != null)
        {
            currentPlayer = controller;
            playerAudio = currentPlayer.GetComponent<PlayerAudio>();  // ✅ Récupération du composant audio
            isPlayerInRange = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        var controller = other.GetComponentInParent<PlayerController>();
        if (controller != null && controller == currentPlayer)
        {
            isPlayerInRange = false;

            // A player still climbing when leaving the trigger is released so gravity returns.
            if (currentPlayer.isClimbing)
            {
                DetachPlayer();
            }
            else
            {
                currentPlayer = null;
            }
        }
    }

    void Update()
    {
        if (currentPlayer == null) return;

        // Commencer à grimper si le joueur utilise les inputs verticaux ; vers le bas, seulement
        // hors du sol, pour qu'on puisse quitter l'échelle en descendant.
        if (isPlayerInRange && !currentPlayer.isClimbing && Mathf.Abs(currentPlayer.moveInput.y) > 0.1f
            && !(currentPlayer.moveInput.y < 0 && currentPlayer.IsGrounded()))
        {
            StartClimbing();
        }

        if (currentPlayer.isClimbing)
        {
            HandleJumpOff();
        }
    }

    void FixedUpdate()
    {
        if (currentPlayer != null && currentPlayer.isClimbing)
        {
            HandleClimbingMovement();
        }
    }

    void StartClimbing()
    {
        currentPlayer.isClimbing = true;
        currentPlayer.rb.useGravity = false;
        // Clears leftover fall or run speed so the climb starts from rest.
        currentPlayer.rb.linearVelocity = Vector3.zero;
    }

    void HandleClimbingMovement()
    {
        Vector2 input = currentPlayer.moveInput;

        // Mouvement vertical selon l'échelle
        Vector3 verticalMovement = transform.up * input.y * climbSpeed;

        // Mouvement latéral selon la caméra
        Vector3 horizontalMovement = currentPlayer.transform.right * input.x * horizontalSpeed;

        // Set outright each step; with gravity off the player hangs still when there is no input.
        currentPlayer.rb.linearVelocity = verticalMovement + horizontalMovement;

        // Détache le joueur si descend jusqu’au sol
        // IsGrounded counts a climbing player as airborne, so the ground ray is cast here.
        if (input.y < 0 && Physics.Raycast(currentPlayer.transform.position, Vector3.down, 1.05f, currentPlayer.ground))
        {
           // Reached only while pushing down, so pressing up from the ground still climbs.
           DetachPlayer();
        }
    }

    void HandleJumpOff()
    {
        // Polled in Update because WasPressedThisFrame is per frame and could be missed between
        // physics steps.
        var playerInput = currentPlayer.GetComponent<PlayerInput>();
        if (playerInput != null && playerInput.actions["Jump"].WasPressedThisFrame())
        {
            // ✅ Joue le son de saut au moment du détachement
            if (playerAudio != null)
                playerAudio.PlayJumpAudio();

            Rigidbody playerRb = currentPlayer.rb; // on garde la référence

            DetachPlayer();
            // Hors de portée jusqu'à la sortie du trigger, sinon l'input avant encore tenu relance
            // la montée à la frame suivante et annule le saut.
            isPlayerInRange = false;
            // Back plus up, normalised: about 45 degrees when forward is level.
            Vector3 jumpDirection = (-currentPlayer.transform.forward + Vector3.up).normalized;
            playerRb.AddForce(jumpDirection * jumpOffForce, ForceMode.Impulse);
        }
    }

    void DetachPlayer()
    {
        if (currentPlayer != null)
        {
            currentPlayer.isClimbing = false;
            currentPlayer.rb.useGravity = true;

            // While in range the reference stays so Update can start a new climb without
            // re-entering.
            if (!isPlayerInRange)
                currentPlayer = null;
        }
    }
}
