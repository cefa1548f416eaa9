/*
 * Loads evolve paths into a list and returns the first one whose charID and path match the
 * request. Parse copies each entry's stuff array, up to the fixed length of define.stuff, and
 * drops any further values.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Evolve paths. JSON: {"evolve":[{"charID":1,"path":1,"id":2,"stuff":[13,13,0,0,0]}]}
/// </summary>
public class AS_EvolveTable : AS_DataTable<AS_EvolveTable>
{
	private List<AS_EvolveDefine> evolveList;

	public static AS_EvolveTable instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_EvolveTable"; }
	}

	protected override void Reset ()
	{
		evolveList = new List<AS_EvolveDefine> ();
	}

	protected override void Parse (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "evolve", true) != 0 || entry.Value.Type != JSONValueType.Array)
				continue;
			foreach (JSONValue item in entry.Value.Array) {
				AS_EvolveDefine define = new AS_EvolveDefine ();
				define.charID = (int)item.Obj.GetNumber ("charID");
				define.path = (int)item.Obj.GetNumber ("path");
				define.id = (int)item.Obj.GetNumber ("id");
				int i = 0;
				// Values beyond the length of define.stuff are dropped; with five slots, a seventh
				// value is ignored.
				foreach (JSONValue v in item.Obj.GetArray ("stuff")) {
					if (i < define.stuff.Length)
						define.stuff [i++] = (int)v.Number;
				}
				evolveList.Add (define);
			}
		}
	}

	/// <summary>
	/// Never null: with no path for the character the result has id 0 and empty stuff.
	/// </summary>
	public AS_EvolveDefine Find (int charID, int lvIndex)
	{
		// This is a linear search, so when charID and path are duplicated the first parsed entry
		// wins.
		foreach (AS_EvolveDefine define in evolveList) {
			if (define.charID == charID && define.path == lvIndex)
				return define;
		}
		return new AS_EvolveDefine ();
	}
}
