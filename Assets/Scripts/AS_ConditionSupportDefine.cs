using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// What items and terrain states share: a support define with target and start conditions, read
/// from the same battle keys.
/// </summary>
public abstract class AS_ConditionSupportDefine : AS_SupportDefine
{
	public List<AS_SkillCondition> targetCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition> targetOrCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition> firstCheckCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition> firstCheckOrCondition = new List<AS_SkillCondition>();

	public bool CheckTargetCondition(AS_BattleCharacterBaseClass targetChar)
	{
		return AS_SkillCondition.CheckAll(targetCondition, targetChar);
	}

	public bool CheckTargetOrCondition(AS_BattleCharacterBaseClass targetChar)
	{
		return AS_SkillCondition.CheckAny(targetOrCondition, targetChar);
	}

	public bool CheckFirstCheckCondition(AS_BattleCharacterBaseClass targetChar)
	{
		return AS_SkillCondition.CheckAll(firstCheckCondition, targetChar);
	}

	public bool CheckFirstCheckOrCondition(AS_BattleCharacterBaseClass targetChar)
	{
		return AS_SkillCondition.CheckAny(firstCheckOrCondition, targetChar);
	}

	/// <summary>
	/// Reads one battle key: skillType, targetType, applyType (numbers), maxTurn, displayValue,
	/// the modifier lists always/turn/section/once and the condition lists (see AS_Modifier and
	/// AS_SkillCondition). Other keys are ignored.
	/// </summary>
	public void ParseBattleValue(string key, JSONValue value)
	{
		switch (key)
		{
		case "skillType": skillType = (AS_SkillType)(int)value.Number; break;
		case "targetType": targetType = (AS_SkillTargetType)(int)value.Number; break;
		case "applyType": applyType = (AS_SkillApplyType)(int)value.Number; break;
		case "maxTurn": maxTurn = (int)value.Number; break;
		case "displayValue": displayValue = (float)value.Number; break;
		case "always": AS_Modifier.ParseModifierList(alwaysModifierList, value); break;
		case "turn": AS_Modifier.ParseModifierList(turnModifierList, value); break;
		case "section": AS_Modifier.ParseModifierList(sectionModifierList, value); break;
		case "once": AS_Modifier.ParseModifierList(onceModifierList, value); break;
		case "targetCondition": AS_SkillCondition.ParseConditionList(targetCondition, value); break;
		case "targetOrCondition": AS_SkillCondition.ParseConditionList(targetOrCondition, value); break;
		case "firstCheckCondition": AS_SkillCondition.ParseConditionList(firstCheckCondition, value); break;
		case "firstCheckOrCondition": AS_SkillCondition.ParseConditionList(firstCheckOrCondition, value); break;
		}
	}
}
