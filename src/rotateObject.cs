/*
 * Rotates objectToRotate in world space from the Move input each frame, and locks the cursor at
 * Start.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public float rotationSpeed = 100f;
    public Transform objectToRotate;
    public GameObject[] quitEnigme;
    private Vector2 moveInput;

    private UnityEngine.InputSystem.InputAction moveAction;

    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        moveAction = UnityEngine.InputSystem.InputSystem.actions.FindAction("Move");
    }
    void Update()
    {
        moveInput = moveAction.ReadValue<Vector2>();
        if (moveInput != Vector2.zero && objectToRotate != null)
        {
            // Vertical input turns about world X and horizontal input about world Y, inverted; at
            // 100 degrees per second, a full stick held for 0.9 s turns 90 degrees.
            float rotateY = moveInput.y * rotationSpeed * Time.deltaTime;
            float rotateX = -moveInput.x * rotationSpeed * Time.deltaTime;
            objectToRotate.Rotate(Vector3.up, rotateX, Space.World);
            objectToRotate.Rotate(Vector3.right, rotateY, Space.World);
        }
    }
}
