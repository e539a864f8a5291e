using UnityEngine;

/// <summary>
/// Triggered by Projectile when a Smoke grenade detonates.
/// </summary>
public class SmokeEffect : MonoBehaviour, IGrenadeEffect
{
    [Header("Smoke Settings")]
    [SerializeField] private float smokeDuration = 6f;
    [SerializeField] private float smokeRadius = 10f;

    public void OnDetonate(Vector3 position)
    {
        // Le nuage a son propre objet (la grenade est détruite en fin de frame), de la taille du rayon, le temps de l'effet
        GameObject smoke = new GameObject("Smoke");
        smoke.transform.position = position;
        smoke.transform.localScale = Vector3.one * smokeRadius;
        smoke.AddComponent<ParticleSystem>().Play();
        Destroy(smoke, smokeDuration);
    }

    /// <summary>
    /// Editor-only view of smokeRadius, drawn while selected; a radius of zero or less draws
    /// nothing.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (smokeRadius > 0f)
        {
            Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.2f);
            Gizmos.DrawSphere(transform.position, smokeRadius);
        }
    }
}
