/*
 * Drops the entering player's health to zero, looking up PlayerHealth on the collider's parents.
 */
using UnityEngine;

public class ZoneInstantKill : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            other.GetComponentInParent<PlayerHealth>().currentHealth = 0;
        }
    }
}
