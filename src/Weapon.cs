/*
 * Base behaviour for held weapons: it reads the Attack and MeleeAttack input actions, runs a timed
 * melee swing through the inventory's melee collider, and publishes magazine counts through a
 * static event. Subclasses override Attack and the virtual hooks, and a melee swing needs
 * WeaponInventory.Instance to exist with its melee collider assigned.
 */
using System;
using System.Collections;
using Ennemis;
using UnityEngine;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;

public abstract class Weapon : MonoBehaviour
{
    public ItemData itemData;
    [Header("AmmoMagazine")]
    public int ammoMagazineCurrent = 30;
    
    protected bool isAttacking = false;
    public Animator animator;
    protected InputAction attackAction;
    protected InputAction meleeAttackAction;

    public virtual void Attack()
    {
    }

    /// <summary>
    /// The event is static, so one subscriber hears every weapon instance; the second argument is
    /// always the configured magazine size from itemData.gunData.
    /// </summary>
    public static event Action <int, int> OnMagazineAmmoChanged; // (current, max)
    public int AmmoMagazineCurrent
    {
        get => ammoMagazineCurrent;
        // Raises the event only on a real change: setting 30 when it is already 30 stays silent,
        // while setting 29 fires (29, max).
        protected set
        {
            if (ammoMagazineCurrent != value)
            {
                ammoMagazineCurrent = value;
                OnMagazineAmmoChanged?.Invoke(ammoMagazineCurrent, itemData.gunData.ammoMagazineMax);
            }
        }
    }

    /// <summary>
    /// Start and the setter both read itemData.gunData, so itemData must be set in the inspector or
    /// through SetData before they run.
    /// </summary>
    protected virtual void Start()
    {
        attackAction = InputSystem.actions["Attack"];
        meleeAttackAction = InputSystem.actions["MeleeAttack"];
        OnMagazineAmmoChanged?.Invoke(ammoMagazineCurrent, itemData.gunData.ammoMagazineMax);
    }

    protected virtual void Update()
    {
        // isAttacking stays true from the trigger until the swing's cooldown ends, so presses
        // during that window are ignored.
        if (meleeAttackAction != null && meleeAttackAction.triggered && !isAttacking)
        {
            StartCoroutine(MeleeAttack());
        }
    }
    
    protected virtual IEnumerator MeleeAttack()
    {
        if (animator != null)
        {
            animator.SetTrigger("attack");
        }
        isAttacking = true;
        WeaponInventory.Instance.meleeCollider.gameObject.SetActive(true);
        yield return new WaitForSeconds(itemData.meleeData.durationBeforeDoDamage);

        // If no enemy is recorded by the end of the wind-up, this queries every layer, triggers
        // included, inside the collider's world bounds and takes the first Enemy-tagged hit that
        // carries an EnemyBase.
        if (WeaponInventory.Instance.currentEnemyInMeleeCollider == null)
        {
            Collider col = WeaponInventory.Instance.meleeCollider;
            Collider[] hits = Physics.OverlapBox(
                col.bounds.center,
                col.bounds.extents,
                col.transform.rotation,
                ~0,
                QueryTriggerInteraction.Collide
            );

            foreach (var hit in hits)
            {
                if (hit.CompareTag("Enemy"))
                {
                    EnemyBase enemy = hit.GetComponent<EnemyBase>();
                    if (enemy != null)
                    {
                        WeaponInventory.Instance.currentEnemyInMeleeCollider = enemy;
                        break;
                    }
                }
            }
        }
        if (WeaponInventory.Instance.currentEnemyInMeleeCollider != null)
        {
            // GetIncreasedDamage is a multiplier (1 + bonus), as Gun uses it: base 20 with a 0.5 melee
            // bonus deals 20 x 1.5 = 30.
            float damage = itemData.meleeData.meleeDamage * WeaponInventory.Instance.GetIncreasedDamage(IncreaseType.MeleeDamage);
            EnemyBase enemy = WeaponInventory.Instance.currentEnemyInMeleeCollider;
            Debug.Log($"Applying melee damage: {damage} to enemy: {enemy.name}");
            enemy.TakeDamage(damage);
            if (BloodFXManager.Instance != null)
            {
                // Blood spawns 1.2 units above the enemy's origin and sprays along the direction
                // from the player root to the enemy.
                Vector3 hitPos = enemy.transform.position + Vector3.up * 1.2f;
                Vector3 hitDir = (enemy.transform.position - transform.root.position).normalized;
                BloodFXManager.Instance.SpawnBlood(hitPos, hitDir, enemy.transform.root);
            }
            WeaponInventory.Instance.currentEnemyInMeleeCollider = null;
        }
        // The swing is over: an enemy walking in later is not kept for the next one.
        WeaponInventory.Instance.meleeCollider.gameObject.SetActive(false);
        // The cooldown runs after the collider is off, and isAttacking is cleared only once it has
        // elapsed.
        yield return new WaitForSeconds(itemData.meleeData.delayBetweenSwings);
        isAttacking = false;
    }
    
    private void OnEnable()
    {
        // Disabling stopped any swing coroutine before it cleared isAttacking.
        isAttacking = false;
        if (attackAction != null)
        {
            attackAction.Enable();
        }
    }

    public virtual int GetCurrentAmmoMagazine()
    {
        return ammoMagazineCurrent;
    }

    public virtual void UpdateAmmoCount(bool dontShow = false)
    {
        OnMagazineAmmoChanged?.Invoke(ammoMagazineCurrent, itemData.gunData.ammoMagazineMax);   
    }
    public virtual void SetData(ItemData data)
    {
        itemData = data;
    }

}
