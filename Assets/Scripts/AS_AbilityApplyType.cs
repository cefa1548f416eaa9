/// <summary>
/// When an ability acts, read from the ability table as a number: on every attribute finalize,
/// when its owner attacks, or when its owner is attacked.
/// </summary>
public enum AS_AbilityApplyType
{
	ALWAYS = 0,
	ATTACK = 1,
	DEFENCE = 2,
}
