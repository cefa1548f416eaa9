/*
 * Loads ability definitions from the AS_AbilityTable data file into a map keyed by ability ID and
 * answers lookups by that ID. The shared instance comes from the base's GetTable; Reset must
 * create the map before Parse fills it, and each object in the "ability" array is handed key by
 * key to AS_AbilityDefine.ParseValue.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Abilities by ID. JSON: {"ability":[{"id":1,"applyType":1,"rate":100,"attackDamageFactor":1.5,
/// "otherCondition":[{"type":"unitType","value":2}]}]} (keys as in AS_AbilityDefine.ParseValue).
/// </summary>
public class AS_AbilityTable : AS_DataTable<AS_AbilityTable>
{
	private Dictionary<int, AS_AbilityDefine> abilityMap;

	public static AS_AbilityTable Instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_AbilityTable"; }
	}

	protected override void Reset ()
	{
		abilityMap = new Dictionary<int, AS_AbilityDefine> ();
	}

	protected override void Parse (JSONObject jsonObject)
	{
		JSONArray list = jsonObject.GetArray ("ability");
		if (list == null)
			return;
		// Entries that are not objects are skipped.
		foreach (JSONValue item in list) {
			if (item.Type != JSONValueType.Object)
				continue;
			AS_AbilityDefine define = new AS_AbilityDefine ();
			foreach (KeyValuePair<string,JSONValue> p in item.Obj)
				define.ParseValue (p.Key, p.Value);
			// A later entry with the same ID replaces an earlier one.
			abilityMap [define.ID] = define;
		}
	}

	/// <summary>
	/// null when the ID is unknown.
	/// </summary>
	public AS_AbilityDefine GetAbilityDefine (int abilityID)
	{
		AS_AbilityDefine define;
		return abilityMap.TryGetValue (abilityID, out define) ? define : null;
	}
}
