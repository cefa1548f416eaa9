/// <summary>
/// Kind of an action, read from the action table as a number: 0 is an attack on the other side;
/// any other value acts on the own side.
/// </summary>
public enum AS_ActionType
{
	ATTACK = 0,
}
