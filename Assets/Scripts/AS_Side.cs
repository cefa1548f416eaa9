/// <summary>
/// Side of the battle; the value is the first index of the battle's character grid, so the player
/// is 0 and the enemy 1. The other names are spellings used by older parts of the battle.
/// </summary>
public enum AS_Side
{
	PLAYER_SIDE = 0,
	PLAYER = 0,
	OUR = 0,
	LEFT = 0,
	ENEMY_SIDE = 1,
	ENEMY = 1,
}
