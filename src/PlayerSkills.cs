using UnityEngine;

/// <summary>
/// Applies unlocked skills to the player's components. It listens to SkillManager.OnSkillUnlocked
/// while enabled, caches the relevant components from the scene in Start, then replays every skill
/// already stored in GameManager by raising that same event. Numeric skills add their value to a
/// stat, while ability skills enable a component.
/// </summary>
public class PlayerSkills : MonoBehaviour
{
    private PlayerController playerController;
    private EagleVisionActivator eagleVision;
    private WallRun wallrun;
    private WeaponInventory weaponInv;
    private TargetingSystem targetSystem;
    private BerserkerManager berserk;
    private SwimmingController swim;

    /// <summary>
    /// The subscription happens in OnEnable, before Start, so the replay in Start reaches
    /// ApplySkills.
    /// </summary>
    private void OnEnable()
    {
        SkillManager.OnSkillUnlocked += ApplySkills;
    }

    private void OnDisable()
    {
        SkillManager.OnSkillUnlocked -= ApplySkills;
    }

    void Start()
    {
        playerController = FindFirstObjectByType<PlayerController>();
        eagleVision = FindFirstObjectByType<EagleVisionActivator>();
        wallrun = FindFirstObjectByType<WallRun>();
        weaponInv = FindFirstObjectByType<WeaponInventory>();
        berserk = FindFirstObjectByType<BerserkerManager>();
        swim = FindFirstObjectByType<SwimmingController>();

        targetSystem = FindFirstObjectByType<TargetingSystem>();

        // The replay goes through the static event, so every other subscriber also receives each
        // saved skill again, not just this component.
        foreach (SkillData skill in GameManager.Instance.unlockedSkillNames)
        {
            SkillManager.OnSkillUnlocked?.Invoke(skill.type, skill.modifierValue);
        }
    }

    /// <summary>
    /// Each call adds to the stat rather than setting it, so applying the same skill twice stacks,
    /// e.g. moveSpeed 5 with two 1.5 bonuses becomes 8. Components not found in the scene are
    /// skipped without a message.
    /// </summary>
    public void ApplySkills(SkillType type, float value)
    {
        Debug.Log($"<color=cyan>[PlayerSkills]</color> Application du skill : <b>{type}</b> avec une valeur de : <b>{value}</b>");

        switch (type)
        {
            case SkillType.MoveSpeed:
                playerController.moveSpeed += value;
                Debug.Log($"[Skill] Vitesse de mouvement augmentée. Nouvelle valeur : {playerController.moveSpeed}");
                break;

            case SkillType.Jump:
                playerController.jumpForce += value;
                Debug.Log($"[Skill] Force de saut augmentée. Nouvelle valeur : {playerController.jumpForce}");
                break;

            case SkillType.SlideDuration:
                playerController.slideSetting.slideDuration += value;
                Debug.Log($"[Skill] Durée de glissade augmentée : {playerController.slideSetting.slideDuration}");
                break;

            // Ability skills only enable their component, and the value is ignored.
            case SkillType.EagleVision:
                if (eagleVision != null)
                {
                    eagleVision.enabled = true;
                    Debug.Log("[Skill] Eagle Vision activée !");
                }
                break;

            case SkillType.Wallrun:
                if (wallrun != null)
                {
                    wallrun.enabled = true;
                    Debug.Log("[Skill] Wallrun activé !");
                }
                break;

            // Damage bonuses are handed to WeaponInventory by category rather than applied to a
            // single weapon.
            case SkillType.Gun:
                if (weaponInv != null)
                {
                    weaponInv.AddIncreasedDamage(IncreaseType.GunDamage, value);
                    Debug.Log($"[Skill] Dégâts des armes à feu augmentés de {value}");
                }
                break;

            case SkillType.Melee:
                if (weaponInv != null)
                {
                    weaponInv.AddIncreasedDamage(IncreaseType.MeleeDamage, value);
                    Debug.Log($"[Skill] Dégâts de mêlée augmentés de {value}");
                }
                break;

            case SkillType.AimAssist:
                if (targetSystem != null)
                {
                    targetSystem.enabled = true;
                    Debug.Log("[Skill] Aim Assist activé !");
                }
                break;

            case SkillType.Berserk:
                if (berserk != null)
                {
                    berserk.enabled = true;
                    Debug.Log("[Skill] berserk activé !");
                }
                break;

            case SkillType.Swim:
                if (swim != null)
                {
                    // For Swim the value extends the maximum breath rather than enabling anything.
                    swim.maxBreath += value;
                    Debug.Log($"[Skill] swim augmenté !");
                }
                break;

            // Default is a deliberate no-op, while any value not listed falls through to the
            // warning.
            case SkillType.Default:
                break;
                    
            default:
                Debug.LogWarning($"[PlayerSkills] Le type de skill {type} n'est pas géré dans le switch.");
                break;
        }
    }
}
