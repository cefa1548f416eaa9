
/// <summary>
/// One item, as the item screens use it. Its part as the support define that an AS_ItemInstance
/// applies in battle comes with the battle types.
/// </summary>
public partial class AS_ItemDefine
{
	public int ID = 0;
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
