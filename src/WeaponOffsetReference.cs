/*
 * Links a weapon object to its shared hand-offset asset.
 */
using UnityEngine;

public class WeaponOffsetReference : MonoBehaviour
{
    public WeaponHandOffset offset;
}
