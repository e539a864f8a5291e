/*
 * Pushes and damages everything on damageLayer within explosionRadius of a point, once per call to
 * OnDetonate. Every hit gets the same force and damage whatever its distance; only the push
 * direction depends on where it sits.
 */
using UnityEngine;

/// <summary>
/// Effet d'explosion - applique dégâts et forces aux objets/ennemis proches
/// </summary>
public class ExplosionEffect : MonoBehaviour, IGrenadeEffect
{
    [Header("Explosion Settings")]
    [SerializeField] private float explosionRadius = 10f;
    [SerializeField] private float explosionForce = 500f;
    [SerializeField] private float explosionDamage = 50f;
    [SerializeField] private LayerMask damageLayer;

    public void OnDetonate(Vector3 position)
    {
        ApplyExplosion(position);
    }

    private void ApplyExplosion(Vector3 position)
    {
        // Trouver tous les objets proches
        Collider[] hitObjects = Physics.OverlapSphere(position, explosionRadius, damageLayer);

        // Loops per collider, not per object, so an object with two colliders in range is pushed
        // and damaged twice.
        foreach (Collider col in hitObjects)
        {
            // Appliquer force physique
            Rigidbody rb = col.GetComponent<Rigidbody>();
            if (rb != null && !rb.isKinematic)
            {
                // A collider centred exactly on the blast point gives a zero direction and so no
                // push.
                Vector3 direction = (col.transform.position - position).normalized;
                rb.AddForce(direction * explosionForce, ForceMode.Impulse);
            }

            // Appliquer dégâts aux ennemis
            IDamageable damageable = col.GetComponent<IDamageable>();
            if (damageable != null)
            {
                damageable.TakeDamage(explosionDamage);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (explosionRadius > 0)
        {
            Gizmos.color = new Color(1f, 0.5f, 0f, 0.3f);
            Gizmos.DrawSphere(transform.position, explosionRadius);
        }
    }
}
