/*
 * Moves the player's respawn point and facing to this object's position and rotation whenever the
 * player enters.
 */
using UnityEngine;

public class ZoneCheckpoint : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            PlayerRespawnHandler.instance.SetRespawnPoint(transform.position);
            PlayerRespawnHandler.instance.SetRespawnRotation(transform.rotation);
        }
    }
}
