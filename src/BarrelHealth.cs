/*
 * A destructible barrel takes damage through IDamageable and explodes once its health reaches
 * zero. Explode plays a sound and a short-lived effect. ApplyExplosionEffects then hands damage,
 * player reactions and force to everything inside the sphere. DisableBarrel hides the barrel until
 * the object is destroyed after destroyDelay. Nearby barrels are damaged by the blast, so
 * explosions can chain, while isDead keeps each barrel from exploding twice.
 */
using UnityEngine;

public class BarrelHealth : MonoBehaviour, IDamageable
{
    [Header("Système de Vie")]
    [SerializeField] private float maxHealth = 50f;
    [SerializeField] private float destroyDelay = 2f;

    [Header("Dégâts & Rayon d'Action")]
    [SerializeField] private float explosionRadius = 10f;
    [SerializeField] private float explosionDamage = 100f;
    [SerializeField] private float fragmentableDamage = 50f;
    [Tooltip("Mettre sur 'Everything' pour toucher murs et joueurs")]
    [SerializeField] private LayerMask explosionLayers = ~0;

    [Header("Visuels & Audio d'Explosion")]
    [SerializeField] private GameObject explosionPrefab;
    [SerializeField] private AudioClip explosionSound;
    [SerializeField] private GameObject[] fireLight;

    private float currentHealth;
    private bool isDead = false;
    private void Start()
    {
        currentHealth = maxHealth;
    }
    public void TakeDamage(float damage)
    {
        // Damage after death is ignored, so a barrel waiting for its delayed Destroy stays inert.
        if (isDead) return;

        currentHealth -= damage;

        // Any hit that takes health to zero or below explodes the barrel, e.g. maxHealth 50 and a
        // 60 hit leaves -10.
        if (currentHealth <= 0f)
        {
            Explode();
        }
    }
   
    private void Explode()
    {
        if (isDead) return;
        // Set before the blast is applied, so a neighbour whose explosion reaches back into this
        // barrel is skipped and the chain cannot loop back.
        isDead = true;

        if (explosionSound != null)
        {
            AudioSource.PlayClipAtPoint(explosionSound, transform.position);
        }

        if (explosionPrefab != null)
        {
            GameObject vfx = Object.Instantiate(explosionPrefab, transform.position, Quaternion.identity);
            // The effect object is removed 5 seconds after it spawns, whatever destroyDelay is.
            Destroy(vfx, 5f);
        }

        ApplyExplosionEffects();
        DisableBarrel();

        Destroy(gameObject, destroyDelay);
    }

   
    private void ApplyExplosionEffects()
    {
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, explosionRadius, explosionLayers);

        foreach (Collider col in hitColliders)
        {
            // The sphere also catches the barrel's own collider, which must not act on the barrel
            // itself.
            if (col.gameObject == gameObject) continue;

            if (col.CompareTag("Player"))
            {
                PlayerExplosionRecovery playerExplosion = col.GetComponent<PlayerExplosionRecovery>();
                if (playerExplosion == null)
                    playerExplosion = col.GetComponentInParent<PlayerExplosionRecovery>();

                if (playerExplosion != null)
                {
                    playerExplosion.TriggerExplosionEffect(transform.position);
                }
            }

            FragmentOnImpact fragment = col.GetComponent<FragmentOnImpact>();
            if (fragment == null)
                fragment = col.GetComponentInParent<FragmentOnImpact>();
            if (fragment != null)
            {
                Vector3 hitDir = (col.transform.position - transform.position).normalized;
                // The fragment damage is truncated to int, so 50.9 would become 50.
                fragment.TakeDamage((int)fragmentableDamage, transform.position, hitDir);
            }
            // Searched up the parent chain, so a barrel whose collider sits on a child object is
            // still found.
            BarrelHealth otherBarrel = col.GetComponentInParent<BarrelHealth>();
            if (otherBarrel != null && !otherBarrel.isDead)
            {
                otherBarrel.TakeDamage(explosionDamage);
            }

            // Only a Rigidbody on the collider's own object is pushed, and kinematic bodies are
            // skipped; the force of 500 falls off across explosionRadius.
            Rigidbody rb = col.GetComponent<Rigidbody>();
            if (rb != null && !rb.isKinematic)
            {
                rb.AddExplosionForce(500f, transform.position, explosionRadius);
            }
        }
    }

    private void DisableBarrel()
    {
        // Only the first MeshRenderer found in the children is hidden.
        MeshRenderer visual = GetComponentInChildren<MeshRenderer>();
        if (visual) visual.enabled = false;

        Collider col = GetComponent<Collider>();
        if (col) col.enabled = false;

        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb) rb.isKinematic = true;

        if (fireLight.Length > 0)
        {
            foreach (GameObject fireLightObject in fireLight)
            {
                if (fireLightObject) fireLightObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Draws the blast radius in the editor while the barrel is selected.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, explosionRadius);
    }
}
