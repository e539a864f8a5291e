/*
 * Casts a ray from the screen centre each frame to find the interactable object under the
 * crosshair. It highlights that object and calls Interact on it when the left mouse button or the
 * Select action is pressed. At most one visual is highlighted at a time, tracked in m_LastHovered.
 * The highlight is cleared when the ray misses, hits something that is not interactable, the menu
 * is busy, or a click goes through.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

public class MenuRaycaster : MonoBehaviour
{
    private Camera m_Camera;
    private InteractableVisual m_LastHovered;

    private void Awake()
    {
        m_Camera = GetComponent<Camera>();
        if (m_Camera == null) m_Camera = Camera.main;
    }

    private void Update()
    {
        if (m_Camera == null || Mouse.current == null) return;
        if (MainMenuManager.Instance != null && MainMenuManager.Instance.IsBusy)
        {
            ResetLastHover();
            return;
        }

        // ray from center
        Vector2 rayOrigin = new Vector2(Screen.width / 2f, Screen.height / 2f);

        Ray ray = m_Camera.ScreenPointToRay(rayOrigin);

        if (Physics.Raycast(ray, out RaycastHit hit, 1000f))
        {
            // Searching parents lets a collider on any child of the interactable count as a hit.
            InteractableObject obj = hit.collider.GetComponentInParent<InteractableObject>();

            if (obj != null)
            {
                InteractableVisual visual = obj.GetComponent<InteractableVisual>();

                // new hover
                if (visual != m_LastHovered)
                {
                    ResetLastHover();

                    m_LastHovered = visual;

                    if (m_LastHovered != null)
                        m_LastHovered.SetHover(true);
                }

                // click
                if (Mouse.current.leftButton.wasPressedThisFrame || InputSystem.actions.FindAction("Select").WasPressedThisFrame())
                {
                    // If the object stays under the ray, the next frame finds m_LastHovered null
                    // and highlights it again.
                    obj.Interact();

                    // optionnel : reset after click
                    ResetLastHover();
                }
            }
            else
            {
                ResetLastHover();
            }
        }
        else
        {
            ResetLastHover();
        }
    }

    private void ResetLastHover()
    {
        if (m_LastHovered != null)
        {
            m_LastHovered.SetHover(false);
            m_LastHovered = null;
        }
    }
}
