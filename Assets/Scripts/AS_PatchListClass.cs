using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

/// <summary>
/// Singleton holding the patch list downloaded from the patch server (AS_Patch.json, or
/// AS_PatchIOS.json for iOS) and the md5 of each bundle already on this device. Both files have
/// the same shape, one object per kind mapping a bundle id to its md5:
/// {"CharFull":{"1":"md5"},"CutIn":{},"CharBox":{},"BattleChar":{},"GameData":{"AS_CharacterDefine":"md5"},
///  "QuestIcon":{},"QuestLayer":{},"BGM":{},"ZoneMap":{},"BattleBG":{},"Event":{},"Other":{},"Voice":{}}
/// A bundle is up to date when its local md5 equals the listed one.
/// </summary>
public class AS_PatchListClass : MonoBehaviour
{
	const string LOCAL_FILENAME = "/AS_PatchMd5.json";

	private static AS_PatchListClass instance;

	// patch list source (id -> md5 on the server)
	public Dictionary<int, string> CharTable = new Dictionary<int, string>();
	public Dictionary<int, string> CharCutInTable = new Dictionary<int, string>();
	public Dictionary<int, string> CharBoxTable = new Dictionary<int, string>();
	public Dictionary<int, string> BattleCharTable = new Dictionary<int, string>();
	public Dictionary<int, string> QuestIconTable = new Dictionary<int, string>();
	public Dictionary<string, string> GameDataTable = new Dictionary<string, string>();
	public Dictionary<string, string> QuestLayerTable = new Dictionary<string, string>();
	public Dictionary<string, string> BGMTable = new Dictionary<string, string>();
	public Dictionary<string, string> ZoneMapTable = new Dictionary<string, string>();
	public Dictionary<string, string> BattleBGTable = new Dictionary<string, string>();
	public Dictionary<string, string> EventTable = new Dictionary<string, string>();
	public Dictionary<string, string> OtherTable = new Dictionary<string, string>();
	public Dictionary<string, string> VoiceTable = new Dictionary<string, string>();

	// local md5 list: kind -> (id -> md5)
	Dictionary<string, Dictionary<string, string>> localMd5 = new Dictionary<string, Dictionary<string, string>>();

	public bool loaded = false;
	public bool loadedSource = false;
	public bool sourceValid = false;

	public static AS_PatchListClass Instance {
		get {
			if (instance == null) {
				instance = (AS_PatchListClass)FindObjectOfType (typeof(AS_PatchListClass));
				if (instance == null) {
					GameObject container = new GameObject ();
					container.name = "PatchListClass";
					instance = (AS_PatchListClass)container.AddComponent (typeof(AS_PatchListClass));
				}
			}
			return instance;
		}
	}

	void Awake ()
	{
		if (instance != null && instance != this) {
			Destroy (gameObject);
		} else {
			DontDestroyOnLoad (gameObject);
			instance = this;
			LoadLocal ();
		}
	}

	/// <summary>
	/// Reads the saved md5 list; a missing or broken file gives an empty list.
	/// </summary>
	void LoadLocal ()
	{
		localMd5.Clear ();
		string path = Application.persistentDataPath + LOCAL_FILENAME;
		try {
			if (File.Exists (path)) {
				JSONObject obj = JSONObject.Parse (File.ReadAllText (path));
				if (obj != null) {
					foreach (KeyValuePair<string, JSONValue> kind in obj) {
						if (kind.Value.Type != JSONValueType.Object)
							continue;
						Dictionary<string, string> list = GetLocal (kind.Key);
						foreach (KeyValuePair<string, JSONValue> it in kind.Value.Obj)
							list [it.Key] = it.Value.Str;
					}
				}
			}
		} catch (Exception e) {
			AS_Log.Error ("ERROR: local patch list. Exception:" + e.ToString ());
		}
		loaded = true;
	}

	/// <summary>
	/// Reads the patch list that AS_ClientImageLoader has just written to persistentDataPath.
	/// sourceValid is false when the file is missing or does not parse.
	/// </summary>
	public void LoadSource ()
	{
		loadedSource = false;
		sourceValid = false;
		string fileName = "/AS_Patch.json";
		if (Application.platform == RuntimePlatform.IPhonePlayer || AS_GlobalData.Instance.isDebugIPhoneAssetBundle)
			fileName = "/AS_PatchIOS.json";

		try {
			JSONObject obj = JSONObject.Parse (File.ReadAllText (Application.persistentDataPath + fileName));
			if (obj != null) {
				ParseSource (obj);
				sourceValid = true;
			}
		} catch (Exception e) {
			AS_Log.Error ("ERROR: patch list. Exception:" + e.ToString ());
		}
		loadedSource = true;
	}

	void ParseSource (JSONObject obj)
	{
		Dictionary<int, string>[] intTables = { CharTable, CharCutInTable, CharBoxTable, BattleCharTable, QuestIconTable };
		string[] intKinds = { "CharFull", "CutIn", "CharBox", "BattleChar", "QuestIcon" };
		Dictionary<string, string>[] strTables = { GameDataTable, QuestLayerTable, BGMTable, ZoneMapTable, BattleBGTable, EventTable, OtherTable, VoiceTable };
		string[] strKinds = { "GameData", "QuestLayer", "BGM", "ZoneMap", "BattleBG", "Event", "Other", "Voice" };

		for (int i = 0; i < intTables.Length; i++) {
			intTables [i].Clear ();
			JSONObject list = FindKind (obj, intKinds [i]);
			if (list != null) {
				foreach (KeyValuePair<string, JSONValue> it in list)
					intTables [i] [int.Parse (it.Key)] = it.Value.Str;
			}
		}
		for (int i = 0; i < strTables.Length; i++) {
			strTables [i].Clear ();
			JSONObject list = FindKind (obj, strKinds [i]);
			if (list != null) {
				foreach (KeyValuePair<string, JSONValue> it in list)
					strTables [i] [it.Key] = it.Value.Str;
			}
		}
	}

	JSONObject FindKind (JSONObject obj, string kind)
	{
		foreach (KeyValuePair<string, JSONValue> it in obj) {
			if (string.Compare (it.Key, kind, true) == 0 && it.Value.Type == JSONValueType.Object)
				return it.Value.Obj;
		}
		return null;
	}

	Dictionary<string, string> GetLocal (string kind)
	{
		Dictionary<string, string> list;
		if (!localMd5.TryGetValue (kind, out list)) {
			list = new Dictionary<string, string> ();
			localMd5 [kind] = list;
		}
		return list;
	}

	/// <summary>
	/// True when the local md5 equals the listed one. A bundle the list does not name has nothing
	/// newer to fetch, so it counts as up to date.
	/// </summary>
	bool Compare<T> (Dictionary<T, string> source, string kind, T id)
	{
		string sourceMd5, md5;
		if (!source.TryGetValue (id, out sourceMd5))
			return true;
		if (!GetLocal (kind).TryGetValue (id.ToString (), out md5))
			return false;
		return string.Equals (md5, sourceMd5, StringComparison.OrdinalIgnoreCase);
	}

	void Md5 (string kind, string id, string md5)
	{
		GetLocal (kind) [id] = md5;
	}

	public bool CompareCharFull (int id) { return Compare (CharTable, "CharFull", id); }
	public bool CompareCutIn (int id) { return Compare (CharCutInTable, "CutIn", id); }
	public bool CompareCharBox (int id) { return Compare (CharBoxTable, "CharBox", id); }
	public bool CompareBattleChar (int id) { return Compare (BattleCharTable, "BattleChar", id); }
	public bool CompareQuestIcon (int id) { return Compare (QuestIconTable, "QuestIcon", id); }
	public bool CompareGameData (string id) { return Compare (GameDataTable, "GameData", id); }
	public bool CompareQuestLayer (string id) { return Compare (QuestLayerTable, "QuestLayer", id); }
	public bool CompareBGM (string id) { return Compare (BGMTable, "BGM", id); }
	public bool CompareZoneMap (string id) { return Compare (ZoneMapTable, "ZoneMap", id); }
	public bool CompareBattleBG (string id) { return Compare (BattleBGTable, "BattleBG", id); }
	public bool CompareEvent (string id) { return Compare (EventTable, "Event", id); }
	public bool CompareOther (string id) { return Compare (OtherTable, "Other", id); }
	public bool CompareVoice (string id) { return Compare (VoiceTable, "Voice", id); }

	public void Md5CharFull (int id, string md5) { Md5 ("CharFull", id.ToString (), md5); }
	public void Md5CharCutIn (int id, string md5) { Md5 ("CutIn", id.ToString (), md5); }
	public void Md5CharBox (int id, string md5) { Md5 ("CharBox", id.ToString (), md5); }
	public void Md5BattleChar (int id, string md5) { Md5 ("BattleChar", id.ToString (), md5); }
	public void Md5QuestIcon (int id, string md5) { Md5 ("QuestIcon", id.ToString (), md5); }
	public void Md5GameData (string id, string md5) { Md5 ("GameData", id, md5); }
	public void Md5QuestLayer (string id, string md5) { Md5 ("QuestLayer", id, md5); }
	public void Md5BGM (string id, string md5) { Md5 ("BGM", id, md5); }
	public void Md5ZoneMap (string id, string md5) { Md5 ("ZoneMap", id, md5); }
	public void Md5BattleBG (string id, string md5) { Md5 ("BattleBG", id, md5); }
	public void Md5Event (string id, string md5) { Md5 ("Event", id, md5); }
	public void Md5Other (string id, string md5) { Md5 ("Other", id, md5); }
	public void Md5Voice (string id, string md5) { Md5 ("Voice", id, md5); }

	/// <summary>
	/// Writes the local md5 list to persistentDataPath.
	/// </summary>
	public void Save ()
	{
		JSONObject obj = new JSONObject ();
		foreach (KeyValuePair<string, Dictionary<string, string>> kind in localMd5) {
			JSONObject list = new JSONObject ();
			foreach (KeyValuePair<string, string> it in kind.Value)
				list.Add (it.Key, it.Value);
			obj.Add (kind.Key, list);
		}
		try {
			File.WriteAllText (Application.persistentDataPath + LOCAL_FILENAME, obj.ToString ());
		} catch (Exception e) {
			AS_Log.Error ("ERROR: save patch list. Exception:" + e.ToString ());
		}
	}

	/// <summary>
	/// Forgets every local md5, so the next patch check hashes each bundle on disk again and
	/// fetches the ones that differ from the list.
	/// </summary>
	public void FileRestore ()
	{
		localMd5.Clear ();
		Save ();
	}
}
