/*
 * ScriptableObject asset holding one item's name, icon, types, fixed gun and melee stats with
 * their range counterparts, and two prefabs. pickupPrefab is the one instantiated when the item is
 * dropped.
 */
using Unity.VisualScripting;
using UnityEngine;

 [System.Serializable]
      [CreateAssetMenu(fileName = "ItemData", menuName = "ItemData")]

public class ItemData : ScriptableObject
{
      public string itemName;
      public Sprite itemIcon;
      public ItemType itemType;
      public WeaponType weaponType;
      public GunData gunData;
      public MeleeData meleeData;
      public GunDataRange gunDataRange;

      public MeleeDataRange meleeDataRange;
      public GameObject pickupPrefab;
      public GameObject model;
}
