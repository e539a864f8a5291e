/*
 * A free-flying debug camera toggled with numpad 0. Turning it on copies the player's position and
 * yaw onto this object, then hides the player and HUD and shows the child camera. Turning it off
 * puts the player back at the camera's position, facing its yaw, and restores both. While it is
 * active, mouse movement turns the view each frame: yaw goes on this object and pitch on the
 * child. WASD, Q and E move the camera relative to where it looks. Start fills in any missing
 * references and hides the child before the first toggle.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CheatCodeCam : MonoBehaviour
{
    [Header("Références")]
    public GameObject player;      // Le joueur
    public GameObject cameraChild; // L'enfant de la POI (ta vraie caméra)

    [Header("Paramètres de la Caméra")]
    public float moveSpeed = 10f;
    public float sprintMultiplier = 3f;
    public float lookSpeed = 0.2f;

    private bool isCheatCamActive = false;
    /// <summary>
    /// Pitch and yaw are accumulated in degrees rather than read back from the transforms, so pitch
    /// can be clamped without Euler angle wraparound.
    /// </summary>
    private float pitch = 0f;
    private float yaw = 0f;

    void Start()
    {
        // On s'assure de cacher l'enfant au début
        if (player == null)
        {
            // Falls back to the first PlayerController in the scene when no player is assigned in
            // the Inspector.
            PlayerController playerController = FindFirstObjectByType<PlayerController>();
            if (playerController != null) 
                player = playerController.gameObject;
        }
        if (cameraChild == null)
        {
            // GetComponentInChildren also checks this object itself, so a Camera here would be
            // picked before one on a child.
            Camera cam = GetComponentInChildren<Camera>();
            if (cam != null) 
                cameraChild = cam.gameObject;
        }

        if (cameraChild != null)
            cameraChild.SetActive(false);
    }

    void Update()
    {
        if (Keyboard.current.numpad0Key.wasPressedThisFrame)
        {
            ToggleCheatMode();
        }

        if (isCheatCamActive)
        {
            FreeFlyMovement();
        }
    }

    private void ToggleCheatMode()
    {
        isCheatCamActive = !isCheatCamActive;

        if (isCheatCamActive)
        {
            transform.position = player.transform.position;
            
            yaw = player.transform.eulerAngles.y; 
            // Pitch restarts at zero, so the camera always opens level.
            pitch = 0f; 
            transform.rotation = Quaternion.Euler(0, yaw, 0);
            
            // On aligne la vraie caméra
            if (cameraChild != null)
                cameraChild.transform.localRotation = Quaternion.identity;

            // Deactivating the player stops its components from updating while the free camera
            // moves.
            player.SetActive(false);
            if (cameraChild != null)
                cameraChild.SetActive(true);

            PlayerUI.instance.HideUIElements();
        }
        else
        {
            // Only the yaw is handed back, so the player stays upright even if the camera was
            // looking up or down.
            player.transform.position = transform.position; 
            player.transform.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);

            player.SetActive(true);
            if (cameraChild != null)
                cameraChild.SetActive(false);

            PlayerUI.instance.ShowUIElements();
        }
    }


    private void FreeFlyMovement()
    {
        // 1. Calcul de la rotation
        Vector2 mouseDelta = Mouse.current.delta.ReadValue();
        
        // With lookSpeed 0.2, a horizontal mouse delta of 50 adds 10 degrees of yaw.
        yaw += mouseDelta.x * lookSpeed;
        // Pitch is subtracted because a negative X rotation tilts the view upward in Unity, so
        // moving the mouse up looks up.
        pitch -= mouseDelta.y * lookSpeed;
        // The clamp stops the view from flipping past straight up or straight down.
        pitch = Mathf.Clamp(pitch, -90f, 90f);

        // On met à jour le CheatCam (pour lui-même) ET son enfant
        transform.eulerAngles = new Vector3(0, yaw, 0);
        if (cameraChild != null)
            cameraChild.transform.localEulerAngles = new Vector3(pitch, 0f, 0f);

        // 2. Direction de déplacement
        Transform directionRef = (cameraChild != null) ? cameraChild.transform : transform;

        Vector3 moveDirection = Vector3.zero;

        if (Keyboard.current.wKey.isPressed) moveDirection += directionRef.forward;
        if (Keyboard.current.sKey.isPressed) moveDirection -= directionRef.forward;
        if (Keyboard.current.dKey.isPressed) moveDirection += directionRef.right;
        if (Keyboard.current.aKey.isPressed) moveDirection -= directionRef.right;

        // E and Q use world up, so vertical movement ignores the view angle.
        if (Keyboard.current.eKey.isPressed) moveDirection += Vector3.up;
        if (Keyboard.current.qKey.isPressed) moveDirection -= Vector3.up;

        // 3. Vitesse
        float currentSpeed = moveSpeed;
        if (Keyboard.current.leftShiftKey.isPressed)
        {
            currentSpeed *= sprintMultiplier;
        }

        // Normalizing keeps diagonal input from being faster. A zero vector stays zero, so no key
        // means no movement. With the defaults this gives 10 units per second, or 30 with Shift.
        transform.position += moveDirection.normalized * currentSpeed * Time.deltaTime;
    }
}
