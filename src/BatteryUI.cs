/*
 * Drives one bar of a flashlight battery gauge, with one BatteryUI per bar under a shared parent.
 * In normal mode a bar is shown only while the flashlight's battery is above the bar's
 * batteryLevel. In reserve mode every bar is hidden except the one with the lowest batteryLevel
 * among its siblings, which blinks at random intervals taken from the flashlight settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class BatteryUI : MonoBehaviour
{
    /// <summary>
    /// Threshold for this bar, on the same scale as the flashlight's currentBattery.
    /// </summary>
    [SerializeField] private float batteryLevel;
    private Image image;
    private ScriptQuiRecup flashlight;
    private Color baseColor;
    private float flashingTimer = 0f;

    private float currentReserveTimer = 0f;
    void Start()
    {
        image = GetComponent<Image>();
        flashlight = GetComponentInParent<ScriptQuiRecup>();
        baseColor = image.color;
    }

    void Update()
    {
        // Until the parent ScriptQuiRecup holds a flashlight, the bar keeps whatever alpha it last
        // had.
        if (!flashlight.flashLight) return;

        float objectBattery = flashlight.flashLight.currentBattery;

        if (!flashlight.flashLight.isInReserveMode)
        {
            // Mode normal : comportement original
            float opacity = batteryLevel >= objectBattery ? 0f : 1f;
            image.color = new Color(baseColor.r, baseColor.g, baseColor.b, opacity);
        }
        else
        {
            // Siblings are searched again every frame, so bars added or removed at runtime are
            // taken into account.
            float lowestBattery = GetLowestBarValue(); 
            
            if (batteryLevel != lowestBattery)
            {
                image.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0f);
                return;
            }
            
            flashingTimer -= Time.deltaTime;
            
            if (flashingTimer <= 0f)
            {
                // On clignote seulement la barre la plus basse
                Color c = image.color;
                // The current alpha decides the toggle: a visible bar becomes hidden and a hidden
                // one becomes fully opaque.
                bool visible = c.a > 0.5f;
                c.a = visible ? 0f : 1f;
                image.color = c;
                flashingTimer = Random.Range(flashlight.flashLight.settings.minFlashDelay, flashlight.flashLight.settings.maxFlashDelay);
            }
        }
    }

    /// <summary>
    /// Returns the smallest batteryLevel among the BatteryUI components under this bar's parent,
    /// this bar included.
    /// </summary>
    private float GetLowestBarValue()
    {
        BatteryUI[] bars = transform.parent.GetComponentsInChildren<BatteryUI>();
        float lowest = float.MaxValue;

        foreach (BatteryUI bar in bars)
        {
            if (bar.batteryLevel < lowest)
            {
                lowest = bar.batteryLevel;
            }
        }

        return lowest;
    }
    
}
