/*
 * Loads hit and spark drop definitions into two maps keyed by ID. Parse walks every array in the
 * file, but only objects under exactly "hitDrop" or "sparkDrop" are used, with case, and each is
 * parsed by its own define class. A repeated ID replaces the earlier entry, and lookups return
 * null for unknown IDs.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// The hit and spark drop tables that enemies name by ID (AS_EnemyDefine hitDropID/sparkDropID).
/// JSON: {"hitDrop":[AS_HitDropDefine ...],"sparkDrop":[AS_SparkDropDefine ...]}
/// </summary>
public class AS_HitDropTable : AS_DataTable<AS_HitDropTable>
{
	private Dictionary<int, AS_HitDropDefine> hitDropMap;
	private Dictionary<int, AS_SparkDropDefine> sparkDropMap;

	public static AS_HitDropTable Instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_HitDropTable"; }
	}

	protected override void Reset ()
	{
		hitDropMap = new Dictionary<int, AS_HitDropDefine> ();
		sparkDropMap = new Dictionary<int, AS_SparkDropDefine> ();
	}

	protected override void Parse (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			// Non-array values are skipped. Objects in arrays under other keys are walked but
			// never stored.
			if (entry.Value.Type != JSONValueType.Array)
				continue;
			foreach (JSONValue item in entry.Value.Array) {
				if (item.Type != JSONValueType.Object)
					continue;
				if (entry.Key == "hitDrop") {
					AS_HitDropDefine hitDrop = AS_HitDropDefine.Parse (item.Obj);
					// Keyed by the ID that AS_HitDropDefine.Parse read from the object, which
					// enemies refer to through hitDropID.
					hitDropMap [hitDrop.ID] = hitDrop;
				} else if (entry.Key == "sparkDrop") {
					AS_SparkDropDefine sparkDrop = AS_SparkDropDefine.Parse (item.Obj);
					sparkDropMap [sparkDrop.ID] = sparkDrop;
				}
			}
		}
	}

	/// <summary>
	/// Null when the ID is unknown (0 = drops nothing).
	/// </summary>
	public AS_HitDropDefine GetHitDropDefine (int ID)
	{
		AS_HitDropDefine define;
		return hitDropMap.TryGetValue (ID, out define) ? define : null;
	}

	/// <summary>
	/// Follows the same null rule as GetHitDropDefine, and is keyed by the IDs that enemies refer
	/// to through sparkDropID.
	/// </summary>
	public AS_SparkDropDefine GetSparkDropDefine (int ID)
	{
		AS_SparkDropDefine define;
		return sparkDropMap.TryGetValue (ID, out define) ? define : null;
	}
}
