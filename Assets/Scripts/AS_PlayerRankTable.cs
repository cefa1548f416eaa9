using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Player ranks, indexed by rank (entry 0 is an empty rank 0). JSON:
/// {"rank":[{"rank":1,"exp":0,"cost":20},...]}
/// </summary>
public class AS_PlayerRankTable : AS_DataTable<AS_PlayerRankTable>
{
	public AS_PlayerRankDefine[] rankTable;

	public static AS_PlayerRankTable Instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_PlayerRankTable"; }
	}

	protected override void Reset ()
	{
		rankTable = new AS_PlayerRankDefine[0];
	}

	protected override void Parse (JSONObject jsonObject)
	{
		List<AS_PlayerRankDefine> list = new List<AS_PlayerRankDefine> ();
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "rank", true) != 0 || entry.Value.Type != JSONValueType.Array)
				continue;
			foreach (JSONValue item in entry.Value.Array) {
				int rank = (int)item.Obj.GetNumber ("rank");
				while (list.Count <= rank)
					list.Add (new AS_PlayerRankDefine ());
				list [rank].exp = (int)item.Obj.GetNumber ("exp");
				list [rank].cost = (int)item.Obj.GetNumber ("cost");
			}
		}
		rankTable = list.ToArray ();
	}

	/// <summary>
	/// Experience from the start of rank to the next one; 0 at the last rank.
	/// </summary>
	public int GetNextRankExp (int rank)
	{
		if (rank < 0 || rank + 1 >= rankTable.Length)
			return 0;
		return rankTable [rank + 1].exp - rankTable [rank].exp;
	}
}
