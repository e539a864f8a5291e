/*
 * Makes a blade a hazard: Player-tagged bodies it collides with take 100 damage, and each physics
 * step a pooled spark effect plays at targetSpark when another collider overlaps a small sphere
 * there. Start builds the spark pool from the particle system of the parent RotateElice rig and
 * stops the blade colliding with the rest of that rig.
 */
using UnityEngine;

public class EliceCollision : MonoBehaviour
{
    private RotateElice rootScript;

    public Transform targetSpark;

    // Pool d'étincelles pré-instanciées : évite les allocations des
    // Instantiate/Destroy à chaque contact avec l'hélice.
    [Header("Spark Pool")]
    [SerializeField] private int sparkPoolSize = 32;
    private GameObject[] sparkPool;
    private int activeSparkCount;
    private int currentSparkIndex;
    private ParticleSystem sparkTemplate;

    void Start()
    {
        rootScript = GetComponentInParent<RotateElice>();
        // Start order between components is not fixed, so sparkParticles may still be unset here;
        // the fallback searches the rig's children directly.
        sparkTemplate = rootScript?.sparkParticles ?? rootScript?.GetComponentInChildren<ParticleSystem>();

        if (sparkTemplate != null)
        {
            sparkPool = new GameObject[sparkPoolSize];
            for (int i = 0; i < sparkPoolSize; i++)
            {
                var spark = Instantiate(sparkTemplate.gameObject);
                spark.SetActive(false);
                sparkPool[i] = spark;
            }
        }

        Collider myCollider = GetComponent<Collider>();

        // Get all colliders under the top-level parent
        foreach (var col in rootScript.GetComponentsInChildren<Collider>())
        {
            // Without this the blade's collider would hit the other colliders of its own rig.
            if (col != myCollider)
                Physics.IgnoreCollision(myCollider, col);
        }
    }

    // OverlapSphereNonAlloc avec buffer statique partage entre toutes les helices.
    private static Collider[] overlapResults = new Collider[32];

    private void FixedUpdate()
    {
        // Radius 0.1; at most 32 results fit, and the static buffer is reused by every blade.
        int hits = Physics.OverlapSphereNonAlloc(targetSpark.position, 0.1f, overlapResults);
        for (int i = 0; i < hits; i++)
        {
            if (overlapResults[i].transform != transform)
                TriggerSpark(targetSpark.position);
        }
    }

    private void TriggerSpark(Vector3 position)
    {
        if (sparkPool == null || sparkPool.Length == 0) return;
        GameObject spark = null;
        for (int i = 0; i < sparkPoolSize; i++)
        {
            var candidate = sparkPool[currentSparkIndex];
            // Round-robin: with 32 slots, index 31 wraps to 0; destroyed entries compare equal to
            // null and are skipped.
            currentSparkIndex = (currentSparkIndex + 1) % sparkPoolSize;
            if (candidate == null) continue;
            spark = candidate;
            break;
        }
        if (spark == null) return;
        spark.transform.position = position;
        spark.SetActive(true);
        var ps = spark.GetComponent<ParticleSystem>();
        // Clearing before Play restarts an already playing spark from scratch at the new position.
        if (ps != null) { ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); ps.Play(true); }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            collision.gameObject.GetComponent<PlayerHealth>()?.TakeDamage(100.0f);
        }
    }

}
