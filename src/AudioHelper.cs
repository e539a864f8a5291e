/*
 * Plays a clip at a world position without needing an existing source. It creates a temporary
 * GameObject there, gives it its own AudioSource set up with the given volume, pitch, spatial
 * blend and mixer group, starts playback, and schedules the object's destruction for when the clip
 * ends.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioHelper : MonoBehaviour
{
    public static void PlayClipAtPoint(AudioClip clip, Vector3 position,AudioMixerGroup mixerGroup, float volume = 1f, float pitch = 1f, float spatialBlend = 1f)
    {
        // A null clip does nothing and creates no object.
        if (clip == null) return;
        
        GameObject audioGo = new GameObject("OneShot_" + clip.name);
        audioGo.transform.position = position;
        
        AudioSource audioSource = audioGo.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.volume = volume;
        audioSource.pitch = pitch;
        // With the default spatialBlend of 1 the sound is fully 3D and comes from position, while
        // 0 makes it play as 2D.
        audioSource.spatialBlend = spatialBlend;
        audioSource.outputAudioMixerGroup = mixerGroup;
        audioSource.Play();
        
        // Lifetime is the clip's playing time at this pitch plus 0.1 s.
        Destroy(audioGo, clip.length / Mathf.Abs(pitch) + 0.1f);
    }
}
