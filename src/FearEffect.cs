using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

/// <summary>
/// Fear stays in 0..1. It rises while the flashlight is off and no light is in range, and it drives
/// the vignette, chromatic aberration and film grain.
/// </summary>
public class FearEffect : MonoBehaviour
{
    [Header("Paramètres de Peur")]
    public float fearSpeed = 0.2f;
    /// <summary>
    /// Rates are per second. At 0.2, fear goes from 0 to 1 in 5 s; at 0.5, it falls back in 2 s.
    /// </summary>
    public float recoverySpeed = 0.5f;
    
    [Header("Seuil de Luminosité")]
    [Tooltip("Intensité minimale (lux) d'une lumière pour être considérée comme active")]
    public float minLightIntensity = 0.1f;

    [Header("Références")]
    public Light flashLight;

    private float currentFear = 0f;
    private Volume volume;
    private Vignette vignette;
    private ChromaticAberration chromatic;
    private FilmGrain filmGrain;

    void Start()
    {
        volume = GetComponent<Volume>();
        
        // IMPORTANT : On clone le profil pour ne pas modifier les réglages 
        // directement dans les fichiers des Assets (permanent).
        volume.profile = Instantiate(volume.profile);

        // On récupère les composants du Volume
        volume.profile.TryGet(out vignette);
        volume.profile.TryGet(out chromatic);
        volume.profile.TryGet(out filmGrain);
    }

    void Update()
    {
        // Without a flashlight reference, fear and the effects stay frozen.
        if (flashLight == null) return;

        bool isEnvironmentBright = IsEnvironmentBright();

        // Si la lampe est éteinte ET que l'environnement est sombre -> La peur monte
        if (!flashLight.enabled && !isEnvironmentBright)
        {
            currentFear += fearSpeed * Time.deltaTime;
        }
        // Sinon (lampe allumée OU environnement lumineux) -> La peur redescend
        else
        {
            currentFear -= recoverySpeed * Time.deltaTime;
        }

        // Clamping keeps the Lerp factor and the effect intensities within 0..1.
        currentFear = Mathf.Clamp01(currentFear);
        ApplyVisualEffects();
    }

    /// <summary>
    /// Scans every Light in the scene each frame. Directional lights never count, and lights under
    /// a Player-tagged root are skipped.
    /// </summary>
    private bool IsEnvironmentBright()
    {
        // Récupère toutes les lumières de la scène
        Light[] allLights = Object.FindObjectsOfType<Light>();

        foreach (Light light in allLights)
        {
            // On ignore la flashLight elle-même
            if (light == flashLight) continue;

            // On vérifie si la lumière est active et a assez d'intensité
            if (light.enabled && light.type != LightType.Directional && light.intensity >= minLightIntensity)
            {
                // On ignore les lumières portées par le joueur
                if (light.transform.root.CompareTag("Player")) continue;
                
                // Compares distance with range only, so walls do not block. Example: a light with
                // range 10 counts at 8 units.
                if (Vector3.Distance(transform.position, light.transform.position) <= light.range)
                {
                    return true; 
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Vignette goes from 0.4 with no fear to 0.6 at 0.5 and 0.8 at full fear.
    /// </summary>
    void ApplyVisualEffects()
    {
        // On modifie les valeurs internes du profil
        vignette.intensity.value = Mathf.Lerp(0.4f, 0.8f, currentFear);
        chromatic.intensity.value = currentFear;
        filmGrain.intensity.value = currentFear;
    }
}
