/*
 * Loads terrain state definitions from the table's JSON into a map keyed by ID, then looks them up
 * by ID. Each object in the terrainState array becomes one AS_TerrainStateDefine, which receives
 * that object's keys one at a time through ParseValue.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Terrain states by ID. JSON: {"terrainState":[{"id":1,"applyType":1,"maxTurn":3,
/// "turn":[{"type":"AS_PoisonFixedModifier","value":[50]}],"targetCondition":[..]}]}
/// (keys as in AS_TerrainStateDefine.ParseValue).
/// </summary>
public class AS_TerrainStateTable : AS_DataTable<AS_TerrainStateTable>
{
	private Dictionary<int, AS_TerrainStateDefine> terrainStateMap;

	public static AS_TerrainStateTable Instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_TerrainStateTable"; }
	}

	protected override void Reset ()
	{
		terrainStateMap = new Dictionary<int, AS_TerrainStateDefine> ();
	}

	protected override void Parse (JSONObject jsonObject)
	{
		JSONArray list = jsonObject.GetArray ("terrainState");
		if (list == null)
			return;
		foreach (JSONValue item in list) {
			// Entries that are not objects are skipped without an error.
			if (item.Type != JSONValueType.Object)
				continue;
			AS_TerrainStateDefine define = new AS_TerrainStateDefine ();
			foreach (KeyValuePair<string,JSONValue> p in item.Obj)
				define.ParseValue (p.Key, p.Value);
			// A repeated ID replaces the earlier define, so the last entry in the file with that
			// ID wins.
			terrainStateMap [define.ID] = define;
		}
	}

	/// <summary>
	/// null when the ID is unknown.
	/// </summary>
	public AS_TerrainStateDefine Find (int terrainStateID)
	{
		AS_TerrainStateDefine define;
		return terrainStateMap.TryGetValue (terrainStateID, out define) ? define : null;
	}
}
