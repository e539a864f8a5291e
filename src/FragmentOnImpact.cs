using UnityEngine;
using System;
using UnityEngine.Audio;

public class FragmentOnImpact : MonoBehaviour
{
    [SerializeField] private int minXP = 3;
    [SerializeField] private int maxXP = 8;
    [Header("XP Settings")]
    [SerializeField, Tooltip("Cochez cette case uniquement pour les Box qui doivent donner de l'XP")]
    private bool dropXP = false;

    [Header("Loot item")]
    public bool dropLoot = false;

    [Header("Fragment Settings")]
    [SerializeField, Tooltip("Le prefab du modèle fragmenté (contient tous les fragments)")]
    private GameObject fragmentedModelPrefab;
    [SerializeField, Tooltip("Force d'expulsion des fragments"), Range(1f, 50f)]
    private float fragmentForce = 15f;
    [SerializeField, Tooltip("Variation aléatoire de la force"), Range(0f, 1f)]
    private float forceVariation = 0.3f;
    [SerializeField, Tooltip("Pv Objet")]
    private int health = 1;
    [SerializeField]
    private bool isDestructible = true;

    [SerializeField, Tooltip("Vrai pour laisser quelques fragments indéfiniment sur le sol (réalisme)")]
    private bool leaveLifelongFragments = false;

    [SerializeField, Tooltip("Temps avant que les fragments commencent à s'enfoncer (après stabilisation)"), Range(0.5f, 10f)]
    private float settleTime = 2f;
    [SerializeField, Tooltip("Vitesse d'enfoncement des fragments dans le sol"), Range(0.1f, 5f)]
    private float sinkSpeed = 0.5f;
    [SerializeField, Tooltip("Distance totale avant destruction complète"), Range(1f, 10f)]
    private float sinkDistance = 3f;
    [SerializeField, Tooltip("Nombre maximum de fragments qui peuvent rester. (0 = infini)")]
    private int maxLifelongFragments = 3;

    [Header("Effects")]
    [SerializeField, Tooltip("Système de particules de fumée (ou autre) à attacher aux fragments qui s'enfoncent")]
    private ParticleSystem sinkParticleSystemPrefab;

    [Header("Audio")]
    [SerializeField, Tooltip("Son joué lors de la fragmentation")]
    private AudioClip breakSound;
    [SerializeField, Tooltip("Volume du son de fragmentation"), Range(0f, 1f)]
    private float breakSoundVolume = 0.7f;

    [Header("AudioSettings")] [SerializeField]
    private AudioMixerGroup mixerGroup;
    
    private bool hasBeenDestroyed = false;

    public event Action HasBeenDestroy;

    /// <summary>
    /// Each call removes exactly one health point, however hard the hit.
    /// </summary>
    public void Break(Vector3 impactPoint, Vector3 impactDirection = default)
    {
        // Ne rien faire si déjà détruit
        if (hasBeenDestroyed) return;

        // Si pas de direction spécifiée, utiliser la direction vers le haut
        if (impactDirection == default)
            impactDirection = Vector3.up;

        // When the object is not destructible, health is left alone, so it breaks only if health
        // already starts at zero or below.
        if (isDestructible)
        {
            health--;
        }

        if (health <= 0)
            FragmentObject(impactPoint, impactDirection);
    }

    public void TakeDamage(int damage, Vector3 impactPoint, Vector3 impactDirection)
    {
        // Ne rien faire si déjà détruit
        if (hasBeenDestroyed) return;

        // Si pas de direction spécifiée, utiliser la direction vers le haut
        if (impactDirection == default)
            impactDirection = Vector3.up;

        if (isDestructible)
        {
            // Damage is subtracted without clamping, so negative damage raises health.
            health -= damage;
        }

        if (health <= 0)
            FragmentObject(impactPoint, impactDirection);
    }

    private void FragmentObject(Vector3 impactPoint, Vector3 impactDirection)
    {
        // Marquer comme détruit
        hasBeenDestroyed = true;
        // The flag is set before the event fires, so a handler that calls Break or TakeDamage
        // again returns at once.
        HasBeenDestroy?.Invoke();

        // Drop XP if enabled and XPManager exists
        if (dropXP && XPManager.Instance != null)
        {
            // Integer Random.Range excludes the max, hence the +1. The defaults give 3 to 8 orbs,
            // all spawned at one point half a unit above.
            int xpCount = UnityEngine.Random.Range(minXP, maxXP + 1);
            for (int i = 0; i < xpCount; i++)
            {
                XPManager.Instance.SpawnXP(transform.position + Vector3.up * 0.5f);
            }
        }

        // Play break sound
        if (breakSound != null)
        {
            AudioHelper.PlayClipAtPoint(breakSound, impactPoint, mixerGroup, breakSoundVolume);
        }

        if (fragmentedModelPrefab != null)
        {
            // Instancier le modèle fragmenté au bon endroit/rotation
            Vector3 spawnCenter = transform.position;
            // Spawns at the visual center rather than the pivot, since a pivot can sit away from
            // the mesh.
            Renderer r = GetComponent<Renderer>();
            if (r != null)
            {
                spawnCenter = r.bounds.center;
            }
            else
            {
                Renderer cr = GetComponentInChildren<Renderer>();
                if (cr != null) spawnCenter = cr.bounds.center;
            }
            GameObject fragmentedInstance = Instantiate(fragmentedModelPrefab, spawnCenter, transform.rotation);

            // Récupérer tous les enfants (fragments)
            Transform[] fragments = fragmentedInstance.GetComponentsInChildren<Transform>();
            int spawnedForever = 0;

            System.Collections.Generic.List<Transform> validFragments = new System.Collections.Generic.List<Transform>();

            // Filtrer et stocker les fragments valides
            foreach (Transform fragment in fragments)
            {
                if (fragment != fragmentedInstance.transform) // Ne pas modifier la racine
                {
                    validFragments.Add(fragment);
                }
            }

            // Mélanger pour aléatoirement désigner ceux qui restent pour l'éternité s'il y a limite
            for (int i = 0; i < validFragments.Count; i++)
            {
                // Fisher-Yates shuffle: each slot swaps with a random slot at or after it, so the
                // fragments picked first as lifelong are random.
                Transform temp = validFragments[i];
                int randomIndex = UnityEngine.Random.Range(i, validFragments.Count);
                validFragments[i] = validFragments[randomIndex];
                validFragments[randomIndex] = temp;
            }

            foreach (Transform fragment in validFragments)
            {
                // Vérifier et forcer le Rigidbody sur CHAQUE fragment
                Rigidbody rb = fragment.GetComponent<Rigidbody>();
                if (rb == null)
                {
                    rb = fragment.gameObject.AddComponent<Rigidbody>();
                }

                // Ignorer les collisions avec le joueur tout de suite
                Collider fragmentCol = fragment.GetComponent<Collider>();
                if (fragmentCol != null)
                {
                    // The player is looked up again for every fragment that has a collider.
                    GameObject player = GameObject.FindGameObjectWithTag("Player");
                    if (player != null)
                    {
                        Collider[] playerColliders = player.GetComponentsInChildren<Collider>();
                        foreach (Collider pCol in playerColliders)
                        {
                            Physics.IgnoreCollision(fragmentCol, pCol);
                        }
                    }
                }

                // Appliquer une masse basée sur la taille pour que les fragments suivent plus la trajectoire parabolique
                Renderer fragRenderer = fragment.GetComponent<Renderer>();
                if (fragRenderer != null)
                {
                    float fragVolume = fragRenderer.bounds.size.x * fragRenderer.bounds.size.y * fragRenderer.bounds.size.z;
                    // Example: a 0.5 cube has volume 0.125 and mass 0.25. Results stay between 0.1
                    // and 25.
                    rb.mass = Mathf.Clamp(fragVolume * 2f, 0.1f, 25f);
                }

                // Appliquer la force d'explosion avec variation
                float variation = 1f + ((UnityEngine.Random.value * forceVariation * 2f) - forceVariation);
                // Velocity is set directly below, so mass does not change launch speed. It only
                // matters in later collisions.
                float actualForce = fragmentForce * variation;

                // Direction avec léger aléatoire
                Vector3 direction = (impactDirection + UnityEngine.Random.insideUnitSphere * 0.5f).normalized;

                // Appliquer la force (movement pur et dur)
                rb.linearVelocity = direction * actualForce;
                
                // Ajouter un peu de rotation pour l'effet visuel
                rb.angularVelocity = UnityEngine.Random.insideUnitSphere * 10f;

                // Limiter le nombre de fragments éternels
                bool leaveAsLifelong = false;
                if (leaveLifelongFragments)
                {
                    // A maxLifelongFragments of 0 keeps every fragment forever. Otherwise the
                    // first N of the shuffled list stay.
                    if (maxLifelongFragments > 0)
                    {
                        if (spawnedForever < maxLifelongFragments)
                        {
                            leaveAsLifelong = true;
                            spawnedForever++;
                        }
                    }
                    else
                    {
                        leaveAsLifelong = true;
                    }
                }

                if (!leaveAsLifelong)
                {
                    // Pré-instancier le système de particules
                    ParticleSystem instancedPS = null;
                    if (sinkParticleSystemPrefab != null)
                    {
                        // The copy is moved to the ground only if the raycast finds ground within
                        // 10 units. When sinking starts, it is moved to the fragment anyway.
                        instancedPS = Instantiate(sinkParticleSystemPrefab);
                        
                        RaycastHit groundHit;
                        if (Physics.Raycast(fragment.position, Vector3.down, out groundHit, 10f))
                        {
                            instancedPS.transform.position = groundHit.point;
                            instancedPS.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                            instancedPS.gameObject.SetActive(true);
                            instancedPS.Play(true);
                        }
                    }

                    // Ajouter un composant pour gérer l'enfoncement individuel du fragment
                    FragmentSinkBehavior sinkBehavior = fragment.gameObject.AddComponent<FragmentSinkBehavior>();
                    // Called right after AddComponent, before that component's Start runs, so
                    // these values are in place for its first Update.
                    sinkBehavior.Initialize(settleTime, sinkSpeed, sinkDistance, instancedPS);
                }
                else
                {
                    // Réactiver les collisions avec le joueur pour les fragments éternels (ils pourront le repousser / marcher dessus)
                    if (fragmentCol != null)
                    {
                        GameObject player = GameObject.FindGameObjectWithTag("Player");
                        if (player != null)
                        {
                            Collider[] playerColliders = player.GetComponentsInChildren<Collider>();
                            foreach (Collider pCol in playerColliders)
                            {
                                // Re-enables the collisions ignored above, so lifelong fragments
                                // block and carry the player.
                                Physics.IgnoreCollision(fragmentCol, pCol, false);
                            }
                        }
                    }
                }
            }
        }

        // Désactiver l'objet original
        Renderer renderer = GetComponent<Renderer>();
        // Destroy only takes effect at the end of the frame. Hiding and disabling now stops the
        // original from showing or colliding with its fragments in the meantime.
        if (renderer != null) renderer.enabled = false;

        Collider collider = GetComponent<Collider>();
        if (collider != null) collider.enabled = false;

        // The fragments are a separate instance, so they outlive this object. A box that drops loot
        // stays hidden until its LootBox has thrown its items out (at most 5, from 1 s, every 0.5 s).
        Destroy(gameObject, dropLoot ? 4f : 0f);
    }

    private void OnDrawGizmosSelected()
    {
        // Marker shown only in the editor, outside play mode.
        if (Application.isPlaying) return;
        
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position, Vector3.one * 0.5f);
    }

    public bool IsDestroyed()
    {
        return hasBeenDestroyed;
    }
}
