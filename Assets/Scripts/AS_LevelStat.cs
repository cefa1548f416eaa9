
/// <summary>
/// Base stats of one character at one level.
/// </summary>
public struct AS_LevelStat
{
	public int HP;
	public int ATK;
	public int DEF;
	public int HEL;
}
