/*
 * Holds one gun's firing stats: damage, fire mode with its burst settings, reload time, fire rate
 * and magazine size. The constructor sets all of them except ammoShot.
 */
using UnityEngine;


[System.Serializable]
public class GunData 
{
  public float damage;
  public FireMode fireMode;
  public BurstSettings burstInfo;
  public float reloadTime;
  public float fireRate;
  public int ammoMagazineMax;
  public int ammoShot;

  public GunData( float damage,FireMode fireMode , BurstSettings burstInfo,float reloadTime , float fireRate , int ammoMagazineMax)
  {
    this.damage = damage;
    this.fireMode = fireMode;
    this.burstInfo = burstInfo;
    this.reloadTime = reloadTime;
    this.fireRate = fireRate;
    this.ammoMagazineMax = ammoMagazineMax;
  }
}
