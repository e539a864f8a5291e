using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays collisionSound through audioSource whenever this object's particle system reports
/// collisions with another object.
/// </summary>
public class ParticuleSound : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip collisionSound;
    private ParticleSystem part;
    /// <summary>
    /// Reused buffer that GetCollisionEvents fills on each call, avoiding a new list per collision
    /// callback.
    /// </summary>
    private List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();

    void Start()
    {
        part = GetComponent<ParticleSystem>();
    }
    
    void OnParticleCollision(GameObject other)
    {
        // However many events are reported for this object in one callback, the sound plays once.
        int collisionCount = ParticlePhysicsExtensions.GetCollisionEvents(part, other, collisionEvents);

        if (collisionCount > 0)
        {
            PlayCollisionSound();
        }
    }

    void PlayCollisionSound()
    {
        if(audioSource != null && collisionSound != null)
        {
            audioSource.PlayOneShot(collisionSound);
        }
    }
}
