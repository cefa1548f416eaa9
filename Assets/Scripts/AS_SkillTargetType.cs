/// <summary>
/// Whom a skill or item acts on, read from the data as a number. Items name the whole party
/// TARGET_ALL (TEAM) and the living members TARGET_ALIVE (ALLY).
/// </summary>
public enum AS_SkillTargetType
{
	SELF = 0,
	TEAM = 1,
	ALLY = 2,
	TEAM_EXCLUDE_SELF = 3,
	ENVIRONMENT = 4,
	TARGET_ALL = TEAM,
	TARGET_ALIVE = ALLY,
}
