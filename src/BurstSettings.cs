/// <summary>
/// Burst fire of a gun: the shots of one burst and the time between them, with the ranges GenerateRandomWeapon draws them from.
/// A struct, so that copying GunData copies it.
/// </summary>
[System.Serializable]
public struct BurstSettings
{
    public int shotsPerBurst;
    public float timeBetweenShots;
    public RandomRangeStat rangeShotsPerBurst;
    public RandomRangeStat rangeTimeBetweenShots;
}
