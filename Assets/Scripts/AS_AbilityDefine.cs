using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// A character ability. An ATTACK or DEFENCE ability, when its rate and conditions hold, adds its
/// factors to the AS_AbilityFactor of its owner for one damage calculation; an ALWAYS ability
/// applies its modifiers to its owner while the attributes are finalized.
/// </summary>
public class AS_AbilityDefine
{
	public int ID = 0;
	public AS_AbilityApplyType applyType = AS_AbilityApplyType.ALWAYS;
	// Percent chance of triggering.
	public float rate = 100;

	// Conditions on the owner and on the character it fights.
	public List<AS_SkillCondition> selfCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition> otherCondition = new List<AS_SkillCondition>();

	public float attackDamageFactor = 1.0f;
	public float defenceDamageFactor = 1.0f;
	public float criticalRateUp = 0;
	public float criticalPowerAdd = 0;
	public float chargePowerAdd = 0;
	public bool destroyBarrier = false;
	public bool defenceWithHPPercentageDamageLimit = false;
	public int attackHitAddSP = 0;
	public int defenceHitAddSP = 0;

	public List<AS_Modifier> modifierList = new List<AS_Modifier>();

	public bool CheckRate()
	{
		int _rate = (int)(rate * 100);
		int check = UnityEngine.Random.Range(0, 10000);
		return (_rate >= check);
	}

	/// <summary>
	/// other may be null (no opponent): then only an ability without other-conditions holds.
	/// </summary>
	public bool ConditionValid(AS_BattleCharacterClass self, AS_BattleCharacterClass other)
	{
		if (!AS_SkillCondition.CheckAll(selfCondition, self)) return false;
		if (otherCondition.Count == 0) return true;
		return other != null && AS_SkillCondition.CheckAll(otherCondition, other);
	}

	/// <summary>
	/// Damage factors multiply, the rest adds up, so two abilities of 1.5 give 2.25.
	/// </summary>
	public void Apply(AS_BattleCharacterClass battleChar)
	{
		AS_AbilityFactor factor = battleChar.abilityFactor;
		factor.AttackDamageFactor *= attackDamageFactor;
		factor.DefenceDamageFactor *= defenceDamageFactor;
		factor.CriticalRateUp += criticalRateUp;
		factor.CriticalPowerAdd += criticalPowerAdd;
		factor.ChargePowerAdd += chargePowerAdd;
		factor.DestroyBarrier |= destroyBarrier;
		factor.isDefenceWithHPPercentageDamageLimit |= defenceWithHPPercentageDamageLimit;
		factor.attackHitAddSP += attackHitAddSP;
		factor.defenceHitAddSP += defenceHitAddSP;
	}

	public void Apply(AS_BattleCharacterClass battleChar, AS_ModifierProcessOrder processOrder)
	{
		foreach (AS_Modifier modifier in modifierList)
		{
			if (modifier.processOrder == processOrder)
			{
				modifier.Apply(battleChar, battleChar, 0);
			}
		}
	}

	/// <summary>
	/// Reads one key of an ability entry (the field names; applyType as a number, the condition
	/// lists as in AS_SkillCondition, "modifier" as in AS_Modifier). Other keys are ignored.
	/// </summary>
	public void ParseValue(string key, JSONValue value)
	{
		switch (key)
		{
		case "id": ID = (int)value.Number; break;
		case "applyType": applyType = (AS_AbilityApplyType)(int)value.Number; break;
		case "rate": rate = (float)value.Number; break;
		case "selfCondition": AS_SkillCondition.ParseConditionList(selfCondition, value); break;
		case "otherCondition": AS_SkillCondition.ParseConditionList(otherCondition, value); break;
		case "attackDamageFactor": attackDamageFactor = (float)value.Number; break;
		case "defenceDamageFactor": defenceDamageFactor = (float)value.Number; break;
		case "criticalRateUp": criticalRateUp = (float)value.Number; break;
		case "criticalPowerAdd": criticalPowerAdd = (float)value.Number; break;
		case "chargePowerAdd": chargePowerAdd = (float)value.Number; break;
		case "destroyBarrier": destroyBarrier = value.Number != 0; break;
		case "defenceWithHPPercentageDamageLimit": defenceWithHPPercentageDamageLimit = value.Number != 0; break;
		case "attackHitAddSP": attackHitAddSP = (int)value.Number; break;
		case "defenceHitAddSP": defenceHitAddSP = (int)value.Number; break;
		case "modifier": AS_Modifier.ParseModifierList(modifierList, value); break;
		}
	}
}
