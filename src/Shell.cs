/*
 * Gives a spawned casing one random impulse along its right and upper axes and a random spin, then
 * destroys it after lifetime seconds.
 */
using UnityEngine;

public class Shell: MonoBehaviour
{
    [SerializeField] private float forceMin = 2f;
    [SerializeField] private float forceMax = 5f;
    [SerializeField] private float lifetime = 3f;

    void Start()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        Vector3 force = transform.right + transform.up * Random.Range(0.5f, 1f);
        rb.AddForce(force * Random.Range(forceMin, forceMax),ForceMode.Impulse);
        rb.AddTorque(Random.insideUnitSphere * 10f, ForceMode.Impulse);
        Destroy(gameObject, lifetime);
    }
}
