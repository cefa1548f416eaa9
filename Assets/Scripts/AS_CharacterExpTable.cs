using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Experience curves, one per expTableID ("A" is 0, "B" is 1 ...: the letter the character
/// defines name). Each curve holds the total experience needed to reach each level, from level 1.
/// JSON: {"A":[0,100,...],"B":[...]}
/// </summary>
public class AS_CharacterExpTable : AS_DataTable<AS_CharacterExpTable>
{
	private Dictionary<int, List<int>> expTable;

	public static AS_CharacterExpTable instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_CharacterExpTable"; }
	}

	protected override void Reset ()
	{
		expTable = new Dictionary<int, List<int>> ();
	}

	protected override void Parse (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (entry.Key.Length == 0 || entry.Value.Type != JSONValueType.Array)
				continue;
			List<int> curve = new List<int> ();
			foreach (JSONValue v in entry.Value.Array) {
				curve.Add ((int)v.Number);
			}
			expTable [(int)entry.Key.ToUpper () [0] - 0x41] = curve;
		}
	}

	/// <summary>
	/// Total experience to reach level, or 0 past the end of the curve (callers read 0 as "no next
	/// level").
	/// </summary>
	public int GetExp (int expTableID, int level)
	{
		List<int> curve;
		if (!expTable.TryGetValue (expTableID, out curve) || level < 1 || level > curve.Count)
			return 0;
		return curve [level - 1];
	}

	/// <summary>
	/// The level reached from level with exp in total: it rises while the next level's total is
	/// covered, and stops at the end of the curve.
	/// </summary>
	public int FindNextLevel (int expTableID, int level, int exp)
	{
		while (GetExp (expTableID, level + 1) > 0 && exp >= GetExp (expTableID, level + 1)) {
			level++;
		}
		return level;
	}
}
