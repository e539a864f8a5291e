using UnityEngine;
using System.Collections;

/// <summary>
/// Triggered by Projectile when a Molotov detonates.
/// Applies periodic fire damage in a radius until the effect expires.
/// </summary>
public class MolotovEffect : MonoBehaviour, IGrenadeEffect
{
    [Header("Fire Settings")]
    [SerializeField] private float fireDuration = 5f;
    [SerializeField] private float fireRadius = 8f;
    [SerializeField] private float damagePerTick = 10f;
    [SerializeField] private float damageTick = 0.5f;
    [SerializeField] private LayerMask damageLayer;

    public void OnDetonate(Vector3 position)
    {
        // La grenade est détruite en fin de frame : le feu brûle sur son propre objet, le temps de l'effet
        MolotovEffect fire = new GameObject("MolotovFire").AddComponent<MolotovEffect>();
        fire.transform.position = position;
        fire.StartCoroutine(ApplyFireDamage(position));
        Destroy(fire.gameObject, fireDuration);
    }

    private IEnumerator ApplyFireDamage(Vector3 position)
    {
        float elapsed = 0f;

        // elapsed grows before each tick, so ticks = ceil(fireDuration / damageTick). With 5 / 0.5
        // that is 10 ticks, the first at detonation, 100 damage in all.
        while (elapsed < fireDuration)
        {
            elapsed += damageTick;

            Collider[] hits = Physics.OverlapSphere(position, fireRadius, damageLayer);
            // Damage is dealt per collider, so a target with several colliders inside the radius
            // is hit once for each.
            foreach (Collider col in hits)
            {
                IDamageable damageable = col.GetComponent<IDamageable>();
                if (damageable != null)
                    damageable.TakeDamage(damagePerTick);
            }

            yield return new WaitForSeconds(damageTick);
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (fireRadius > 0f)
        {
            Gizmos.color = new Color(1f, 0.5f, 0f, 0.2f);
            Gizmos.DrawSphere(transform.position, fireRadius);
        }
    }
}
