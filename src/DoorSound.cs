using UnityEngine;

/// <summary>
/// Sound hooks for a door: one plays the AudioSource's own clip and one plays closeClip as a
/// one-shot on the same source.
/// </summary>
public class DoorSound : MonoBehaviour
{
    private AudioSource audioSource;
    [SerializeField] private AudioClip closeClip;

    
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void PlaySoundDoor()
    {
        // Repeated calls while the clip is already playing neither restart nor overlap it.
        if(!audioSource.isPlaying)
        {
            audioSource.Play();
        }
    }

    public void PlayCloseSound()
    {
        if(closeClip)
        {
            audioSource.PlayOneShot(closeClip);
        }
    }
}
