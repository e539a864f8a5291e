using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Zooms the content with the mouse wheel while keeping the point under the cursor fixed.
/// </summary>
public class UIScaleZoom : MonoBehaviour
{
    public RectTransform contentRect; // Le RectTransform du Content visible à l'intérieur du mask
    public float zoomSpeed = 0.001f; // Vitesse du zoom
    public float minZoom = 0.5f; // Zoom minimum
    public float maxZoom = 2f; // Zoom maximum
    public Canvas canvas;
    [HideInInspector] public float currentScale; // Échelle actuelle

    private void Start()
    {
        // Only x is read, so the content is assumed to be scaled the same on every axis.
        currentScale = contentRect.localScale.x;

        if (canvas == null)
        {
            canvas = GetComponentInParent<Canvas>();
        }
    }

    void Update()
    {
        float scroll = Mouse.current.scroll.ReadValue().y;
        if (scroll != 0f)
        {
            Zoom(scroll);
        }
    }

    void Zoom(float increment)
    {
        Vector2 mousePosition = Mouse.current.position.ReadValue();

        
        Vector2 localPoint;
        // Screen-space overlay canvases need a null camera here.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            contentRect,
            mousePosition,
            canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera,
            out localPoint
        );

        // The offset uses the scale change after clamping, so at minZoom or maxZoom the position
        // does not move.
        float previousScale = currentScale;

        // Appliquer le zoom
        currentScale += increment * zoomSpeed;
        currentScale = Mathf.Clamp(currentScale, minZoom, maxZoom);
        contentRect.localScale = new Vector3(currentScale, currentScale, 1);

        // Ajuster la position du Content pour garder le point sous le curseur fixe
        float scaleDelta = currentScale - previousScale;
        // For example, a point at (100, 0) with the scale going from 1 to 1.2 shifts the content
        // by (20, 0).
        Vector2 offset = localPoint * scaleDelta; // Décalage calculé
        contentRect.anchoredPosition -= offset; // Correction inversée pour recentrer la mouse position
        
    }
}
