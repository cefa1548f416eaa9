using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// A test on a battle character that decides whether a skill, item, terrain state or ability
/// acts on it. Slots are a 3x3 grid: column c holds slots (c-1)*3 to (c-1)*3+2, so the row of
/// a slot is slot%3+1 and the column slot/3+1 (both 1-based, as the position slot+1).
/// </summary>
public abstract class AS_SkillCondition
{
	public abstract bool IsValid(AS_BattleCharacterBaseClass battleChar);

	/// <summary>
	/// Builds a condition from the data: {"type":"row","value":2}; the types are row, col, pos,
	/// hpUnder, hpOver (a percent of MaxHP) and unitType. null (logged) for an unknown type.
	/// </summary>
	public static AS_SkillCondition ParseConditionJSONObject(JSONObject jsonObject)
	{
		double value = jsonObject.GetNumber("value");
		switch (jsonObject.GetString("type"))
		{
		case "row": return new AS_RowCondition((int)value);
		case "col": return new AS_ColCondition((int)value);
		case "pos": return new AS_PosCondition((int)value);
		case "hpUnder": return new AS_HPUnderCondition((float)value);
		case "hpOver": return new AS_HPOverCondition((float)value);
		case "unitType": return new AS_UnitTypeCondition((AS_UnitType)(int)value);
		}
		AS_Log.Error("Invalid skill condition: " + jsonObject.ToString());
		return null;
	}

	/// <summary>
	/// Adds the conditions of a data array to the list, skipping the invalid ones.
	/// </summary>
	public static void ParseConditionList(List<AS_SkillCondition> list, JSONValue value)
	{
		if (value == null || value.Type != JSONValueType.Array) return;
		foreach (JSONValue item in value.Array)
		{
			AS_SkillCondition condition = (item.Type == JSONValueType.Object) ? ParseConditionJSONObject(item.Obj) : null;
			if (condition != null) list.Add(condition);
		}
	}

	/// <summary>
	/// true when every condition holds (also when there is none).
	/// </summary>
	public static bool CheckAll(List<AS_SkillCondition> list, AS_BattleCharacterBaseClass battleChar)
	{
		foreach (AS_SkillCondition condition in list)
		{
			if (!condition.IsValid(battleChar)) return false;
		}
		return true;
	}

	/// <summary>
	/// true when one condition holds, or when there is none.
	/// </summary>
	public static bool CheckAny(List<AS_SkillCondition> list, AS_BattleCharacterBaseClass battleChar)
	{
		if (list.Count == 0) return true;
		foreach (AS_SkillCondition condition in list)
		{
			if (condition.IsValid(battleChar)) return true;
		}
		return false;
	}
}
