/*
 * Loads sync-rate limits by character ID through the AS_DataTable base. Parse reads each entry of
 * the "sync" array into a dictionary. Find returns the entry for a character, or a shared empty
 * define when there is none.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Sync-rate limits by character ID. JSON: {"sync":[{"id":1,"breakLimit":5,"breakSkill":[..],
/// "breakHp":..,"breakAtk":..,"breakDef":..,"breakHel":..,"maxAddHp":..,...}]}
/// </summary>
public class AS_SyncRateTable : AS_DataTable<AS_SyncRateTable>
{
	private Dictionary<int, AS_SyncRateDefine> syncTable;
	/// <summary>
	/// One shared object is returned for every character without an entry, so any change made to it
	/// through Find affects all such characters.
	/// </summary>
	private static AS_SyncRateDefine empty = new AS_SyncRateDefine ();

	public static AS_SyncRateTable instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_SyncRateTable"; }
	}

	protected override void Reset ()
	{
		syncTable = new Dictionary<int, AS_SyncRateDefine> ();
	}

	protected override void Parse (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "sync", true) != 0 || entry.Value.Type != JSONValueType.Array)
				continue;
			foreach (JSONValue item in entry.Value.Array) {
				AS_SyncRateDefine define = new AS_SyncRateDefine ();
				// The id is collected wherever it appears in the object. An entry without "id" is
				// stored under 0.
				int id = 0;
				foreach (KeyValuePair<string,JSONValue> p in item.Obj) {
					// A value that is not a number reads as 0. For example, "breakHp":"x" gives
					// breakHp 0.
					int n = (p.Value.Type == JSONValueType.Number) ? (int)p.Value.Number : 0;
					switch (p.Key) {
					case "id": id = n; break;
					case "breakLimit": define.breakLimit = n; break;
					case "breakHp": define.breakHp = n; break;
					case "breakAtk": define.breakAtk = n; break;
					case "breakDef": define.breakDef = n; break;
					case "breakHel": define.breakHel = n; break;
					case "maxAddHp": define.maxAddHp = n; break;
					case "maxAddAtk": define.maxAddAtk = n; break;
					case "maxAddDef": define.maxAddDef = n; break;
					case "maxAddHel": define.maxAddHel = n; break;
					case "breakSkill":
						// The skill IDs are appended in array order.
						foreach (JSONValue v in p.Value.Array)
							define.breakSkill.Add ((int)v.Number);
						break;
					}
				}
				// A later entry with the same id replaces the earlier one.
				syncTable [id] = define;
			}
		}
	}

	/// <summary>
	/// Never null: a character with no entry gets an empty define (no breaks, no caps).
	/// </summary>
	public AS_SyncRateDefine Find (int charID)
	{
		AS_SyncRateDefine define;
		return syncTable.TryGetValue (charID, out define) ? define : empty;
	}
}
