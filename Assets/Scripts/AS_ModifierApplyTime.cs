/// <summary>
/// When a modifier acts: on every attribute finalize, once when applied, or at each turn.
/// </summary>
public enum AS_ModifierApplyTime
{
	ALWAYS = 0,
	ONCE = 1,
	TURN = 2,
}
