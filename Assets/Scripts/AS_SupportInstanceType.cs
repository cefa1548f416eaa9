/// <summary>
/// Kind of a support instance. The battle snapshot stores it as a number (2 pre-function,
/// 3 post-function, 4 item); PRE_SKILL and POST_SKILL are the battle's names for 2 and 3.
/// </summary>
public enum AS_SupportInstanceType
{
	NONE = 0,
	AS_SKILL_INSTANCE = 1,
	AS_PRE_SKILL_INSTANCE = 2,
	AS_POST_SKILL_INSTANCE = 3,
	AS_ITEM_INSTANCE = 4,
	AS_TERRAIN_STATE_INSTANCE = 5,
	PRE_SKILL = AS_PRE_SKILL_INSTANCE,
	POST_SKILL = AS_POST_SKILL_INSTANCE,
}
