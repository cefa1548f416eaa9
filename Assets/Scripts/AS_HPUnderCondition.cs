/// <summary>
/// Holds while HP is at or under the given percent of MaxHP: 30 holds at 300 of 1000.
/// </summary>
public class AS_HPUnderCondition : AS_SkillCondition
{
	public float percent;

	public AS_HPUnderCondition(float _percent)
	{
		percent = _percent;
	}

	public override bool IsValid(AS_BattleCharacterBaseClass battleChar)
	{
		return battleChar.HP * 100.0f <= percent * battleChar.MaxHP;
	}
}
