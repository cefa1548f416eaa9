using Boomlagoon.JSON;

/// <summary>
/// A terrain state that a quest section launches: a support define, like an item, that an
/// AS_TerrainStateInstance applies to the characters it holds for.
/// </summary>
public class AS_TerrainStateDefine : AS_ConditionSupportDefine
{
	/// <summary>
	/// Reads one key of a terrain state entry: id, skillType, targetType, applyType (numbers),
	/// maxTurn, displayValue, the modifier lists always/turn/section/once and the condition lists
	/// (see AS_Modifier and AS_SkillCondition). Other keys are ignored.
	/// </summary>
	public void ParseValue(string key, JSONValue value)
	{
		if (key == "id")
			ID = (int)value.Number;
		else
			ParseBattleValue(key, value);
	}
}
