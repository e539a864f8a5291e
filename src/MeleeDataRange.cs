/// <summary>
/// RandomRangeStat bounds for each of the three MeleeData stats.
/// </summary>
[System.Serializable]
public class MeleeDataRange 
{
   //stats random
   public RandomRangeStat rangeMeleeDamage;
   public RandomRangeStat rangeDurationBeforeDoDamage;
   public RandomRangeStat rangeDelayBetweenSwings;

}
