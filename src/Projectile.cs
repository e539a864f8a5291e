/*
 * Drives a thrown grenade body: Awake tunes its Rigidbody and gives its Collider a new bounce
 * material, Initialize (called by GrenadeManager) sets velocity, random spin and the fuse, and
 * Update counts that fuse down. Each collision plays a bounce sound scaled by impact speed and,
 * when enabled, detonates on ground-layer hits. Detonate, reached from the fuse, an impact or
 * ForceDetonate, plays VFX and sounds, queues the GameObject's destruction, then runs each
 * IGrenadeEffect and the GrenadeExplosion on it. Every caller checks hasDetonated first, so the
 * explosion runs once per instance.
 */
using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// Projectile bounces off walls via physics. On impact, plays optional bounce VFX
/// and a random 3D bounce sound that scales with impact velocity.
/// Detonates when the fuse timer expires — plays explosion VFX and sound, then
/// triggers GrenadeExplosion and any IGrenadeEffect on the same GameObject.
/// Add a Molotov/Smoke prefab next to this one autonomously.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(AudioSource))]
public class Projectile : MonoBehaviour
{
    // =========================================================================
    [Header("Fuse Settings")]
    [SerializeField] private float fuseTime = 4f;

    /// <summary>
    /// With detonateOnImpact on, touching any layer in groundLayer detonates before the fuse ends.
    /// </summary>
    [Header("Impact – Explosion")]
    [SerializeField] private bool detonateOnImpact = false;
    [SerializeField] private LayerMask groundLayer;

    /// <summary>
    /// Copied into the PhysicsMaterial built in Awake.
    /// </summary>
    [Header("Rebond physique")]
    [SerializeField, Range(0f, 1f)] private float bounciness = 0.15f;
    [SerializeField, Range(0f, 1f)] private float friction = 0.6f;

    /// <summary>
    /// Applied to the Rigidbody in Awake, replacing whatever the prefab's Rigidbody had.
    /// </summary>
    [Header("Rigidbody – Grenade")]
    [SerializeField] private float mass = 0.4f;
    [SerializeField] private float drag = 0.05f;
    [SerializeField] private float angularDrag = 1f;
    [SerializeField] private float throwSpinForce = 8f;

    [Header("Audio – Rebond")]
    [SerializeField] private AudioClip bounceSound;
    [SerializeField, Range(0f, 1f)] private float bounceVolume = 0.7f;
    /// <summary>
    /// Impact speeds from minBounceVelocity to maxBounceVelocity map to quiet-to-full volume and
    /// low-to-high pitch; slower hits are silent.
    /// </summary>
    [SerializeField] private float minBounceVelocity = 1.2f;
    [SerializeField] private float maxBounceVelocity = 14f;

    [Header("Audio – Explosion")]
    [SerializeField] private AudioClip explosionSound;
    [SerializeField] private AudioClip decoupiageSound;
    [SerializeField, Range(0f, 1f)] private float explosionVolume = 1f;

    [Header("VFX")]
    [SerializeField] private VisualEffect explosionVFX;
    [SerializeField] private float vfxDuration = 2f;

    // =========================================================================
    private Rigidbody rb;
    private AudioSource audioSource;
    private float remainingFuse;
    private bool hasDetonated = false;
    /// <summary>
    /// Only Initialize sets this, so an instance spawned without it (as in ExplodeInHand) never
    /// counts down its fuse.
    /// </summary>
    private bool initialized = false;

    // Expose FuseTime pour GrenadeManager (lecture sans instancier)
    public float FuseTime => fuseTime;

    // =========================================================================
    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
        audioSource.playOnAwake = false;

        rb.mass = mass;
        rb.linearDamping = drag;
        rb.angularDamping = angularDrag;
        // Continuous detection keeps a fast throw from passing through thin colliders between
        // physics steps.
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;

        // force le wake up au lancer
        rb.sleepThreshold = 0f;

        Collider col = GetComponent<Collider>();
        if (col != null)
        {
            // Minimum bounce combine means the less bouncy of the two touching colliders decides
            // the rebound.
            PhysicsMaterial mat = new PhysicsMaterial("GrenadeBounce")
            {
                bounciness = bounciness,
                dynamicFriction = friction,
                staticFriction = friction,
                bounceCombine = PhysicsMaterialCombine.Minimum,
                frictionCombine = PhysicsMaterialCombine.Average
            };
            col.material = mat;
        }
    }

    void Update()
    {
        // The fuse is idle before Initialize and after detonation.
        if (!initialized || hasDetonated) return;

        remainingFuse -= Time.deltaTime;
        if (remainingFuse <= 0f)
            Detonate();
    }

    // =========================================================================
    void OnCollisionEnter(Collision collision)
    {
        if (hasDetonated) return;

        rb.WakeUp();

        float impactVelocity = collision.relativeVelocity.magnitude;

        if (bounceSound != null && impactVelocity >= minBounceVelocity)
        {
            // Example with the defaults 1.2 and 14: an impact of 7.6 gives vt = 0.5, so volume 0.7
            // × 0.625 ≈ 0.44 and pitch 1.0.
            float vt = Mathf.Clamp01((impactVelocity - minBounceVelocity) /
                                     (maxBounceVelocity - minBounceVelocity));

            float vol = bounceVolume * Mathf.Lerp(0.25f, 1f, vt);
            float pitch = Mathf.Lerp(0.85f, 1.15f, vt);

            audioSource.pitch = pitch;
            audioSource.PlayOneShot(bounceSound, vol);
        }

        // Tests the hit object's layer bit against the mask.
        if (detonateOnImpact && (groundLayer.value & (1 << collision.gameObject.layer)) != 0)
            Detonate();
    }

    // =========================================================================
    /// <summary>
    /// Appelé par GrenadeManager après le lancer.
    /// remainingFuseTime = durée de cook encore restante (hors du temps déjà tenu dans la main).
    /// </summary>
    public void Initialize(Vector3 throwDirection, float force, float remainingFuseTime)
    {
        // Floors the fuse at 0.05 s so a fuse of zero or less still detonates on a later frame,
        // not instantly.
        remainingFuse = Mathf.Max(0.05f, remainingFuseTime);

        rb.linearVelocity = throwDirection * force;

        if (throwSpinForce > 0f)
        {
            // A random direction normalized to unit length, then scaled by throwSpinForce.
            Vector3 spin = new Vector3(
                Random.Range(-1f, 1f),
                Random.Range(-1f, 1f),
                Random.Range(-1f, 1f)
            ).normalized * throwSpinForce;
            rb.angularVelocity = spin;
        }

        initialized = true;
    }

    // =========================================================================
    /// <summary>Détone immédiatement (ex : grenade morte dans la main du joueur).</summary>
    public void ForceDetonate()
    {
        if (hasDetonated) return;
        Detonate();
    }

    // =========================================================================
    private void Detonate()
    {
        // Set first so a collision or Update in the same frame cannot start a second detonation.
        hasDetonated = true;

        // 1. VFX
        if (explosionVFX != null)
        {
            // A separate instance so it outlives the grenade; it is destroyed after vfxDuration.
            VisualEffect vfx = Instantiate(explosionVFX,
                                           transform.position,
                                           explosionVFX.transform.rotation);
            vfx.Play();
            Destroy(vfx.gameObject, vfxDuration);
        }

        // 2. Sons
        if (explosionSound != null)
            AudioSource.PlayClipAtPoint(explosionSound, transform.position, explosionVolume);

        if (decoupiageSound != null)
            AudioSource.PlayClipAtPoint(decoupiageSound, transform.position, explosionVolume);

        // 3. Cache avant Destroy()
        GrenadeExplosion explosion = GetComponent<GrenadeExplosion>();
        // Gathered before Destroy; Unity destroys the object at the end of the frame, so the
        // effects below still run and transform.position is still valid.
        IGrenadeEffect[] effects = GetComponents<IGrenadeEffect>();

        // 4. Destroy du visuel de la grenade
        Destroy(gameObject);

        // 5. Effets
        foreach (IGrenadeEffect effect in effects)
            effect.OnDetonate(transform.position);

        // 6. Dégâts principaux
        explosion?.Explode();
    }
}
