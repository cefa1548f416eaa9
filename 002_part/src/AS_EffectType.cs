/// <summary>
/// Kind of a battle effect, read from the tables as a number: an animated (SmoothMoves) effect or
/// a particle effect.
/// </summary>
public enum AS_EffectType
{
	ANIME_EFFECT = 0,
	PARTICLE_EFFECT = 1,
}
