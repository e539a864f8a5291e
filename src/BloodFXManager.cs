using UnityEngine;

/// <summary>
/// Singleton that spawns the blood effects: a splash where a hit lands, attached to what was hit,
/// and a pool of blood where an enemy dies. Each effect is destroyed after its lifetime.
/// </summary>
public class BloodFXManager : MonoBehaviour
{
    public static BloodFXManager Instance;

    [Header("Prefabs")]
    [SerializeField] private GameObject bloodHitPrefab;
    [SerializeField] private GameObject deathBloodPrefab;

    [Header("Settings")]
    [SerializeField] private float effectLifetime = 5f;

    private void Awake()
    {
        Instance = this;
    }

    // Gerbe de sang au point d'impact, orientee selon la normale, attachee a l'objet touche
    public void SpawnBlood(RaycastHit hit)
    {
        Spawn(bloodHitPrefab, hit.point, hit.normal, hit.transform);
    }

    // Gerbe de sang dans la direction du coup (corps a corps)
    public void SpawnBlood(Vector3 position, Vector3 direction, Transform parent)
    {
        Spawn(bloodHitPrefab, position, direction, parent);
    }

    // Flaque de sang a la mort
    public void SpawnDeathBlood(Vector3 position)
    {
        Spawn(deathBloodPrefab, position, Vector3.up, null);
    }

    private void Spawn(GameObject prefab, Vector3 position, Vector3 direction, Transform parent)
    {
        if (prefab == null) return;
        Quaternion rotation = direction.sqrMagnitude > 0f ? Quaternion.LookRotation(direction) : Quaternion.identity;
        GameObject fx = Instantiate(prefab, position, rotation, parent);
        Destroy(fx, effectLifetime);
    }
}
