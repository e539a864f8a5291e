/*
 * Melee weapon that starts the inherited MeleeAttack coroutine on an attack press, ignoring
 * presses while an attack is already running.
 */
using UnityEngine;

public class MeleeWeapon : Weapon
{
    protected override void Update()
    {

        if (attackAction.WasPressedThisFrame() && !isAttacking)
        {
            Attack();
        }

        base.Update();
    }

    public override void Attack()
    {
        StartCoroutine(MeleeAttack());
    }

    public override void SetData(ItemData data) 
    {
        base.SetData(data);
    }
}
