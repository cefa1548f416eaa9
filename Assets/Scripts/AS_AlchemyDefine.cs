using Boomlagoon.JSON;

/// <summary>
/// The alchemy data file. The game only reloads it with the other tables after a patch and reads
/// no entry of it, so no entry is kept.
/// </summary>
public class AS_AlchemyDefine : AS_DataTable<AS_AlchemyDefine>
{
	public static AS_AlchemyDefine Instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_AlchemyDefine"; }
	}

	protected override void Reset ()
	{
	}

	protected override void Parse (JSONObject jsonObject)
	{
	}
}
