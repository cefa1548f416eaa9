/// <summary>
/// Animation of a battle character; an index into its animation names and the default normal action.
/// </summary>
public class AS_AniID
{
	public const int STAND = 0;
	public const int ATTACK = 1;
	public const int RUN = 2;
	public const int GET_HIT = 3;
}
