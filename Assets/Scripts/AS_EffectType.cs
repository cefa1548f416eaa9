/// <summary>
/// Kind of a battle effect, read from the tables as a number: 0 is an animated effect from the
/// character's effect file; any other value is a particle effect.
/// </summary>
public enum AS_EffectType
{
	ANIME_EFFECT = 0,
}
