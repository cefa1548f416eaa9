/// <summary>
/// Kind of a battle drop. AS_BattleDrop indexes its position and sprite lists by the value, so the
/// order is fixed. The stones are the skill (SP) and recover (HP) drops, the eggs are clay dolls of
/// rarity 1 to 5, and the other names are spellings of the same drops used by the battle.
/// </summary>
public enum AS_DropType
{
	NONE = 0,
	INVALID = 0,
	MONEY = 1,
	SOUL = 2,
	SP1 = 3,
	S_STONE = 3,
	HP1 = 4,
	R_STONE = 4,
	SP2 = 5,
	BS_STONE = 5,
	HP2 = 6,
	BR_STONE = 6,
	EXP = 7,
	EGG = 8,
	ITEM = 9,
	CLAYDOLL1 = 10,
	EGG1 = 10,
	CLAYDOLL2 = 11,
	CLAYDOLL3 = 12,
	CLAYDOLL4 = 13,
	CLAYDOLL5 = 14,
	SOUL_POINT = 15,
	POINT = 15,
	TIMETICKET = 16,
	EXTICKET = 16,
}
