/*
 * Runs the patch download screen with two coroutines started together. One downloads and loads the
 * platform's patch list. The other waits for it, collects every listed bundle whose local check
 * fails, and either goes straight to the home scene or starts the download. Files are downloaded
 * one at a time, each file's md5 is recorded in the patch list, and the list is saved on failure
 * and at the end. fileCount is shared by the download loop, the progress bar and retries, and
 * GameData downloads trigger a table reload that is awaited before leaving.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Controller of AS_DownPatchScene, the full-patch twin of AS_DownLoadPatchTutorialClass: it fetches
/// the patch list, lets AS_PatchCheckClass find every listed bundle that is missing or out of date,
/// downloads those one by one, and then opens the home scene.
/// </summary>
public class AS_DownLoadPatchClass : MonoBehaviour {

	// One bundle to fetch: its folder and file name on the patch server (the same relative path under
	// persistentDataPath), and where its md5 is recorded once it is on disk.
	class PatchFile {
		public string folder;
		public string fileName;
		/// <summary>
		/// Called with the downloaded file's md5 to record it under that file's key in the patch
		/// list.
		/// </summary>
		public System.Action<string> setMd5;
	}

	private TextMesh DebugText;
	private GameObject BarCover;
	private tk2dTextMesh TextMeshCount;
	private TextMesh DownLoadText;
	private GameObject FailLayer;

	private List<PatchFile> FileList = new List<PatchFile> ();
	/// <summary>
	/// Index of the next file to fetch, which is also the count of files done. It is never reset,
	/// so RetryButton resumes at the file that failed.
	/// </summary>
	int fileCount;
	/// <summary>
	/// True when any GameData bundle is queued, so the game tables are reloaded after the download.
	/// </summary>
	bool gameDataChanged;
	/// <summary>
	/// Set only when the list was fetched and its source is valid. CheckFile waits on it, so after
	/// a failure the check never runs.
	/// </summary>
	bool patchLoaded;

	void Awake(){
		BarCover = transform.Find("DownLoad/BarCover").gameObject;
		// A scale of 1 covers the whole bar, matching 0% progress.
		BarCover.transform.localScale = new Vector3(1f, 1f, 1f);
		TextMeshCount = transform.Find("DownLoad/Count").GetComponent<tk2dTextMesh>();
		TextMeshCount.text = "0%";

		// Only the validation layer shows while the list is fetched and checked.
		transform.Find("DownLoad").gameObject.SetActive(false);
		transform.Find("FailLayer").gameObject.SetActive(false);
		transform.Find("ValiLayer").gameObject.SetActive(true);
		FailLayer = transform.Find("FailLayer").gameObject;
		DebugText = transform.Find ("DebugText").GetComponent<TextMesh> ();
		DownLoadText = transform.Find ("DownLoad/Text").GetComponent<TextMesh> ();
	}

	void Start () {
		transform.Find ("StartLayer/Text").GetComponent<TextMesh> ().text = StringCommand.LimitMultiLine (ST.sys(9), 16);
		transform.Find ("FailLayer/Text").GetComponent<TextMesh> ().text = StringCommand.LimitMultiLine (ST.sys(10), 16);
		transform.Find ("CompleteLayer/Text").GetComponent<TextMesh> ().text = StringCommand.LimitMultiLine (ST.sys(11), 16);
		DownLoadText.text = StringCommand.LimitMultiLine (ST.sys(13), 16);
		DebugText.gameObject.SetActive (Debug.isDebugBuild);

		// Both coroutines start at once. CheckFile synchronises through patchLoaded and the list's
		// loaded flag rather than through DownLoadPatchList itself.
		StartCoroutine(DownLoadPatchList());
		StartCoroutine(CheckFile());
	}

	IEnumerator DownLoadPatchList(){
		string patchFileName = "AS_Patch.json";
		// iOS devices, or the debug flag for iOS bundles, use a separate patch list.
		if (Application.platform == RuntimePlatform.IPhonePlayer || AS_GlobalData.Instance.isDebugIPhoneAssetBundle) {
			patchFileName = "AS_PatchIOS.json";
		}

		AS_ClientImageLoader command = new AS_ClientImageLoader();
		command.Execute("/", patchFileName);

		// wait for reply
		do {
			yield return null;
			if (command.IsTimeout()) {
				// A timeout shows the error dialog with CancelButton as its callback, which leads
				// back to the title scene.
				AS_MessageDialogClass.Show (ST.sys(12), null, CancelButton, false);
				yield break;
			}
		} while (!command.CheckReply()) ;

		// The list is read only after the download reply arrives, and LoadSource completes over
		// later frames, hence the wait on loadedSource.
		AS_PatchListClass.Instance.LoadSource();
		while(!AS_PatchListClass.Instance.loadedSource) {
			yield return null;
		}
		// Checked after loading so that a failed download and an unreadable list end in the same
		// dialog.
		if(!command.result || !AS_PatchListClass.Instance.sourceValid) {
			AS_MessageDialogClass.Show (ST.sys(12), null, CancelButton, false);
			yield break;
		}
		patchLoaded = true;
	}

	void Add(string folder, string fileName, System.Action<string> setMd5){
		PatchFile f = new PatchFile ();
		f.folder = folder;
		f.fileName = fileName;
		f.setMd5 = setMd5;
		FileList.Add (f);
	}

	IEnumerator CheckFile(){
		// Both flags are needed: patchLoaded is set by this screen, and loaded by the patch list.
		while(!patchLoaded || !AS_PatchListClass.Instance.loaded){
			yield return null;
		}

		// Every table of the list is checked, as AS_PatchCheckClass.PatchExist does, but all the
		// missing bundles are gathered instead of stopping at the first.
		DebugText.text = "Check files";
		AS_PatchListClass list = AS_PatchListClass.Instance;
		// File names follow each folder's naming rule. For example, key 7 in CharBoxTable becomes
		// Box_Mon_0007.unity3d, and key 7 in BattleCharTable becomes BattleChar0007Prefab.unity3d.
		foreach (var t in list.GameDataTable) if (!AS_PatchCheckClass.GameDataExist (t.Key)) Add ("/GameData/", t.Key + ".unity3d", md5 => list.Md5GameData (t.Key, md5));
		foreach (var t in list.CharBoxTable) if (!AS_PatchCheckClass.CharIconExist (t.Key)) Add ("/CharBox/", string.Format ("Box_Mon_{0:D4}.unity3d", t.Key), md5 => list.Md5CharBox (t.Key, md5));
		foreach (var t in list.QuestLayerTable) if (!AS_PatchCheckClass.QuestLayerExist (t.Key)) Add ("/QuestLayer/", t.Key + ".unity3d", md5 => list.Md5QuestLayer (t.Key, md5));
		foreach (var t in list.BattleCharTable) if (!AS_PatchCheckClass.BattleCharExist (t.Key)) Add ("/BattleChar/", string.Format ("BattleChar{0:D4}Prefab.unity3d", t.Key), md5 => list.Md5BattleChar (t.Key, md5));
		foreach (var t in list.ZoneMapTable) if (!AS_PatchCheckClass.ZoneMapExist (t.Key)) Add ("/ZoneMap/", t.Key + ".unity3d", md5 => list.Md5ZoneMap (t.Key, md5));
		foreach (var t in list.CharTable) if (!AS_PatchCheckClass.CharFullExist (t.Key)) Add ("/CharFull/", string.Format ("Mon_{0:D4}_n.unity3d", t.Key), md5 => list.Md5CharFull (t.Key, md5));
		foreach (var t in list.QuestIconTable) if (!AS_PatchCheckClass.QuestIconExist (t.Key)) Add ("/QuestIcon/", "QuestIcon_" + t.Key + ".unity3d", md5 => list.Md5QuestIcon (t.Key, md5));
		foreach (var t in list.CharCutInTable) if (!AS_PatchCheckClass.CharCutInExist (t.Key)) Add ("/CutIn/", string.Format ("CutIn{0:D4}SpriteCollection.unity3d", t.Key), md5 => list.Md5CharCutIn (t.Key, md5));
		foreach (var t in list.BGMTable) if (!AS_PatchCheckClass.BGMExist (t.Key)) Add ("/BGM/", t.Key + ".unity3d", md5 => list.Md5BGM (t.Key, md5));
		foreach (var t in list.BattleBGTable) if (!AS_PatchCheckClass.BattleBGExist (t.Key)) Add ("/BattleBG/", t.Key + ".unity3d", md5 => list.Md5BattleBG (t.Key, md5));
		foreach (var t in list.VoiceTable) if (!AS_PatchCheckClass.VoiceExist (t.Key)) Add ("/Voice/", t.Key + ".unity3d", md5 => list.Md5Voice (t.Key, md5));
		foreach (var t in list.EventTable) if (!AS_PatchCheckClass.EventExist (t.Key)) Add ("/Event/", t.Key + ".unity3d", md5 => list.Md5Event (t.Key, md5));
		foreach (var t in list.OtherTable) if (!AS_PatchCheckClass.OtherExist (t.Key)) Add ("/Other/", t.Key + ".unity3d", md5 => list.Md5Other (t.Key, md5));
		gameDataChanged = FileList.Exists (f => f.folder == "/GameData/");

		transform.Find ("ValiLayer").gameObject.SetActive (false);

		// With nothing to fetch, the list is saved and the home scene opens without showing the
		// download layers.
		if (FileList.Count > 0) {
			StartButton ();
		} else {
			AS_PatchListClass.Instance.Save ();
			Application.LoadLevel ("AS_HomeScene");
		}
	}

	IEnumerator ClientLoadPatch(){
		// Keeps the screen awake and the download running while the app is in the background; both
		// settings are restored before leaving.
		Screen.sleepTimeout = -1;
		Application.runInBackground = true;
		UpdateCount ();

		// fileCount counts the files already on disk, so a retry goes on from the one that failed.
		while (fileCount < FileList.Count) {
			PatchFile f = FileList[fileCount];
			DebugText.text = "download: " + f.folder + " \n " + f.fileName;

			AS_ClientImageLoader command = new AS_ClientImageLoader();
			command.Execute(f.folder, f.fileName);
			// Ends on a timeout or on a reply; in either case command.result decides what follows.
			do {
				yield return null;
			} while (!command.IsTimeout() && !command.CheckReply());

			if (!command.result) {
				// error: keep what is done, and wait for RetryButton or CancelButton
				AS_PatchListClass.Instance.Save();
				FailLayer.SetActive (true);
				FailLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, true);
				// fileCount is not advanced, so RetryButton fetches this same file again.
				yield break;
			}

			string md5 = command.GetMd5 ();
			// A file with no md5 still counts as done; only an error is logged.
			if (!string.IsNullOrEmpty (md5)) {
				f.setMd5 (md5);
			} else {
				AS_Log.Error ("No MD5 : " + f.fileName);
			}
			fileCount++;
			UpdateCount ();
		}
		AS_PatchListClass.Instance.Save();

		// load complete
		DebugText.text = "download: complete";
		DownLoadText.text = StringCommand.LimitMultiLine (ST.sys(14), 16);
		// A short pause so the completion text shows before any reload or scene change.
		yield return new WaitForSeconds (0.20f);

		// New game data replaces the tables read so far.
		if (gameDataChanged) {
			AS_DownLoadPatchTutorialClass.ReloadGameData ();
			// The scene change waits until every table touched by the reload reports loaded.
			while (!AS_CharacterTable.Instance.loaded || !AS_ActionTable.Instance.loaded || !AS_StringTable.Instance.loaded || !AS_CharacterFullPosTable.Instance.loaded ||
			       !AS_EnemyTable.Instance.loaded || !AS_QuestInfoTable.Instance.loaded || !AS_LevelTable.Instance.loaded || !AS_SkillTable.Instance.loaded ||
			       !AS_SyncRateTable.instance.loaded || !AS_EvolveTable.instance.loaded || !AS_ShopDefine.instance.loaded || !AS_ItemDataDefine.GetInstance().loaded) {
				yield return null;
			}
		}

		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		Application.runInBackground = false;
		Application.LoadLevel ("AS_HomeScene");
	}

	void UpdateCount(){
		// FileList is never empty here, because the download starts only when files were queued.
		// For example, 3 of 8 files gives "37.5% 3/8" and a cover scale of 0.625.
		TextMeshCount.text = (fileCount * 100f / FileList.Count).ToString("F1") + "% " + fileCount + "/" + FileList.Count;
		// BarCover hides the unfilled part: 0 covers the full width, 1 leaves no cover.
		BarCover.transform.localScale = new Vector3(1f - (float)fileCount / FileList.Count, 1f, 1f);
	}

	/// <summary>
	/// Called by CheckFile as soon as files are queued, so no press is needed to start.
	/// </summary>
	public void StartButton(){
		transform.Find("DownLoad").gameObject.SetActive(true);
		transform.Find("StartLayer").GetComponent<UIFadeInOut>().ScaleHideEffect(false);
		StartCoroutine("ClientLoadPatch");
	}

	public void RetryButton(){
		FailLayer.SetActive (false);
		FailLayer.GetComponent<UIFadeInOut>().ScaleHideEffect(false);
		// Restarts the loop at fileCount, which is the file that failed.
		StartCoroutine("ClientLoadPatch");
	}

	public void CancelButton(){
		FailLayer.SetActive (false);
		transform.Find ("CompleteLayer").gameObject.SetActive (false);
		// Used both for a failed patch list and a failed file; any download progress was saved
		// when the failure happened.
		Application.LoadLevel ("AS_TitleScene");
	}
}
