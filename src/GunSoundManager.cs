using UnityEngine;

/// <summary>
/// Ensures GetComponent in Start always finds a source.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class GunSoundManager : MonoBehaviour
{

    [Header("Audio")]
    private AudioSource audioSource;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }


    /// <summary>
    /// PlayOneShot lets rapid shots overlap, and volume scales the source volume.
    /// </summary>
    public void PlaySoundGun(AudioClip shootSound, float volume)
    {

        if (audioSource != null && shootSound != null)
        {
            
            audioSource.PlayOneShot(shootSound, volume);
        }
    }

    /// <summary>
    /// Reload uses the same source and overlaps any shot still sounding.
    /// </summary>
    public void reloadShootSound(AudioClip reloadSound, float volume)
    {
        audioSource.PlayOneShot(reloadSound, volume);
    }
}
