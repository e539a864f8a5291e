using UnityEngine;
using UnityEngine.UI;

public class LineUI : MonoBehaviour
{
    [SerializeField] private RectTransform startPoint;
    [SerializeField] private RectTransform endPoint;
    [SerializeField] private float thickness = 5f;

    RectTransform rectTransform;
    Canvas canvas;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
    }
    void Update()
    {
    }
    public void SetupLine(RectTransform start, RectTransform end)
    {
        startPoint = start;
        endPoint = end;

        // Sécurité : On récupère les composants tout de suite au cas où Awake() n'a pas encore tourné
        if (rectTransform == null) rectTransform = GetComponent<RectTransform>();
        if (canvas == null) canvas = GetComponentInParent<Canvas>();

        UpdateLine();
    }

    private void UpdateLine()
    {
        RectTransform parent = transform.parent as RectTransform;

        // Both points go through screen space into the parent's local space, so icons under
        // different parents still line up.
        Vector2 anchored1 = WorldToLocalPoint(startPoint.position, parent);
        Vector2 anchored2 = WorldToLocalPoint(endPoint.position, parent);

        // 1. La force pure vient de la différence entre les points
        Vector2 diff = anchored2 - anchored1;

        // 3. La position centrale de la ligne (Moyenne des deux points)
        Vector2 midPoint = anchored1 + diff * 0.5f;

     
        // The rect must pivot at its centre for midpoint placement to span both points.
        rectTransform.anchoredPosition3D = new Vector3(midPoint.x, midPoint.y, 63);

        // 4. Calcul de l'angle pour pointer dans la bonne direction
        float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        // Rotating about Z aligns the rect's x axis with the segment. For a diff of (3, 4), the
        // angle is 53.13° and the length is 5.
        transform.localRotation = Quaternion.Euler(0, 0, angle);

        // 5. La force de la ligne donne juste sa longueur (magnitude)
        rectTransform.sizeDelta = new Vector2(diff.magnitude, thickness);
    }

    Vector2 WorldToLocalPoint(Vector3 worldPos,RectTransform parent)
    {
        // Screen Space Overlay canvases must pass a null camera to RectTransformUtility.
        Camera camera = this.canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(camera, worldPos);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPos, camera, out Vector2 localPos);
        return localPos;
    }
}
