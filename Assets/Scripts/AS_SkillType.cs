/// <summary>
/// Kind of a skill, item or terrain state, read from the data as a number.
/// </summary>
public enum AS_SkillType
{
	ATTACK = 0,
}
