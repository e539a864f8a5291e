/*
 * Asks the linked emitter for a ripple at the position of anything other than the player that
 * enters this trigger.
 */
using UnityEngine;

public class TriggerRippleEffect : MonoBehaviour
{
    [SerializeField] private EmitWaterParticle emitWaterParticle;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.gameObject.CompareTag("Player"))
        {
            emitWaterParticle.MakeRipple(other.transform.position);
        }
    }
}
