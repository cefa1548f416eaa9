/// <summary>
/// Holds for a character in the given row (1-3) of the slot grid.
/// </summary>
public class AS_RowCondition : AS_SkillCondition
{
	public int row;

	public AS_RowCondition(int _row)
	{
		row = _row;
	}

	public override bool IsValid(AS_BattleCharacterBaseClass battleChar)
	{
		return battleChar.selfSlotID % 3 + 1 == row;
	}
}
