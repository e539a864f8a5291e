/*
 * Each call to PlayButtonSound plays buttonAudioClip once through buttonAudioSource using
 * PlayOneShot.
 */
using UnityEngine;

public class ButtonSound : MonoBehaviour
{
    [Header("Audio")]  
    public AudioSource buttonAudioSource;
    
    public AudioClip buttonAudioClip;

    public void PlayButtonSound()
    {
        // Nothing plays while buttonAudioClip is unset.
        if (buttonAudioClip != null)
            buttonAudioSource.PlayOneShot(buttonAudioClip);
    }
}
