using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition; // Nécessaire pour le Flou HDRP

/// <summary>
/// Pushes the player away from a blast and runs a timed depth-of-field blur.
/// </summary>
public class PlayerStunEffects : MonoBehaviour
{
    [Header("Composants")]
    [SerializeField] private Volume globalVolume;
    
    [Header("Paramètres")]
    [SerializeField] private float stunDuration = 3f;
    [SerializeField] private float knockbackForce = 40f;

    private Rigidbody rb;
    private UnityEngine.Rendering.HighDefinition.DepthOfField dof;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        if (globalVolume != null && globalVolume.profile.TryGet(out UnityEngine.Rendering.HighDefinition.DepthOfField tempDof))
        {
            dof = tempDof;
        }
    }

    public void StunPlayer(Vector3 explosionPos)
    {
        // Application du recul
        if (rb != null)
        {
            Vector3 direction = (transform.position - explosionPos).normalized;
            // The lift overwrites y after normalizing, so a level blast pushes about 1.04 times
            // knockbackForce (about 41.8 for 40).
            direction.y = 0.3f; 
            rb.AddForce(direction * knockbackForce, ForceMode.Impulse);
        }

        // On arrête la coroutine précédente si une nouvelle explosion survient immédiatement
        StopAllCoroutines();
        StartCoroutine(BlurRoutine());
    }

    private IEnumerator BlurRoutine()
    {
        if (dof) dof.active = true;

        float elapsed = 0f;
        while (elapsed < stunDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / stunDuration;

            // Lerp du flou : part de 5 pour clarifier jusqu'à la netteté
            if (dof)
            {
                dof.nearMaxBlur = Mathf.Lerp(5f, 0f, t);
                // Over the stun, near blur falls from 5 to 0 and far blur from 50 to 0.
                dof.farMaxBlur = Mathf.Lerp(50f, 0f, t);
            }
            yield return null;
        }
        if (dof) dof.active = false;
    }
}
