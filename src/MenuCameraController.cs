/*
 * Animates the menu camera between its starting pose and a target transform, blending position,
 * rotation and field of view over a fixed duration. FocusOn and ReturnToDefault each stop any
 * running move before starting a coroutine, so only one move drives the transform at a time, and a
 * new request starts from wherever the camera is at that moment. During a move the head-look
 * component is switched off so it cannot overwrite the rotation. Afterwards it is resynced to the
 * new pose and switched back on. The optional callback fires once the move has finished.
 */
using System.Collections;
using UnityEngine;

public class MenuCameraController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Camera m_Camera;
    [SerializeField] private MenuHeadLook m_HeadLook;

    [Header("Zoom Settings")]
    [SerializeField] private float m_MoveDuration = 0.35f;
    [SerializeField] private float m_ZoomedFieldOfView = 35f;
    /// <summary>
    /// When a camera is found, Awake overwrites this with the camera's field of view at startup, so
    /// the inspector value is only a fallback.
    /// </summary>
    [SerializeField] private float m_DefaultFieldOfView = 60f;

    private Vector3 m_DefaultPosition;
    private Quaternion m_DefaultRotation;
    private Coroutine m_CurrentRoutine;

    private void Awake()
    {
        if (m_Camera == null)
        {
            m_Camera = Camera.main;
        }

        // Captured once at startup. ReturnToDefault always goes back to this pose, not to wherever
        // a previous move ended.
        m_DefaultPosition = transform.position;
        m_DefaultRotation = transform.rotation;

        if (m_Camera != null)
        {
            m_DefaultFieldOfView = m_Camera.fieldOfView;
        }

        if (m_HeadLook == null)
        {
            m_HeadLook = GetComponent<MenuHeadLook>();
        }
    }

    public void FocusOn(Transform target, System.Action onComplete = null)
    {
        // A stopped move never reaches its own onComplete, so the callback passed to an
        // interrupted call is dropped.
        if (m_CurrentRoutine != null)
        {
            StopCoroutine(m_CurrentRoutine);
        }

        m_CurrentRoutine = StartCoroutine(FocusRoutine(target, onComplete));
    }

    public void ReturnToDefault(System.Action onComplete = null)
    {
        if (m_CurrentRoutine != null)
        {
            StopCoroutine(m_CurrentRoutine);
        }

        m_CurrentRoutine = StartCoroutine(ReturnRoutine(onComplete));
    }

    private IEnumerator FocusRoutine(Transform target, System.Action onComplete)
    {
        if (m_HeadLook != null)
        {
            m_HeadLook.SetLookEnabled(false);
        }

        Vector3 startPosition = transform.position;
        Quaternion startRotation = transform.rotation;
        float startFov = m_Camera.fieldOfView;

        float time = 0f;

        while (time < m_MoveDuration)
        {
            time += Time.deltaTime;
            // With the 0.35 s duration and 0.1 s frames, time reaches 0.4 on the fourth frame.
            // Clamp01 caps the ratio at 1 and SmoothStep gives exactly 1, so the last frame lands
            // on the target before the loop exits.
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(time / m_MoveDuration));

            transform.position = Vector3.Lerp(startPosition, target.position, t);
            transform.rotation = Quaternion.Slerp(startRotation, target.rotation, t);
            m_Camera.fieldOfView = Mathf.Lerp(startFov, m_ZoomedFieldOfView, t);

            yield return null;
        }

        if (m_HeadLook != null)
        {
            // Rebases the look offsets on the pose just reached, so looking around starts from
            // here instead of snapping back to the old base.
            m_HeadLook.SyncRotations();
            m_HeadLook.SetLookEnabled(true);
        }

        onComplete?.Invoke();
    }

    /// <summary>
    /// Mirrors FocusRoutine but aims at the pose and field of view captured in Awake.
    /// </summary>
    private IEnumerator ReturnRoutine(System.Action onComplete)
    {
        if (m_HeadLook != null)
        {
            m_HeadLook.SetLookEnabled(false);
        }

        Vector3 startPosition = transform.position;
        Quaternion startRotation = transform.rotation;
        float startFov = m_Camera.fieldOfView;

        float time = 0f;

        while (time < m_MoveDuration)
        {
            time += Time.deltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(time / m_MoveDuration));

            transform.position = Vector3.Lerp(startPosition, m_DefaultPosition, t);
            transform.rotation = Quaternion.Slerp(startRotation, m_DefaultRotation, t);
            m_Camera.fieldOfView = Mathf.Lerp(startFov, m_DefaultFieldOfView, t);

            yield return null;
        }

        if (m_HeadLook != null)
        {
            m_HeadLook.SyncRotations();
            m_HeadLook.SetLookEnabled(true);
        }

        onComplete?.Invoke();
    }
}
