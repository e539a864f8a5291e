/*
 * Shows a marker on a grapple point that fades in when the player is within grapple range and
 * switches between a plain image and a locked image. The player and GrappleSystem are found
 * through GameManager or a scene search, retried every half second until found. Range and
 * aim-assist cone come from the GrappleSystem, or fall back to 30 units and 25°. Each frame,
 * distance decides the fade target and a visible marker turns toward the player. The lock image
 * shows when the GrappleSystem's locked point lies on this point's collider or, without a
 * collider, inside the camera's aim cone.
 */
using UnityEngine;

public class GrapplePointUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject imageClose;
    [SerializeField] private GameObject imageLocked;
    
    [Header("Settings")]
    [SerializeField] private float fadeSpeed = 5f;

    private CanvasGroup canvasGroup;
    private Transform playerTransform;
    private GrappleSystem grappleSystem;
    private Collider grappleCollider;
    private Transform grappleRoot;
    private float visibleDistance;
    /// <summary>
    /// Cosine of the cone half-angle, compared directly against a dot product in IsThisPointLocked.
    /// </summary>
    private float aimAssistAngleCos;
    
    private bool isVisible = false;
    private Coroutine activeFade;
    /// <summary>
    /// Starts at 0 so the first Update without a player retries immediately.
    /// </summary>
    private float findPlayerTimer = 0f;

    void Start()
    {
        canvasGroup = GetComponentInParent<CanvasGroup>();
        // Uses the parent as the grapple point when there is one, otherwise this object.
        grappleRoot = transform.parent != null ? transform.parent : transform;
        grappleCollider = grappleRoot.GetComponentInChildren<Collider>();
        TryFindPlayer();

        
        if (canvasGroup != null)
        canvasGroup.alpha = 0f;

        isVisible = false;
        SetImageState(false);
    }

    void TryFindPlayer()
    {
        if (GameManager.Instance?.playerController != null)
        {
            playerTransform = GameManager.Instance.playerController.transform;
            grappleSystem = playerTransform.GetComponentInChildren<GrappleSystem>();
        }
        else
        {
            grappleSystem = FindObjectOfType<GrappleSystem>();
            
            if (grappleSystem != null)
            playerTransform = grappleSystem.transform;
        }

        if (grappleSystem != null)
        {
            visibleDistance = grappleSystem.MaxGrappleDistance;
            aimAssistAngleCos = Mathf.Cos(grappleSystem.AimAssistAngle * Mathf.Deg2Rad);
        }
        else
        {
            visibleDistance = 30f;
            aimAssistAngleCos = Mathf.Cos(25f * Mathf.Deg2Rad);
        }
    }

    void Update()
    {
        if (playerTransform == null)
        {
            findPlayerTimer -= Time.deltaTime;
            if (findPlayerTimer <= 0f)
            {
                findPlayerTimer = 0.5f;
                TryFindPlayer();
            }
        
            if (playerTransform == null)
            return;
        }

        // Straight-line distance only, with no line-of-sight test.
        bool shouldBeVisible = Vector3.Distance(grappleRoot.position, playerTransform.position) < visibleDistance;

        // Fades start only when the state changes, so a running fade isn't restarted every frame.
        if (shouldBeVisible && !isVisible)
        StartFade(1f);
        else if (!shouldBeVisible && isVisible)
        StartFade(0f);

        if (isVisible)
        {
            // Points the marker's forward axis along the line from the player through it; skipped
            // when both positions coincide, since LookRotation then has no direction.
            Vector3 dirToPlayer = transform.position - playerTransform.position;
            if (dirToPlayer != Vector3.zero)
            transform.rotation = Quaternion.LookRotation(dirToPlayer);
        }

        // Lock state is refreshed only while in range; out of range the images keep their last
        // state during the fade-out.
        if (shouldBeVisible)
        {
            bool locked = IsThisPointLocked();
            SetImageState(locked);
        }
    }

    private bool IsThisPointLocked()
    {
        if (grappleSystem == null || !grappleSystem.HasLockTarget)
        return false;

        Vector3 lockedPoint = grappleSystem.LockedTargetPoint;

        // Méthode 1 : on vérifie si le point verrouillé est sur un collider proche de ce grapple
        if (grappleCollider != null)
        {
            Vector3 closest = grappleCollider.ClosestPoint(lockedPoint);
            // The point counts as locked only when the lock point lies within 0.3 units of this
            // grapple's collider; a lock on another point leaves it unlocked.
            if (Vector3.Distance(closest, lockedPoint) < 0.3f)
            {
                return true;
            }
            return false;
        }

        // Méthode 2 : fallback sur cône de visée, pour un point sans collider
        Transform cam = grappleSystem.CameraTransform;
        if (cam == null)
        return false;

        Vector3 dirToGrapple = (grappleRoot.position - cam.position).normalized;
        // The dot of two unit vectors is the cosine of the angle between them; with the 25°
        // fallback the threshold is about 0.906, so the point must lie within 25° of the view
        // centre.
        float dot = Vector3.Dot(cam.forward, dirToGrapple);
        float dist = Vector3.Distance(grappleRoot.position, cam.position);

        if (dot >= aimAssistAngleCos && dist <= visibleDistance)
        {
            return true;
        }

        return false;
    }


    private void SetImageState(bool locked)
    {
        if (imageClose != null)
        imageClose.SetActive(!locked);
        if (imageLocked != null)
        imageLocked.SetActive(locked);
    }

    private void StartFade(float targetAlpha)
    {
        // Set at once rather than when the fade ends, so Update doesn't start the same fade again.
        isVisible = targetAlpha > 0f;

        if (activeFade != null)
        StopCoroutine(activeFade);

        activeFade = StartCoroutine(FadeRoutine(targetAlpha));
    }

    private System.Collections.IEnumerator FadeRoutine(float targetAlpha)
    {
        if (canvasGroup == null) yield break;

        while (!Mathf.Approximately(canvasGroup.alpha, targetAlpha))
        {
            // With fadeSpeed 5, a full fade from 0 to 1 takes 0.2 s.
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, targetAlpha, fadeSpeed * Time.deltaTime);
            yield return null;
        }

        // Snaps exactly onto the target once Approximately ends the loop.
        canvasGroup.alpha = targetAlpha;
    }
}
