/*
 * Scrolls a credits block upward through a viewport at a steady speed. It starts just below the
 * view, ends just above it, and then either restarts or stops. ResetScroll recomputes the start
 * and end heights after forcing a layout rebuild, so they match the current text size. Enabling
 * the object resets and starts the scroll, and disabling pauses it.
 */
using TMPro;
using UnityEngine;

public class ScrollingCredits : MonoBehaviour
{
    [Header("Scroll Settings")]
    [SerializeField] private float m_ScrollSpeed = 40f;
    [SerializeField] private float m_StartOffset = -50f;
    [SerializeField] private float m_EndOffset = 50f;
    [SerializeField] private bool m_Loop = true;

    [Header("References")]
    [SerializeField] private RectTransform m_ContentRect;
    [SerializeField] private RectTransform m_ViewportRect;
    [SerializeField] private TextMeshProUGUI m_CreditsText;

    private bool m_IsRunning;
    private float m_StartY;
    private float m_EndY;

    private void OnEnable()
    {
        ResetScroll();
        m_IsRunning = true;
    }

    private void OnDisable()
    {
        m_IsRunning = false;
    }

    private void Update()
    {
        if (!m_IsRunning || m_ContentRect == null || m_ViewportRect == null)
            return;

        Vector2 pos = m_ContentRect.anchoredPosition;
        // Unscaled time keeps the credits moving while the game's time scale is 0.
        pos.y += m_ScrollSpeed * Time.unscaledDeltaTime;
        m_ContentRect.anchoredPosition = pos;

        if (pos.y >= m_EndY)
        {
            if (m_Loop)
            {
                ResetScroll();
            }
            else
            {
                m_IsRunning = false;
            }
        }
    }

    public void ResetScroll()
    {
        if (m_ContentRect == null || m_ViewportRect == null)
        {
            Debug.LogError("ScrollingCredits: missing RectTransform reference.");
            return;
        }

        // Rebuilding first makes rect.height reflect any text set since the last layout pass.
        UpdateLayoutNow();

        // For example, 1000-unit content with offset -50 starts at y -1050, and a 600-unit
        // viewport with offset 50 ends at 650. The 1700 units take 42.5 s at speed 40.
        m_StartY = -m_ContentRect.rect.height + m_StartOffset;
        m_EndY = m_ViewportRect.rect.height + m_EndOffset;

        Vector2 pos = m_ContentRect.anchoredPosition;
        pos.y = m_StartY;
        m_ContentRect.anchoredPosition = pos;
    }

    public void SetRunning(bool isRunning)
    {
        m_IsRunning = isRunning;
    }

    private void UpdateLayoutNow()
    {
        if (m_CreditsText != null)
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(m_CreditsText.rectTransform);

        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(m_ContentRect);
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(m_ViewportRect);
        Canvas.ForceUpdateCanvases();
    }
}
