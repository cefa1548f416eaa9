using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// One item: what the item screens show, and the support define that an AS_ItemInstance applies
/// in battle (turns, modifier lists, target and start conditions).
/// </summary>
public class AS_ItemDefine : AS_SupportDefine
{
	public string name = "";
	public int icon = 0;
	public int maxCarry = 0;

	public List<AS_SkillCondition> targetCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition> targetOrCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition> firstCheckCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition> firstCheckOrCondition = new List<AS_SkillCondition>();

	private static AS_ItemDefine dummy = new AS_ItemDefine ();

	/// <summary>
	/// An empty item (ID 0) for battle slots that hold no item.
	/// </summary>
	public static AS_ItemDefine GetDummy ()
	{
		return dummy;
	}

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
	/// Reads one battle key of an item entry: skillType, targetType, applyType (numbers), maxTurn,
	/// displayValue, the modifier lists always/turn/section/once and the condition lists
	/// (see AS_Modifier and AS_SkillCondition). false for any other key.
	/// </summary>
	public bool ParseBattleValue(string key, JSONValue value)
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
		default: return false;
		}
		return true;
	}
}
