/// <summary>
/// How the character moves for an action, read from the action table as a number.
/// </summary>
public enum AS_ActionPos
{
	NORMAL_MOVE = 0,
	NOT_MOVE = 1,
	FLASH_MOVE = 2,
}
