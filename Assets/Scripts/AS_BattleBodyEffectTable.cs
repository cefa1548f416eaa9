/*
 * Holds per-character body effect entries loaded from JSON and can write them back as
 * per-character JSON files. LoadData clears the table and starts WaitDataAndStart. That coroutine
 * waits for the character and level tables, then picks a loader. On a device, or with the editor
 * debug flag, it reads one packed bundle keyed by character ID. In the editor it reads each
 * character's own JSON file through LoadSingleBodyEffect. Every loader ends in
 * ParseBodyEffectList, which appends entries to effectTable[charID] and then sets loaded.
 * UpgradeBodyEffectFile reloads through GetJSONUpdate, waits for loaded, then rewrites every
 * character's file.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

//--------------------------------------------
// AS_BattleBodyEffect
//
public class AS_BattleBodyEffect {
	/// <summary>
	/// GetData matches against this value; when several entries share a mode, the one parsed first
	/// is returned.
	/// </summary>
	public int				mode;			// モード
	public AS_EffectType	effectType;		// エフェクトの種類
	public int				effectFileID;	// エフェクトデータのID
	public int				effect;			// エフェクトα補正
	public string			particleName;	// パーティクルの名称
	public float			posX;			// xの位置
	public float			posY;			// yの位置
	public float			posZ;			// zの位置
}
//--------------------------------------------
// AS_BattleBodyEffectList
//
public class AS_BattleBodyEffectList {
	public List<AS_BattleBodyEffect> dataList = new List<AS_BattleBodyEffect>();	// このデータで使用するデータ
	/// <summary>
	/// There are three slots, but parsing and saving only touch indexes 1 and 2
	/// (effectFile1/effectFile2), so slot 0 keeps its preset name.
	/// </summary>
	public string[] effectFile = {	"Effect01Prefab",
									"",
									"" };

	/// <summary>
	/// There is no bounds check, so an i outside 0..2 throws IndexOutOfRangeException.
	/// </summary>
	public string GetEffectFile(int i) {
		return effectFile[i];
	}
	public void SetEffectFile(int i, string file) {
		effectFile[i] = file;
	}
	/// <summary>
	/// Only the entry list is cleared; the effectFile names stay across a reset.
	/// </summary>
	public void Reset() {
		dataList.Clear();
	}
	//--------------------------------------------
	// データを１つ取る
	//
	public AS_BattleBodyEffect GetData(int modeID)
	{
		// A linear scan that returns the first entry whose mode equals modeID, or null when the
		// list is empty or nothing matches.
		if (dataList.Count == 0)
		{
			return null;
		}

		foreach (var data in dataList)
		{
			if (data.mode == modeID)
			{
				return data;
			}
		}

		return null;
	}
	//--------------------------------------------
	// 全データを出力
	//
	public JSONArray BuildJSONObject() {
		// Each entry is converted by the singleton, so calling this creates a table object through
		// Instance if none exists; the output keeps dataList order.
		var bodyEffectList = new JSONArray();

		foreach (var curBodyEffect in dataList) {
			var bodyEffect = AS_BattleBodyEffectTable.Instance.BuildBodyEffectJSONObject(curBodyEffect);

			bodyEffectList.Add(bodyEffect);
		}
		return bodyEffectList;
	}

}
//--------------------------------------------
// AS_BattleBodyEffectTable
//
public class AS_BattleBodyEffectTable : MonoBehaviour {
	private static AS_BattleBodyEffectTable instance;

	public AS_BattleBodyEffectList[] effectTable;

	// json読み込み用
	public JSONObject jsonObject;
	public bool loaded = false;

	/// <summary>
	/// Finds the scene's table, or creates a GameObject named BodyEffect and adds one. AddComponent
	/// runs Awake at once, which registers the component and runs Init before the cast result is
	/// stored.
	/// </summary>
	public static AS_BattleBodyEffectTable Instance {
		get {
			if(instance == null) {
				instance = (AS_BattleBodyEffectTable)FindObjectOfType(typeof(AS_BattleBodyEffectTable));
				if(instance == null) {
					var obj = new GameObject();
					obj.name = "BodyEffect";
					instance = (AS_BattleBodyEffectTable)obj.AddComponent(typeof(AS_BattleBodyEffectTable));
				}
			}
			return instance;
		}
	}
	//-------------------------------------------------------------------------
	// Functions
	//
	void Awake () {
		// A second table destroys its own GameObject. The first one survives scene loads and
		// allocates effectTable.
		if(instance && instance != this) {
			Destroy(gameObject);
		} else {
			DontDestroyOnLoad(gameObject);
			instance = this;
			Init();
		}
	}
	void Start () {
	}
	//--------------------------------------------
	// データを初期化
	//
	public void Init()
	{
		// There is one list per character slot. Every parse path indexes this array directly by
		// character ID, so IDs must lie in 0..MAX_CHARACTER_DEFINE-1.
		effectTable = new AS_BattleBodyEffectList[AS_Define.MAX_CHARACTER_DEFINE];

		for (int i = 0; i < AS_Define.MAX_CHARACTER_DEFINE; ++i)
		{
			effectTable[i] = new AS_BattleBodyEffectList();
		}
	}

	/// <summary>
	/// Reads the single packed bundle whose top-level keys are character IDs. A downloaded copy
	/// under persistentDataPath/GameData is preferred; otherwise the copy shipped in
	/// streamingAssets is used.
	/// </summary>
	IEnumerator GetPackJSONUpdate() {
		var tracer = new AS_Tracer("AS_BattleBodyEffectTable.GetPackJSONUpdate");

		string fname = "AS_AllBodyEffect";
		string dataText = "";

		{
			// && binds tighter than ||, so this runs when the debug flag is set or when not in
			// either editor.
			if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
				string url = Application.persistentDataPath + "/GameData/" + fname + ".unity3d";
				if (File.Exists(url))
				{
					url = "file://" + url;
					WWW www = new WWW(url);
					yield return www;
					if(www.assetBundle != null) {
						// Load and retrieve the AssetBundle
						if(www.assetBundle.mainAsset != null) {
							TextAsset textAsset = (TextAsset)Instantiate(www.assetBundle.mainAsset);
							dataText = textAsset.text;
						}
						// Unload(false) frees the bundle but keeps the TextAsset already
						// instantiated from it.
						www.assetBundle.Unload(false);
						AS_Log.Log(">>> " + fname + " load asset bundle");
					}
					www.Dispose();
				}
			}
			// No text was read from a downloaded bundle, so the bundle in streamingAssets is used
			// instead: folder /2/ on iPhone, /1/ elsewhere.
			if (dataText == "") {
				string url = Application.streamingAssetsPath + "/1/" + fname + ".unity3d";
				if (Application.platform == RuntimePlatform.IPhonePlayer) {
					url = Application.streamingAssetsPath + "/2/" + fname + ".unity3d";
				}
				AS_Log.Log("Load: url:" + url);

				if (Application.platform != RuntimePlatform.Android) url = "file://" + url;
				WWW www = null;
				try {
					www = new WWW(url);
				}catch(Exception e) {
					AS_Log.Warning("ERROR: GetJSONUpdate fail. File:" + url);
					AS_Log.Warning("Exception:" + e.ToString());
				}

				yield return www;
				if(www.assetBundle != null) {
					// Load and retrieve the AssetBundle
					TextAsset textAsset = (TextAsset)Instantiate(www.assetBundle.mainAsset);
					dataText = textAsset.text;
					www.assetBundle.Unload(false);
					AS_Log.Log(">>> " + fname + " load asset bundle in streamingAssets");
				}
				www.Dispose();
			}


		}

		jsonObject = JSONObject.Parse ( dataText );

		if(jsonObject != null) {
			// ParseAllBodyEffectList splits the object by character ID before filling each list.
			ParseAllBodyEffectList ( jsonObject );
		} else {
			AS_Log.Error("Invalid file: " + fname);
		}

		tracer.Exit();
		tracer = null;

		// This is set even when parsing failed, so loaded means the attempt finished, not that
		// data is present.
		loaded = true;
	}

	/// <summary>
	/// Runs synchronously despite being a coroutine. Every file is read in the loop, loaded is set,
	/// and only then is a single frame yielded.
	/// </summary>
	IEnumerator GetRawJSONUpdate() {
		var tracer = new AS_Tracer("AS_BattleBodyEffectTable.GetRawJSONUpdate");

		List<int> charIDList = new List<int>();
		// ID 0 is always loaded in addition to every character define whose ID is above zero.
		charIDList.Add(0);

		for(int iC=0; iC<AS_Define.MAX_CHARACTER_DEFINE; iC++) {
			int charID = AS_CharacterTable.Instance.characterTable[iC].ID;
			if (charID <= 0) {
				continue;
			}
			charIDList.Add(charID);
		}
		foreach (int charID in charIDList) {
			LoadSingleBodyEffect(charID);
		}

		tracer.Exit();
		tracer = null;

		loaded = true;
		yield return null;
	}

	IEnumerator GetJSONUpdate() {
		var tracer = new AS_Tracer("AS_BattleBodyEffectTable.GetJSONUpdate");

		List<int> charIDList = new List<int>();
		charIDList.Add(0);

		for(int iC=0; iC<AS_Define.MAX_CHARACTER_DEFINE; iC++) {
			int charID = AS_CharacterTable.Instance.characterTable[iC].ID;
			if (charID <= 0) {
				continue;
			}
			charIDList.Add(charID);
		}
		foreach (int charID in charIDList) {
			// The ID is zero-padded to four digits, e.g. 12 gives AS_BodyEffect0012.
			string fname = "AS_BodyEffect" + string.Format("{0:D4}", charID);
			float elapsedTime = 0;
			string dataText = "";

			{
				if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
					string url = Application.persistentDataPath + "/GameData/" + fname + ".unity3d";
					if (File.Exists(url))
					{
						url = "file://" + url;
						WWW www = new WWW(url);
						yield return www;
						if(www.assetBundle != null) {
							// Load and retrieve the AssetBundle
							if(www.assetBundle.mainAsset != null) {
								TextAsset textAsset = (TextAsset)Instantiate(www.assetBundle.mainAsset);
								dataText = textAsset.text;
							}
							www.assetBundle.Unload(false);
							AS_Log.Log(">>> " + fname + " load asset bundle");
						}
						www.Dispose();
					}
				}
				if (dataText == "") {
					string url = Application.streamingAssetsPath + "/Data/" + fname + ".json";

					if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {
						yield return null;
						StreamReader sr = null;
						try {
							sr = File.OpenText(url);
						}catch(Exception) {
							// A missing or unreadable file skips only this character; the loop
							// goes on with the next ID.
							continue;
						}

						dataText = sr.ReadToEnd();
						sr.Close();
						sr.Dispose();

					} else {
						if (Application.platform != RuntimePlatform.Android) url = "file://" + url;
						WWW www = null;
						try {
							www = new WWW(url);
						}catch(Exception e) {
							AS_Log.Warning("ERROR: GetJSONUpdate fail. File:" + url);
							AS_Log.Warning("Exception:" + e.ToString());
						}
						// Polls once per frame and adds deltaTime until the request finishes or
						// DEFAULT_READ_TIMEOUT seconds pass.
						while(!www.isDone) {
							elapsedTime += Time.deltaTime;
							if (elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT) break;
							yield return null;
						}
						if(!www.isDone || !string.IsNullOrEmpty(www.error)) {
							if (!AS_GlobalData.Instance.isDebugSkipLoadFileError) {
								AS_Log.Warning(string.Format("www fail!\n{0}", www.error));
							}
							// A timeout or error skips this character without parsing.
							continue;
						}
						dataText = www.text;
					}
					if(AS_GlobalData.Instance.isDebugShowLoadFileLog) {
						AS_Log.Log("Elapased Time: " + elapsedTime + " to load " + fname);
					}
				}


			}

			jsonObject = JSONObject.Parse ( dataText );

			if(jsonObject != null) {
				ParseBodyEffectList ( jsonObject, charID );
			} else {
				AS_Log.Error("Invalid file: " + fname);
			}
		}

		tracer.Exit();
		tracer = null;

		loaded = true;
	}

	//--------------------------------------------
	// 複数設定を受け取る
	//
	private void ParseAllBodyEffectList(JSONObject jsonObject) {
		// Each key is a character ID as text; for example "12" fills effectTable[12].
		// Convert.ToInt32 throws on a non-numeric key, and values that are not objects are
		// ignored.
		foreach (var curChar in jsonObject) {
			// キャラIDを得る
			int charID = Convert.ToInt32 ( curChar.Key );

			if (curChar.Value.Type == JSONValueType.Object) {
				ParseBodyEffectList(curChar.Value.Obj, charID);
			}
		}
	}
	protected void ParseBodyEffectList(JSONObject jsonObject, int charID) {
		// Entries are appended, never replaced, so the table must be Reset before loading again or
		// each entry appears twice.
		AS_BattleBodyEffectList curEffectList = effectTable[charID];

		// 各要素を順に読み込む
		foreach (var curParam in jsonObject) {
			if (String.Compare(curParam.Key, "effectFile1", true) == 0) {
				curEffectList.SetEffectFile(1, curParam.Value.Str);
			} else if (String.Compare(curParam.Key, "effectFile2", true) == 0) {
				curEffectList.SetEffectFile(2, curParam.Value.Str);
			} else if (String.Compare(curParam.Key, "effect", true) == 0 && curParam.Value.Type == JSONValueType.Array) {
				foreach (var curEffect in curParam.Value.Array) {
					if (curEffect.Type == JSONValueType.Object) {
						ParseBodyEffectJSONObject ( curEffect.Obj, curEffectList );
					}
				}
			}
		}
	}
	protected void ParseBodyEffectJSONObject(JSONObject jsonObject, AS_BattleBodyEffectList effectList)
	{
		AS_BattleBodyEffect data = new AS_BattleBodyEffect();

		// The entry is added before its fields are filled. Keys that are missing leave the
		// defaults (0, or null for particleName).
		effectList.dataList.Add ( data );

		foreach(var curParam in jsonObject) {
			if(String.Compare(curParam.Key, "mode", true) == 0) {
				// JSON numbers are doubles, and the cast truncates toward zero; for example 2.7
				// becomes 2.
				data.mode = (int)curParam.Value.Number;

			} else if(String.Compare(curParam.Key, "effectType", true) == 0) {
				data.effectType = (AS_EffectType)(int)curParam.Value.Number;

			} else if(String.Compare(curParam.Key, "effectFileID", true) == 0) {
				data.effectFileID = (int)curParam.Value.Number;

			} else if(String.Compare(curParam.Key, "particleName", true) == 0) {
				data.particleName = curParam.Value.Str;

			} else if(String.Compare(curParam.Key, "effect", true) == 0) {
				data.effect = (int)curParam.Value.Number;

			} else if(String.Compare(curParam.Key, "posX", true) == 0) {
				data.posX = (float)curParam.Value.Number;

			} else if(String.Compare(curParam.Key, "posY", true) == 0) {
				data.posY = (float)curParam.Value.Number;

			} else if(String.Compare(curParam.Key, "posZ", true) == 0) {
				data.posZ = (float)curParam.Value.Number;
			}
		}
	}

	/// <summary>
	/// Writes the same keys that ParseBodyEffectJSONObject reads, with every number stored as a
	/// double and effectType as its integer value.
	/// </summary>
	public JSONObject BuildBodyEffectJSONObject(AS_BattleBodyEffect bodyEffect) {
		var obj = new JSONObject();

		obj.Add("mode", (double)bodyEffect.mode);
		obj.Add("effectType", (double)(int)bodyEffect.effectType);
		obj.Add("effectFileID", (double)bodyEffect.effectFileID);
		obj.Add("effect", (double)bodyEffect.effect);
		obj.Add("particleName", bodyEffect.particleName);
		obj.Add("posX", (double)bodyEffect.posX);
		obj.Add("posY", (double)bodyEffect.posY);
		obj.Add("posZ", (double)bodyEffect.posZ);

		return obj;
	}


	IEnumerator WaitDataAndStart() {
		while(true) {
			// Polls each frame until the character and level tables report loaded and tipsWait is
			// clear.
			if (AS_CharacterTable.Instance.loaded && AS_LevelTable.Instance.loaded && !AS_GlobalData.Instance.tipsWait) {
				break;
			}
			yield return null;
		}

		// Uses the same platform test as the bundle branch of GetPackJSONUpdate: bundles on device
		// or with the debug flag, raw per-character files in the editor.
		if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
			StartCoroutine(GetPackJSONUpdate());
		} else {
			StartCoroutine(GetRawJSONUpdate());
		}
	}

	//--------------------------------------------
	// データを読み込む
	//
	public void LoadData()
	{
		Reset();
		StartCoroutine("WaitDataAndStart");

	}

	//--------------------------------------------
	// データをクリアする
	//
	public void Reset()
	{
		loaded = false;

		if(effectTable != null) {
			for(int i = 0; i < AS_Define.MAX_CHARACTER_DEFINE; ++i)
			{
				if (effectTable[i] != null) {
					effectTable[i].Reset();
				}
			}
		}
	}

	//--------------------------------------------
	// データをリロード
	//
	public void Reload()
	{
		// LoadData calls Reset again, so the table is cleared twice.
		Reset();

		System.GC.Collect();

		LoadData();
	}

	//--------------------------------------------
	// データをアップグレードする
	//
	public void UpgradeBodyEffectFile() {

		Reset();

		System.GC.Collect();

		// Reset has just cleared loaded, so the wait below cannot finish before this load
		// completes.
		StartCoroutine(GetJSONUpdate());

		StartCoroutine(WaitLoadBodyEffectAndUpgrade());
	}

	IEnumerator WaitLoadBodyEffectAndUpgrade() {
		while(true) {
			if (loaded) {
				break;
			}
			yield return null;
		}

		AS_Log.Warning("##################################");
		AS_Log.Warning("AS_BattleBodyEffectTable: UPGRADE START");
		// ID 0 is written first. The loop then starts at define 1 and skips IDs of zero or below.
		UpgradeSingleBodyEffect(0);
		for(int iC=1; iC<AS_Define.MAX_CHARACTER_DEFINE; iC++) {
			int charID = AS_CharacterTable.Instance.GetCharDefine(iC).ID;
			if (charID <= 0) {
				continue;
			}

			UpgradeSingleBodyEffect(charID);
		}
		AS_Log.Warning("##################################");
		AS_Log.Warning("AS_BattleBodyEffectTable: UPGRADE COMPLETE");
	}
	//--------------------------------------------
	// ひとつのキャラエフェクトを更新
	//
	void UpgradeSingleBodyEffect(int charID) {
		AS_BattleBodyEffectList curEffectList = effectTable[charID];

		string fname = "AS_BodyEffect" + string.Format("{0:D4}", charID);
		string filename = Application.dataPath + "/asdata/Effect/" + fname + ".json";

		var json = new JSONObject();

		json["id"]			= charID;
		json["effect"]		= curEffectList.BuildJSONObject();
		// The effect file names come from characterTable indexed by charID, not from this table's
		// list.
		json["effectFile1"]	= AS_CharacterTable.Instance.characterTable[charID].GetEffectFile(1);
		json["effectFile2"]	= AS_CharacterTable.Instance.characterTable[charID].GetEffectFile(2);

		// Overwrites the file in Application.dataPath/asdata/Effect, the same place
		// LoadSingleBodyEffect reads from.
		File.WriteAllText(filename, json.ToTabString());
	}
	public void SaveSingleBodyEffect(int charID, AS_BattleBodyEffectList curEffectList) {
		string fname = "AS_BodyEffect" + string.Format("{0:D4}", charID);
		string filename = Application.dataPath + "/asdata/Effect/" + fname + ".json";

		var json = new JSONObject();

		json["id"]			= charID;
		json["effect"]		= curEffectList.BuildJSONObject();
		// Unlike UpgradeSingleBodyEffect, this takes the file names from the list passed in.
		json["effectFile1"]	= curEffectList.GetEffectFile(1);
		json["effectFile2"]	= curEffectList.GetEffectFile(2);

		File.WriteAllText(filename, json.ToTabString());
	}
	/// <summary>
	/// Reads the file synchronously. Any exception is swallowed and leaves the text empty, and
	/// elapsedTime is never advanced here.
	/// </summary>
	public void LoadSingleBodyEffect(int charID) {
		string fname = "AS_BodyEffect" + string.Format("{0:D4}", charID);

		float elapsedTime = 0;
		string dataText = "";
		{

			string filename = Application.dataPath + "/asdata/Effect/" + fname + ".json";

			StreamReader sr = null;

			try {
				sr = File.OpenText(filename);
				dataText = sr.ReadToEnd();
				sr.Close();
				sr.Dispose();
			} catch {
			}


			if(AS_GlobalData.Instance.isDebugShowLoadFileLog) {
				AS_Log.Log("Elapased Time: " + elapsedTime + " to load " + fname);
			}
		}

		jsonObject = JSONObject.Parse ( dataText );

		if(jsonObject != null) {
			ParseBodyEffectList ( jsonObject, charID );
		} else {
			AS_Log.Error("Invalid file: " + fname);
		}
	}
}
