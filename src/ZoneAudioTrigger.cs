/*
 * Plays a looping music clip while the player is inside a trigger zone. The AudioSource volume
 * fades up to 1 on entry and down to 0 on exit over fadeDuration seconds. StartFade stops any fade
 * still running, so an exit can cut a fade-in short and fade down from the current volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class ZoneAudioTrigger : MonoBehaviour
{
    [Header("Réglages Audio")]
    [SerializeField] private AudioClip musicClip;
    [SerializeField] private float fadeDuration = 1.5f;
    
    private AudioSource audioSource;
    private float targetVolume;
    private Coroutine fadeCoroutine;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.clip = musicClip;
        audioSource.loop = true;
        audioSource.volume = 0f;
        targetVolume = 1f;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            StartFade(targetVolume);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            StartFade(0f);
        }
    }

    void StartFade(float target)
    {
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeRoutine(target));
    }

    IEnumerator FadeRoutine(float target)
    {
        // S'assurer que la source joue si on monte le volume
        if (target > 0 && !audioSource.isPlaying) audioSource.Play();

        // Starting from the current volume avoids jumps: leaving the zone at volume 0.4 fades from
        // 0.4 to 0 over the full duration.
        float startVolume = audioSource.volume;
        float timer = 0;

        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(startVolume, target, timer / fadeDuration);
            yield return null;
        }

        // With a fadeDuration of zero or less the loop is skipped, and the volume jumps straight
        // to the target here.
        audioSource.volume = target;

        // Optionnel : Stop pour économiser des ressources si le son est nul
        if (target <= 0) audioSource.Stop();
    }
}
