/*
 * Spawns random loot from a box when the player interacts with it, or when an attached
 * FragmentOnImpact with dropLoot set reports that it was destroyed. After a one-second wait,
 * itemDrop items appear half a second apart. Each one is ammo with probability ammoDropChance and
 * otherwise a generated weapon. Items spawn above the box under the GenerateRandomWeapon object,
 * get a sideways impulse, and keep their colliders off for collisionDelay seconds.
 */
using System.Collections;
using UnityEngine;
using static Unity.VisualScripting.ComponentHolderProtocol;
using Random = UnityEngine.Random;

[RequireComponent(typeof(AudioSource))]
public class LootBox : MonoBehaviour, Iinteractable
{
    [SerializeField][Range(1,5)] private int itemDrop = 1;
    [SerializeField][Range(0f,1f)] private float ammoDropChance = 0.5f;
    [SerializeField] private float decalage = 0.4f;
    [SerializeField] private float lootForce = 5f;
    [SerializeField] private float heightOffset = 2.5f;  
    [SerializeField] private float collisionDelay = 0.2f; // Pause avant d'activer la collision
     
    /// <summary>
    /// Blocks further Interact calls once set; with infiniteLoot it is never set, so the box can be
    /// opened repeatedly.
    /// </summary>
    public bool isOpened = false;
    [SerializeField] private bool infiniteLoot = false;
    [SerializeField] private Animator animator;
    [SerializeField] private AutoHighlight[] shaders;

    
    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip openSound;

    private void Start()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }
        
        audioSource.playOnAwake = false;

        FragmentOnImpact fragment;
        if (TryGetComponent(out fragment))
        {
            if (fragment.dropLoot)
            {
                // The destroy event runs GenerateLoots directly, without the sound, the animation
                // or the isOpened check.
                fragment.HasBeenDestroy += () => StartCoroutine(GenerateLoots());
            }
        }
    }
    
    public void Interact(Inventory inventory)
    {
        if (isOpened) return;

        if (!infiniteLoot)
        {
            isOpened = true;
        }
        if (audioSource != null && openSound != null)
        {
            audioSource.PlayOneShot(openSound);
        }
        animator.SetTrigger("Open");
        StartCoroutine(GenerateLoots());
        
        foreach (var shader in shaders)
        {
            shader.SetGlowingStrenght(0);
        }
    }

    IEnumerator GenerateLoots()
    {
        // With itemDrop 3, items appear 1.0, 1.5 and 2.0 s after the call.
        yield return new WaitForSeconds(1f);
        for (int i = 0; i < itemDrop; i++)
        {
            // At ammoDropChance 0 every drop is a weapon; at 0.5 ammo and weapons are equally
            // likely.
            if (Random.value < ammoDropChance)
            {
                GenerateAmmo();
            }
            else
            {
                GenerateWeapon();
            }
            yield return new WaitForSeconds(0.5f);
        }
        
    }
    private void GenerateWeapon()
    {
        var itemData = GenerateRandomWeapon.instance.GenerateRandom(4);
        Debug.Log($"Generated loot: {itemData.itemName}");
        var item = InstantiateItem(itemData.pickupPrefab);
        // The pickup prefab must hold a WeaponPickup in its children, which receives the generated
        // data.
        item.GetComponentInChildren<WeaponPickup>().itemData = itemData;
    }

    private void GenerateAmmo()
    {
        GameObject ammo = Unity.VisualScripting.ComponentHolderProtocol.GameObject(Resources.Load("AmmoPrefab/Ammo"));
        InstantiateItem(ammo);
    }

    private Vector3 RandomizeDirection()
    {
        float x = Random.Range(0f, decalage);
        float z = Random.Range(-decalage, decalage);
        
        // A horizontal world direction whose x is never negative; with decalage 0.4, (0.2, 0,
        // -0.2) normalizes to about (0.71, 0, -0.71). If both draws are 0, the result is zero and
        // the item gets no push.
        return new Vector3(x, 0, z).normalized;
    }
    
    private GameObject InstantiateItem(GameObject go)
    {
        // Spawned heightOffset above the box and parented under the GenerateRandomWeapon instance,
        // which must exist.
        GameObject item = Instantiate(go, 
            transform.position + Vector3.up * heightOffset, 
            Quaternion.identity, 
            GenerateRandomWeapon.instance.transform);
            
        Rigidbody rb;
        item.TryGetComponent<Rigidbody>(out rb);
        if (rb == null)
        {
            // Falls back to a child Rigidbody; an item with neither gets no push.
            rb = item.GetComponentInChildren<Rigidbody>();
        }
        
        if (rb != null)
        {
            rb.AddForce(RandomizeDirection() * lootForce, ForceMode.Impulse);
        }
        
        Collider[] colliders = item.GetComponentsInChildren<Collider>();
        
        foreach (Collider col in colliders)
        {
            col.enabled = false;
        }
        
        // The colliders are re-enabled by a coroutine on this box.
        StartCoroutine(EnableCollisionAfterDelay(colliders, collisionDelay));
        
        return item;
    }
    
    private IEnumerator EnableCollisionAfterDelay(Collider[] colliders, float delay)
    {
        yield return new WaitForSeconds(delay);
        
        foreach (Collider col in colliders)
        {
            col.enabled = true;
        }
    }
}
