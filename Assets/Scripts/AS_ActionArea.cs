/// <summary>
/// Area an action reaches, read from the action table as a number; it indexes AS_AreaTarget.slot.
/// ROW_1 to ROW_3 are 18 to 20, since the battle takes their row as the value less 18.
/// </summary>
public enum AS_ActionArea
{
	SINGLE = 0,
	ROW = 1,
	CROSS = 2,
	ALL = 3,
	ALL_EXCLUDE_SELF = 4,
	ENEMY = 5,
	ROW_1 = 18,
	ROW_2 = 19,
	ROW_3 = 20,
}
