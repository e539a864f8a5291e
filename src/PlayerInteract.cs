/*
 * Each frame, casts a ray forward from this object to find an Iinteractable within interactRange
 * on the chosen layers. It updates the interact prompt and the weapon info panel to match what the
 * ray hits. When the Interact action is pressed, it hands the player's Inventory to the object's
 * Interact method. Objects whose state shows they are already used are not returned.
 */
using UnityEngine;
using UnityEngine.InputSystem;



public class PlayerInteract : MonoBehaviour
{
  [SerializeField] public float interactRange = 3f;
  InputAction interactAction;
   [SerializeField] private Inventory Inventory;
   public LayerMask interactableLayerMask;
  

  private void Start()
  {
    // The action is looked up once by name. Update depends on Start having run first.
    interactAction = InputSystem.actions["Interact"];
  }
  void Update()
        {
           // The lookup runs every frame, press or not, because it also drives the prompt and the
           // info panel.
           Iinteractable interactableObject = GetObjectToInteract();
            if (interactAction.WasPressedThisFrame() && interactableObject != null)
            {
                Debug.Log($"Interacting with object: {interactableObject}");
                interactableObject.Interact(Inventory);
                

            }
        }
  public Iinteractable GetObjectToInteract()
  {
     Vector3 rayOrigin = transform.position;
     Vector3 rayDirection = transform.forward;

     UiInfoWeapon uiInfoWeapon = GameManager.Instance.playerUI.GetComponentInChildren<UiInfoWeapon>();
     // Trigger colliders are included, so interactables with trigger colliders are still hit.
     if (Physics.Raycast(rayOrigin, rayDirection, out RaycastHit hit, interactRange, interactableLayerMask, QueryTriggerInteraction.Collide))
            {
               
                // Only the collider's own GameObject is searched, not its parents or children.
                Iinteractable interactableObject = hit.collider.GetComponent<Iinteractable>();
                

                if (interactableObject != null)
                {
                  // The pickup's stats are shown next to the equipped weapon's, at the pickup's
                  // screen position. This happens before the used-state checks below.
                  if(hit.collider.TryGetComponent<WeaponPickup>(out WeaponPickup weaponPickup))
                  {
                    Vector3 buttonPos = Camera.main.WorldToScreenPoint(hit.collider.transform.position);
                   
                    uiInfoWeapon.SetInfo(weaponPickup.itemData, WeaponInventory.Instance.GetItemDataCurrentWeapon(), buttonPos , true , false);
                    
                  }

                  // Each of these checks returns null for an object that is already in its done
                  // state: an open door, a cinematic that cannot replay, an activated code pad, a
                  // rotation puzzle in progress.
                  OpenDoor door = hit.collider.GetComponent<OpenDoor>();
                  if (door && door.isOpen) return null;

                  StartCinetique cinetique = hit.collider.GetComponent<StartCinetique>();
                  if (cinetique && cinetique.switchLightColor && cinetique.cantReplay) return null;

                  DigitalCode digitalCode = hit.collider.GetComponent<DigitalCode>();
                  if (digitalCode && digitalCode.isActivate) return null;

                  EnterInRotate rotate = hit.collider.GetComponent<EnterInRotate>();
                  if(rotate && rotate.isInEnigme) return null;       

                  LootBox lootBox = hit.collider.GetComponent<LootBox>();
                  // An opened loot box also hides the interact prompt before being rejected.
                  if (lootBox && lootBox.isOpened) 
                  {                    
                    GameManager.Instance.playerUI.GetComponent<PlayerUI>().setInteractText(false);                    
                    return null;
                  }
                  GameManager.Instance.playerUI.GetComponent<PlayerUI>().setInteractText(true);
                  return interactableObject;
                }
                
            }else if(uiInfoWeapon.isShowingInfo){
              uiInfoWeapon.HideInfo();
            }
             // Reached when nothing is hit or the hit object has no Iinteractable.
             GameManager.Instance.playerUI.GetComponent<PlayerUI>().setInteractText(false);
                return null;
  }
  /// <summary>
  /// Shows the interaction ray in the Scene view at its real length.
  /// </summary>
  private void OnDrawGizmos()
    {
        Debug.DrawRay(transform.position, transform.forward * interactRange, Color.purple);
    }
}
