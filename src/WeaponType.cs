/// <summary>
/// Weapon family. Cast to int it indexes WeaponInventory.ammoInfos (GenerateRandomWeapon numbers the families in this order).
/// </summary>
public enum WeaponType
{
    Melee,
    Rifle,
    Pistol,
    ShotGun
}
