/*
 * If the given inventory has room, adds this pickup's item data, notifies the collectible manager
 * if one exists, moves the player's respawn point here, plays an optional sound and destroys
 * itself.
 */
using UnityEngine;

public class ComposantPickup : MonoBehaviour, Iinteractable
{
    [SerializeField] private ItemData composantItemData;
    private bool hasBeenCollected = false;

    // ----- AUDIO -----
    [Header("Audio")]
    [SerializeField] private AudioClip pickupSound;
    [SerializeField] private UnityEngine.Audio.AudioMixerGroup mixer;

    public ItemData GetComposantItemData()
    {
        return composantItemData;
    }

    public void Interact(Inventory inventory)
    {
        // Guards against a second call in the same frame, since Destroy only takes effect at the
        // end of the frame.
        if (hasBeenCollected) return;

        // When the inventory is full, nothing happens and the pickup stays for a later try.
        if (!inventory.IsFull())
        {
            inventory.AddItem(composantItemData, -1);
            hasBeenCollected = true;

            if (CollectibleManager.instance != null)
                CollectibleManager.instance.OnItemCollected();
            
            PlayerRespawnHandler.instance.SetRespawnPoint(transform.position);

            // Son de collecte
            if (pickupSound != null)
                AudioHelper.PlayClipAtPoint(pickupSound, transform.position, mixer, 1f, 1f, 1f);

            Destroy(gameObject);
        }
    }
}
