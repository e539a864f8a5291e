/*
 * Deals distance-scaled blast damage around this object to living enemies on damageLayerMask and,
 * ignoring the mask, to the player when Explode is called. Damage is full inside innerRadius and
 * falls linearly to a tenth at radius.
 */
using UnityEngine;

public class GrenadeExplosion : MonoBehaviour
{
    [SerializeField] public float damage = 150f;
    [SerializeField] public float radius = 5f;
    [SerializeField] public float innerRadius = 1.5f;
    [SerializeField] public LayerMask damageLayerMask;

    public void Explode()
    {
        foreach (Collider col in Physics.OverlapSphere(transform.position, radius, damageLayerMask))
        {
            // Looks the enemy up through parents, so an enemy with several colliders in range is
            // damaged once per collider.
            Ennemis.EnemyBase enemy = col.GetComponentInParent<Ennemis.EnemyBase>();
            if (enemy == null || !enemy.IsAlive())
                continue;

            float distance = Vector3.Distance(transform.position, col.transform.position);
            // Distance is measured to the collider's transform, not its surface. With damage 150,
            // radius 5, innerRadius 1.5 and distance 3.25, t is 1.75/3.5 = 0.5 and the hit is
            // 82.5; the 0.01 floor avoids dividing by zero when innerRadius reaches radius.
            float t = Mathf.Clamp01((distance - innerRadius) / Mathf.Max(radius - innerRadius, 0.01f));
            float finalDamage = Mathf.Lerp(damage, damage * 0.1f, t);
            enemy.TakeDamage(finalDamage);
        }

        // Damage the player if within blast radius
        PlayerHealth playerHealth = Object.FindFirstObjectByType<PlayerHealth>();
        if (playerHealth != null)
        {
            float playerDistance = Vector3.Distance(transform.position, playerHealth.transform.position);
            if (playerDistance <= radius)
            {
                float pt = Mathf.Clamp01((playerDistance - innerRadius) / Mathf.Max(radius - innerRadius, 0.01f));
                float pFinalDamage = Mathf.Lerp(damage, damage * 0.1f, pt);
                playerHealth.TakeDamage(pFinalDamage);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.2f, 0f, 0.25f);
        Gizmos.DrawSphere(transform.position, radius);
        Gizmos.color = new Color(1f, 0.6f, 0f, 0.4f);
        Gizmos.DrawSphere(transform.position, innerRadius);
    }
}
