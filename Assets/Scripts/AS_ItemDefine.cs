/// <summary>
/// One item: what the item screens show, and the support define that an AS_ItemInstance applies
/// in battle (turns, modifier lists, target and start conditions).
/// </summary>
public class AS_ItemDefine : AS_ConditionSupportDefine
{
	public string name = "";
	public int icon = 0;
	public int maxCarry = 0;

	private static AS_ItemDefine dummy = new AS_ItemDefine ();

	/// <summary>
	/// An empty item (ID 0) for battle slots that hold no item.
	/// </summary>
	public static AS_ItemDefine GetDummy ()
	{
		return dummy;
	}
}
