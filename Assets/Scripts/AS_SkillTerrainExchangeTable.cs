/*
 * Loads the characters that can serve as terrain-skill swap material. Parse stores each entry of
 * the "exchange" array under its id, so a lookup by character ID tells whether that character
 * qualifies.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// The characters that serve as terrain-skill swap material, keyed by character ID.
/// JSON: {"exchange":[{"id":13}]}
/// </summary>
public class AS_SkillTerrainExchangeTable : AS_DataTable<AS_SkillTerrainExchangeTable>
{
	public Dictionary<int, AS_SkillTerrainExchangeDefine> dataList;

	public static AS_SkillTerrainExchangeTable instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_SkillTerrainExchangeTable"; }
	}

	protected override void Reset ()
	{
		dataList = new Dictionary<int, AS_SkillTerrainExchangeDefine> ();
	}

	protected override void Parse (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "exchange", true) != 0 || entry.Value.Type != JSONValueType.Array)
				continue;
			foreach (JSONValue item in entry.Value.Array) {
				AS_SkillTerrainExchangeDefine define = new AS_SkillTerrainExchangeDefine ();
				// Only "id" is read. Duplicate ids collapse into a single entry.
				define.id = (int)item.Obj.GetNumber ("id");
				dataList [define.id] = define;
			}
		}
	}
}
