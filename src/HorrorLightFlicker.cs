using UnityEngine;
using System.Collections;

/// <summary>
/// Drives a Light through random flicker bursts, steady spells and short blackouts, keeping an
/// optional looping hum in step with it.
/// </summary>
public class HorrorLightFlicker : MonoBehaviour
{
    private Light _light;
    private MeshRenderer _bulbRenderer; // Pour l'effet visuel de l'ampoule

    [Header("Paramètres d'Intensité")]
    public float maxIntensity = 1.5f;
    public float minIntensity = 0.2f;
    
    [Header("Réglages du Timing")]
    public float speedThreshold = 0.1f; // Vitesse max du flicker
    public float flickerChance = 0.4f;   // 0.4 = 40% de chance de déclencher un flicker

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource; // Source audio pour le son du néon
    [SerializeField] private bool syncVolumeWithLight = true; // Le volume suit la lumière

    void Start()
    {
        _light = GetComponent<Light>();
        // Looks on this object first, then up its parents. A null result is allowed, and then the
        // emission update is skipped.
        _bulbRenderer = GetComponentInParent<MeshRenderer>(); // Supposant que la lumière est enfant de l'ampoule
        
        // Démarrer l'audio si configuré
        if (audioSource != null)
        {
            audioSource.loop = true;
            audioSource.Play();
        }
        
        StartCoroutine(FlickerRoutine());
    }

    IEnumerator FlickerRoutine()
    {
        while (true)
        {
            // On décide du comportement
            if (Random.value < flickerChance)
            {
                // Séquence de flicker intense
                float flickerDuration = Random.Range(0.2f, 1.5f);
                float timer = 0;

                while (timer < flickerDuration)
                {
                    float randomIntensity = Random.Range(minIntensity, maxIntensity);
                    _light.intensity = randomIntensity;
                    
                    // Mise à jour de l'audio synchronisé
                    UpdateAudio(randomIntensity);

                    // Effet visuel de l'ampoule (si elle utilise un matériel émissif)
                    if (_bulbRenderer != null)
                    {
                        // Reading .material gives this renderer its own material copy, so other
                        // bulbs that share the material keep their glow.
                        _bulbRenderer.material.SetColor("_EmissionColor", Color.white * randomIntensity);
                    }

                    // Each step adds only one frame's deltaTime (about 0.016) but waits up to
                    // speedThreshold, so a 1 s burst takes roughly 60 steps.
                    timer += Time.deltaTime;
                    yield return new WaitForSeconds(Random.Range(0.01f, speedThreshold));
                }
            }
            else
            {
                // Le néon reste allumé franchement entre les flickers
                _light.intensity = maxIntensity;
                UpdateAudio(maxIntensity);
                yield return new WaitForSeconds(Random.Range(1f, 5f));
            }

            // Blackout furtif occasionnel
            if (Random.value > 0.8f)
            {
                // The light is disabled before UpdateAudio runs, so the enabled check there mutes
                // the hum.
                float volume = audioSource != null ? audioSource.volume : 0f;
                _light.enabled = false;
                UpdateAudio(0f); // Silence en cas de coupure de lumière
                yield return new WaitForSeconds(Random.Range(0.1f, 0.4f));
                _light.enabled = true;
                if (audioSource != null) audioSource.volume = volume;
            }
        }
    }
    
    // Méthode pour synchroniser le volume sonore avec l'intensité lumineuse
    private void UpdateAudio(float currentIntensity)
    {
        // InverseLerp maps intensity to a 0..1 volume, so 0.75 with maxIntensity 1.5 gives 0.5.
        // With syncing off, only blackouts change the volume, until the light is back.
        if (audioSource == null) return;
        
        // Si la lumière est éteinte, couper le son
        if (!_light.enabled)
        {
            audioSource.volume = 0f;
        }
        else if (syncVolumeWithLight)
        {
            // Lier le volume sonore à l'intensité lumineuse (0 à 1)
            audioSource.volume = Mathf.InverseLerp(0f, maxIntensity, currentIntensity);
        }
    }
}
