/*
 * Builds the level stats of every character, indexed by character ID and then by level. Reset
 * preallocates one AS_LevelDefine for each possible character ID. GetJSONUpdate reads the main
 * file and then every downloaded per-character bundle in GameData, and passes each one through
 * Parse. A later file therefore replaces the stat rows of the IDs it names. loaded is set only
 * after the last bundle has been read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

/// <summary>
/// Level stats of every character, indexed by character ID then level. Reads AS_AllCharLevel, then
/// any per-character AS_Char%04dLevel bundle downloaded later (the gacha fetches these for new
/// characters and reloads), which overrides the characters it holds.
/// JSON: {"level":[{"id":1,"HP":[...],"ATK":[...],"DEF":[...],"HEL":[...]}]}, arrays from level 1.
/// </summary>
public class AS_LevelTable : AS_DataTable<AS_LevelTable>
{
	public AS_LevelDefine[] levelTable;

	public static AS_LevelTable Instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_AllCharLevel"; }
	}

	protected override void Reset ()
	{
		// IDs index this array directly, so an "id" at or above MAX_CHARACTER_DEFINE in any file
		// makes ParseLevel throw.
		levelTable = new AS_LevelDefine[AS_Define.MAX_CHARACTER_DEFINE];
		for (int i = 0; i < AS_Define.MAX_CHARACTER_DEFINE; i++) {
			levelTable [i] = new AS_LevelDefine ();
		}
	}

	protected override IEnumerator GetJSONUpdate ()
	{
		string dataText = null;
		yield return StartCoroutine (ReadText (FileName, t => dataText = t));
		if (dataText == null)
			yield break;
		ParseText (FileName, dataText);

		string folder = Application.persistentDataPath + "/GameData";
		if (Directory.Exists (folder)) {
			// The pattern matches names such as AS_Char0013Level.unity3d. ReadText is given the
			// name without its extension, in the same way it is given FileName for the main file.
			foreach (string file in Directory.GetFiles (folder, "AS_Char*Level.unity3d")) {
				string name = Path.GetFileNameWithoutExtension (file);
				string charText = null;
				yield return StartCoroutine (ReadText (name, t => charText = t));
				// A bundle that can't be read or parsed is skipped, and its characters keep the
				// stats from the main file.
				JSONObject jsonObject = (charText == null) ? null : JSONObject.Parse (charText);
				if (jsonObject != null)
					Parse (jsonObject);
			}
		}
		loaded = true;
	}

	protected override void Parse (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "level", true) == 0 && entry.Value.Type == JSONValueType.Array) {
				foreach (JSONValue item in entry.Value.Array) {
					if (item.Type == JSONValueType.Object)
						ParseLevel (item.Obj);
				}
			}
		}
	}

	// "id" must come first; levels past MAX_LEVEL are ignored.
	void ParseLevel (JSONObject jsonObject)
	{
		AS_LevelStat[] stat = null;
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "id", true) == 0) {
				// Each "id" gets a fresh array of MAX_LEVEL + 1 entries, so index 0 is never
				// filled and levels run from 1 to MAX_LEVEL. The new array replaces the
				// character's whole row, and any stat missing from this entry stays at its
				// default.
				stat = new AS_LevelStat[AS_Define.MAX_LEVEL + 1];
				levelTable [(int)entry.Value.Number].stat = stat;
			} else if (stat != null && entry.Value.Type == JSONValueType.Array) {
				// The arrays start at level 1. For example, "HP":[100,120] sets stat[1].HP to 100
				// and stat[2].HP to 120.
				int level = 1;
				foreach (JSONValue v in entry.Value.Array) {
					if (level > AS_Define.MAX_LEVEL)
						break;
					int n = (int)v.Number;
					if (string.Compare (entry.Key, "HP", true) == 0) {
						stat [level].HP = n;
					} else if (string.Compare (entry.Key, "ATK", true) == 0) {
						stat [level].ATK = n;
					} else if (string.Compare (entry.Key, "DEF", true) == 0) {
						stat [level].DEF = n;
					} else if (string.Compare (entry.Key, "HEL", true) == 0) {
						stat [level].HEL = n;
					}
					level++;
				}
			}
		}
	}
}
