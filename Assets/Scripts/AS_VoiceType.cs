/// <summary>
/// Voice of a character, in the order of the character table's voice list: appear, attack, skill, win.
/// </summary>
public enum AS_VoiceType
{
	VOICE_APPEAR = 0,
	VOICE_TYPE_0 = 0,
	VOICE_ATTACK = 1,
	ATTACK = 1,
	VOICE_SKILL = 2,
	VOICE_WIN = 3,
	VOICE_TYPE_3 = 3,
}
