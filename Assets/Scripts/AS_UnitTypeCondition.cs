/// <summary>
/// Holds for a character of the given unit type.
/// </summary>
public class AS_UnitTypeCondition : AS_SkillCondition
{
	public AS_UnitType unitType;

	public AS_UnitTypeCondition(AS_UnitType _unitType)
	{
		unitType = _unitType;
	}

	public override bool IsValid(AS_BattleCharacterBaseClass battleChar)
	{
		return battleChar.type1 == unitType;
	}
}
