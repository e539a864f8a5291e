using UnityEngine;

/// <summary>
/// Asset describing one purchasable skill: which stat or ability it affects, the amount added, its
/// point cost, icon and description text.
/// </summary>
[CreateAssetMenu(fileName = "NewSkill", menuName = "SkillData")]
public class SkillData : ScriptableObject
{
    public enum Type { MoveSpeed, Jump, SlideDuration, EagleVision, Wallrun, Gun, Melee, AimAssist, Berserk, Swim, Default, Data }

    public SkillType type;
    /// <summary>
    /// Amount passed with the unlock event, which numeric skills add to a stat.
    /// </summary>
    public float modifierValue;

    public int cost;
    public Sprite icon;
    [TextArea(3, 10)]
    public string description;
}
