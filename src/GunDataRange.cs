/// <summary>
/// Serializable group of RandomRangeStat ranges, one per gun stat, plus a fire mode array and burst
/// settings.
/// </summary>
[System.Serializable]
public class GunDataRange 
{
   //stats random
   public RandomRangeStat rangeDamage;

   public FireMode[] rangeFireMode;
   public BurstSettings rangeBurstInfo;
   
   public RandomRangeStat rangeReloadTime;
   public RandomRangeStat rangeFireRate;
   public RandomRangeStat rangeAmmoMagazineMax;
   public RandomRangeStat rangeAmmoShot;
}
