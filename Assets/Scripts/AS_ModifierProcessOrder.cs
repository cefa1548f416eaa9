/// <summary>
/// Phase in which an always-applied modifier runs while a character's attributes are finalized:
/// pre, then normal, then post.
/// </summary>
public enum AS_ModifierProcessOrder
{
	PRE_PROCESS = 0,
	NORMAL = 1,
	POST_PROCESS = 2,
}
