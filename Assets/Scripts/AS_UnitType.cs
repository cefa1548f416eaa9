/// <summary>
/// Type of a character, read from the table as a number; 0 is none and shows no type icon.
/// </summary>
public enum AS_UnitType
{
	NONE = 0,
}
