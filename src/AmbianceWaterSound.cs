/*
 * Plays a randomly picked clip from clips through this object's AudioSource, which Start routes
 * into mixerGroup, once every timerInterval seconds.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AmbianceWaterSound : MonoBehaviour
{
    private AudioSource source;
    public AudioMixerGroup mixerGroup;
    [SerializeField] AudioClip[] clips;
    [SerializeField] float timerInterval = 5f;
    private float timer;

    void Start()
    {
        source = GetComponent<AudioSource>();
        source.outputAudioMixerGroup = mixerGroup;
    }

    void Update()
    {
        // timer starts at 0, so a clip plays on the first frame; after that one plays every
        // timerInterval seconds, e.g. every 5 s by default.
        timer -= Time.deltaTime;
        
        if(timer <= 0)
        {
            int index = Random.Range(0, clips.Length);
            source.PlayOneShot(clips[index]);
            timer = timerInterval;
        }
    }
}
