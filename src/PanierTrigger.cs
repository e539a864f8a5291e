/*
 * Detects a scored basket: a collider entering this trigger whose object has a BalleCible plays
 * the optional particles and raises OnPanierMarque for whatever listeners the scene wires to it.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class PanierTrigger : MonoBehaviour
{
    [Tooltip("Glisse ici le Particle System de ton explosion (feu d'artifice, confettis...)")]
    public ParticleSystem particulesVictoire;
    
    public UnityEvent OnPanierMarque;

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<BalleCible>() != null)
        {
            if (particulesVictoire != null)
            {
                particulesVictoire.Play();
            }

            OnPanierMarque.Invoke();
        }
    }
}
