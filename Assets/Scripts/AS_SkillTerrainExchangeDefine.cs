
/// <summary>
/// A character that can be used as material to swap a terrain skill (keyed by its ID).
/// </summary>
public class AS_SkillTerrainExchangeDefine
{
	public int id;
}
