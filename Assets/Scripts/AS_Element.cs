/// <summary>
/// Element of a character. Screens index their sprite lists by the value, so the order is fixed:
/// 0 none, then fire, water, wind, light, dark.
/// </summary>
public enum AS_Element
{
	NONE = 0,
	FIRE = 1,
	WATER = 2,
	WIND = 3,
	LIGHT = 4,
	DARK = 5,
}
