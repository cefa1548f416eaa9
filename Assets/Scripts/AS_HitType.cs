/// <summary>
/// Kind of a hit of an action, read from the action table as a number.
/// </summary>
public enum AS_HitType
{
	DIRECT_HIT = 0,
	SHOT_HIT = 1,
	SELF_EFFECT = 2,
	TEAM_EFFECT = 3,
}
