/// <summary>
/// Serializable melee stats: damage, wait before a swing deals damage, and delay between swings,
/// all set by the constructor.
/// </summary>
[System.Serializable]
public class MeleeData
{
  public int meleeDamage;
  public float durationBeforeDoDamage;
  public float delayBetweenSwings;

  public MeleeData(int meleeDamage ,float durationBeforeDoDamage , float delayBetweenSwings )
  {
   this.meleeDamage = meleeDamage;
   this.durationBeforeDoDamage = durationBeforeDoDamage;
   this.delayBetweenSwings = delayBetweenSwings;
  }
}
