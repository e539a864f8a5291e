/*
 * Drives one pooled XP orb. It spins constantly, and once StartFollowing is called it becomes a
 * kinematic trigger, brightens its emission and flies toward the target with rising speed. Within
 * collectionDistance it plays an optional sound and particles, adds one XP through XPManager and
 * deactivates itself. OnDisable undoes the follow state, emission and physics, then schedules
 * ReturnToPool to parent the orb back under the manager.
 */
using UnityEngine;

public class XPOrb : MonoBehaviour
{
    [Header("Mouvement & Collecte")]
    [SerializeField] private float initialSpeed = 5f;
    [SerializeField] private float acceleration = 15f;
    [SerializeField] private float collectionDistance = 0.4f;

    [Header("Effets Visuels & Aura")]
    [SerializeField] private float rotationSpeed = 100f;
    [SerializeField] private GameObject collectParticlesPrefab;
    [SerializeField] private ParticleSystem auraEffect;

    [Header("Shader Properties")]
    [SerializeField] private string emissionColorName = "_EmissionColor";
    [SerializeField] private float emissionIntensityMultiplier = 2f;


    [Header("Audio")]
    [SerializeField] private AudioClip collectSound;
    [Range(0, 1)] [SerializeField] private float volume = 0.7f;





    private Transform target;
    private bool isFollowing = false;
    private float currentSpeed;
    private Rigidbody rb;
    private SphereCollider orbCollider;
    private MeshRenderer meshRenderer;
    /// <summary>
    /// Taken from meshRenderer.material, which gives this renderer its own material instance, so
    /// emission changes affect only this orb.
    /// </summary>
    private Material orbMaterial;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        orbCollider = GetComponent<SphereCollider>();
        meshRenderer = GetComponent<MeshRenderer>();

        if (meshRenderer != null)
        {
            orbMaterial = meshRenderer.material;
        }

        currentSpeed = initialSpeed;
    }

    public void StartFollowing(Transform playerTransform)
    {
        // This guard stops the emission from being multiplied again, since XPManager calls
        // StartFollowing every frame while the orb is in range.
        if (isFollowing) return;

        target = playerTransform;
        isFollowing = true;

        if (orbCollider != null){ orbCollider.isTrigger = true;}

        // Kinematic so gravity and collisions don't fight the scripted movement toward the target.
        if (rb != null){ rb.isKinematic = true; }

        if (orbMaterial != null)
        {
            Color currentColor = orbMaterial.GetColor(emissionColorName);

            orbMaterial.SetColor(emissionColorName, currentColor * emissionIntensityMultiplier);
        }
    }

    void Update()
    {

        
        transform.Rotate(Vector3.up * rotationSpeed * Time.deltaTime, Space.Self);

        if (isFollowing && target != null)
        {
            MoveTowardsPlayer();
        }
    }

    void MoveTowardsPlayer()
    {

        // Speed grows linearly; with the defaults of 5 and 15, the orb moves at 12.5 units per
        // second after half a second of following.
        currentSpeed += acceleration * Time.deltaTime;
        // MoveTowards never overshoots, so even a large step lands on the target and the distance
        // check below passes.
        transform.position = Vector3.MoveTowards(transform.position, target.position, currentSpeed * Time.deltaTime);

        float distance = Vector3.Distance(transform.position, target.position);
        if (distance < collectionDistance)
        {
            Collect();
        }
    }

    private void Collect()
    {
        if (collectSound != null)
        {
            AudioSource.PlayClipAtPoint(collectSound, transform.position, volume);
        }

        if (collectParticlesPrefab != null)
        {
            Instantiate(collectParticlesPrefab, transform.position, Quaternion.identity);
        }


        if (XPManager.Instance != null)
        {
            XPManager.Instance.AddXP(1);
        }

        // Deactivating runs OnDisable, which resets the orb so it can be reused.
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        
       
        if (auraEffect != null)
        {
            auraEffect.Play();
        }
    }

    private void OnDisable()
    {
        
        // Resets follow state, emission and physics so the next SpawnXP starts the orb from rest.
        if (isFollowing && orbMaterial != null) orbMaterial.SetColor(emissionColorName, orbMaterial.GetColor(emissionColorName) / emissionIntensityMultiplier);
        isFollowing = false;
        target = null;
        // Each reuse starts the approach again from the base speed rather than the speed reached
        // last time.
        currentSpeed = initialSpeed;

        if (orbCollider != null) orbCollider.isTrigger = false;
        if (rb != null)
        {
            rb.isKinematic = false;
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        if (auraEffect != null) auraEffect.Stop();

        // SetParent cannot run while the object is being deactivated, so reparenting is deferred.
        // ReturnToPool reparents only if the orb is still inactive by then.
        Invoke("ReturnToPool", 0.01f);
    }

    private void ReturnToPool()
    {
        if (XPManager.Instance != null && !gameObject.activeSelf)
        {
            transform.SetParent(XPManager.Instance.transform);
        }
    }
}
