/*
 * A singleton that builds its own full-screen black overlay in Awake and can fade it out to reveal
 * the scene. The canvas is created in code as a screen-space overlay with sorting order 999, so it
 * draws above overlay canvases with lower orders. StartFadeIn runs FadeRoutine toward alpha 0, and
 * once that target is reached the black image is deactivated.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SceneFader : MonoBehaviour
{
    public static SceneFader Instance;

    [Header("Réglages")]
    public float fadeDuration = 1f;

    private Image fadeImage;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        CreateFadeCanvas();
    }

    void CreateFadeCanvas()
    {
        GameObject canvasGO = new GameObject("FadeCanvas");
        Canvas canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 999;
        
        canvasGO.AddComponent<CanvasScaler>();
        
        GameObject imageGO = new GameObject("BlackScreen");
        imageGO.transform.SetParent(canvasGO.transform);
        
        fadeImage = imageGO.AddComponent<Image>();
        // Starts opaque black, so the scene stays hidden until StartFadeIn is called.
        fadeImage.color = Color.black;
        
        RectTransform rect = imageGO.GetComponent<RectTransform>();
        // Anchors at 0 and 1 stretch the image across the whole canvas.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.one;
    }

    public void StartFadeIn()
    {
        StartCoroutine(FadeRoutine(0f));
    }

    /// <summary>
    /// Lerps from the current alpha: with fadeDuration 1, after 0.5 s a fade from 1 toward 0 sits
    /// at 0.5. The timer can pass fadeDuration on the last frame, and Mathf.Lerp clamps t to 1.
    /// </summary>
    IEnumerator FadeRoutine(float targetAlpha)
    {
        float startAlpha = fadeImage.color.a;
        float timer = 0f;

        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            float newAlpha = Mathf.Lerp(startAlpha, targetAlpha, timer / fadeDuration);
            fadeImage.color = new Color(0, 0, 0, newAlpha);
            yield return null;
        }

        // Only a fade to zero disables the image, so it stops drawing once fully transparent.
        if (targetAlpha == 0f) fadeImage.gameObject.SetActive(false);
    }
}
