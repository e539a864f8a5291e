// Reserve ammo of one weapon family (WeaponInventory.ammoInfos).
[System.Serializable]
public struct AmmoInfo
{
    public int currentAmmo;
    public int maxAmmo;
}
