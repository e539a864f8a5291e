/*
 * Emits one particle from the ripple system at a given world position, with its other settings
 * taken from the system.
 */
using UnityEngine;

public class EmitWaterParticle : MonoBehaviour
{
    [SerializeField] ParticleSystem ripple;

    public void MakeRipple(Vector3 pos)
    {
        var emitParams = new ParticleSystem.EmitParams
        {
            position = pos
        };
        
        ripple.Emit(emitParams, 1);
    }
}
