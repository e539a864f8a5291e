/*
 * Picks up a weapon on interaction, placing its ItemData in an empty WeaponInventory slot first,
 * or in the given Inventory otherwise.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.VFX;

public class WeaponPickup : MonoBehaviour, Iinteractable
{
    public GameObject root;
    public ItemData itemData;
    [Header("Audio")]
    [SerializeField] private AudioClip pickupSound;  // Son du pickup
    [SerializeField] private AudioMixerGroup mixerGroup;   // Groupe Mixer
    
    public void Interact(Inventory inventory)
    {
        int index = WeaponInventory.Instance.GetEmptySlot();
        // When both are full, nothing happens and the pickup stays in place.
        if (index != -1)
        {
            WeaponInventory.Instance.SwapWeaponInInventory(itemData, index);
            
            PlaySound();
            // The sound starts before root is destroyed.
            Destroy(root);
        }
        else if(!inventory.IsFull())
        {
            inventory.AddItem(itemData, -1);
            
            PlaySound();
            Destroy(root);
        }
    }
    
    private void PlaySound()
    {
        if (pickupSound != null)
        {
            AudioHelper.PlayClipAtPoint(pickupSound, transform.position, mixerGroup, 1f, 1f, 1f);
        }
    }
}
