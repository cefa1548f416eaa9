/// <summary>
/// System string numbers (ST.sys / AS_MessageClass.ShowSys) of the party screen messages.
/// </summary>
public class AS_MessageType
{
	public const int MSG_ERR_NO_TEAM = 201;
	public const int MSG_SND_SELECT_ASSIST = 202;
	public const int MSG_ERR_OVER_MAX_COST = 302;
}
