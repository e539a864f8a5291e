/*
 * Positions the four branches of a crosshair from the current gun's accuracy and fades the
 * crosshair out while the player swims. Each frame the target gap grows as accuracy drops, the
 * displayed gap eases toward it, and the canvas group's alpha follows the gap. The swimming
 * controller and the gun are looked up again whenever they are missing, so either can appear after
 * Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CrossHair : MonoBehaviour
{
    [SerializeField] private RectTransform left;
    [SerializeField] private RectTransform right;
    [SerializeField] private RectTransform top;
    [SerializeField] private RectTransform bottom;
    [SerializeField] private CanvasGroup canvaGroup;

    #region accuracySettings
    [Header("Crosshair Settings")]
    [SerializeField, Range(4f, 20f), Tooltip("Gap minimum entre le centre et les branches (accuracy = 1)")]
    private float baseGap = 8f;

    [SerializeField, Range(10f, 80f), Tooltip("Gap supplémentaire max quand accuracy = 0")]
    private float maxExtraGap = 40f;

    [SerializeField, Tooltip("Vitesse d'interpolation visuelle du réticule")]
    private float smoothSpeed = 15f;
    #endregion

    [SerializeField] private float offsetAlpha = 30f;
    public float swimFadeSpeed = 2f;
    private float swimFadeTime;
    private Gun gun;
    private WeaponMovement weaponMovement;

    /// <summary>
    /// Smoothed distance from the centre to each branch, in anchored-position units.
    /// </summary>
    private float currentGap;

    private SwimmingController swimmingController;

    void Start()
    {
        gun = FindFirstObjectByType<Gun>();
        currentGap = baseGap;
        weaponMovement = FindFirstObjectByType<WeaponMovement>();
        if (GameManager.Instance.playerController)
        {
            swimmingController = GameManager.Instance.playerController.GetComponent<SwimmingController>();
        }
    }

    void Update()
    {
        if (!swimmingController && GameManager.Instance.playerController)
        {
            swimmingController = GameManager.Instance.playerController.GetComponent<SwimmingController>();
        }

        // While swimming, only the fade runs. A player with no SwimmingController (or none yet)
        // never swims.
        if (swimmingController && swimmingController.IsSwimming)
        {
            FadeCrosshair();
            return;
        }
        
        // Resetting the fade clock means the next swim fade starts again from full opacity.
        swimFadeTime = 0;
        // An inactive gun means the weapon was put away, so the first Gun object in the scene is
        // fetched instead.
        if (gun == null || !gun.gameObject.activeSelf)
        {
            gun = FindFirstObjectByType<Gun>();
        }
        if (gun == null) return;

        float accuracy = gun.accuracy;
        // Example with baseGap 8 and maxExtraGap 40: accuracy 1 gives 8, accuracy 0.5 gives 28,
        // and accuracy 0 gives 48.
        float targetGap = baseGap + maxExtraGap * (1f - accuracy);

        // Exponential easing, so the gap closes a fraction Time.deltaTime × smoothSpeed of the
        // remaining distance each frame rather than snapping.
        currentGap = Mathf.Lerp(currentGap, targetGap, Time.deltaTime * smoothSpeed);

        SetBranchPosition(left,   new Vector2(-currentGap, 0f));
        SetBranchPosition(right,  new Vector2( currentGap, 0f));
        SetBranchPosition(top,    new Vector2(0f,  currentGap));
        SetBranchPosition(bottom, new Vector2(0f, -currentGap));

        float min = baseGap;
        float max = baseGap + offsetAlpha;

        // With baseGap 8 and offsetAlpha 30, a gap of 8 gives alpha 0, a gap of 23 gives 0.5, and
        // a gap of 38 or more gives 1. A perfectly accurate gun therefore hides the crosshair.
        float alpha = Mathf.InverseLerp(min, max, currentGap);
        canvaGroup.alpha = alpha;
    }

    /// <summary>
    /// Branches left unassigned are skipped.
    /// </summary>
    private void SetBranchPosition(RectTransform branch, Vector2 anchoredPos)
    {
        if (branch != null)
            branch.anchoredPosition = anchoredPos;
    }

    /// <summary>
    /// Alpha runs from 1 to 0 over 1/swimFadeSpeed seconds, which is 0.5 s at the default of 2, and
    /// the clock stops advancing once alpha reaches 0.
    /// </summary>
    public void FadeCrosshair()
    {
        if (canvaGroup.alpha > 0)
        {
            swimFadeTime += Time.deltaTime;
            canvaGroup.alpha = Mathf.Lerp(1f, 0f, swimFadeTime * swimFadeSpeed);
        }
    }
}
