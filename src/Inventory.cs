/*
 * Fixed-size item bag for the player: a list of slots where null means empty, a counter of used
 * slots, and one event raised with the slot index whenever a slot changes. Add, remove, swap and
 * replace all go through slot indices, and most reject out-of-range indices by doing nothing or
 * returning null. The last instance copies its list into a static field when destroyed, and the
 * next instance's Awake restores it. This is how the contents survive a scene change.
 */
using System.Collections.Generic;
using UnityEngine;

public class Inventory : MonoBehaviour
{
   // Persiste les items entre les scènes (static interne, pas SerializedField)
   private static List<ItemData> _persistedItems = null;
   private static int _persistedCapacity = 10;
    public event System.Action<int> OnSlotItemChanged;

  public static Inventory Instance { get; private set; }
  public event System.Action<int> OnInventoryCapacityChanged;
    [SerializeField] private List<ItemData> items = new List<ItemData>(10);
    [SerializeField]private int currentSlotUse;
    [SerializeField]private int capacity = 10;

   
    /// <summary>
    /// The restore only happens if an earlier instance's OnDestroy has already filled the static
    /// copy. Otherwise the list starts as capacity null slots.
    /// </summary>
    void Awake()
    {
     Instance = this;
     // Restaure les items de la scène précédente
     if (_persistedItems != null)
     {
       // Copies the saved list so the two lists do not share later changes. The used count is
       // rebuilt from it: a saved list of sword, null, key gives currentSlotUse 2.
       items = new System.Collections.Generic.List<ItemData>(_persistedItems);
       capacity = _persistedCapacity;
       currentSlotUse = items.FindAll(item => item != null).Count;
     }
     else
     {
       // Initialisation propre avec null (pas new ItemData() vide)
       items = new System.Collections.Generic.List<ItemData>(capacity);
       // The slots must exist as nulls, because AddItem finds a free slot by looking for null and
       // every index check is against items.Count, not capacity.
       for (int i = 0; i < capacity; i++) items.Add(null);
     }
    }

   void OnDestroy()
   {
     // Only the registered instance saves, so a destroyed extra instance cannot overwrite the
     // saved contents.
     if (Instance == this)
     {
       _persistedItems = new System.Collections.Generic.List<ItemData>(items);
       _persistedCapacity = capacity;
       Instance = null;
     }
   }

     //test si l'inventaire est plein
     public bool IsFull()
     {
         // currentSlotUse changes in the first-free-slot path of AddItem, in the RemoveItem
         // overloads and in RemplaceItem; explicit-slot writes and swaps leave it as is.
         return currentSlotUse >= capacity;
     }

    /// <summary>
    /// slot -1 means the first empty slot. If every slot is filled, nothing is stored and no event
    /// fires. An explicit slot overwrites whatever is there, and an out-of-range explicit slot is
    /// ignored.
    /// </summary>
    public void AddItem(ItemData item, int slot = -1)
    {

      if (slot != -1)
      {

        if(slot >= 0 && slot < items.Count)
        {
          items[slot] = item;
          OnSlotItemChanged?.Invoke(slot);
        }
      }
      else
      {
        for(int i = 0; i < items.Count; i++)
        {
          if (items[i] == null)
          {
             items[i] = item;
             currentSlotUse++;
            OnSlotItemChanged?.Invoke(i);
            break;
          }
        }
      }
    }

    

    /// <summary>
    /// Returns null and changes nothing for an out-of-range or empty slot. Otherwise it clears the
    /// slot, raises the event and lowers the used count.
    /// </summary>
    public ItemData RemoveItem(int numeroSlot)
    {
      if(numeroSlot < 0 || numeroSlot >= items.Count)
        {
            return null;
       }
       if (items[numeroSlot] == null)
       {
        return null;
       }

      ItemData itemRemoved = items[numeroSlot];
      items[numeroSlot] = null;
      OnSlotItemChanged?.Invoke(numeroSlot);
      currentSlotUse--;

       return itemRemoved;
        
    }

    /// <summary>
    /// Clears only the first slot holding this item, so a duplicate stays in later slots. Returns
    /// null if the item is absent.
    /// </summary>
    public ItemData RemoveItem(ItemData item)
    {
      if (HasItem(item))
      {
        for(int i = 0; i < items.Count; i++)
        {
         if (items[i] == item)
         {
           items[i] = null;
           OnSlotItemChanged?.Invoke(i);
           currentSlotUse--;
           return item;
         }  
        }
      }
      return null;
    }

    /// <summary>
    /// Swapping with an empty slot moves the item. The used count is untouched, because the number
    /// of filled slots does not change.
    /// </summary>
    public void SwapItem(int slotA, int slotB)
    {
      if(slotA < 0 || slotA >= items.Count || slotB < 0 || slotB >= items.Count)
      {
        return;
      }

      ItemData itemA = items[slotA];

      items[slotA] = items[slotB];
      items[slotB] = itemA;

      OnSlotItemChanged?.Invoke(slotA);
      OnSlotItemChanged?.Invoke(slotB);
    }

    public ItemData RemplaceItem(ItemData itemData , int numeroSlot)
    {
      if( numeroSlot <0 || numeroSlot >= items.Count)
      {
         return null;
      }
      ItemData itemToRemove = items[numeroSlot];
      items[numeroSlot] = itemData;
      // The count changes only by the difference. Putting an item into an empty slot adds 1,
      // putting null over an item subtracts 1, and replacing one item with another leaves it
      // unchanged.
      currentSlotUse += (itemData != null ? 1 : 0) - (itemToRemove != null ? 1 : 0);
      OnSlotItemChanged?.Invoke(numeroSlot);

      return itemToRemove;
    }
      
    public ItemData GetItem(int index)
    {
      if (index < 0 || index >= items.Count)
        {
            return null;
        }
        return items[index];
    }

    public int GetItemCount()
    {
        return currentSlotUse;
    }

    public int GetCapacity()
    {
        return capacity;
    }

    public string GetInventoryInfo()
    {
       if(currentSlotUse == 0)
        {
            return "Inventaire vide";
        }
        string info = $"Items: {currentSlotUse}/{capacity}\n";
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] != null)
            {
                info += $"- {items[i].itemName}\n";
            }
        }
        return info;
    }

    /// <summary>
    /// Returns the live list, so edits made through it bypass the used count and the change event.
    /// </summary>
    public List<ItemData> GetItems()
    {
        return items;
    }

  public bool HasItem(ItemData itemData)
  {
      return items.Contains(itemData);
  }
   /// <summary>
   /// The drop goes through RemoveItem, so the counter and the first event are handled there. The
   /// pickup appears 1.5 units in front of this object, parented under GenerateRandomWeapon's
   /// instance, and carries the removed ItemData so it can be picked up again.
   /// </summary>
   public void DropItem(int slot)
   {
    ItemData item = RemoveItem(slot);
    if (item == null) return;
    GameObject prefab = item.pickupPrefab;
    Vector3 dropPosition = transform.position + transform.forward * 1.5f;
    GameObject newPickup = Instantiate(prefab, dropPosition, Quaternion.identity , GenerateRandomWeapon.instance.transform);
        
    
    WeaponPickup pickupComponent =  newPickup.GetComponentInChildren<WeaponPickup>();
    pickupComponent.itemData = item;
    OnSlotItemChanged?.Invoke(slot);
   }

}
