/*
 * Offers each stored ammo count to the weapon inventory on interaction and keeps whatever AddAmmo
 * returns as the pickup's remainder. It plays a sound if any count dropped, and destroys root once
 * no count stays above zero.
 */
using UnityEngine;

public class AmmoPickup : MonoBehaviour, Iinteractable
{
    [SerializeField] private int[] ammo;
    [SerializeField] private GameObject root;

    [Header("Audio")]
    [SerializeField] private AudioClip pickupSound;

    public void Interact(Inventory inventory)
    {
        bool hasAmmo = false;
        bool pickedSomething = false;
        for (int i = 0; i < ammo.Length; i++)
        {
            var before = ammo[i];
            // Slot i maps to WeaponType i + 1, so ammo[0] feeds type 1.
            ammo[i] = WeaponInventory.Instance.AddAmmo((WeaponType)(i + 1), ammo[i]);
            if (ammo[i] < before)
                pickedSomething = true;
            Debug.Log($"Picked up ammo for {(WeaponType)(i + 1)}. Remaining ammo in pickup: {ammo[i]}");
            if (!hasAmmo && ammo[i] > 0)
                hasAmmo = true;
        }

        if (pickedSomething && pickupSound != null)
        {
            AudioSource.PlayClipAtPoint(pickupSound, transform.position);
        }
        
        if (!hasAmmo)
        {
            Destroy(root);
        }
    }
}
