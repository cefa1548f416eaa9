/// <summary>
/// Holds for a character in the given column (1-3) of the slot grid.
/// </summary>
public class AS_ColCondition : AS_SkillCondition
{
	public int col;

	public AS_ColCondition(int _col)
	{
		col = _col;
	}

	public override bool IsValid(AS_BattleCharacterBaseClass battleChar)
	{
		return battleChar.selfSlotID / 3 + 1 == col;
	}
}
