using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// The staff credits as one text, a line each: "@" starts a title, an empty line is a gap.
/// JSON: {"staff":["@Title","Name",""]}
/// </summary>
public class AS_StaffTable : AS_DataTable<AS_StaffTable>
{
	public string Stuff;

	public static AS_StaffTable Instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_StaffTable"; }
	}

	protected override void Reset ()
	{
		Stuff = string.Empty;
	}

	protected override void Parse (JSONObject jsonObject)
	{
		List<string> lines = new List<string> ();
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "staff", true) != 0 || entry.Value.Type != JSONValueType.Array)
				continue;
			foreach (JSONValue line in entry.Value.Array)
				lines.Add (line.Str);
		}
		Stuff = string.Join ("\n", lines.ToArray ());
	}
}
