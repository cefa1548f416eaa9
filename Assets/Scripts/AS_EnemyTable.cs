/*
 * Loads enemy definitions from the AS_EnemyTable data file into a map keyed by character ID and
 * level together, and serves lookups by that pair. Parse reads each object of the enemy array
 * field by field, with nested parsing for the dead drop, actions, action counts and growth. A
 * later entry with the same ID and level replaces an earlier one. Reset starts a fresh empty map.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Enemy defines by character ID and level. JSON: {"enemy":[{"id":13,"level":1,"hp":..,"atk":..,
/// "def":..,"hel":..,"overKill":..,"scale":..,"deadDrop":{"rate":[item,treasure,egg],"itemID":..,
/// "itemCount":..,"treasureID":..,"eggID":..,"eggLevel":..,"eggSync":..},"action":[AS_ActionRate ..],
/// "actionCount":[AS_ActionCount ..],"hitDrop":ID,"sparkDrop":ID,"growth":{"hp":..,"atk":..,"def":..}}]}
/// </summary>
public class AS_EnemyTable : AS_DataTable<AS_EnemyTable>
{
	private Dictionary<long, AS_EnemyDefine> enemyMap;

	public static AS_EnemyTable Instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_EnemyTable"; }
	}

	protected override void Reset ()
	{
		enemyMap = new Dictionary<long, AS_EnemyDefine> ();
	}

	/// <summary>
	/// Packs charID into the high 32 bits and level into the low 32, and the uint cast stops a
	/// negative level from sign-extending over the ID. For example, charID 13 at level 1 gives
	/// 0x0000000D00000001.
	/// </summary>
	static long Key (int charID, int level)
	{
		return ((long)charID << 32) | (uint)level;
	}

	protected override void Parse (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "enemy", true) != 0 || entry.Value.Type != JSONValueType.Array)
				continue;
			foreach (JSONValue item in entry.Value.Array) {
				if (item.Type != JSONValueType.Object)
					continue;
				AS_EnemyDefine define = new AS_EnemyDefine ();
				foreach (KeyValuePair<string,JSONValue> p in item.Obj) {
					// Values that are not numbers become 0 for the integer fields; scale reads the
					// number directly.
					int n = (p.Value.Type == JSONValueType.Number) ? (int)p.Value.Number : 0;
					// These keys are matched with case, unlike the outer enemy key.
					switch (p.Key) {
					case "id": define.ID = n; break;
					case "level": define.level = n; break;
					case "hp": define.hp = n; break;
					case "atk": define.atk = n; break;
					case "def": define.def = n; break;
					case "hel": define.hel = n; break;
					case "overKill": define.overKill = n; break;
					case "scale": define.scale = (float)p.Value.Number; break;
					case "deadDrop":
						if (p.Value.Type == JSONValueType.Object)
							define.deadDrop = ParseDeadDrop (p.Value.Obj);
						break;
					case "action":
						define.actionArray = new List<AS_ActionRate> ();
						// Each action receives its position in the list, read before it is added,
						// so the indexes run 0, 1, 2 and so on.
						foreach (JSONValue action in p.Value.Array)
							define.actionArray.Add (AS_ActionRate.Parse (action.Obj, define.actionArray.Count));
						break;
					case "actionCount":
						define.actionCountArray = new List<AS_ActionCount> ();
						foreach (JSONValue count in p.Value.Array)
							define.actionCountArray.Add (AS_ActionCount.Parse (count.Obj));
						break;
					case "hitDrop": define.hitDropID = n; break;
					case "sparkDrop": define.sparkDropID = n; break;
					case "growth":
						define.statGrowth = new AS_EnemyStatGrowth ();
						define.statGrowth.hp = (int)p.Value.Obj.GetNumber ("hp");
						define.statGrowth.atk = (int)p.Value.Obj.GetNumber ("atk");
						define.statGrowth.def = (int)p.Value.Obj.GetNumber ("def");
						break;
					}
				}
				// An entry without id or level is stored with 0 in the missing part of the key.
				enemyMap [Key (define.ID, define.level)] = define;
			}
		}
	}

	AS_DeadDropDefine ParseDeadDrop (JSONObject jsonObject)
	{
		AS_DeadDropDefine drop = new AS_DeadDropDefine ();
		foreach (KeyValuePair<string,JSONValue> p in jsonObject) {
			int n = (p.Value.Type == JSONValueType.Number) ? (int)p.Value.Number : 0;
			switch (p.Key) {
			case "rate":
				// Only as many rates as both arrays hold are copied. Extra JSON values are
				// ignored, and missing ones keep the default.
				for (int i = 0; i < drop.rateTable.Length && i < p.Value.Array.Length; i++)
					drop.rateTable [i] = (float)p.Value.Array [i].Number;
				break;
			case "itemID": drop.itemID = n; break;
			case "itemCount": drop.itemCount = n; break;
			case "treasureID": drop.treasureID = n; break;
			case "eggID": drop.eggID = n; break;
			case "eggLevel": drop.eggLevel = n; break;
			case "eggSync": drop.eggSync = n; break;
			}
		}
		return drop;
	}

	/// <summary>
	/// Null when the table has no enemy with this ID at this level.
	/// </summary>
	public AS_EnemyDefine GetEnemyDefine (int charID, int level)
	{
		AS_EnemyDefine define;
		return enemyMap.TryGetValue (Key (charID, level), out define) ? define : null;
	}
}
