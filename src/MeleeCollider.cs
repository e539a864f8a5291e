/*
 * Stores the first Enemy-tagged collider it touches in WeaponInventory, then deactivates itself so
 * later contacts are ignored.
 */
using Ennemis;
using UnityEngine;

public class MeleeCollider : MonoBehaviour
{

    private void OnTriggerStay(Collider other)
    {
        if(other.CompareTag("Enemy"))
        {
            WeaponInventory.Instance.currentEnemyInMeleeCollider = 
                other.GetComponent<EnemyBase>();
            gameObject.SetActive(false);
        }
    }
}
