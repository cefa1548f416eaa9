/*
 * Loads eight regulation texts into Regulation with CRLF turned into LF. Start resets and calls
 * LoadData, which runs GetJSONUpdate. For each slot N from 1 to 8, Resources
 * GameData/AS_RegulationDefineN is tried first, then
 * streamingAssets/Data/AS_RegulationDefineN.dat. loaded becomes true only when all eight slots
 * were read; any failure or timeout ends the load with loaded still false.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class AS_RegulationTable : MonoBehaviour {
	private static AS_RegulationTable instance;
	/// <summary>
	/// {0} takes the slot index plus one, so slot 0 reads AS_RegulationDefine1.dat.
	/// </summary>
	private readonly string NAME = "AS_RegulationDefine{0}.dat";
	private readonly string NAME2 = "AS_RegulationDefine{0}";

	public string[] Regulation = new string[8];
	public bool loaded = false;

	public static AS_RegulationTable Instance {
		get {
			if(instance == null) {
				instance = (AS_RegulationTable)FindObjectOfType(typeof(AS_RegulationTable));
				if(instance == null) {
					var obj = new GameObject();
					obj.name = "RegulationTable";
					instance = (AS_RegulationTable)obj.AddComponent(typeof(AS_RegulationTable));
				}
			}
			return instance;
		}
	}
	//-------------------------------------------------------------------------
	// Functions
	//
	void Awake () {
		if(instance && instance != this) {
			Destroy(gameObject);
		} else {
			DontDestroyOnLoad(gameObject);
			instance = this;
			Init();
		}
	}
	void Start () {
		Reset();
		LoadData();
	}
	public void Reset() {
		loaded = false;
		// The array is replaced, not cleared, so earlier texts are dropped.
		Regulation = new string[8];
	}
	public void Reload() {
		Reset();
		System.GC.Collect();
		LoadData();
	}
	public void Init() {
	}
	IEnumerator GetJSONUpdate() {
		// elapsedTime is shared by every slot, so the timeout budget covers the whole loop rather
		// than each file.
		float elapsedTime = 0;
		for (int i = 0; i < Regulation.Length; ++i) {
			TextAsset ta = (TextAsset)Resources.Load("GameData/" + string.Format(NAME2, i+1));
			if (ta != null) {
				Regulation[i] = ta.text.Replace("\r\n", "\n");
			} else {
				string url = Application.streamingAssetsPath + "/Data/" + string.Format(NAME, i+1);

				if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {
					yield return null;
					StreamReader sr = null;
					try {
						sr = File.OpenText(url);
					}catch(Exception e) {
						AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
						AS_Log.Error("Exception:" + e.ToString());
						yield break;
					}

					Regulation[i] = sr.ReadToEnd().Replace("\r\n", "\n");
					sr.Close();
					sr.Dispose();

				} else {
					if (Application.platform != RuntimePlatform.Android) url = "file://" + url;
					WWW www = new WWW(url);
					while(!www.isDone) {
						elapsedTime += Time.deltaTime;
						if (elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT) break;
						yield return null;
					}
					if(!www.isDone || !string.IsNullOrEmpty(www.error)) {
						AS_Log.Log( "Error or time out : " + www.error );
						yield break;
					}
					Regulation[i] = www.text.Replace("\r\n", "\n");
				}
			}
		}

		loaded = true;	// 設定完成


	}
	IEnumerator WaitDataAndStart() {
		// Starts the loader and then only waits for loaded; nothing runs after the wait.
		StartCoroutine(GetJSONUpdate());

		while(true) {
			if (AS_RegulationTable.Instance.loaded) {
				break;
			}
			yield return null;
		}
	}
	public void LoadData() {
		loaded = false;
		StartCoroutine("WaitDataAndStart");
	}
}
