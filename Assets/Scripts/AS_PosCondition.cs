/// <summary>
/// Holds for a character in the given position (1-9, the slot plus 1).
/// </summary>
public class AS_PosCondition : AS_SkillCondition
{
	public int pos;

	public AS_PosCondition(int _pos)
	{
		pos = _pos;
	}

	public override bool IsValid(AS_BattleCharacterBaseClass battleChar)
	{
		return battleChar.selfSlotID + 1 == pos;
	}
}
