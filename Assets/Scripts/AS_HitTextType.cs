/// <summary>
/// Text shown over a hit; AS_HitText indexes its sprite names by the value.
/// </summary>
public enum AS_HitTextType
{
	FUSION = 0,
	CRITICAL = 1,
	OVERKILL = 2,
	ACT_CHARGE = 3,
	CHARGE = 3,
	RESIST = 4,
}
