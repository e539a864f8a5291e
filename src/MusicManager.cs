/*
 * Keeps one music player alive across scene loads and fades tracks in and out. The first instance
 * survives through DontDestroyOnLoad; a later one stops the surviving instance's audio and
 * destroys itself. PlayMusic and StopMusic each stop the stored fade before starting a new one, so
 * a single fade coroutine drives the volume at a time. Zones call RegisterZone and UnregisterZone,
 * and the music fades out when the count drops to zero.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicManager : MonoBehaviour
{
    public static MusicManager Instance;
    public static AudioClip currentClip;

    [Header("Paramètres du fondu")]
    [Tooltip("Durée du fondu en secondes")]
    [SerializeField] private float fadeDuration = 2f;

    private AudioSource audioSource;
    /// <summary>
    /// The AudioSource's volume at startup; fades move between 0 and this value.
    /// </summary>
    private float maxVolume;
    private Coroutine currentFadeCoroutine;
    private int activeZoneCount = 0;
    private bool isFadingOut;
    
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            audioSource = GetComponent<AudioSource>();
            maxVolume = audioSource.volume;
        }
        else
        {
            Instance.audioSource.Stop();
            Destroy(gameObject);
        }
    }

    public void PlayMusic(AudioClip clip)
    {
        // Asking again for the clip already playing does nothing, so its fade-in is not restarted;
        // during its fade-out it fades in again.
        if (audioSource.clip == clip && audioSource.isPlaying && !isFadingOut)
            return;
        if (currentFadeCoroutine != null)
            StopCoroutine(currentFadeCoroutine);
        currentFadeCoroutine = StartCoroutine(FadeInMusic(clip));
    }

    public void StopMusic()
    {
        if (currentFadeCoroutine != null)
            StopCoroutine(currentFadeCoroutine);
        currentFadeCoroutine = StartCoroutine(FadeOutMusic());
    }

    private IEnumerator FadeInMusic(AudioClip clip)
    {
        isFadingOut = false;
        audioSource.clip = clip;
        audioSource.volume = 0f;
        audioSource.Play();

        while (audioSource.volume < maxVolume)
        {
            // Each frame adds deltaTime / fadeDuration of maxVolume: with maxVolume 0.8 and
            // fadeDuration 2, one second of frames adds 0.4, so a fade from silence takes about 2
            // s.
            audioSource.volume += (Time.deltaTime / fadeDuration) * maxVolume;
            yield return null;
        }
        // Clamps the overshoot left by the last step.
        audioSource.volume = maxVolume;
    }

    private IEnumerator FadeOutMusic()
    {
        isFadingOut = true;
        // The step size is based on the volume when the fade-out starts, so it takes about
        // fadeDuration whatever that starting volume is, even if it interrupts a fade-in.
        float startVol = audioSource.volume;
        while (audioSource.volume > 0)
        {
            audioSource.volume -= (Time.deltaTime / fadeDuration) * startVol;
            yield return null;
        }
        audioSource.Stop();
        // After stopping, the volume is put back to maxVolume; a later FadeInMusic resets it to 0
        // before playing.
        audioSource.volume = maxVolume;
    }

    public void RegisterZone()
    {
        activeZoneCount++;
    }

    public void UnregisterZone()
    {
        activeZoneCount--;
        // Extra unregisters clamp the count at zero instead of going negative, and each one at
        // zero calls StopMusic again.
        if (activeZoneCount <= 0)
        {
            activeZoneCount = 0;
            StopMusic();
        }
    }
}
