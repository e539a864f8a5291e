/*
 * Single-instance inventory of weapon slots that keeps slot objects, Weapon scripts, reserve ammo
 * and damage bonuses in sync. go_Weapons and weapons share slot indices, while ammoInfos is
 * indexed by the integer value of a WeaponType. When the instance is destroyed it copies its
 * items, ammo and selected slot into static fields, and the next instance's Awake rebuilds its
 * weapons from them. Switching comes through the SwitchWeapon input action, and the UI stays
 * current through the static OnTotalAmmoChanged and OnWeaponChanged events.
 */
using UnityEngine;
using Ennemis;
using System;
using UnityEngine.InputSystem;
public class WeaponInventory : MonoBehaviour
{
    /// <summary>
    /// Entry i here and go_Weapons[i] describe the same slot; the methods that add, remove or swap
    /// weapons update both arrays.
    /// </summary>
    public Weapon[] weapons = new Weapon[3];
    private InputAction switchWeaponAction;
    // Kept so OnDestroy can unsubscribe it from the project-wide action, which outlives the scene.
    private Action<InputAction.CallbackContext> switchWeaponHandler;
    [SerializeField] private GameObject[] go_Weapons = new GameObject[3];
    
    [Header("Weapon Ammo")]
    [SerializeField] public AmmoInfo[] ammoInfos = new AmmoInfo[3];
    
    // EVENT
    public static event Action<int, int> OnTotalAmmoChanged; // (current, max)


    [SerializeField] public Collider meleeCollider;
    /// <summary>
    /// Public so other code can record the enemy. A melee swing reads it, falls back to an overlap
    /// query when it is null, and clears it after striking.
    /// </summary>
    [SerializeField] public EnemyBase currentEnemyInMeleeCollider;
    [SerializeField] private WeaponMovement weaponMovement;
    [SerializeField] private FPSHandsIK handIk;
    [SerializeField] private int currentWeaponIndex = 0;

    /// <summary>
    /// Parent transform under which newly built weapon objects are spawned.
    /// </summary>
    [SerializeField] private GameObject laOuYaLesArmesDeStocker;

    /// <summary>
    /// Bonus fractions that GetIncreasedDamage adds to a base multiplier of 1; they start at zero
    /// and change only through AddIncreasedDamage.
    /// </summary>
    private float increasedDamage = 0;
    private float increaseGunDamage = 0;
    private float increaseMeleeDamage = 0;

    public static WeaponInventory Instance;
    /// <summary>
    /// Static snapshot written by OnDestroy and read by the next Awake, so it outlives this object;
    /// the flag tells Awake whether a snapshot exists.
    /// </summary>
    private static ItemData[] _persistedWeaponItems;
    private static AmmoInfo[] _persistedAmmoInfos;
    private static int _persistedCurrentWeaponIndex = 0;
    private static bool _hasPersistedWeaponData = false;
    private SwimmingController swim;

    // Event ajouté pour synchroniser l'UI des munitions
    public static event Action <int> OnWeaponChanged;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second inventory removes itself before subscribing to input, so its OnDestroy
            // finds no action to unsubscribe and, since it is not Instance, saves nothing.
            Destroy(gameObject);
            return;
        }
        
        if (_hasPersistedWeaponData)
        {
            currentWeaponIndex = _persistedCurrentWeaponIndex;
            if (ammoInfos != null && _persistedAmmoInfos != null)
            {
                for (int i = 0; i < ammoInfos.Length && i < _persistedAmmoInfos.Length; i++)
                {
                    ammoInfos[i] = _persistedAmmoInfos[i];
                }
            }
            
            // Each slot with a saved item gets a fresh copy of that item's model under the storage
            // transform, replacing the scene's object, and a saved empty slot clears the scene's
            // object. Slots beyond the shorter array keep their scene setup.
            for (int i = 0; i < weapons.Length && i < _persistedWeaponItems.Length; i++)
            {
                if (_persistedWeaponItems[i] != null)
                {
                    if (go_Weapons[i] != null)
                    {
                        Destroy(go_Weapons[i]);
                    }
                    
                    Vector3 spawnPosition = laOuYaLesArmesDeStocker.transform.position;
                    Quaternion spawnRotation = laOuYaLesArmesDeStocker.transform.rotation;
                    GameObject newWeaponGO = Instantiate(_persistedWeaponItems[i].model, 
                        spawnPosition, 
                        spawnRotation, 
                        laOuYaLesArmesDeStocker.transform);
                    
                    // The model can carry pickup parts, so its Collider and WeaponPickup are
                    // removed and the held copy acts only as a weapon.
                    Collider col = newWeaponGO.GetComponent<Collider>();
                    if (col != null) Destroy(col);
                    
                    WeaponPickup pickup = newWeaponGO.GetComponent<WeaponPickup>();
                    if (pickup != null) Destroy(pickup);
                    
                    go_Weapons[i] = newWeaponGO;
                    
                    Weapon weapon = newWeaponGO.GetComponent<Weapon>();
                    // The Weapon script is enabled and given the saved item, overriding whatever
                    // itemData the model carried.
                    weapon.enabled = true;
                    weapon.SetData(_persistedWeaponItems[i]);
                    weapons[i] = weapon;
                }
                else if (go_Weapons[i] != null)
                {
                    Destroy(go_Weapons[i]);
                    go_Weapons[i] = null;
                    weapons[i] = null;
                }
            }
        }
        swim = GetComponentInParent<SwimmingController>();
        switchWeaponAction = InputSystem.actions["SwitchWeapon"];
        // Any positive axis means next and any negative axis means previous, with positive checked
        // first, so a reading of (1, -1) selects next. Input is ignored while swimming.
        switchWeaponHandler = ctx =>
        {
            if (!swim.IsSwimming)
            {
                if (ctx.ReadValue<Vector2>().y > 0 || ctx.ReadValue<Vector2>().x > 0)
                {
                    ChangeWeapon(true);
                }
                else if (ctx.ReadValue<Vector2>().y < 0 || ctx.ReadValue<Vector2>().x < 0)
                {
                    ChangeWeapon(false);
                }
            }
        };
        switchWeaponAction.performed += switchWeaponHandler;

        // Only the selected slot's object is shown. Each pass also hands the selected weapon to
        // the hand IK, so weapons[currentWeaponIndex] must be filled whenever any slot object
        // exists.
        int weaponsCount = Mathf.Min(weapons.Length, go_Weapons.Length);
        for (int i = 0; i < weaponsCount; i++)
        {
            if (go_Weapons[i] != null)
            {
                go_Weapons[i].SetActive(currentWeaponIndex == i);
                handIk.SetWeaponInHand(weapons[currentWeaponIndex].transform);
            }
        }
    }

    private void Start()
    {
        // When a player controller is set, its WeaponMovement replaces the serialized reference.
        if (GameManager.Instance.playerController)
        {
            weaponMovement = GameManager.Instance.playerController.GetComponentInChildren<WeaponMovement>();
        }
    }

    private void ChangeWeapon(bool next)
    {
        // Bloquer le changement d’arme pendant le reload
        if (weapons[currentWeaponIndex] != null)
        {
            Gun currentGun = weapons[currentWeaponIndex].GetComponent<Gun>();
            if (currentGun != null && currentGun.IsReloading())
            {
                return;
            }
        }

        // Both searches step cyclically through the slots, skipping empty ones, at most
        // weapons.Length + 1 times. With slots [A, empty, C] at index 0, next tries 1 and then
        // stops at 2, while previous lands directly on (0 - 1 + 3) % 3 = 2. With only one weapon
        // the search wraps back to its own slot.
        int prevIndex = currentWeaponIndex;

        // Trouver prochaine arme
        if (next)
        {
            int safety = 0;
            do
            {
                if (safety > weapons.Length) break; // sécurité infinie
                safety++;
                currentWeaponIndex = (currentWeaponIndex + 1) % weapons.Length;
            }
            while (weapons[currentWeaponIndex] == null);
        }
        else
        {
            int safety = 0;
            do
            {
                if (safety > weapons.Length) break; // sécurité infinie
                safety++;
                currentWeaponIndex = (currentWeaponIndex - 1 + weapons.Length) % weapons.Length;
            }
            while (weapons[currentWeaponIndex] == null);
        }

        // Si aucune nouvelle arme trouvée (index identique), ne rien changer
        if (prevIndex == currentWeaponIndex) return;

        // Désactiver l’arme précédente
        if (weapons[prevIndex] != null)
        {
            weapons[prevIndex].gameObject.SetActive(false);

            Gun prevGun = weapons[prevIndex].GetComponent<Gun>();
            if (prevGun != null)
            {
                // Cancelling the reload keeps the hidden gun from being left mid-reload.
                prevGun.CancelReload();
            }
        }

        // Activer la nouvelle arme
        if (weapons[currentWeaponIndex] != null)
        {
            weapons[currentWeaponIndex].gameObject.SetActive(true);
            handIk.SetWeaponInHand(weapons[currentWeaponIndex].transform);
            
            // The weapon type doubles as the index into ammoInfos, so every WeaponType a gun uses
            // needs an entry there.
            int index = (int)weapons[currentWeaponIndex].itemData.weaponType;

            if (weapons[currentWeaponIndex] is Gun currentGun)
            {
                currentGun.UpdateAmmoCount();
                
                // Active le aiming
                weaponMovement.canAim = true;
                
                // Active l'UI Ammo
                PlayerUI.instance.drawAmmo = true;
                PlayerUI.instance.ShowUIElements();
                OnTotalAmmoChanged?.Invoke(ammoInfos[index].currentAmmo, ammoInfos[index].maxAmmo);
            }

            if (weapons[currentWeaponIndex] is MeleeWeapon)
            {
                // Désactive le aiming
                weaponMovement.canAim = false;
                
                // Désactive l'UI Ammo
                PlayerUI.instance.drawAmmo = false;
                PlayerUI.instance.ShowUIElements();
                // (-1, -1) is the value sent for a weapon that has no reserve ammo.
                OnTotalAmmoChanged?.Invoke(-1, -1);
            }
        }
    }

    public void DisableAllWeapon()
    {
        for (int i = 0; i < weapons.Length; i++)
        {
            if (weapons[i] != null)
            {
                weapons[i].gameObject.SetActive(false);
                if (weapons[i] is Gun gun) gun.CancelReload();
            }
        }
    }

    /// <summary>
    /// Shows the selected weapon and republishes its reserve ammo; passing false for ik leaves the
    /// hands where they are.
    /// </summary>
    public void EnableCurrentWeapon(bool ik = true)
    {
        if (weapons[currentWeaponIndex] != null)
        {
            weapons[currentWeaponIndex].gameObject.SetActive(true);
            if (ik)
            {
                handIk.SetWeaponInHand(weapons[currentWeaponIndex].transform);
            }

            int index = (int)weapons[currentWeaponIndex].itemData.weaponType;
            OnTotalAmmoChanged?.Invoke(ammoInfos[index].currentAmmo, ammoInfos[index].maxAmmo);
        }
    }

    // Call to use ammo : GetAmmo(weaponType, amount)
    public int GetAmmo(WeaponType weaponType, int ammoNeeded)
    {
        // Takes up to ammoNeeded from the reserve and returns what was actually given. With 10 in
        // reserve, asking for 30 returns 10 and leaves 0, while asking for 5 returns 5 and leaves
        // 5. The event fires in both cases.
        int index = (int)weaponType;
        
        if (ammoNeeded <= ammoInfos[index].currentAmmo)
        {
            ammoInfos[index].currentAmmo -= ammoNeeded;
            OnTotalAmmoChanged?.Invoke(ammoInfos[index].currentAmmo, ammoInfos[index].maxAmmo);
            Debug.Log("a assez de balles");
            return ammoNeeded;
        }

        int ammoNotUsed = ammoInfos[index].currentAmmo;
        ammoInfos[index].currentAmmo = 0;
        OnTotalAmmoChanged?.Invoke(ammoInfos[index].currentAmmo, ammoInfos[index].maxAmmo);
        Debug.Log("pas assez de balles");
        return ammoNotUsed;
    }

    public int GetCurrentAmmo(WeaponType weaponType)
    {
        int index = (int)weaponType;
        return ammoInfos[index].currentAmmo;
    }

    // Retourne le type d'arme et la quantité actuelle dans le chargeur (magazine)
    public Tuple<WeaponType, int> GetWeaponType()
    {
        // Assumes the selected slot holds a weapon.
        return new Tuple<WeaponType, int>(weapons[currentWeaponIndex].itemData.weaponType, weapons[currentWeaponIndex].GetCurrentAmmoMagazine());
    }  

    // Retourne la valeur de l'augmentation de dégât
    public float GetIncreasedDamage(IncreaseType _increaseType)
    {
        // The AllDamage bonus stacks onto both specific kinds: a gun bonus of 0.2 with an all
        // bonus of 0.1 gives 1 + 0.2 + 0.1 = 1.3.
        switch (_increaseType)
        {
            case IncreaseType.GunDamage:
                return 1f + increaseGunDamage + increasedDamage;
            case IncreaseType.MeleeDamage:
                return 1f + increaseMeleeDamage + increasedDamage;
            case IncreaseType.AllDamage:
                return 1f + increasedDamage;
            default:
                return 1;
        }
    }

    // Augmente la valeur de l'augmentation de dégât
    public void AddIncreasedDamage(IncreaseType _increaseType, float _value)
    {
        // Types not listed here change nothing.
        switch (_increaseType)
        {
            case IncreaseType.GunDamage:
                increaseGunDamage += _value;
                break;
            case IncreaseType.MeleeDamage:
                increaseMeleeDamage += _value;
                break;
            case IncreaseType.AllDamage:
                increasedDamage += _value;
                break;
        }
    }

    /// <summary>
    /// Returns null for an out-of-range or empty slot.
    /// </summary>
    public ItemData GetWeaponItemData(int slot)
    {
        if (slot < 0 || slot >= weapons.Length)
        {
            return null;
        }
        
        Weapon weapon = weapons[slot];
        if (weapon != null)
        {
            return weapon.itemData;
        }
        
        return null;
    }

    /// <summary>
    /// Puts a new copy of newWeapon's model in the slot and returns the item it replaced, or null
    /// if the slot was empty or out of range. The copy takes the old object's place and orientation
    /// and is visible only when the slot is selected.
    /// </summary>
    public ItemData SwapWeaponInInventory(ItemData newWeapon, int slot)
    {
        if (slot < 0 || slot >= weapons.Length || slot >= go_Weapons.Length)
            return null;

        GameObject currentGo = go_Weapons[slot];
        ItemData previous = null;

        if (weapons[slot] != null)
            previous = weapons[slot].itemData;

        Vector3 spawnPosition = laOuYaLesArmesDeStocker.transform.position;
        Quaternion spawnRotation = laOuYaLesArmesDeStocker.transform.rotation;
        if (currentGo != null)
        {
            spawnPosition = currentGo.transform.position;
            spawnRotation = currentGo.transform.rotation;
        }
        
        GameObject newWeaponGO = Instantiate(newWeapon.model, spawnPosition, spawnRotation, laOuYaLesArmesDeStocker.transform);

        Destroy(newWeaponGO.GetComponent<Collider>());
        Destroy(newWeaponGO.GetComponent<WeaponPickup>());

        go_Weapons[slot] = newWeaponGO;
        newWeaponGO.SetActive(slot == currentWeaponIndex);

        Weapon newWeaponScript = newWeaponGO.GetComponent<Weapon>();
        newWeaponScript.enabled = true;
        newWeaponScript.SetData(newWeapon);

        weapons[slot] = newWeaponScript;

        // Notifie les listeners qu'un slot a changé
        OnWeaponChanged?.Invoke(slot);

        if (slot == currentWeaponIndex)
        {
            handIk.SetWeaponInHand(weapons[slot].transform);

            int index = (int)weapons[slot].itemData.weaponType;
            OnTotalAmmoChanged?.Invoke(ammoInfos[index].currentAmmo, ammoInfos[index].maxAmmo);
        }

        // The old object is destroyed last, after its position has been copied and the slot points
        // at the new object.
        if (currentGo != null)
            Destroy(currentGo);

        return previous;
    }
    
    /// <summary>
    /// Exchanges two slots' objects and scripts without changing the selected index. If either slot
    /// is selected, the selected weapon becomes the other one, and its reserve ammo and both slot
    /// changes are announced.
    /// </summary>
    public void Swap2Weapon(int slot1, int slot2)
    {
        if (slot1 < 0 || slot1 >= weapons.Length || slot2 < 0 || slot2 >= weapons.Length)
            return;

        // === SWAP GAMEOBJECT ===
        var tempGO = go_Weapons[slot1];
        go_Weapons[slot1] = go_Weapons[slot2];
        go_Weapons[slot2] = tempGO;

        // === SWAP WEAPON SCRIPT ===
        var temp = weapons[slot1];
        weapons[slot1] = weapons[slot2];
        weapons[slot2] = temp;

        if (currentWeaponIndex == slot1 || currentWeaponIndex == slot2)
        {
            int index = currentWeaponIndex;
            // The weapon now at the selected index must exist for this lookup.
            int ammoIndex = (int)weapons[index].itemData.weaponType;
            OnTotalAmmoChanged?.Invoke(GetCurrentAmmo(weapons[index].itemData.weaponType), ammoInfos[ammoIndex].maxAmmo);
            OnWeaponChanged?.Invoke(slot1);
            OnWeaponChanged?.Invoke(slot2);
        }
    }
    
    public ItemData RemoveWeapon(int slot)
    {
        // Protection de base
        if (slot < 0 || slot >= weapons.Length || slot >= go_Weapons.Length)
            return null;

        // Compter le nombre d’armes équipées
        int equippedCount = 0;
        // Dropping is refused while at most one slot is filled; the refusal returns null, the same
        // result as removing from an empty slot.
        for (int i = 0; i < weapons.Length; i++)
        {
            if (weapons[i] != null)
                equippedCount++;
        }

        // ❌ Impossible de drop si une seule arme est équipée
        if (equippedCount <= 1)
            return null;

        GameObject slotObject = go_Weapons[slot];
        ItemData removedData = null;

        if (weapons[slot] != null)
            removedData = weapons[slot].itemData;

        // Supprimer l’objet 3D
        if (slotObject != null)
            Destroy(slotObject);

        // Vider le slot
        go_Weapons[slot] = null;
        weapons[slot] = null;

        // Choisir une autre arme valide si l’arme courante vient d’être retirée
        for (int i = 0; i < weapons.Length && weapons[currentWeaponIndex] == null; i++)
        {
            // If the removed slot was selected, the first filled slot from index 0 becomes
            // selected: removing slot 0 from [A, B, C] selects slot 1.
            if (weapons[i] != null)
            {
                currentWeaponIndex = i;
                break;
            }
        }

        // Réactiver l’arme courante (avec FPSHandsIK)
        EnableCurrentWeapon(true);

        return removedData;
    }

    /// <summary>
    /// Adds as much as fits under maxAmmo and returns the leftover: with max 90, current 80 and
    /// amount 25, it adds 10 and returns 15. The event fires only when the selected weapon uses
    /// this ammo type.
    /// </summary>
    public int AddAmmo(WeaponType ammoType, int amount)
    {
        int index = (int)ammoType;

        int canAdd = Mathf.Min(amount, ammoInfos[index].maxAmmo - ammoInfos[index].currentAmmo);
        ammoInfos[index].currentAmmo += canAdd;

        if (weapons[currentWeaponIndex] != null && weapons[currentWeaponIndex].itemData.weaponType == ammoType)
        {
            OnTotalAmmoChanged?.Invoke(ammoInfos[index].currentAmmo, ammoInfos[index].maxAmmo);
        }

        return amount - canAdd;
    }
    
    public ItemData GetItemDataCurrentWeapon()
    {
        if (weapons[currentWeaponIndex] != null)
        {
            return weapons[currentWeaponIndex].itemData;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Only items are saved, not objects; the next Awake rebuilds the objects from these items.
    /// </summary>
    private void OnDestroy()
    {
        if (switchWeaponAction != null) switchWeaponAction.performed -= switchWeaponHandler;
        if (Instance == this)
        {
            _hasPersistedWeaponData = true;
            _persistedCurrentWeaponIndex = currentWeaponIndex;
            _persistedAmmoInfos = new AmmoInfo[ammoInfos.Length];
            for (int i = 0; i < ammoInfos.Length; i++)
            {
                _persistedAmmoInfos[i] = ammoInfos[i];
            }
            _persistedWeaponItems = new ItemData[weapons.Length];
            for (int i = 0; i < weapons.Length; i++)
            {
                if (weapons[i] != null)
                {
                    _persistedWeaponItems[i] = weapons[i].itemData;
                }
                else
                {
                    _persistedWeaponItems[i] = null;
                }
            }
            
            // Clearing Instance lets the next inventory's Awake become the new instance and find
            // the snapshot.
            Instance = null;
        }
    }

    /// <summary>
    /// Returns the first empty slot, or -1 when all slots are filled.
    /// </summary>
    public int GetEmptySlot()
    {
        for (int i = 0; i < weapons.Length; i++)
        {
            if (weapons[i] == null)
            {
                Debug.Log("Emplty SLot => " + i);
                return i;
            }
        }
        return -1;
    }

}
