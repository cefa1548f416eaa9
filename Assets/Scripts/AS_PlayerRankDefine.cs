
/// <summary>
/// One player rank: the total experience that reaches it and the party cost cap it allows.
/// </summary>
public class AS_PlayerRankDefine
{
	public int exp;
	public int cost;
}
