/*
 * Loads the item table through the AS_DataTable base, which calls Reset and then Parse on the file
 * named by FileName. Parse turns each entry of the "item" array into an AS_ItemDefine and stores
 * it by ID, and Find looks items up. Keys other than id, name, icon and maxCarry go to the item's
 * own ParseBattleValue, so one object carries both the display data and the battle data.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Items by ID. JSON: {"item":[{"id":1,"name":"..","icon":1,"maxCarry":5}]}, plus the battle
/// keys of AS_ItemDefine.ParseBattleValue (turns, modifiers, conditions).
/// </summary>
public class AS_ItemDataDefine : AS_DataTable<AS_ItemDataDefine>
{
	private Dictionary<int, AS_ItemDefine> itemTable;

	public static AS_ItemDataDefine GetInstance ()
	{
		return GetTable ();
	}

	protected override string FileName {
		get { return "AS_ItemDataDefine"; }
	}

	protected override void Reset ()
	{
		itemTable = new Dictionary<int, AS_ItemDefine> ();
	}

	protected override void Parse (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			// The top-level key is matched case-insensitively, but the keys inside each item are
			// matched exactly by the switch.
			if (string.Compare (entry.Key, "item", true) != 0 || entry.Value.Type != JSONValueType.Array)
				continue;
			foreach (JSONValue item in entry.Value.Array) {
				AS_ItemDefine define = new AS_ItemDefine ();
				foreach (KeyValuePair<string,JSONValue> p in item.Obj) {
					switch (p.Key) {
					case "id": define.ID = (int)p.Value.Number; break;
					case "name": define.name = p.Value.Str; break;
					case "icon": define.icon = (int)p.Value.Number; break;
					case "maxCarry": define.maxCarry = (int)p.Value.Number; break;
					default: define.ParseBattleValue (p.Key, p.Value); break;
					}
				}
				// A later entry with the same ID replaces the earlier one.
				itemTable [define.ID] = define;
			}
		}
	}

	/// <summary>
	/// null when the ID is unknown.
	/// </summary>
	public AS_ItemDefine Find (int itemID)
	{
		AS_ItemDefine define;
		return itemTable.TryGetValue (itemID, out define) ? define : null;
	}
}
