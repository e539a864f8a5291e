using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Wall run on the player: starts airborne beside a wallLayer wall with forward input, lasts up to
/// maxWallRunTime, and Jump pushes off the wall.
/// </summary>
public class WallRun : MonoBehaviour
{
    [Header("Detection")]
    public LayerMask wallLayer;
    public float wallCheckDistance = 0.8f;
    public float minJumpHeight = 1.5f; // Doit être en l'air pour wall run

    [Header("Wall Run Physics")]
    public float wallRunForce = 25f;
    public float maxWallRunTime = 2.5f;
    public float wallRunGravity = 2f; // descente lente et contrôlée
    public float wallJumpUpForce = 12f;
    public float wallJumpSideForce = 12f;
    public float wallRunSpeedMultiplier = 1.2f; // Vitesse plus freinée (-10% de 1.33)

    [Header("Camera Tilt")]
    public float maxTiltAngle = 15f;
    public float tiltSpeed = 10f;

    // Références
    private Rigidbody rb;
    private PlayerController pc;
    private PlayerInput playerInput;
    private InputAction jumpAction;

    // État
    private RaycastHit leftWallHit;
    private RaycastHit rightWallHit;
    private bool wallLeft;
    private bool wallRight;
    private float wallRunTimer;
    public bool isWallRunning;
    private PlayerAudio playerAudio; // Pour gérer les sons

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        pc = GetComponent<PlayerController>();
        playerInput = GetComponent<PlayerInput>();

        // Ajout pour gérer le son du wall run
        playerAudio = GetComponent<PlayerAudio>();

        // Looked up in Awake because OnEnable runs right after it and subscribes to this action.
        jumpAction = playerInput.actions["Jump"];
    }

    void OnEnable()
    {
        // On s'abonne à l'action de saut pour gérer le wall jump
        jumpAction.performed += OnWallJumpInput;
    }

    void OnDisable()
    {
        jumpAction.performed -= OnWallJumpInput;
    }

    void Update()
    {
        CheckWall();
        StateMachine();
    }

    void FixedUpdate()
    {
        if (isWallRunning)
        {
            WallRunningMovement();
        }
    }

    void CheckWall()
    {
        // Both sides are cast every frame; when both hit, the right wall wins for direction, jump
        // normal and tilt.
        wallRight = Physics.Raycast(transform.position, transform.right, out rightWallHit, wallCheckDistance, wallLayer);
        wallLeft = Physics.Raycast(transform.position, -transform.right, out leftWallHit, wallCheckDistance, wallLayer);
    }

    private bool CanWallRun()
    {
        // Vérifie que le joueur pousse bien en avant
        Vector2 currentInput = playerInput.actions["Move"].ReadValue<Vector2>();

        // Airborne means nothing on any layer within minJumpHeight straight below.
        return !Physics.Raycast(transform.position, Vector3.down, minJumpHeight) &&
               currentInput.y > 0; // Seulement si pousse en avant
    }

    void StateMachine()
    {
        // Démarre le wall run s'il y a un mur
        if ((wallLeft || wallRight))
        {
            // A run whose time is used up starts again only once the wall has been left.
            if (CanWallRun() && !isWallRunning && wallRunTimer > 0f)
            {
                StartWallRun();
            }
        }
        else wallRunTimer = maxWallRunTime;

        // ✅ On NE stoppe PAS le wall run si le joueur est au sol
        // Il doit pouvoir continuer à éviter les murs en touchant le sol
        // Seules les conditions ci-dessous arrêtent le wall run:
        // - Plus de mur (géré en dessous)
        // - Plus d'input avant (géré en dessous)
        // - Timer épuisé (géré dans WallRunningMovement)

        // Arrête si plus de mur ou plus d'input
        if (isWallRunning)
        {
            Vector2 moveInput = playerInput.actions["Move"].ReadValue<Vector2>();
            if ((!wallLeft && !wallRight) || moveInput.y <= 0)
            {
                StopWallRun();
            }
        }

        HandleCameraTilt();
    }

    void StartWallRun()
    {
        isWallRunning = true;
        rb.useGravity = false; // Désactiver gravité au début
        wallRunTimer = maxWallRunTime;

        // Reset la vélocité verticale pour éviter les sauts
        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);

        playerAudio.StartWallRunAudio();
    }

    void WallRunningMovement()
    {
        // Timer
        wallRunTimer -= Time.deltaTime;
        // Time.deltaTime inside FixedUpdate returns the fixed step, so the timer counts physics
        // time.
        if (wallRunTimer <= 0f)
        {
            StopWallRun();
        }

        // Direction du wall run : parallèle au mur dans la direction du regard
        Vector3 wallNormal = wallRight ? rightWallHit.normal : leftWallHit.normal;
        // The cross product with up lies along the wall, but its sign depends on the wall's side,
        // hence the flip below.
        Vector3 wallRunDirection = Vector3.Cross(wallNormal, transform.up);

        // Inverse si nécessaire pour suivre la direction du regard
        if ((transform.forward - wallRunDirection).magnitude >
            (transform.forward - -wallRunDirection).magnitude)
        {
            // Keeps whichever of the two wall directions is closer to where the player faces.
            wallRunDirection = -wallRunDirection;
        }

        // Calcul de la limite de vitesse max revue à la baisse
        float maxWallRunSpeed = pc.moveSpeed * pc.sprintMultiplier * wallRunSpeedMultiplier;

        // Obtient la vitesse horizontale actuelle
        Vector3 currentHorizontalVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);

        // Applique une force légère qui suit le mouvement
        if (currentHorizontalVelocity.magnitude < maxWallRunSpeed)
        {
            rb.AddForce(wallRunDirection * wallRunForce, ForceMode.Force);
        }
        else
        {
            // Si vitesse max atteinte, applique une correction latérale
            rb.linearVelocity = Vector3.Lerp(rb.linearVelocity,
                wallRunDirection * maxWallRunSpeed + Vector3.up * rb.linearVelocity.y,
                Time.fixedDeltaTime * 5f);
        }

        // Descente lente et contrôlée
        rb.AddForce(Vector3.down * wallRunGravity, ForceMode.Acceleration);

        // Poussée contre le mur
        rb.AddForce(-wallNormal * 5f, ForceMode.Force); // Reste sur le mur
    }

    void StopWallRun()
    {
        isWallRunning = false;
        rb.useGravity = true;

        // Arrête le son du wall run
        playerAudio.StopWallRunAudio();
    }

    /// <summary>
    /// Bound to performed, so it fires on the press itself and acts only during a run.
    /// </summary>
    void OnWallJumpInput(InputAction.CallbackContext context)
    {
        if (isWallRunning)
        {
            WallJump();
        }
    }

    void WallJump()
    {
        StopWallRun();
        // Spent, so the wall still in reach does not restart a run that would zero the jump's rise.
        wallRunTimer = 0f;

        // Uses the hit from this frame's CheckWall; a run only exists while one of the casts hits.
        Vector3 wallNormal = wallRight ? rightWallHit.normal : leftWallHit.normal;
        Vector3 jumpForce = transform.up * wallJumpUpForce + wallNormal * wallJumpSideForce;

        // Zeroing vertical speed makes the jump height independent of the fall speed at that
        // moment.
        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        rb.AddForce(jumpForce, ForceMode.Impulse);

        // Son saut mural (PlayerAudio)
        playerAudio.PlayWallJumpClip();
    }

    void HandleCameraTilt()
    {
        float targetTilt = 0f;

        if (isWallRunning)
        {
            if (wallLeft)
                targetTilt = -maxTiltAngle;
            // Checked second, so the right wall's tilt wins when both sides hit.
            if (wallRight)
                targetTilt = maxTiltAngle;
        }

        // Frame-based smoothing: at tiltSpeed 10 and 60 fps each frame closes about a sixth of the
        // gap.
        pc.cameraTilt = Mathf.Lerp(pc.cameraTilt, targetTilt, tiltSpeed * Time.deltaTime);
    }
}
