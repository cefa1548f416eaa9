/// <summary>
/// Index of the leader skills of the party: its own leader, then the assist's.
/// </summary>
public enum AS_LeaderSkillType
{
	LEADER = 0,
	ASSIST = 1,
}
