/*
 * Loads the store's goods through the AS_DataTable base. Parse builds the goods from the "goods"
 * array in file order and swaps the finished array into GoodsList in one step. Find scans that
 * array for a product id string. Event start and end times are read with one fixed format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Boomlagoon.JSON;

/// <summary>
/// The store's goods, in display order. JSON: {"goods":[{"id":"..","Name":"..","price":90,
/// "count":5,"OneTime":0,"special":0,"type":1,"eventStartTime":"d-M-yyyy H:m:s",
/// "eventEndTime":"..","BonusDes":".."}]}
/// </summary>
public class AS_ShopDefine : AS_DataTable<AS_ShopDefine>
{
	public AS_GoodsDefine[] GoodsList;

	public static AS_ShopDefine instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_ShopDefine"; }
	}

	protected override void Reset ()
	{
		// An empty array rather than null lets Find run before any file is parsed, or when the
		// file has no goods.
		GoodsList = new AS_GoodsDefine[0];
	}

	protected override void Parse (JSONObject jsonObject)
	{
		List<AS_GoodsDefine> list = new List<AS_GoodsDefine> ();
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "goods", true) != 0 || entry.Value.Type != JSONValueType.Array)
				continue;
			foreach (JSONValue item in entry.Value.Array) {
				AS_GoodsDefine define = new AS_GoodsDefine ();
				foreach (KeyValuePair<string,JSONValue> p in item.Obj) {
					// Item keys are matched exactly, while the outer "goods" key is matched
					// case-insensitively.
					switch (p.Key) {
					case "id": define.id = p.Value.Str; break;
					case "Name": define.Name = p.Value.Str; break;
					case "price": define.price = (float)p.Value.Number; break;
					case "count": define.count = (int)p.Value.Number; break;
					// Any nonzero number gives true, for both OneTime and special.
					case "OneTime": define.OneTime = p.Value.Number != 0; break;
					case "special": define.special = p.Value.Number != 0; break;
					case "type": define.type = (int)p.Value.Number; break;
					case "eventStartTime": define.eventStartTime = ParseTime (p.Value.Str); break;
					case "eventEndTime": define.eventEndTime = ParseTime (p.Value.Str); break;
					case "BonusDes": define.BonusDes = p.Value.Str; break;
					}
				}
				list.Add (define);
			}
		}
		GoodsList = list.ToArray ();
	}

	// The game's time format; an unreadable time gives DateTime.MinValue (no bonus window).
	DateTime ParseTime (string text)
	{
		DateTime time;
		// The result of TryParseExact is ignored. On failure it sets time to DateTime.MinValue.
		// The null provider means the current culture is used.
		DateTime.TryParseExact (text, "d-M-yyyy H:m:s", null, DateTimeStyles.None, out time);
		return time;
	}

	/// <summary>
	/// Never null: an unknown product id gives an empty define whose id is "".
	/// </summary>
	public AS_GoodsDefine Find (string id)
	{
		foreach (AS_GoodsDefine define in GoodsList) {
			// If ids are duplicated, the first define in file order is returned.
			if (define.id == id)
				return define;
		}
		// A new object is created on each miss, so changes made to it are not stored in GoodsList.
		return new AS_GoodsDefine ();
	}
}
