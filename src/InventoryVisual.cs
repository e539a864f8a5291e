/*
 * Connects the item inventory and the weapon inventory to two rows of UI buttons. Hovering a slot
 * shows the info panel and tints it. A first click marks a filled slot as pending (savedSlotIndex
 * or savedWeaponSlotIndex), and a second click resolves it. Two slots in the same row swap, and
 * slots in different rows move or exchange an item and a weapon. The DropItem input action drops
 * whatever is pending. Icons are redrawn from Inventory's change event and after each weapon
 * operation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class InventoryVisual : MonoBehaviour {
    /// <summary>
    /// Singleton reference, set by the first instance to wake.
    /// </summary>
    public static InventoryVisual Instance;

    public int selectedSlotIndex = -1;
    public int selectedWeaponSlotIndex = -1;

    [SerializeField] private UiInfoWeapon uiInfoWeapon;
    [SerializeField] private Inventory inventory;
    [SerializeField] private Button[] itemSlotButtons;
    [SerializeField] private WeaponInventory weaponInventory;
    [SerializeField] private GameObject player;
    InputAction dropItem;
    System.Action<InputAction.CallbackContext> dropItemHandler;

    [SerializeField] private Button[] weaponSlotButtons;

    /// <summary>
    /// -1 means no item slot is pending. Otherwise it holds the slot clicked first, drawn in
    /// pressedSlotColor until the next click.
    /// </summary>
    [SerializeField] public int savedSlotIndex = -1;
    [SerializeField] int savedWeaponSlotIndex = -1;

    [SerializeField] Color selectedSlotColor = new Color(1f, 1f, 0.5f);
    [SerializeField] Color normalSlotColor = new Color(1f, 1f, 1f);
    [SerializeField] Color pressedSlotColor = new Color(0.7f, 0.7f, 1f);

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        // Subscribing here lets every later Inventory change, including drops and swaps, redraw
        // that slot's icon.
        inventory.OnSlotItemChanged += UpdateSlotItem;
        // The loop stops at the shorter of the weapons array and the weapon button row, so neither
        // is indexed past its end.
        for (int i = 0; i < weaponInventory.weapons.Length && i < weaponSlotButtons.Length; i++)
        {
            RefreshWeaponSlotIcon(i);
        }

        for (int i = 0; i < itemSlotButtons.Length; i++)
        {
            UpdateSlotItem(i);
        }
        InitializeItemSlotButtons();
        InitializeWeaponSlotButtons();
        // The handler is kept in a field so OnDestroy can remove the same delegate it added here.
        dropItem = InputSystem.actions.FindAction("DropItem");
        dropItemHandler = ctx => DropSelectedItem();
        dropItem.performed += dropItemHandler;
    }

    private void InitializeItemSlotButtons()
    {
        if (itemSlotButtons == null || itemSlotButtons.Length == 0)
        {
            return;
        }

        for(int i = 0; i < itemSlotButtons.Length; i++)
        {
            // A copy per iteration is needed: the lambdas below would otherwise all capture the
            // shared loop variable and see its final value.
            int slotIndex = i;
            Button currentButton = itemSlotButtons[i];

            // An existing EventTrigger is reused, and the enter and exit entries are added to it.
            EventTrigger eventTrigger = currentButton.gameObject.GetComponent<EventTrigger>();

            if (eventTrigger == null)
            {
                eventTrigger = currentButton.gameObject.AddComponent<EventTrigger>();
            }
            EventTrigger.Entry entryPointerEnter = new EventTrigger.Entry();
            entryPointerEnter.eventID = EventTriggerType.PointerEnter;
            entryPointerEnter.callback.AddListener((eventData) => { OnSlotSelect(slotIndex); });
            eventTrigger.triggers.Add(entryPointerEnter);

            EventTrigger.Entry entryPointerExit = new EventTrigger.Entry();
            entryPointerExit.eventID = EventTriggerType.PointerExit;
            entryPointerExit.callback.AddListener((eventData) => { OnSlotDeselect(slotIndex); });
            eventTrigger.triggers.Add(entryPointerExit);

            currentButton.onClick.AddListener(() => { OnSlotClicked(slotIndex); });
       
        }
    }
    /// <summary>
    /// The info panel compares the hovered item with the currently equipped weapon's data. A
    /// pending slot keeps its pressed tint instead of the hover tint.
    /// </summary>
    private void OnSlotSelect(int slotIndex)
    {
        selectedSlotIndex = slotIndex;
       
      ItemData item = inventory.GetItem(slotIndex);
      
      if (item != null)
      {
        Vector3 buttonPos = Camera.main.WorldToScreenPoint(itemSlotButtons[slotIndex].transform.position);
        uiInfoWeapon.SetInfo(item, weaponInventory.GetItemDataCurrentWeapon(),
        buttonPos, true, true);
      }
      else
      {
        uiInfoWeapon.HideInfo();
      }

      if (savedSlotIndex != slotIndex)
      {
        UpdateSlotButtonVisuals(slotIndex, selectedSlotColor);
      }
    }

    private void OnSlotDeselect(int slotIndex)
    {
      uiInfoWeapon.HideInfo();

      if (savedSlotIndex != slotIndex)
      {
        UpdateSlotButtonVisuals(slotIndex, normalSlotColor);
      }
      selectedSlotIndex = -1;
    }

    /// <summary>
    /// Three cases: a weapon slot is pending (cross-row move), no item slot is pending (mark this
    /// one), or an item slot is pending (cancel or swap).
    /// </summary>
    private void OnSlotClicked(int slotIndex)
    {
        //si l'itemm selectionné est une arme 
        if(savedWeaponSlotIndex != -1)
        {
         // A pending weapon slot followed by a click on an item slot moves the weapon into that
         // item slot; an item already there goes into the weapon slot, as OnWeaponSlotClicked does.
         ItemData itemData = weaponInventory.GetWeaponItemData(savedWeaponSlotIndex);
         ItemData itemInSlot = inventory.GetItem(slotIndex);

         if(itemData != null)
         {
          ItemData weaponRemoved = itemInSlot != null
            ? weaponInventory.SwapWeaponInInventory(itemInSlot, savedWeaponSlotIndex)
            : weaponInventory.RemoveWeapon(savedWeaponSlotIndex);
          // A null result means the weapon side refused, so neither slot is changed.
          if(weaponRemoved != null)
          {
            RefreshWeaponSlotIcon(savedWeaponSlotIndex);
            
            inventory.RemplaceItem(itemData, slotIndex);
            

            UpdateSlotItem(slotIndex);
          }
         }



        
           // The pending weapon selection is cleared whether or not the move happened.
           UpdateWeaponSlotButtonVisuals(savedWeaponSlotIndex, normalSlotColor);
          savedWeaponSlotIndex = -1;

          return ;
        }


        ItemData item = inventory.GetItem(slotIndex);
      if (savedSlotIndex == -1)
      {
        // Empty slots cannot become pending, so a first click on them does nothing.
        if(item != null)
        {
          savedSlotIndex = slotIndex;
          UpdateSlotButtonVisuals(slotIndex, pressedSlotColor);
        }
      }
      else
      {
        if(savedSlotIndex == slotIndex)
        {
          // Clicking the pending slot again cancels it and goes back to the hover tint, because
          // the pointer is still over it.
          savedSlotIndex = -1;
          UpdateSlotButtonVisuals(slotIndex, selectedSlotColor);
        }
        else 
        {

        // The second slot may be empty, which turns the swap into a move.
        inventory.SwapItem(savedSlotIndex, slotIndex);

        UpdateSlotButtonVisuals(savedSlotIndex, normalSlotColor);
        UpdateSlotButtonVisuals(slotIndex, selectedSlotColor);
        savedSlotIndex = -1;
        }
      }
    }
    /// <summary>
    /// Out-of-range indices are ignored. Buttons without an Image are left untinted.
    /// </summary>
    void UpdateSlotButtonVisuals(int slotIndex, Color color)
    {
        if (slotIndex < 0 || slotIndex >= itemSlotButtons.Length)
        {
            return;
        }
        var buttonImage = itemSlotButtons[slotIndex].GetComponent<Image>();
        if (buttonImage != null)
        {
            buttonImage.color = color;
        }
    }

    /// <summary>
    /// Removes both subscriptions made in Awake, so a destroyed panel is no longer called by
    /// Inventory or the input system.
    /// </summary>
    private void OnDestroy()
    {
        inventory.OnSlotItemChanged -= UpdateSlotItem;
        dropItem.performed -= dropItemHandler;
    }
    /// <summary>
    /// Awake has already run for this component, so dropItem exists here. The weapon icons are
    /// refreshed because weapons can change while the panel is hidden.
    /// </summary>
    void OnEnable()
    {
        dropItem.Enable();

        for(int i = 0; i < weaponSlotButtons.Length; i++)
        {
            RefreshWeaponSlotIcon(i);
        }
    }
    private void OnDisable()
    {
        dropItem.Disable();
    }
    /// <summary>
    /// The icon is the child at "Image/ItemImage". An empty slot is hidden both by disabling the
    /// Image and by setting its alpha to 0, and a filled slot reverses both.
    /// </summary>
    void UpdateSlotItem(int slotIndex)
    {
      ItemData item = inventory.GetItem(slotIndex);

      Transform iconTransform = itemSlotButtons[slotIndex].gameObject.transform.Find("Image/ItemImage");

      if (iconTransform == null)
      {
        return;
      }
      Image itemImage = iconTransform.GetComponent<Image>();
      if (item != null)
      {
        
        itemImage.sprite = item.itemIcon;
        itemImage.enabled = true;
        Color color = itemImage.color;
        color.a = 1f;
        itemImage.color = color;
      }
      else
      {
        itemImage.sprite = null;
        itemImage.enabled = false;
        Color color = itemImage.color;
        color.a = 0f;
        itemImage.color = color;
      }
    }


    private void InitializeWeaponSlotButtons()
    {

      if (weaponSlotButtons == null || weaponSlotButtons.Length == 0)
      {
       return;
      }
      for (int i = 0; i < weaponSlotButtons.Length; i++)
      {
        int slotIndex = i;
        Button currentButton = weaponSlotButtons[i];

        EventTrigger eventTrigger = currentButton.gameObject.GetComponent<EventTrigger>();

        if (eventTrigger == null)
        {
          eventTrigger = currentButton.gameObject.AddComponent<EventTrigger>();
        }


        EventTrigger.Entry entryPointerEnter = new EventTrigger.Entry();
        entryPointerEnter.eventID = EventTriggerType.PointerEnter;
        entryPointerEnter.callback.AddListener((eventData) => { OnWeaponSlotSelect(slotIndex); });
        eventTrigger.triggers.Add(entryPointerEnter);

        EventTrigger.Entry entryPointerExit = new EventTrigger.Entry();
        entryPointerExit.eventID = EventTriggerType.PointerExit;
        entryPointerExit.callback.AddListener((eventData) => { OnWeaponSlotDeselect(slotIndex); });
        eventTrigger.triggers.Add(entryPointerExit);

        currentButton.onClick.AddListener(() => { OnWeaponSlotClicked(slotIndex); });
      



      }
    }

    /// <summary>
    /// No comparison data is passed, because the hovered item is itself an equipped weapon.
    /// </summary>
    private void OnWeaponSlotSelect(int slotIndex)
    {
        selectedWeaponSlotIndex = slotIndex;
      ItemData item = weaponInventory.GetWeaponItemData(slotIndex);
      
      if (item != null)
      {
        Vector3 buttonPos = Camera.main.WorldToScreenPoint(weaponSlotButtons[slotIndex].transform.position);
        uiInfoWeapon.SetInfo(item, null ,
        buttonPos, true, true);
      }
      else
      {
        uiInfoWeapon.HideInfo();
      }

      if (savedWeaponSlotIndex != slotIndex)
      {
        UpdateWeaponSlotButtonVisuals(slotIndex, selectedSlotColor);
      }
    }

    private void OnWeaponSlotDeselect(int slotIndex)
    {
      uiInfoWeapon.HideInfo();

      if (savedWeaponSlotIndex != slotIndex)
      {
        UpdateWeaponSlotButtonVisuals(slotIndex, normalSlotColor);
      }
      selectedWeaponSlotIndex = -1;
    }

  private void OnWeaponSlotClicked(int slotIndex)
{
    // If an item slot was selected first → weapon ↔ item swap
    if (savedSlotIndex != -1)
    {
        ItemData itemFromInventory = inventory.GetItem(savedSlotIndex);
        ItemData weaponData = weaponInventory.GetWeaponItemData(slotIndex);

        // A filled item slot takes priority: its item is equipped and the weapon returned from the
        // slot goes back into the item slot. If the weapon slot was empty, that return is null and
        // the item slot ends up empty.
        if (itemFromInventory != null)
        {
            // Item → weapon slot : équipe l'arme et met l'ancienne dans l'inventaire
            ItemData currentWeaponData = weaponInventory.SwapWeaponInInventory(itemFromInventory, slotIndex);
            inventory.RemplaceItem(currentWeaponData, savedSlotIndex);
        }
        else if (weaponData != null)
        {
            // Slot arme → slot inventaire
            ItemData removedWeaponData = weaponInventory.RemoveWeapon(slotIndex);
            inventory.RemplaceItem(removedWeaponData, savedSlotIndex);
        }

        // Redrawn in every case, even when both slots were empty and nothing moved. Only the item
        // slot's pending state is cleared.
        RefreshWeaponSlotIcon(slotIndex);
        UpdateSlotItem(savedSlotIndex);
        UpdateSlotButtonVisuals(savedSlotIndex, normalSlotColor);
        savedSlotIndex = -1;

        return;
    }

    // Guards the weapons array separately, since the button row and the array can differ in
    // length.
    Weapon weaponInSlot = (slotIndex >= 0 && slotIndex < weaponInventory.weapons.Length)
      ? weaponInventory.weapons[slotIndex]
      : null;

    if (savedWeaponSlotIndex == -1)
    {
        if(weaponInSlot != null)
        {
          savedWeaponSlotIndex = slotIndex;
          UpdateWeaponSlotButtonVisuals(slotIndex, pressedSlotColor);
        }
    }
    else
    {
        if (savedWeaponSlotIndex == slotIndex)
        {
          savedWeaponSlotIndex = -1;
          UpdateWeaponSlotButtonVisuals(slotIndex, selectedSlotColor);
        }
        else 
        {

          // Both icons are refreshed after the swap, because Swap2Weapon changes the weapon data
          // without notifying this panel.
          weaponInventory.Swap2Weapon(savedWeaponSlotIndex , slotIndex);

          
          RefreshWeaponSlotIcon(savedWeaponSlotIndex);
          RefreshWeaponSlotIcon(slotIndex);

          UpdateWeaponSlotButtonVisuals(savedWeaponSlotIndex, normalSlotColor);
          UpdateWeaponSlotButtonVisuals(slotIndex, selectedSlotColor);
          savedWeaponSlotIndex = -1;
        }
    }
}
void UpdateWeaponSlotButtonVisuals(int slotIndex, Color color)
    {
        if (slotIndex < 0 || slotIndex >= weaponSlotButtons.Length)
        {
            return;
        }
        var buttonImage = weaponSlotButtons[slotIndex].GetComponent<Image>();
        if (buttonImage != null)
        {
            buttonImage.color = color;
        }    
    }

  /// <summary>
  /// Same icon rule as UpdateSlotItem, but it reads the weapon slot's ItemData, checks bounds, and
  /// logs when the icon child is missing.
  /// </summary>
  private void RefreshWeaponSlotIcon(int slotIndex)
{
    if (slotIndex < 0 || slotIndex >= weaponSlotButtons.Length)
        return;

    ItemData itemData = weaponInventory.GetWeaponItemData(slotIndex);

    Transform iconTransform = weaponSlotButtons[slotIndex].gameObject.transform.Find("Image/ItemImage");

    if (iconTransform == null)
    {
        Debug.Log("Weapon Slot Button " + slotIndex + " is missing an 'ItemImage' child.");
        return;
    }

    Image itemImage = iconTransform.GetComponent<Image>();

    if (itemData != null)
    {
        itemImage.sprite = itemData.itemIcon;
        itemImage.enabled = true;

        Color color = itemImage.color;
        color.a = 1f;
        itemImage.color = color;
    }
    else
    {
        itemImage.sprite = null;
        itemImage.enabled = false;

        Color color = itemImage.color;
        color.a = 0f;
        itemImage.color = color;
    }
}

   /// <summary>
   /// A pending item slot wins over a pending weapon slot. Both selections are cleared after
   /// dropping.
   /// </summary>
   public void DropSelectedItem()
   {
        if(savedSlotIndex != -1)
        {
          inventory.DropItem(savedSlotIndex);
            
        
          UpdateSlotButtonVisuals(savedSlotIndex, normalSlotColor);
          savedSlotIndex = -1;
        }
        else if (savedWeaponSlotIndex != -1)
        {
        
          // The weapon pickup spawns from this object's transform, while item drops use the
          // Inventory's transform.
          // RemoveWeapon refuses the last weapon and returns null: nothing is dropped then.
          ItemData itemData = weaponInventory.RemoveWeapon(savedWeaponSlotIndex);
          if (itemData != null)
            InstantiateItem(itemData.pickupPrefab).GetComponentInChildren<WeaponPickup>().itemData = itemData;
            
          // Runs even when no weapon was removed, so the icon always matches the weapon inventory.
          RefreshWeaponSlotIcon(savedWeaponSlotIndex);

          UpdateWeaponSlotButtonVisuals(savedWeaponSlotIndex, normalSlotColor);
          savedWeaponSlotIndex = -1;
        }
   }

   /// <summary>
   /// Spawns 1.5 units in front of this object, with no rotation, under GenerateRandomWeapon's
   /// instance transform.
   /// </summary>
   GameObject InstantiateItem(GameObject go)
   {
        
    return Instantiate(go, transform.position + transform.forward * 1.5f, Quaternion.identity , GenerateRandomWeapon.instance.transform);
   }
}
