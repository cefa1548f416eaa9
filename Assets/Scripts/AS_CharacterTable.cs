/*
 * Keeps one persistent table of character definitions and fills it from JSON at startup. The
 * singleton creates itself on first access and allocates a fixed-size array in Awake. Start then
 * launches a coroutine that reads JSON from a downloaded asset bundle or from StreamingAssets and
 * parses each "character" object into the entry indexed by its id. The parsed tree is kept in
 * jsonObject so entries can be looked up, appended and written back by SaveData. Callers should
 * wait for loaded to become true before reading definitions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public class AS_CharacterTable : MonoBehaviour
{
	/// <summary>
	/// Base name shared by the asset bundle file (.unity3d) and the StreamingAssets file (.json).
	/// </summary>
	const string NAME = "AS_CharacterDefine";
	const string EFFECT_FILENAME = "/Data/AS_CharacterEffectDefine.json";

	private static AS_CharacterTable instance;
	public AS_CharacterDefine[] characterTable;
	/// <summary>
	/// Tree from the last parse. FindCharacterJSONObject, AddCharacterJSONObject and SaveData all
	/// work on it. It is null until text has been parsed, and also when Parse rejects the text.
	/// </summary>
	public JSONObject jsonObject = null;
	/// <summary>
	/// Set false by LoadData and Reset, and true at the end of GetJSONUpdate once text was read,
	/// even if parsing failed; it stays false when the StreamingAssets read times out or errors.
	/// </summary>
	public bool loaded = false;

	public static AS_CharacterTable Instance {
		get {
			// A table already in the scene is preferred; otherwise one is created, and
			// AddComponent runs Awake, which registers it and allocates the array.
			if (instance == null) {
				instance = (AS_CharacterTable) FindObjectOfType (typeof(AS_CharacterTable));
				
				if (instance == null) {
					GameObject container = new GameObject ();
					container.name = "CharacterTable";
					instance = (AS_CharacterTable)container.AddComponent (typeof(AS_CharacterTable));
				}
			}
				
			return instance;
		}
	}

	void Awake ()
	{
		// Only the first table survives scene loads. Any later one removes its own GameObject,
		// leaving instance and its data untouched.
		if (instance != null && instance != this) {
			Destroy (gameObject); //Destroy the OTHER one so we don't destroy the current instance:
		} else {
			DontDestroyOnLoad (gameObject);
			instance = this;
			Init ();
		}
	}
		
	/// <summary>
	/// Loading starts here, after Awake has allocated the array that parsing writes into.
	/// </summary>
	void Start ()
	{
		LoadData ();
	}

	void Init ()
	{
		// Every slot is pre-filled, so parsing and Reset can index any ID below
		// MAX_CHARACTER_DEFINE without null checks.
		characterTable = new AS_CharacterDefine[AS_Define.MAX_CHARACTER_DEFINE];
			
		for (int i = 0; i < AS_Define.MAX_CHARACTER_DEFINE; i++) {
			characterTable [i] = new AS_CharacterDefine ();
		}
	}
	
	/// <summary>
	/// Clears the entries in place instead of reallocating them, so Init must already have run.
	/// </summary>
	public void Reset ()
	{
		loaded = false;
		for (int i = 0; i < AS_Define.MAX_CHARACTER_DEFINE; i++) {
			characterTable [i].Reset ();
		}
	}
	
	/// <summary>
	/// Clears every entry, forces a garbage collection, then restarts the asynchronous load; the
	/// data is not usable again until loaded becomes true.
	/// </summary>
	public void Reload ()
	{
		Reset ();
		
		System.GC.Collect ();
		
		LoadData ();
	}

	/// <summary>
	/// No bounds check is done: charID must lie between 0 and MAX_CHARACTER_DEFINE - 1, or the
	/// array index throws.
	/// </summary>
	public AS_CharacterDefine GetCharDefine (int charID)
	{
		return characterTable [charID];
	}

	IEnumerator GetJSONUpdate ()
	{
		AS_Tracer tracer = new AS_Tracer ("AS_CharacterTable.GetJSONUpdate");
		float elapsedTime = 0f;

		string dataText = "";
		// The downloaded bundle is tried on devices, and in the editor only when the debug flag
		// asks for it.
		if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle
		    || (Application.platform != RuntimePlatform.OSXEditor
			    && Application.platform != RuntimePlatform.WindowsEditor)) {
			string downloadPath = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
			// A missing file leaves dataText empty, so the StreamingAssets copy is used instead.
			if (File.Exists (downloadPath)) {
				downloadPath = "file://" + downloadPath;
				WWW www = new WWW (downloadPath);
				yield return www;
				if (www.assetBundle != null) {
					if (www.assetBundle.mainAsset != null) {
						// The bundle's main asset is a TextAsset holding the JSON. It is
						// instantiated before Unload(false), which frees the bundle but keeps
						// objects already loaded from it.
						TextAsset textAsset = (TextAsset)Instantiate (www.assetBundle.mainAsset);
						dataText = textAsset.text;
						AS_Log.Log (">>> AS_CharacterTable load asset bundle");
					}
					www.assetBundle.Unload (false);
				}

				www.Dispose ();
			}
		}
		// Reached when the bundle path was skipped, the file was absent, or the bundle had no main
		// asset.
		if (dataText == "") {
			string filepath;
			filepath = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
			if (Application.platform != RuntimePlatform.Android)
				filepath = "file://" + filepath;
		
			WWW www = null;
			try {
				www = new WWW (filepath);
			} catch (System.Exception e) {
				AS_Log.Error ("ERROR: GetJSONUpdate fail. File:" + NAME);
				AS_Log.Error ("Exception:" + e.ToString ());
			}
	
			// Polls once per frame, summing frame time, and gives up after
			// AS_Define.DEFAULT_READ_TIMEOUT seconds.
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if (elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT) {
					break;
				}
		
				yield return null;
			}
	
			// A timeout or WWW error ends the coroutine here, so loaded stays false and no entry
			// is touched.
			if (!www.isDone || !string.IsNullOrEmpty (www.error)) {
				AS_Log.Error (string.Format ("www fail!\n{0}", www.error));
				yield break;
			}
	
			dataText = www.text;
		}
		if (AS_GlobalData.Instance.isDebugShowLoadFileLog) {
			AS_Log.Log ("Elapased Time: " + elapsedTime);
		}

		// Parse returns null for text it cannot read; that case is logged rather than parsed.
		jsonObject = (JSONObject)JSONObject.Parse (dataText);
		if (jsonObject != null) {
			ParseCharacterTable (jsonObject);
		} else {
			AS_Log.Error ("Invalid file: " + NAME);
		}
	
		tracer.Exit ();
		tracer = null;

		loaded = true;
	}
	
	void ParseCharacterTable (JSONObject jsonObject)
	{
		// Only top-level keys matching "character" case-insensitively, with an array value, are
		// read; array elements that are not objects are skipped.
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "character", true) == 0 && entry.Value.Type == JSONValueType.Array) {
				IEnumerator<JSONValue> Array = entry.Value.Array.GetEnumerator ();
				while (Array.MoveNext()) {
					if (Array.Current.Type == JSONValueType.Object)
						ParseCharacterJSONObject (Array.Current.Obj);
				}
			} 
		}
	}
	
	void ParseCharacterJSONObject (JSONObject jsonObject)
	{
		// Keys are applied in the order they appear. charID starts at 0, so any field listed
		// before "id" goes into entry 0. The id value must also be a valid array index.
		int charID = 0;
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "id", true) == 0) {
				charID = (int)entry.Value.Number;
				characterTable [charID].ID = charID;
			} else if (string.Compare (entry.Key, "name", true) == 0) {
				characterTable [charID].name = entry.Value.Str;
			} else if (string.Compare (entry.Key, "rare", true) == 0) {
				characterTable [charID].rare = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "sex", true) == 0) {
				characterTable [charID].sex = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "element", true) == 0) {
				characterTable [charID].element1 = AS_Define.ParseElement (entry.Value.Str);
			} else if (string.Compare (entry.Key, "type", true) == 0) {
				characterTable [charID].type1 = (AS_UnitType)((int)entry.Value.Number);
			} else if (string.Compare (entry.Key, "race", true) == 0) {
				characterTable [charID].race = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "race2", true) == 0) {
				characterTable [charID].race2 = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "size", true) == 0) {
				characterTable [charID].size = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "cost", true) == 0) {
				characterTable [charID].cost = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "maxLevel", true) == 0) {
				characterTable [charID].maxLevel = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "skill", true) == 0) {
				characterTable [charID].skill = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "skillUpGroup", true) == 0) {
				characterTable [charID].skillUpGroup = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "leaderSkill", true) == 0) {
				characterTable [charID].leaderSkill = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "sp", true) == 0) {
				characterTable [charID].SP = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "maxSkillLevel", true) == 0) {
				characterTable [charID].maxSkillLevel = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "expTable", true) == 0) {
				// Uses the first letter as an offset from 'A', so "a" or "A" gives 0 and "C" gives
				// 2.
				characterTable [charID].expTableID = (int)entry.Value.Str.ToUpper () [0] - 0x41;
			} else if (string.Compare (entry.Key, "terrainSkillPool", true) == 0) {
				characterTable [charID].terrainSkillPool = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "fixedPrice", true) == 0) {
				characterTable [charID].fixedPrice = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "fixedExp", true) == 0) {
				characterTable [charID].fixedExp = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "ability", true) == 0) {
				// The list is cleared first, so a reload replaces the abilities. The value may be
				// an array of numbers or a single number; any other type leaves the list empty.
				characterTable [charID].abilityList.Clear ();
				if (entry.Value.Type == JSONValueType.Array) {
					IEnumerator<JSONValue> Array = entry.Value.Array.GetEnumerator ();
					while (Array.MoveNext()) {
						int key = (int)Array.Current.Number;
						characterTable [charID].abilityList.Add (key);
					}
				} else if (entry.Value.Type == JSONValueType.Number) {
					int key = (int)entry.Value.Number;
					characterTable [charID].abilityList.Add (key);
				}
			} else if (string.Compare (entry.Key, "effectFile1", true) == 0) {
				characterTable [charID].SetEffectFile (1, entry.Value.Str);
			} else if (string.Compare (entry.Key, "effectFile2", true) == 0) {
				characterTable [charID].SetEffectFile (2, entry.Value.Str);
			} else if (string.Compare (entry.Key, "cutInOffsetX", true) == 0) {
				characterTable [charID].cutInOffsetX = (float)entry.Value.Number;
			} else if (string.Compare (entry.Key, "barrierOffsetX", true) == 0) {
				characterTable [charID].barrierOffsetX = (float)entry.Value.Number;
			} else if (string.Compare (entry.Key, "barrierOffsetY", true) == 0) {
				characterTable [charID].barrierOffsetY = (float)entry.Value.Number;
			} else if (string.Compare (entry.Key, "Ultra", true) == 0) {
				// Any nonzero number counts as true here, while spCard below needs a positive one,
				// so -1 sets UltraFlag but not spCard.
				characterTable [charID].UltraFlag = entry.Value.Number != 0;
			} else if (string.Compare (entry.Key, "Album", true) == 0) {
				characterTable [charID].AlbumFlag = entry.Value.Number != 0;
			} else if (string.Compare (entry.Key, "Voice", true) == 0) {
				ParseCharacterVoice (characterTable [charID], entry.Value.Obj);
			} else if (string.Compare (entry.Key, "syncGroup", true) == 0) {
				characterTable [charID].syncGroup = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "keepFoodAdd", true) == 0) {
				characterTable [charID].keepFoodAdd = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "foodHpAdd", true) == 0) {
				characterTable [charID].foodHpAdd = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "foodAtkAdd", true) == 0) {
				characterTable [charID].foodAtkAdd = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "foodDefAdd", true) == 0) {
				characterTable [charID].foodDefAdd = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "foodHelAdd", true) == 0) {
				characterTable [charID].foodHelAdd = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "downType", true) == 0) {
				characterTable [charID].downType = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "spCard", true) == 0) {
				characterTable [charID].spCard = (entry.Value.Number > 0) ? true : false;
			}
		}
	}

	/// <summary>
	/// Searches the kept JSON tree rather than characterTable. It returns the first character
	/// object whose numeric id equals charID, or null when none matches.
	/// </summary>
	public JSONObject FindCharacterJSONObject (int charID)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "character", true) == 0 && entry.Value.Type == JSONValueType.Array) {
				IEnumerator<JSONValue> Array = entry.Value.Array.GetEnumerator ();
				while (Array.MoveNext()) {
					if (Array.Current.Type == JSONValueType.Object) {
						double id = Array.Current.Obj.GetNumber ("id");
						if (id == charID) {
							return Array.Current.Obj;
						}
					}
				}
			} 
		}
		return null;
	}

	/// <summary>
	/// Appends the object to every "character" array in the kept tree. characterTable is not
	/// updated, so the new entry is only seen by FindCharacterJSONObject and SaveData until the
	/// tree is saved and loaded again.
	/// </summary>
	public void AddCharacterJSONObject (JSONObject newObject)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "character", true) == 0 && entry.Value.Type == JSONValueType.Array) {
				entry.Value.Array.Add (newObject);
			} 
		}
	}
	
	/// <summary>
	/// Each recognised key replaces its list only when its value is an array. A missing key or a
	/// non-array value leaves that list as it was, and unknown keys are ignored.
	/// </summary>
	void ParseCharacterVoice (AS_CharacterDefine CharTable, JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "Apr", true) == 0) {
				if (entry.Value.Type == JSONValueType.Array) {
					CharTable.Voice.Appear.Clear ();
					IEnumerator<JSONValue> Array = entry.Value.Array.GetEnumerator ();
					while (Array.MoveNext()) {
						CharTable.Voice.Appear.Add (Array.Current.Str);
					}
				}
			} else if (string.Compare (entry.Key, "Atk", true) == 0) {
				if (entry.Value.Type == JSONValueType.Array) {
					CharTable.Voice.Attack.Clear ();
					IEnumerator<JSONValue> Array = entry.Value.Array.GetEnumerator ();
					while (Array.MoveNext()) {
						CharTable.Voice.Attack.Add (Array.Current.Str);
					}
				}
			} else if (string.Compare (entry.Key, "Sk", true) == 0) {
				if (entry.Value.Type == JSONValueType.Array) {
					CharTable.Voice.Skill.Clear ();
					IEnumerator<JSONValue> Array = entry.Value.Array.GetEnumerator ();
					while (Array.MoveNext()) {
						CharTable.Voice.Skill.Add (Array.Current.Str);
					}
				}
			} else if (string.Compare (entry.Key, "W", true) == 0) {
				if (entry.Value.Type == JSONValueType.Array) {
					CharTable.Voice.Win.Clear ();
					IEnumerator<JSONValue> Array = entry.Value.Array.GetEnumerator ();
					while (Array.MoveNext()) {
						CharTable.Voice.Win.Add (Array.Current.Str);
					}
				}
			}
		}
	}

	/// <summary>
	/// Overwrites the StreamingAssets JSON with the tab-formatted tree; a later load reads this
	/// file only when no downloaded bundle supplies the data.
	/// </summary>
	void SaveCharacterTable (JSONObject jsonObject)
	{
		string FilePath;
		FilePath = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
		File.WriteAllText (FilePath, jsonObject.ToTabString ());
	}
	
	/// <summary>
	/// Marks the table as not loaded and starts the coroutine. It returns at once, before any data
	/// is read.
	/// </summary>
	public void LoadData ()
	{
		loaded = false;
		StartCoroutine (GetJSONUpdate ());
	}
	
	public void SaveData ()
	{
		SaveCharacterTable (jsonObject); 
	}

}
