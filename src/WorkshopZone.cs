/*
 * Interactable workshop station. Interaction opens its UI, disables the player's weapons and
 * movement, frees the cursor, and pulls each missing recipe requirement from the player's
 * inventory into a slot array. The UI reads those slots through HaveComponent and CanCraftRecipe;
 * crafting through the recipe empties them and hides this object's parent. Exiting restores the
 * weapon, movement and a locked, hidden cursor, and Start hides the parent at once if the game
 * manager already records the suit.
 */
using UnityEngine;

public class WorkshopZone : MonoBehaviour, Iinteractable
{
    [SerializeField] private GameObject workshopUI;
    
    [SerializeField] private PlayerController player;
    
    [SerializeField] private WorkshopRecipe recipe;
    
    [SerializeField] private ItemData[] component;

    private Inventory playerInventory;

    private void Start()
    {
        if (player != null)
        {
            // Checks the player object first, then its children; the inventory passed to Interact
            // is ignored in favour of this cached one.
            playerInventory = player.GetComponent<Inventory>();
            if (playerInventory == null)
            {
                playerInventory = player.GetComponentInChildren<Inventory>();
            }
        }
        
        if (GameManager.Instance.hasSuit)
        {
            Transform parentItem = transform.parent;
            if(parentItem != null)
            {
                parentItem.gameObject.SetActive(false);

            }
        }
        
    }

    public void Interact(Inventory inventory)
    {
        
        EnterWorkshop();
    }

    void EnterWorkshop()
    {
        if (workshopUI != null)
            workshopUI.SetActive(true);
        
        if (player != null)
        {
            WeaponInventory.Instance.DisableAllWeapon();
            player.playerCantMove = true; 
        }
        
        Cursor.lockState = CursorLockMode.Confined;
        Cursor.visible = true;
        
        CollectItemInPlayerInventory();
        
        workshopUI.GetComponent<WorkshopUI>().DisplayRequiredItems();
    }

    void ExitWorkshop()
    {
        if (workshopUI != null)
            workshopUI.SetActive(false);
        
        if (player != null)
        {
            WeaponInventory.Instance.EnableCurrentWeapon(true);
            player.playerCantMove = false;
        }
        
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    
    public bool CanCraftRecipe()
    {
        
        return recipe.CanCraft(this);
    }

    public void CraftRecipe()
    {
        if (playerInventory == null)
        {
            return;
        }
        
        // A full inventory first drops slot 0 to make room for the crafted item.
        if (Inventory.Instance.IsFull())
        {
            Inventory.Instance.DropItem(0);
        }
        

        
        if (recipe.Craft(this))
        {
            for (int i = 0; i < component.Length; i++)
            {
                component[i] = null;
            }
        }
        
        // The parent is hidden whether or not Craft returned true.
        Transform parent = transform.parent;
        if(parent != null)
        {
            parent.gameObject.SetActive(false);

        }
        
    }
    
    public void ExitWorkshopUI()
    {
        ExitWorkshop();
    }

    private void CollectItemInPlayerInventory()
    {
        if (playerInventory == null)
        {
            return;
        }
        
        // Fixed at three, so component and recipe.requirements need at least three entries. Filled
        // slots are kept; empty ones take RemoveItem's result for the matching requirement.
        for (int i = 0; i < 3; i++)
        {
            if (component[i] != null) continue;
            
                ItemData requiredItem = recipe.requirements[i].requiredItem;
                component[i] = playerInventory.RemoveItem(requiredItem);
        }
    }

    public bool HaveComponent(int index)
    {
        // A slot counts as held whenever it is non-null, whatever item it holds.
        return component[index] != null;
    }
}
