/*
 * Keeps the menu canvas at a point fixed in the camera target's local space (0.5 units ahead by
 * default), easing its position each frame while copying the target's rotation exactly.
 */
using UnityEngine;

public class SmoothUI : MonoBehaviour
{
    [SerializeField] private GameObject canvaMenu;

    public Transform cameraTarget;
    public Vector3 offset = new Vector3(0f, 0f, 0.5f);
    public float smoothSpeed = 10f;
    
    void LateUpdate()
    {
        if (cameraTarget == null)
            return;

        Vector3 desiredPosition = cameraTarget.TransformPoint(offset);
        canvaMenu.transform.position = Vector3.Lerp(canvaMenu.transform.position, desiredPosition, smoothSpeed * Time.deltaTime);
        canvaMenu.transform.rotation = cameraTarget.rotation;
    }
}
