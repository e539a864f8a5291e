// SkillType is the skill kind nested in SkillData (SkillData.Type), under the name PlayerSkills and SkillManager use.
global using SkillType = SkillData.Type;
