/// <summary>
/// How long a skill, item or terrain state stays on its target, read from the data as a number:
/// for good (FOREVER), for maxTurn turns (TURN), or applied once and dropped (ONCE; the item
/// code calls it APPLY_TYPE_INSTANT).
/// </summary>
public enum AS_SkillApplyType
{
	FOREVER = 0,
	TURN = 1,
	ONCE = 2,
	APPLY_TYPE_INSTANT = ONCE,
}
