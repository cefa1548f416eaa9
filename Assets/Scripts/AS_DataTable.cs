using UnityEngine;
using System.Collections;
using System.IO;
using Boomlagoon.JSON;

/// <summary>
/// Shared skeleton of the data tables that load one file: a self-creating singleton kept across
/// scene loads, LoadData/Reload/loaded, and the read order of AS_CharacterTable (the downloaded
/// bundle GameData/NAME.unity3d first, then StreamingAssets/Data/NAME.json).
/// </summary>
public abstract class AS_DataTable<T> : MonoBehaviour where T : AS_DataTable<T>
{
	private static T table;
	public bool loaded = false;

	protected abstract string FileName { get; }

	/// <summary>
	/// Clears the data. Runs before each parse, so a second load never doubles entries.
	/// </summary>
	protected abstract void Reset ();

	protected abstract void Parse (JSONObject jsonObject);

	protected static T GetTable ()
	{
		if (table == null) {
			table = (T)FindObjectOfType (typeof(T));
			if (table == null) {
				GameObject container = new GameObject ();
				container.name = typeof(T).Name;
				table = (T)container.AddComponent (typeof(T));
			}
		}
		return table;
	}

	protected void Awake ()
	{
		if (table != null && table != this) {
			Destroy (gameObject);
		} else {
			DontDestroyOnLoad (gameObject);
			table = (T)this;
			Reset ();
		}
	}

	protected void Start ()
	{
		LoadData ();
	}

	public void LoadData ()
	{
		loaded = false;
		StartCoroutine (GetJSONUpdate ());
	}

	public void Reload ()
	{
		Reset ();
		System.GC.Collect ();
		LoadData ();
	}

	/// <summary>
	/// A read failure leaves loaded false, as in AS_CharacterTable; a parse failure still sets it.
	/// </summary>
	protected virtual IEnumerator GetJSONUpdate ()
	{
		string dataText = null;
		yield return StartCoroutine (ReadText (FileName, t => dataText = t));
		if (dataText == null)
			yield break;
		ParseText (FileName, dataText);
		loaded = true;
	}

	protected void ParseText (string name, string dataText)
	{
		Reset ();
		JSONObject jsonObject = JSONObject.Parse (dataText);
		if (jsonObject != null) {
			Parse (jsonObject);
		} else {
			AS_Log.Error ("Invalid file: " + name);
		}
	}

	/// <summary>
	/// Hands the text of NAME to done, or null when it cannot be read.
	/// </summary>
	protected IEnumerator ReadText (string name, System.Action<string> done)
	{
		string dataText = "";
		if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle
		    || (Application.platform != RuntimePlatform.OSXEditor
			    && Application.platform != RuntimePlatform.WindowsEditor)) {
			string downloadPath = Application.persistentDataPath + "/GameData/" + name + ".unity3d";
			if (File.Exists (downloadPath)) {
				WWW www = new WWW ("file://" + downloadPath);
				yield return www;
				if (www.assetBundle != null) {
					if (www.assetBundle.mainAsset != null) {
						TextAsset textAsset = (TextAsset)Instantiate (www.assetBundle.mainAsset);
						dataText = textAsset.text;
					}
					www.assetBundle.Unload (false);
				}
				www.Dispose ();
			}
		}
		if (dataText == "") {
			string filepath = Application.streamingAssetsPath + "/Data/" + name + ".json";
			if (Application.platform != RuntimePlatform.Android)
				filepath = "file://" + filepath;
			WWW www = new WWW (filepath);
			float elapsedTime = 0f;
			while (!www.isDone && elapsedTime < AS_Define.DEFAULT_READ_TIMEOUT) {
				elapsedTime += Time.deltaTime;
				yield return null;
			}
			if (!www.isDone || !string.IsNullOrEmpty (www.error)) {
				AS_Log.Error (string.Format ("www fail! File: {0}\n{1}", name, www.error));
				dataText = null;
			} else {
				dataText = www.text;
			}
		}
		done (dataText);
	}
}
