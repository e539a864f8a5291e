// Plain stand-in for Unity's AudioSource, AudioClip and AudioListener (UnityEngine audio module): settings kept, and a source counts as playing from Play (or PlayOneShot) until its clip's length has passed in Time.time, forever if looping, or until Stop; no sound is made.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioSourceCurveType { CustomRolloff = 0 }

    public class AudioClip : Object
    {
        int samples, frequency = 44100;

        public float length => (float)samples / frequency;

        // Unity's way to make a clip from code; here it gives the host clips of a given length (lengthSamples / frequency seconds).
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] bool playing;
        [NonSerialized] float playTime, oneShotsEnd = float.NegativeInfinity;
        Dictionary<AudioSourceCurveType, AnimationCurve> curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => isActiveAndEnabled && (Time.time < oneShotsEnd ||
            playing && clip != null && (loop || Time.time < playTime + clip.length));

        public void Play()
        {
            playing = clip != null;
            playTime = Time.time;
        }

        public void Stop()
        {
            playing = false;
            oneShotsEnd = float.NegativeInfinity;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) oneShotsEnd = Mathf.Max(oneShotsEnd, Time.time + clip.length);
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => curves[type] = curve;

        // As Unity: a temporary "One shot audio" object at the point, destroyed once the clip is over.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }
    }
}
