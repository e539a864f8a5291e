using UnityEngine;

public class ButtonSound : MonoBehaviour
{
    [Header("Audio")]  
    public AudioSource buttonAudioSource;
    
    public AudioClip buttonAudioClip;

    public void PlayButtonSound()
    {
        // Nothing plays while buttonAudioClip is unset; the sound heard is the clip set on
        // buttonAudioSource.
        if (buttonAudioClip != null)
            buttonAudioSource.Play();
    }
}
