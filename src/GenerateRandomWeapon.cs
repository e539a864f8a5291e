/*
 * Builds a new weapon item by picking a random template from one of four arrays (melee, rifle,
 * pistol, shotgun) and rolling its stats within that template's ranges. The template is copied
 * into a fresh ItemData, with gun and melee data rebuilt through their constructors. The melee
 * rolls then run for every type and the gun rolls for every type but melee. A static instance
 * gives other code access, and pressing P rolls one weapon and discards it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class GenerateRandomWeapon : MonoBehaviour
{
    public static GenerateRandomWeapon instance;

    public ItemData[] meleeWeapon;
    public ItemData[] rifleWeapon;
    public ItemData[] pistolWeapon;
    public ItemData[] shotGunWeapon; 
    
     /// <summary>
     /// Keeps the first instance; a later one destroys its whole GameObject, so nothing else should
     /// live on that object.
     /// </summary>
     private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }
    
    private void Update()
    {
        if (Keyboard.current.pKey.wasPressedThisFrame)
        {
            GenerateRandom();
        }
    }
    /// <summary>
    /// weaponType 0 to 3 picks melee, rifle, pistol or shotgun; the default 4 picks one of those at
    /// random, since Random.Range with ints excludes its upper bound. Any other value finds no
    /// template and returns null.
    /// </summary>
    public ItemData GenerateRandom(int weaponType = 4)
    {
        if (weaponType == 4)
        {
            weaponType = Random.Range(0, 4);
        }
        
        ItemData selectedWeapon = GetRandomWeaponByType(weaponType);

        if (selectedWeapon == null)
        {
            return null;
        }
        //Create instance Temporaly for Change Value
        ItemData data = ScriptableObject.CreateInstance<ItemData>();
        
        //Set Data Item to generate Weapon
        data.itemName = selectedWeapon.itemName;
        data.itemIcon = selectedWeapon.itemIcon;
        data.itemType = selectedWeapon.itemType;
        data.weaponType = selectedWeapon.weaponType;
        data.model =  selectedWeapon.model;
        data.pickupPrefab = selectedWeapon.pickupPrefab;
        data.gunDataRange = selectedWeapon.gunDataRange;
        data.meleeDataRange =  selectedWeapon.meleeDataRange;
       if (selectedWeapon.gunData != null)
       {
          // Gives this item its own GunData and MeleeData objects for the rolls below to fill in,
          // while gunDataRange and meleeDataRange are only read.
          data.gunData = new GunData
           (
               selectedWeapon.gunData.damage,
               selectedWeapon.gunData.fireMode,
               selectedWeapon.gunData.burstInfo,
               selectedWeapon.gunData.reloadTime,
               selectedWeapon.gunData.fireRate,
               selectedWeapon.gunData.ammoMagazineMax
               );
       }

       if (selectedWeapon.meleeData != null)
       {
           data.meleeData = new MeleeData(
               selectedWeapon.meleeData.meleeDamage, 
               selectedWeapon.meleeData.durationBeforeDoDamage,
               selectedWeapon.meleeData.delayBetweenSwings
               );
       }
        
        // Every template needs meleeData and meleeDataRange, since this roll runs for all four
        // types; a non-melee template also needs gunData and gunDataRange.
        GenerateRandomStatMelee(ref data); // Because all inherit from Melee, always need to generate.

        // Create the gun stat.
        if (weaponType != 0)
        {
            GenerateRandomStatGun(ref data); // Set Other stat not shared with melee.
        }
        else // or create the melee stat.
        {
            GenerateRandomStatMelee(ref data); 
        }
        return data;
        
    }

    /// <summary>
    /// Each array needs at least one entry: on an empty one Random.Range(0, 0) returns 0 and the
    /// index is out of range.
    /// </summary>
    private ItemData GetRandomWeaponByType(int weaponType)
    {
        switch (weaponType)
        {
            case 0: return meleeWeapon[Random.Range(0,meleeWeapon.Length)];
            case 1: return rifleWeapon[Random.Range(0, rifleWeapon.Length)];
            case 2: return pistolWeapon[Random.Range(0, pistolWeapon.Length)];
            case 3: return shotGunWeapon[Random.Range(0, shotGunWeapon.Length)];
            default: return null;
        }
    }

    /// <summary>
    /// Rolls the fire mode first because the burst stats and the magazine size depend on it. Float
    /// rolls feed int stats through an (int) cast, which truncates, so a damage range of 10 to 20
    /// yields 10 to 19 unless the roll lands exactly on 20.
    /// </summary>
    private void GenerateRandomStatGun(ref ItemData data)
    {
        //Generate Stat for FireMode
        data.gunData.fireMode =  data.gunDataRange.rangeFireMode[Random.Range(0, data.gunDataRange.rangeFireMode.Length)];
        
        //Generate random stat for damage.
        RandomRangeStat rangeDamage = data.gunDataRange.rangeDamage;
        data.gunData.damage = (int)Random.Range(rangeDamage.min, rangeDamage.max);
        
        
        if (data.gunData.fireMode ==  FireMode.Burst) // Check if has Burst Info to determine fireMode
        {
            //Generate random stat for Burst Mode
            RandomRangeStat rangeShotsPerBurst = data.gunDataRange.rangeBurstInfo.rangeShotsPerBurst;
            data.gunData.burstInfo.shotsPerBurst =  (int)Random.Range(rangeShotsPerBurst.min, rangeShotsPerBurst.max);
            
            RandomRangeStat rangeTimeBetweenShots = data.gunDataRange.rangeBurstInfo.rangeTimeBetweenShots;
            data.gunData.burstInfo.timeBetweenShots = Random.Range(rangeTimeBetweenShots.min, rangeTimeBetweenShots.max);
        }
        
        //Generate random stat for FireRate
        RandomRangeStat rangeFireRate =  data.gunDataRange.rangeFireRate;
        data.gunData.fireRate = Random.Range(rangeFireRate.min, rangeFireRate.max);
        
        // Generate Ammo for shot;
        
        RandomRangeStat rangeAmmoShot = data.gunDataRange.rangeAmmoShot;
        data.gunData.ammoShot =  (int)Random.Range(rangeAmmoShot.min, rangeAmmoShot.max);
        
        
        // Determine the shots per shot with FireMode
        float shotVolley = 1;
        switch (data.gunData.fireMode)
        {
            case FireMode.Single: shotVolley = 1; break;
            case FireMode.Burst: shotVolley = data.gunData.burstInfo.shotsPerBurst; break;
            // Auto counts a volley as 5 shots; a fire mode not listed keeps 1.
            case FireMode.Auto: shotVolley = 5; break;
        }
        
        //Generate random stat of of magazine size that is a multiple of the shotVolley
        RandomRangeStat rangeAmmoMagazineMax = data.gunDataRange.rangeAmmoMagazineMax;
        int randomAmmo =  (int)Random.Range(rangeAmmoMagazineMax.min, rangeAmmoMagazineMax.max);
        // Rounds the magazine to the nearest multiple of the volley: with a 3-shot burst a roll of
        // 31 gives 10.33, rounded to 10, so 30; with Auto a roll of 27 gives 5.4, then 5, so 25.
        randomAmmo = Mathf.RoundToInt(randomAmmo / shotVolley) * (int)shotVolley;
        data.gunData.ammoMagazineMax = randomAmmo;
    }

    /// <summary>
    /// Fills the three melee stats the same way, truncating the damage roll to an int and keeping
    /// both timings as floats.
    /// </summary>
    private void GenerateRandomStatMelee(ref ItemData data)
    {
        //Generate random stat for meleeDamage
        RandomRangeStat rangemeleeDamage = data.meleeDataRange.rangeMeleeDamage;
        data.meleeData.meleeDamage = (int)Random.Range(rangemeleeDamage.min, rangemeleeDamage.max);
        
        //Generate random stat for Delay Before Damage
        RandomRangeStat rangedurationBeforeDoDamage = data.meleeDataRange.rangeDurationBeforeDoDamage;
        data.meleeData.durationBeforeDoDamage = Random.Range(rangedurationBeforeDoDamage.min, rangedurationBeforeDoDamage.max);
        
        //Generate random stat for delayBetweenSwings
        RandomRangeStat rangedelayBetweenSwings =  data.meleeDataRange.rangeDelayBetweenSwings;
        data.meleeData.delayBetweenSwings =  Random.Range(rangedelayBetweenSwings.min, rangedelayBetweenSwings.max);
    }
}
