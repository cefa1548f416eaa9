/*
 * Loads three id-keyed tables of character placement data (position, background position, shadow
 * position, scale, shadow scale and a shadow flag) from JSON and writes them back to disk. A
 * persistent singleton creates empty tables in Awake and starts loading in Start. LoadData runs a
 * coroutine that prefers a downloaded asset bundle and falls back to the JSON under streaming
 * assets, then ParseJson fills the tables. The "Version" number picks the entry format: 100 or
 * less means one key per vector, and above 100 means one flat 16-value "data" array. SaveData and
 * SaveDataNew write those two formats.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections;
using System.Collections.Generic;

public class AS_CharacterFullPosTable : MonoBehaviour {
	private static AS_CharacterFullPosTable instance;
	
	/// <summary>
	/// The getter finds an existing component in the scene or creates a GameObject holding one;
	/// adding the component runs Awake, which calls Init, so the tables exist before the first
	/// caller uses them.
	/// </summary>
	public static AS_CharacterFullPosTable Instance {
	    get {
	        if(instance == null)
	        {
	            instance = (AS_CharacterFullPosTable) FindObjectOfType(typeof(AS_CharacterFullPosTable));
	            if (instance == null)
	            {
	                GameObject container = new GameObject();
	                container.name = "CharacterFullPosTable";
	                instance = (AS_CharacterFullPosTable) container.AddComponent(typeof(AS_CharacterFullPosTable));
	            }
	        }
	        return instance;
	    }
	}

	/// <summary>
	/// Keyed by entry id, and only entries whose id is above zero are stored; PosMTable and
	/// PosLTable hold the "CharFullMPos" and "CharFullLPos" arrays the same way.
	/// </summary>
	public Dictionary<int, AS_CharPosDefine> PosTable;
	public Dictionary<int, AS_CharPosDefine> PosMTable;
	public Dictionary<int, AS_CharPosDefine> PosLTable;
	public JSONObject jsonObject; 
	private readonly string NAME = "AS_CharacterFullPosDefine";

	/// <summary>
	/// Set from the file's "Version" key, and Reset does not clear it, so a file without that key
	/// is parsed with the version left by the previous load (0 at start, which selects the per-key
	/// format).
	/// </summary>
	public int version = 0;
	/// <summary>
	/// Set true when GetJSONUpdate reaches its end, which includes after a parse exception; it
	/// stays false if the editor file cannot be opened or if the WWW read fails or times out.
	/// </summary>
	public bool loaded = false;
	public bool notExist = false;

	// Use this for initialization
	void Awake () 
	{
		// A second copy, such as one placed in a later scene, destroys its whole GameObject, so
		// only the first instance survives scene loads.
		if(instance != null && instance != this) 
		{
			Destroy(gameObject);
		}
		else
		{
			DontDestroyOnLoad(this.gameObject);
			instance = this;
			Init ();
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		LoadData ();
	}

	/// <summary>
	/// Needs Init to have created the tables first; version and jsonObject are left as they are.
	/// </summary>
	public void Reset () 
	{
		//Clear the old table
		PosTable.Clear (); 
		PosMTable.Clear (); 
		PosLTable.Clear (); 
		loaded = false;
		notExist = false;
	}
	
	public void Reload()
	{
		// Clearing first matters because ParseJson clears a table only when its array is
		// non-empty, so without Reset an empty or missing array would keep the old entries.
		Reset ();

		System.GC.Collect();

		LoadData ();
	}


	public void Init()
	{
		PosTable = new Dictionary<int, AS_CharPosDefine>();
		PosMTable = new Dictionary<int, AS_CharPosDefine>();
		PosLTable = new Dictionary<int, AS_CharPosDefine>();
	}
	
	/// <summary>
	/// Tries two sources in order: the asset bundle under persistentDataPath/GameData, then the
	/// JSON file under streaming assets. Callers learn the outcome only through loaded and
	/// notExist, since nothing waits on this coroutine.
	/// </summary>
	private IEnumerator GetJSONUpdate()
	{
		float elapsedTime = 0f;
		string dataText = "";
		
		// In the Windows or macOS editor the bundle is skipped unless
		// isDebugEditorDownloadAssetBundle is set, so editor runs read the JSON source directly.
		if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || 
			(Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor))
		{
			string url = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
			if (System.IO.File.Exists(url))
			{
				url = "file://" + url;
				WWW www = new WWW(url);
				yield return www;
				
				if (www.assetBundle != null)
				{
					if (www.assetBundle.mainAsset != null)
					{
						// The main asset is instantiated as a TextAsset copy so its text is read
						// before Unload(false) frees the bundle.
						TextAsset textAsset = (TextAsset) Instantiate(www.assetBundle.mainAsset);
						dataText = textAsset.text;
					}
					www.assetBundle.Unload(false);
					
					AS_Log.Log(">>> AS_CharacterFullPosTable load asset bundle");
				}
				
				www.Dispose();	
			}
		}

		// Reached when no bundle file exists, the bundle did not load, or it had no main asset.
		if(dataText == "")
		{
			string url = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
		
			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				yield return null;
				System.IO.StreamReader sr = null;
				// If the file cannot be opened, the coroutine ends with loaded still false and
				// notExist unchanged.
				try 
				{
					sr = System.IO.File.OpenText(url);
				}
				catch (System.Exception e)
				{
					AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
					AS_Log.Error("Exception:" + e.ToString());
					yield break;
				}
				
				dataText = sr.ReadToEnd();
				sr.Close();
				sr.Dispose();
			}
			else 
			{
				if (Application.platform != RuntimePlatform.Android)
				{
					url = "file://" + url;
				}
				
				WWW www = new WWW(url);
				// Polls once per frame and adds each frame's deltaTime, so the loop stops once the
				// summed time passes AS_Define.DEFAULT_READ_TIMEOUT seconds.
				while (!www.isDone)
				{
					elapsedTime += Time.deltaTime;
					if (elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT)
					{
						break;
					}
					yield return null;
				}
				
				// A timeout leaves isDone false, so both a timeout and a WWW error set notExist
				// and end the coroutine with loaded still false.
				if (!www.isDone || !string.IsNullOrEmpty(www.error))
				{
					AS_Log.Log("Error or time out : " + www.error);
					notExist = true;
					yield break;
				}	
				
				dataText = www.text;
			}
		}
		
		// Exceptions from the entry parsers land here, such as a duplicate id in the newer format.
		// Entries added before the exception stay in their tables, and loaded is still set
		// afterwards.
		try
		{
			JSONObject JObj = JSONObject.Parse(dataText);
			if (JObj != null)
			{
				ParseJson(JObj);				
			}
			else
			{
				notExist = true;
				AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
			}
		}
		catch (System.Exception e)
		{
			AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
			AS_Log.Error("Exception:" + e.ToString());
		}	

		loaded = true;
	}

	/// <summary>
	/// The three arrays are handled alike: a missing key or an empty array leaves that table as it
	/// was, otherwise the table is cleared and refilled. Version is read first because it picks the
	/// parser. For example, a file saved by SaveData (Version 100) goes through
	/// ParsePosTableJSONObject, and one saved by SaveDataNew (Version 101) goes through
	/// ParsePosTableJSONObjectNew.
	/// </summary>
	private void ParseJson(JSONObject JObj)
	{
		JSONValue jval;

		jval = JObj.GetValue("Version");
		if (jval != null)
		{
			version = (int)jval.Number;
		}

		jval = JObj.GetValue("CharFullPos");
		if (jval != null && jval.Type == JSONValueType.Array) 
		{
			AS_Log.Log ("CharFullPos list Length " + jval.Array.Length);
			if (jval.Array.Length > 0) 
			{
				//Clear the old table
				PosTable.Clear (); 
				
				if (version > 100) {
					foreach(JSONValue temp in jval.Array)
					{
						ParsePosTableJSONObjectNew(temp.Obj, PosTable);
					}
				} else {
					foreach(JSONValue temp in jval.Array)
					{
						ParsePosTableJSONObject(temp.Obj, PosTable);
					}
				}
			}
		}

		jval = JObj.GetValue("CharFullMPos");
		if (jval != null && jval.Type == JSONValueType.Array) 
		{
			AS_Log.Log ("CharFullMPos list Length " + jval.Array.Length);
			if (jval.Array.Length > 0) 
			{
				//Clear the old table
				PosMTable.Clear (); 
				
				if (version > 100) {
					foreach(JSONValue temp in jval.Array)
					{
						ParsePosTableJSONObjectNew(temp.Obj, PosMTable);
					}
				} else {
					foreach(JSONValue temp in jval.Array)
					{
						ParsePosTableJSONObject(temp.Obj, PosMTable);
					}
				}
			}
		}

		jval = JObj.GetValue("CharFullLPos");
		if (jval != null && jval.Type == JSONValueType.Array) 
		{
			AS_Log.Log ("CharFullMPos list Length " + jval.Array.Length);
			if (jval.Array.Length > 0) 
			{
				//Clear the old table
				PosLTable.Clear (); 
				
				if (version > 100) {
					foreach(JSONValue temp in jval.Array)
					{
						ParsePosTableJSONObjectNew(temp.Obj, PosLTable);
					}
				} else {
					foreach(JSONValue temp in jval.Array)
					{
						ParsePosTableJSONObject(temp.Obj, PosLTable);
					}
				}
			}
		}
	}

	/// <summary>
	/// Keys match case-insensitively, and each vector key expects an array whose first three
	/// numbers become x, y and z. Keys not listed are ignored, and absent fields keep the values a
	/// new AS_CharPosDefine starts with.
	/// </summary>
	private void ParsePosTableJSONObject(JSONObject jsonObject, Dictionary<int, AS_CharPosDefine> list)
	{
		AS_CharPosDefine charPosDefine = new AS_CharPosDefine();
		
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare(pair.Key, "id", true) == 0) {
				charPosDefine.id = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key, "Pos", true) == 0) {
				charPosDefine.Pos = new Vector3((float)pair.Value.Array[0].Number, (float)pair.Value.Array[1].Number, (float)pair.Value.Array[2].Number);
			}
			else if (string.Compare(pair.Key, "PosBG", true) == 0) {
				charPosDefine.PosBG = new Vector3((float)pair.Value.Array[0].Number, (float)pair.Value.Array[1].Number, (float)pair.Value.Array[2].Number);
			}
			else if (string.Compare(pair.Key, "PosShd", true) == 0) {
				charPosDefine.PosShd = new Vector3((float)pair.Value.Array[0].Number, (float)pair.Value.Array[1].Number, (float)pair.Value.Array[2].Number);
			}
			else if (string.Compare(pair.Key, "Scale", true) == 0) {
				charPosDefine.Scale = new Vector3((float)pair.Value.Array[0].Number, (float)pair.Value.Array[1].Number, (float)pair.Value.Array[2].Number);
			}
			else if (string.Compare(pair.Key, "ScaleShd", true) == 0) {
				charPosDefine.ScaleShd = new Vector3((float)pair.Value.Array[0].Number, (float)pair.Value.Array[1].Number, (float)pair.Value.Array[2].Number);
			}

			if (string.Compare (pair.Key, "ShadowEnable", true) == 0) {
					charPosDefine.ShadowEnable = pair.Value.Boolean;
			}
		}

		// An id that is 0, negative or missing drops the entry; a duplicate id is logged here and
		// the first entry with that id is kept.
		if (charPosDefine.id > 0) {
			try{
				list.Add(charPosDefine.id, charPosDefine);
			}
			catch (System.Exception e)
			{
				AS_Log.Error("ERROR: File : " + NAME + " ID: " + charPosDefine.id);
				AS_Log.Error("Exception:" + e.ToString());
			}
		}
	}
	
	/// <summary>
	/// Starts the loader and finishes after one frame without waiting for it, so callers have to
	/// poll loaded.
	/// </summary>
	private IEnumerator WaitDataAndStart()
	{
		StartCoroutine(GetJSONUpdate());
		yield return null;
	}
	
	public void LoadData()
	{
		loaded = false;

		// Started by name, so StopCoroutine("WaitDataAndStart") can stop it.
		StartCoroutine("WaitDataAndStart");
	}

	/// <summary>
	/// Writes Version 100, so a reload reads these entries back with the per-key parser. The same
	/// text goes to streaming assets and to Assets/Patch/GameData, and WriteAllText throws if
	/// either folder is missing.
	/// </summary>
	public void SaveData()
	{
		JSONObject JObj = new JSONObject ();
		JObj ["Version"] = 100;

		JSONArray ja = new JSONArray ();	
		foreach (KeyValuePair<int, AS_CharPosDefine> pair in PosTable) {
			ja.Add (ParesObject (pair));
		}
		JObj ["CharFullPos"] = ja;

		ja = new JSONArray ();	
		foreach (KeyValuePair<int, AS_CharPosDefine> pair in PosMTable) {
			ja.Add (ParesObject (pair));
		}
		JObj ["CharFullMPos"] = ja;

		ja = new JSONArray ();	
		foreach (KeyValuePair<int, AS_CharPosDefine> pair in PosLTable) {
			ja.Add (ParesObject (pair));
		}
		JObj ["CharFullLPos"] = ja;
	
		string path = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
	 	
		System.IO.File.WriteAllText(path, JObj.ToTabString());
	 
		//Save data to Assets/Patch
		path = Application.dataPath + "/Patch/GameData/" + NAME + ".json";
		System.IO.File.WriteAllText(path, JObj.ToTabString());
	}

	/// <summary>
	/// The reverse of ParsePosTableJSONObject: the dictionary key becomes "id" and each vector
	/// becomes a three-number array.
	/// </summary>
	private JSONObject ParesObject(KeyValuePair<int, AS_CharPosDefine> pair)
	{
		JSONObject obj = new JSONObject();
		
		obj["id"] = pair.Key;
		
		JSONArray ja = new JSONArray ();
		ja.Add(pair.Value.Pos.x);
		ja.Add(pair.Value.Pos.y);
		ja.Add(pair.Value.Pos.z);
		obj["Pos"] = ja;
		
		ja = new JSONArray ();
		ja.Add(pair.Value.PosBG.x);
		ja.Add(pair.Value.PosBG.y);
		ja.Add(pair.Value.PosBG.z);
		obj["PosBG"] = ja;
		
		ja = new JSONArray ();
		ja.Add(pair.Value.PosShd.x);
		ja.Add(pair.Value.PosShd.y);
		ja.Add(pair.Value.PosShd.z);
		obj["PosShd"] = ja;
		
		ja = new JSONArray ();
		ja.Add(pair.Value.Scale.x);
		ja.Add(pair.Value.Scale.y);
		ja.Add(pair.Value.Scale.z);
		obj["Scale"] = ja;
		
		ja = new JSONArray ();
		ja.Add(pair.Value.ScaleShd.x);
		ja.Add(pair.Value.ScaleShd.y);
		ja.Add(pair.Value.ScaleShd.z);
		obj["ScaleShd"] = ja;
	
		obj["ShadowEnable"] = pair.Value.ShadowEnable;
				
		return obj;
	}


	/// <summary>
	/// Reads the flat "data" array at fixed offsets: 0-2 Pos, 3-5 PosBG, 6-8 PosShd, 9-11 Scale,
	/// 12-14 ScaleShd, and 15 the shadow flag. A duplicate id is not caught here, so
	/// Dictionary.Add's exception stops the whole parse in GetJSONUpdate.
	/// </summary>
	private void ParsePosTableJSONObjectNew(JSONObject jsonObject, Dictionary<int, AS_CharPosDefine> list)
	{
		AS_CharPosDefine charPosDefine = new AS_CharPosDefine();
		
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare(pair.Key, "id", true) == 0) {
				charPosDefine.id = (int)pair.Value.Number;
			}
			else if (string.Compare(pair.Key, "data", true) == 0) {
				JSONArray data = pair.Value.Array;
				charPosDefine.Pos = new Vector3((float)data[0].Number, (float)data[1].Number, (float)data[2].Number);
				charPosDefine.PosBG = new Vector3((float)data[3].Number, (float)data[4].Number, (float)data[5].Number);
				charPosDefine.PosShd = new Vector3((float)data[6].Number, (float)data[7].Number, (float)data[8].Number);
				charPosDefine.Scale = new Vector3((float)data[9].Number, (float)data[10].Number, (float)data[11].Number);
				charPosDefine.ScaleShd = new Vector3((float)data[12].Number, (float)data[13].Number, (float)data[14].Number);
				charPosDefine.ShadowEnable = data[15].Boolean;
			}
		}

		if (charPosDefine.id > 0) {
			list.Add(charPosDefine.id, charPosDefine);
		}
	}

	/// <summary>
	/// Writes Version 101, which is above 100, so ParseJson reads the result back with
	/// ParsePosTableJSONObjectNew.
	/// </summary>
	public void SaveDataNew()
	{
		JSONObject JObj = new JSONObject ();
		JObj ["Version"] = 101;
		
		JSONArray ja = new JSONArray ();	
		foreach (KeyValuePair<int, AS_CharPosDefine> pair in PosTable) {
			ja.Add (ParesObjectNew (pair));
		}
		JObj ["CharFullPos"] = ja;
		
		ja = new JSONArray ();	
		foreach (KeyValuePair<int, AS_CharPosDefine> pair in PosMTable) {
			ja.Add (ParesObjectNew (pair));
		}
		JObj ["CharFullMPos"] = ja;
		
		ja = new JSONArray ();	
		foreach (KeyValuePair<int, AS_CharPosDefine> pair in PosLTable) {
			ja.Add (ParesObjectNew (pair));
		}
		JObj ["CharFullLPos"] = ja;
		
		string path = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
		
		System.IO.File.WriteAllText(path, JObj.ToTabString());
		
		//Save data to Assets/Patch
		path = Application.dataPath + "/Patch/GameData/" + NAME + ".json";
		System.IO.File.WriteAllText(path, JObj.ToTabString());
	}
	
	/// <summary>
	/// The 16 values must stay in the order that ParsePosTableJSONObjectNew reads them; for
	/// example, Scale.x is element 9.
	/// </summary>
	private JSONObject ParesObjectNew(KeyValuePair<int, AS_CharPosDefine> pair)
	{
		JSONObject obj = new JSONObject();
		
		obj["id"] = pair.Key;
	
		JSONArray ja = new JSONArray ();
		ja.Add(pair.Value.Pos.x);
		ja.Add(pair.Value.Pos.y);
		ja.Add(pair.Value.Pos.z);
		ja.Add(pair.Value.PosBG.x);
		ja.Add(pair.Value.PosBG.y);
		ja.Add(pair.Value.PosBG.z);
		ja.Add(pair.Value.PosShd.x);
		ja.Add(pair.Value.PosShd.y);
		ja.Add(pair.Value.PosShd.z);
		ja.Add(pair.Value.Scale.x);
		ja.Add(pair.Value.Scale.y);
		ja.Add(pair.Value.Scale.z);
		ja.Add(pair.Value.ScaleShd.x);
		ja.Add(pair.Value.ScaleShd.y);
		ja.Add(pair.Value.ScaleShd.z);
		ja.Add(pair.Value.ShadowEnable);
		obj["data"] = ja;
		
		return obj;
	}
}
