using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Texts of the game by string ID (ST.s, ST.sys reads 1300000 + n). JSON: {"1300009":"text",...}
/// </summary>
public class AS_StringTable : AS_DataTable<AS_StringTable>
{
	public Dictionary<int, string> stringMap = new Dictionary<int, string> ();

	public static AS_StringTable Instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_StringTable"; }
	}

	protected override void Reset ()
	{
		stringMap.Clear ();
	}

	protected override void Parse (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			int id;
			if (int.TryParse (entry.Key, out id) && entry.Value.Type == JSONValueType.String)
				stringMap [id] = entry.Value.Str;
		}
	}
}
