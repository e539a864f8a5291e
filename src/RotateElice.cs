/*
 * Spins the object about its local Y axis and starts its AudioSource at start; sparkParticles
 * exposes a child particle system to the blade script.
 */
using UnityEngine;

public class RotateElice : MonoBehaviour
{
    [SerializeField] private float speed = 5f;

    [Header("Son qui tourne")]
    
    private AudioSource audioSource;

    [HideInInspector] public ParticleSystem sparkParticles;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();

        if (audioSource != null)
        {
            audioSource.Play();
        }
        sparkParticles = GetComponentInChildren<ParticleSystem>();
    }

    void Update()
    {
        // A speed of 5 gives 450 degrees per second.
        transform.Rotate(0f, speed * 90f * Time.deltaTime, 0f);
    }
}
