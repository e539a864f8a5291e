/*
 * Shows a temporary "+N XP (Total: T)" line that appears at full opacity, holds for three seconds,
 * then fades out over about one second. Each UpdateDisplay call stops the running fade and starts
 * a new one, so rapid pickups keep the text visible. Instance is simply overwritten by whichever
 * object wakes last.
 */
using TMPro;
using System.Collections;
using UnityEngine;

public class XPUIDisplay : MonoBehaviour
{
    public static XPUIDisplay Instance;
    private TextMeshProUGUI textMesh;
    private CanvasGroup canvasGroup;
    private Coroutine fadeCoroutine;
    private int displayedXP;

    void Awake()
    {
        Instance = this;
        textMesh = GetComponent<TextMeshProUGUI>();
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null) canvasGroup = gameObject.AddComponent<CanvasGroup>();
        // The text starts hidden until the first XP update.
        canvasGroup.alpha = 0;
    }

    public void UpdateDisplay(int totalXP,int addedAmount)
    {
        displayedXP = totalXP;
        textMesh.text = "+ " + addedAmount.ToString()+ " XP (Total: " + totalXP + ")";

        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeInAndOut());
    }

    IEnumerator FadeInAndOut()
    {
        canvasGroup.alpha = 1;

        yield return new WaitForSeconds(3f);

        while (canvasGroup.alpha > 0)
        {
            canvasGroup.alpha -= Time.deltaTime;
            yield return null;
        }
    }
}
