/// <summary>
/// Kind of an action, read from the action table as a number: an attack hits the other side,
/// a support acts on its own side.
/// </summary>
public enum AS_ActionType
{
	ATTACK = 0,
	SUPPORT = 1,
}
