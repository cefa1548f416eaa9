/// <summary>
/// State of a battle character: waiting for its turn's action, acting, finished for the turn, dead,
/// or entering the field. DEAD, MOVING and SUPER_SKILL are older names of the dead state and of the
/// state while an action (and its move) runs.
/// </summary>
public enum AS_CharacterState
{
	CHAR_WAIT = 0,
	CHAR_ACTION = 1,
	MOVING = 1,
	SUPER_SKILL = 1,
	CHAR_FINISH = 2,
	CHAR_DEAD = 3,
	DEAD = 3,
	CHAR_ENTER = 4,
}
