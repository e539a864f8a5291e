/*
 * Calls Die on the PlayerHealth above any Player-tagged collider that enters.
 */
using UnityEngine;

public class RespawnZone : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            other.GetComponentInParent<PlayerHealth>().Die();
        }
    }
}
