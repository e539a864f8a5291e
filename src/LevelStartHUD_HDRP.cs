/*
 * Plays a banner animation for a level name, a picked-up item with a counter, or a wave number. A
 * prefab is instantiated under hudContainer and its bars widen. A light bar then flashes with
 * HDR-scaled colour while the text fades in. The banner holds, fades out and is destroyed. Each
 * request stops the running coroutines and destroys the previous banner before building a new one.
 * The crosshair is hidden during the animation and shown again when a run finishes. Update finds
 * the crosshair through GameManager's player UI when it is not assigned.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;

public class LevelStartHUD_HDRP : MonoBehaviour
{
    [Header("Niveau")]
    [SerializeField] private string nomDuNiveau = "NOM DU NIVEAU";

    [Header("UI Elements")]
    [SerializeField] private GameObject levelHUDPrefab;
    [SerializeField] private Transform hudContainer;

    [Header("Références Externes")]
    [Tooltip("Glisse ici le GameObject de ton Viseur/Crosshair pour le cacher pendant l'animation")]
    [SerializeField] private GameObject viseurCrosshair;

    [Header("Animation Settings")]
    [SerializeField] private float thinBarsIntroDuration = 0.2f;
    [SerializeField] private float lightFlashDuration = 0.5f;
    [SerializeField] private float lightMaxScaleY = 4f;
    [SerializeField] private float textFadeDuration = 0.3f;
    [SerializeField] private float displayDuration = 3f;
    [SerializeField] private float fadeOutDuration = 0.5f;

    [Header("HDRP Light Effect")]
    [SerializeField] private Color baseLightColor = new Color(1f, 1f, 1f, 0.5f);
    [SerializeField] private float flashIntensity = 20f;

    /// <summary>
    /// Only when this is set does Start show nomDuNiveau, after startDelay seconds.
    /// </summary>
    [SerializeField] private bool afficherAuDemarrage = false;
    [SerializeField] private float startDelay = 0f;

    /// <summary>
    /// These fields point at the parts of the current banner instance and are looked up again on
    /// every StartAnimation.
    /// </summary>
    private GameObject currentHUDInstance;
    private RectTransform lightBarRect;
    private TextMeshProUGUI levelNameText;
    private TextMeshProUGUI subText;
    private Image lightBarImage;
    private RectTransform barHautRect, barBasRect;
    private Image barHautImage, barBasImage;
    /// <summary>
    /// The running coroutines are kept so a newer request can stop them midway.
    /// </summary>
    private Coroutine animationCoroutine;
    private Coroutine textFadeCoroutine;

    void Start()
    {
        if (afficherAuDemarrage)
        {
            StartCoroutine(WaitAndShowHUD());
        }
    }

    IEnumerator WaitAndShowHUD()
    {
        if (startDelay > 0) yield return new WaitForSeconds(startDelay);
        ShowLevelStart(nomDuNiveau);
    }

    public void ShowLevelStart(string levelName)
    {
        StartAnimation(levelName, "");
    }

    public void ShowPickup(string itemName, string subTextContent)
    {
        StartAnimation(itemName, subTextContent);
    }
    
    public void ShowNextWave(string wave)
    {
        StartAnimation(wave, "");
    }

    private void StartAnimation(string mainText, string subTextContent)
    {
        if (animationCoroutine != null) StopCoroutine(animationCoroutine);
        if (textFadeCoroutine != null) StopCoroutine(textFadeCoroutine);
        // Removes a banner that is still showing, so the new text replaces it instead of stacking
        // on top.
        if (currentHUDInstance != null) Destroy(currentHUDInstance);

        if (viseurCrosshair != null)
            viseurCrosshair.SetActive(false);

        currentHUDInstance = Instantiate(levelHUDPrefab, hudContainer);
        // Zeroing the local position centres the banner on the container's pivot, whatever the
        // prefab was saved with.
        currentHUDInstance.transform.localPosition = Vector3.zero;

        // The child names must match the prefab exactly, because Find looks them up by name under
        // the instance root.
        lightBarImage = currentHUDInstance.transform.Find("light_bar").GetComponent<Image>();
        lightBarRect = lightBarImage.GetComponent<RectTransform>();
        barHautImage = currentHUDInstance.transform.Find("bar haut").GetComponent<Image>();
        barHautRect = barHautImage.GetComponent<RectTransform>();
        barBasImage = currentHUDInstance.transform.Find("bar bas").GetComponent<Image>();
        barBasRect = barBasImage.GetComponent<RectTransform>();
        levelNameText = currentHUDInstance.transform.Find("LevelNameText").GetComponent<TextMeshProUGUI>();
        subText = currentHUDInstance.transform.Find("SubText").GetComponent<TextMeshProUGUI>();

        // The light bar starts at zero size. The two bars start at zero width but full height,
        // ready to grow in phase 1.
        lightBarRect.localScale = new Vector3(0f, 0f, 1f);
        barHautRect.localScale = new Vector3(0f, 1f, 1f);
        barBasRect.localScale = new Vector3(0f, 1f, 1f);
        
        levelNameText.text = mainText.ToUpper();

        // An empty subtext hides its object, which also makes SetTextAlpha skip it.
        if (string.IsNullOrEmpty(subTextContent))
        {
            subText.gameObject.SetActive(false); 
        }
        else
        {
            subText.gameObject.SetActive(true);
            subText.text = subTextContent.ToUpper();
        }

        SetTextAlpha(0f);
        SetImageAlpha(barHautImage, 1f);
        SetImageAlpha(barBasImage, 1f);
        // Intensity 0 and alpha multiplier 0 make the light bar black and fully transparent until
        // the flash.
        SetHDRColor(lightBarImage, baseLightColor, 0f, 0f);

        animationCoroutine = StartCoroutine(AnimateSequence());
    }

    IEnumerator AnimateSequence()
    {
        float timer = 0f;

        // PHASE 1 : INITIALISATION
        while (timer < thinBarsIntroDuration)
        {
            timer += Time.deltaTime;
            float progress = timer / thinBarsIntroDuration;
            // Cubic ease-out: at progress 0.5, 1 - 0.5³ = 0.875, so the bars are 87.5% wide
            // halfway through.
            float easeOut = 1f - Mathf.Pow(1f - progress, 3f);
            barHautRect.localScale = new Vector3(easeOut, 1f, 1f);
            barBasRect.localScale = new Vector3(easeOut, 1f, 1f);
            yield return null;
        }

        // The text fade runs as its own coroutine, in parallel with the flash phase below.
        textFadeCoroutine = StartCoroutine(FadeInText());

        // PHASE 2 : LE FLASH LUMINEUX
        timer = 0f;
        while (timer < lightFlashDuration)
        {
            timer += Time.deltaTime;
            float progress = timer / lightFlashDuration;
            // The sine rises from 0 to 1 at mid-flash and falls back to 0. At progress 0.5 the bar
            // is lightMaxScaleY (4) tall and at flashIntensity (20).
            float pulse = Mathf.Sin(progress * Mathf.PI);

            // Quartic ease-out: the width reaches about 94% by mid-flash while the height is at
            // its peak.
            float opticalStretch = 1f - Mathf.Pow(1f - progress, 4f);
            lightBarRect.localScale = new Vector3(opticalStretch, pulse * lightMaxScaleY, 1f);

            // Popping HDR
            SetHDRColor(lightBarImage, baseLightColor, Mathf.Lerp(0f, flashIntensity, pulse), pulse);
            yield return null;
        }

        // Resets the bar after the loop, because the last frame rarely lands exactly on the
        // duration.
        lightBarRect.localScale = new Vector3(1f, 0f, 1f);
        SetHDRColor(lightBarImage, baseLightColor, 0f, 0f);

        // PHASE 3 : VISIBILITÉ
        yield return new WaitForSeconds(displayDuration);

        // PHASE 4 : FADE OUT
        timer = 0f;
        while (timer < fadeOutDuration)
        {
            timer += Time.deltaTime;
            // Counts down from 1 to 0 and is applied to the text and both bars. The light bar is
            // already transparent at this point.
            float fadeProgress = 1f - (timer / fadeOutDuration);

            SetTextAlpha(fadeProgress);
            SetImageAlpha(barHautImage, fadeProgress);
            SetImageAlpha(barBasImage, fadeProgress);

            yield return null;
        }

        // Réactiver le viseur à la fin de l'animation
        if (viseurCrosshair != null)
            viseurCrosshair.SetActive(true);

        Destroy(currentHUDInstance);
        // Clearing the handle stops a later StartAnimation from stopping a coroutine that has
        // already finished.
        animationCoroutine = null;
    }

    IEnumerator FadeInText()
    {
        float timer = 0f;
        while (timer < textFadeDuration)
        {
            timer += Time.deltaTime;
            SetTextAlpha(timer / textFadeDuration);
            yield return null;
        }
        SetTextAlpha(1f);
    }

    private void SetTextAlpha(float alpha)
    {
        if (levelNameText != null)
        {
            Color col = levelNameText.color;
            col.a = alpha;
            levelNameText.color = col;
        }

        if (subText != null && subText.gameObject.activeSelf)
        {
            Color col = subText.color;
            col.a = alpha;
            subText.color = col;
        }
    }

    private void SetImageAlpha(Image img, float alpha)
    {
        if (img != null)
        {
            Color col = img.color;
            col.a = alpha;
            img.color = col;
        }
    }

    /// <summary>
    /// Multiplies RGB by the intensity, which may exceed 1, and alpha by the multiplier. With base
    /// (1, 1, 1, 0.5), intensity 10 and multiplier 0.5, the result is (10, 10, 10, 0.25).
    /// </summary>
    private void SetHDRColor(Image img, Color baseColor, float intensity, float alphaMultiplier)
    {
        if (img != null)
        {
            float finalAlpha = baseColor.a * alphaMultiplier;
            img.color = new Color(baseColor.r * intensity, baseColor.g * intensity, baseColor.b * intensity, finalAlpha);
        }
    }
    void Update()
    {
        // Searches only while the field is empty, so the crosshair is found once and then kept.
        if (!viseurCrosshair && GameManager.Instance.playerUI)
        {
            viseurCrosshair = GameManager.Instance.playerUI.GetComponentInChildren<CrossHair>().gameObject;
        }
    }
}
