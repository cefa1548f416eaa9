/// <summary>
/// Holds while HP is at or over the given percent of MaxHP: 80 holds at 800 of 1000.
/// </summary>
public class AS_HPOverCondition : AS_SkillCondition
{
	public float percent;

	public AS_HPOverCondition(float _percent)
	{
		percent = _percent;
	}

	public override bool IsValid(AS_BattleCharacterBaseClass battleChar)
	{
		return battleChar.HP * 100.0f >= percent * battleChar.MaxHP;
	}
}
