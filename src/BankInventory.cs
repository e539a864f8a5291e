/*
 * Opens a bank screen that moves items between a bank Inventory and the player's Inventory when
 * slot buttons are clicked. Interact shows the canvas, pauses time, frees the cursor and disables
 * player control and visuals. It then subscribes to both inventories' OnSlotItemChanged events and
 * redraws every slot. The Pause input action closes the screen and removes those subscriptions.
 * Start wires each slot button once with hover and click listeners that carry its slot index and
 * side, and after the first draw, icons change only through the change events.
 */
using UnityEngine.InputSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BankInventory : MonoBehaviour, Iinteractable
{
    /// <summary>
    /// True between ToggleMenu(true) and ToggleMenu(false); CloseBank reads it so the reset and
    /// unsubscriptions run once per opening.
    /// </summary>
    [SerializeField] bool isOpen;
    [SerializeField] Inventory bankInventory; 
    [SerializeField] Inventory playerInventory;
    [SerializeField] UiInfoWeapon uiInfoWeapon;
    
    [Header("Player element to disable/enable")]
    [SerializeField] private PlayerController playerController;
    [SerializeField] private GameObject headerWeapon;
    [SerializeField] private GameObject arms;
    [SerializeField] private GameObject playerUi;
    /// <summary>
    /// Resolved in Start from the global "Pause" action, so Interact relies on Start having run
    /// first.
    /// </summary>
    InputAction exitAction;
    
    [Header("Canvas element")]
    [SerializeField] private Canvas bankCanvas;
    /// <summary>
    /// Indexed by slot number: entry i shows bankInventory slot i, so it needs at least
    /// GetCapacity() entries for the redraw loops in Interact.
    /// </summary>
    [SerializeField] private Button[] buttonBankInventory;
    [SerializeField] private Button[] buttonPlayerInventory;

    void Start()
    {
        exitAction = InputSystem.actions["Pause"];
        
        InitializeItemSlotButtons();

        if (uiInfoWeapon != null)
        {
            CanvasGroup canvasGroup = uiInfoWeapon.GetComponent<CanvasGroup>();

            if (canvasGroup == null)
            {
                canvasGroup = uiInfoWeapon.gameObject.AddComponent<CanvasGroup>();
            }

            // Keeps the info panel from catching pointer events, so a panel drawn over the slots
            // doesn't take hover or clicks away from the buttons beneath it.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        }
    }
    
    #region BANK_INVENTORY_INTERFACE
    public void Interact(Inventory inventory)
    {
        ToggleMenu(true);

        // Subscribed here and removed in CloseBank; the loops below draw the current contents
        // once, and after that only change events update icons.
        exitAction.performed += OnExitPerformed;
        bankInventory.OnSlotItemChanged += UpdateBankInventoryUI;
        playerInventory.OnSlotItemChanged += UpdatePlayerInventoryUI;
        
        for (int i = 0; i < bankInventory.GetCapacity(); i++)
        {
            UpdateBankInventoryUI(i);
        }
        
        for (int i = 0; i < playerInventory.GetCapacity(); i++)
        {
            UpdatePlayerInventoryUI(i);
        }
    }

    void OnExitPerformed(InputAction.CallbackContext context)
    {
        CloseBank();
    }

    void CloseBank()
    {
        // Returns when already closed, so the state reset and unsubscriptions happen only once.
        if (!isOpen) return;
                
        ToggleMenu(false);
        
        exitAction.performed -= OnExitPerformed;
        bankInventory.OnSlotItemChanged -= UpdateBankInventoryUI;
        playerInventory.OnSlotItemChanged -= UpdatePlayerInventoryUI;
    }

    /// <summary>
    /// True opens the bank: canvas shown, Time.timeScale 0, cursor shown and unlocked, and the
    /// player controller, the WatchManager on its object, weapon header, arms and player UI
    /// switched off; false reverses each and locks the cursor.
    /// </summary>
    public void ToggleMenu(bool isLocked)
    {
        isOpen = isLocked;
        bankCanvas.gameObject.SetActive(isLocked);
        Time.timeScale = (isLocked ? 0.0f : 1.0f);
        Cursor.visible = isLocked;
        Cursor.lockState = isLocked ? CursorLockMode.None : CursorLockMode.Locked;

        playerController.enabled = !isLocked;
        playerController.gameObject.GetComponent<WatchManager>().enabled = !isLocked;
        
        headerWeapon.SetActive(!isLocked);
        arms.SetActive(!isLocked);
        playerUi.SetActive(!isLocked);
    }
    #endregion
    
    #region ITEM_SLOT_CONTROLS
    /// <summary>
    /// Runs once from Start; each button is bound to its array index, so the arrays' order decides
    /// which inventory slot a button controls.
    /// </summary>
    void InitializeItemSlotButtons()
    {
        if (buttonBankInventory != null && buttonBankInventory.Length != 0)
        {
            for (int i = 0; i < buttonBankInventory.Length; i++)
            {
                SetupButton(buttonBankInventory[i], i, true);
            }
        }
        
        if (buttonPlayerInventory != null && buttonPlayerInventory.Length != 0)
        {
            for (int i = 0; i < buttonPlayerInventory.Length; i++)
            {
                SetupButton(buttonPlayerInventory[i], i,false);
            }
        }
    }

    void SetupButton(Button button, int slotIndex, bool bank)
    {
        EventTrigger trigger = button.gameObject.GetComponent<EventTrigger>();

        if (trigger == null)
        {
            trigger = button.gameObject.AddComponent<EventTrigger>();
        }
        
        // Événement de survol (hover OnEnter)
        EventTrigger.Entry hoverEnterEntry = new EventTrigger.Entry();
        hoverEnterEntry.eventID = EventTriggerType.PointerEnter;
        // The lambda captures this call's slotIndex and bank, so each button keeps its own slot.
        hoverEnterEntry.callback.AddListener((data) => OnHoverButton(slotIndex, bank));
        trigger.triggers.Add(hoverEnterEntry);
        
        EventTrigger.Entry hoverExitEntry = new EventTrigger.Entry();
        hoverExitEntry.eventID = EventTriggerType.PointerExit;
        // Leaving a button hides the info panel whether or not it was shown.
        hoverExitEntry.callback.AddListener((data) => uiInfoWeapon.HideInfo());
        trigger.triggers.Add(hoverExitEntry);
        
        // Événement de clic
        button.onClick.AddListener(() => OnSlotClicked(slotIndex, bank));
    }

    private void OnHoverButton(int slotIndex, bool bank)
    {
        ItemData item;
        Transform posInfo;
        bool lookAtRight = true;
        
        if (bank)
        {
            item = bankInventory.GetItem(slotIndex);
            // Expects a child named "PosInfo" on the button; its world position anchors the info
            // panel.
            posInfo = buttonBankInventory[slotIndex].gameObject.transform.Find("PosInfo").GetComponent<Transform>();
            // Bank slots whose index is a multiple of 4 pass true, e.g. slot 4 gives true and slot
            // 5 false; player slots always pass true.
            lookAtRight = slotIndex % 4 == 0;
        }
        else
        {
            item = playerInventory.GetItem(slotIndex);
            posInfo = buttonPlayerInventory[slotIndex].gameObject.transform.Find("PosInfo").GetComponent<Transform>(); 
        }
        
        // An empty slot shows no panel.
        if (item != null)
            uiInfoWeapon.SetInfo(item, null, posInfo.position, lookAtRight,true);
    }
    
    private void OnSlotClicked(int slotIndex, bool bank)
    {
        if (bank)
        {
            // The destination is checked before RemoveItem, so an item is never taken out with
            // nowhere to go.
            if (playerInventory.IsFull()) return;
        
            ItemData item = bankInventory.RemoveItem(slotIndex);
            if (item != null) playerInventory.AddItem(item, -1);

            uiInfoWeapon.HideInfo();
            // Clears UI selection so the clicked button doesn't stay selected.
            EventSystem.current.SetSelectedGameObject(null);
        }
        else
        {
            if (bankInventory.IsFull()) return;
        
            ItemData item = playerInventory.RemoveItem(slotIndex);
            if (item != null) bankInventory.AddItem(item, -1);

            uiInfoWeapon.HideInfo();
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// An item shows its itemIcon at full alpha; an empty slot clears the sprite, disables the
    /// Image and sets alpha to 0.
    /// </summary>
    private void UpdateBankInventoryUI(int slotIndex)
    {
        ItemData bankItem = bankInventory.GetItem(slotIndex);
        Transform imageTransform = buttonBankInventory[slotIndex].gameObject.transform.Find("Image/ItemImage");

        // Buttons without an "Image/ItemImage" child are skipped silently.
        if (imageTransform == null) return;
        
        Image buttonImage = imageTransform.GetComponent<Image>();
        
        if (bankItem != null)
        {
            buttonImage.sprite = bankItem.itemIcon;
            buttonImage.enabled = true;
            
            Color color = buttonImage.color;
            color.a = 1f;
            buttonImage.color = color;
        }
        else
        {
            buttonImage.sprite = null;
            buttonImage.enabled = false;
            
            Color color = buttonImage.color;
            color.a = 0f;
            buttonImage.color = color;
        }
    }

    /// <summary>
    /// Same redraw as UpdateBankInventoryUI, applied to playerInventory and buttonPlayerInventory.
    /// </summary>
    private void UpdatePlayerInventoryUI(int slotIndex)
    {
        ItemData playerItem = playerInventory.GetItem(slotIndex);
        Transform imageTransform = buttonPlayerInventory[slotIndex].gameObject.transform.Find("Image/ItemImage");

        if (imageTransform == null) return;
        
        Image buttonImage = imageTransform.GetComponent<Image>();
        
        if (playerItem != null)
        {
            buttonImage.sprite = playerItem.itemIcon;
            buttonImage.enabled = true;
            
            Color color = buttonImage.color;
            color.a = 1f;
            buttonImage.color = color;
        }
        else
        {
            buttonImage.sprite = null;
            buttonImage.enabled = false;
            
            Color color = buttonImage.color;
            color.a = 0f;
            buttonImage.color = color;
        }
    }
    #endregion
}
