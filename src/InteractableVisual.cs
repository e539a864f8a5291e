/*
 * Gives hover feedback for a menu object. SetHover fades a label CanvasGroup toward alpha 1 or 0
 * and sets a glow strength of 0.5 or 0 on every AutoHighlight in the array. Each call stops the
 * stored fade before starting a new one, so only one fade changes the alpha at a time.
 */
using System.Collections;
using UnityEngine;

public class InteractableVisual : MonoBehaviour
{
    [Header("UI Feedback")]
    [SerializeField]
    private CanvasGroup m_LabelCanvasGroup;

    [SerializeField]
    private float m_FadeSpeed = 5.0f;

    private Coroutine m_FadeRoutine;

    public AutoHighlight[] autoHighlight;
    
    public void SetHover(bool isHovering)
    {
        if (m_FadeRoutine != null)
            StopCoroutine(m_FadeRoutine);

        if (m_LabelCanvasGroup != null)
        {
            m_FadeRoutine = StartCoroutine(
                FadeCanvas(isHovering ? 1.0f : 0.0f));
        }
        
        foreach (AutoHighlight highlighter in autoHighlight)
        {
            if(isHovering) highlighter?.SetGlowingStrenght(0.5f);
            else highlighter?.SetGlowingStrenght(0f);
        }
    }

    /// <summary>
    /// Alpha moves by at most m_FadeSpeed per second, so with the default of 5 a full fade from 0
    /// to 1 takes about 0.2 s.
    /// </summary>
    private IEnumerator FadeCanvas(float targetAlpha)
    {
        while (
            !Mathf.Approximately(
                m_LabelCanvasGroup.alpha,
                targetAlpha))
        {
            m_LabelCanvasGroup.alpha = Mathf.MoveTowards(
                m_LabelCanvasGroup.alpha,
                targetAlpha,
                Time.deltaTime * m_FadeSpeed);

            yield return null;
        }
    }
}
