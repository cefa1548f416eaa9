/*
 * Checks which tutorial assets are missing on the device, downloads them two at a time, records
 * each file's MD5 in the patch list, reloads the game tables and then loads the next scene. Start
 * runs two coroutines at once: DownLoadPatchList fetches the platform's patch list and sets
 * patchLoaded, and CheckFile waits on that flag before filling one missing-item list per category.
 * If any list is non-empty, StartButton launches ClientLoadPatch, which walks the lists through
 * DownloadLoopAll. Each pair of downloads runs ClientDownloadBase and ClientDownloadBase2, which
 * report back through shared flag, ID and MD5 fields. When nothing is missing, CheckFile goes
 * straight to CheckLoadingSpeed and the scene change.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AS_DownLoadPatchTutorialClass : MonoBehaviour {
	/// <summary>
	/// Set in Start from the same debug conditions that show DebugText; when true, CheckFile offers
	/// a dialog before updating.
	/// </summary>
	public bool isDebug;

	private TextMesh DebugText;
	private GameObject BarCover;
	private tk2dTextMesh TextMeshCount;
	private TextMesh DownLoadText;
	private GameObject FailLayer;

	/// <summary>
	/// Each list holds the items of one category that CheckFile found missing, and ClientLoadPatch
	/// downloads them. Once an item is downloaded, its entry is blanked to "" or -1 rather than
	/// removed, so Count stays fixed for UpdateCount and the progress bar.
	/// </summary>
	private List<int> CharFull = new List<int> ();
	private List<int> CharCutIn = new List<int> ();
	private List<int> CharIcon = new List<int> ();
	private List<int> BattleChar = new List<int> ();
	private List<string> GameData = new List<string> ();
	private List<int> QuestIcon = new List<int> ();
	private List<string> QuestLayer = new List<string> ();
	private List<string> BGMList = new List<string> ();
	private List<string> ZoneMapList = new List<string> ();
	private List<string> BattleBGList = new List<string> ();

	private List<string> EventList = new List<string> ();

	private List<string> OtherList = new List<string> ();
	private List<string> VoiceList = new List<string> ();
	
	/// <summary>
	/// These fixed arrays form the set the tutorial needs; CheckFile tests each entry and copies
	/// the missing ones into the matching list.
	/// </summary>
	int [] tutorialChar = new int[]{ 1, 2, 3, 5, 6, 7, 9, 10, 11, 36, 38, 40, 182 };
	int [] tutorialBattleChar = new int[]{ 1, 2, 5, 6, 9, 10, 36, 40, 182 };
	int [] tutorialQuestIcon = new int[]{ 0 };
	string [] tutorialQuestLayout = new string[]{ "World_00_001", "World_01" };
	string [] tutorialBGM = new string[]{ "BigBoss", "WindElement", "Victory" };
	string [] tutorialZoneMap = new string[]{ "Zone00_00Prefab" };
	string [] tutorialBG = new string[]{ "bg06" };
	string [] tutorialOther = new string[]{ "BattleTutorial11", "BattleTutorial12", "BattleTutorial13", "BattleTutorial14", "BattleTutorial21", "BattleTutorial22", "BattleTutorial23", "BattleTutorial31", "BattleTutorial41", "BattleTutorial51" };
	string [] tutorialVoice = new string[]{ "1-1", "1-2", "1-3", "1-4", "2-1", "2-2", "2-3", "2-4", "5-1", "5-2", "5-3", "5-4", "6-1", "6-2", "6-3", "6-4", "9-1", "9-2", "9-3", "9-4", "10-1", "10-2" };

	private List<GameObject> EnemyList = new List<GameObject>();
	private List<UIFadeInOut> DamageList = new List<UIFadeInOut>();

	/// <summary>
	/// fileCount counts files finished across all categories, and GroupCount counts categories
	/// finished; UpdateCount shows both.
	/// </summary>
	int fileCount;
	int GroupCount;

	/// <summary>
	/// Fields ending in _2 belong to the second download slot of a pair. Completion and fail flags
	/// are set by the ClientDownloadBase coroutines and polled by DownloadLoopAll. ID or Str names
	/// the current item and MD5 holds its hash, and the callbacks read both.
	/// </summary>
	bool DownloadComplete;
	bool DownloadComplete_2;
	bool DownloadFail;
	bool DownloadFail_2;
	int  DownloadID;
	string DownloadStr;
	string DownloadMD5;
	int  DownloadID_2;
	string DownloadStr_2;
	string DownloadMD5_2;

	float AttackTime;
	int TotalScore;
	tk2dTextMesh ScoreUI;
	int[] ScaleScore = new int[]{ 200, 1000, 5000, 10000, 50000, 100000 };

	int CurScale;
	int debugSetp;
	/// <summary>
	/// Button sequence for revealing DebugText: DebugButton01 once, then DebugButton02 five times.
	/// </summary>
	int[] debugCode = new int[]{ 0, 1, 1, 1, 1, 1 };
	string message;

	string checkLog = string.Empty;

	AS_AssetsBundleBattleCharLoaderClass bundleLoader;

	void Awake(){
		// The bar fills as BarCover's x scale shrinks, so a scale of 1 here shows an empty bar.
		BarCover = transform.Find("DownLoad/BarCover").gameObject;
		BarCover.transform.localScale = new Vector3(1f, 1f, 1f);
		TextMeshCount = transform.Find("DownLoad/Count").GetComponent<tk2dTextMesh>();
		TextMeshCount.text = "0%";

		// Only the validation layer shows while CheckFile runs; the download panel and fail layer
		// stay hidden until they are needed.
		transform.Find("DownLoad").gameObject.SetActive(false);
		transform.Find("FailLayer").gameObject.SetActive(false);
		transform.Find("ValiLayer").gameObject.SetActive(true);
		FailLayer = transform.Find("FailLayer").gameObject;
		DebugText = transform.Find ("DebugText").GetComponent<TextMesh> ();
		DownLoadText = transform.Find ("DownLoad/Text").GetComponent<TextMesh> ();

		// The mini drama in miniDrama loads its characters through this one loader, and OnDestroy
		// resets it.
		bundleLoader = gameObject.AddComponent<AS_AssetsBundleBattleCharLoaderClass>();
	}

	/// <summary>
	/// Set only when DownLoadPatchList succeeds; CheckFile polls it before checking any file.
	/// </summary>
	bool patchLoaded;
	// Use this for initialization
	void Start () {
		transform.Find ("StartLayer/Text").GetComponent<TextMesh> ().text = StringCommand.LimitMultiLine (ST.sys(9), 16);
		transform.Find ("FailLayer/Text").GetComponent<TextMesh> ().text = StringCommand.LimitMultiLine (ST.sys(10), 16);
		transform.Find ("CompleteLayer/Text").GetComponent<TextMesh> ().text = StringCommand.LimitMultiLine (ST.sys(11), 16);

		message = StringCommand.LimitMultiLine (ST.sys(13), 16);
		DownLoadText.text = message;
		Vector3 _v = DownLoadText.transform.localPosition;
		// Shifts the text left by half its length in 60-unit steps plus 60. For a 10-character
		// message: -(10 / 2 * 60 + 60) = -360.
		_v.x = -(message.Length / 2f * 60f + 60f);
		DownLoadText.transform.localPosition = _v;

		bool isShow = Debug.isDebugBuild || AS_GlobalData.Instance.isDebugSkill || AS_GlobalData.Instance.isDebugDamageNotFinalize || AS_GlobalData.Instance.debugServerPath != string.Empty || AS_GlobalData.Instance.debugNotice != string.Empty || AS_GlobalData.Instance.isShowBattleDebugPanel;
		DebugText.gameObject.SetActive (isShow);
		isDebug = isShow;

		// Both coroutines start at once. If the patch list fails, patchLoaded is never set, so
		// CheckFile keeps waiting while the error dialog's cancel action returns to the title
		// scene.
		StartCoroutine(DownLoadPatchList());
		StartCoroutine(CheckFile());
	}

	void OnDestroy(){
		bundleLoader.Reset ();
	}

	IEnumerator DownLoadPatchList(){
		string patchFileName = "AS_Patch.json";
		// The debug flag lets other platforms fetch the iOS list as well.
		if (Application.platform == RuntimePlatform.IPhonePlayer || AS_GlobalData.Instance.isDebugIPhoneAssetBundle) {
			patchFileName = "AS_PatchIOS.json";
		}

		AS_ClientImageLoader command = new AS_ClientImageLoader();
		command.Execute("/", patchFileName);
		
		// wait for reply
		do {
			// The loader is polled once per frame until it replies; a timeout ends the coroutine
			// with the error dialog.
			yield return null;
			
			// error check
			if (command.IsTimeout()) {
				AS_MessageDialogClass.Show (ST.sys(12), null, CancelButtonClick, false);
				yield break;
			}
		} while (!command.CheckReply()) ;
		
		if (!command.result) {
			AS_MessageDialogClass.Show (ST.sys(12), null, CancelButtonClick, false);
			yield break;
		}
		
		// The patch list is parsed asynchronously: loadedSource marks the end of loading, and
		// sourceValid marks whether the result can be used.
		AS_PatchListClass.Instance.LoadSource();
		while(!AS_PatchListClass.Instance.loadedSource) {
			yield return null;
		}
		if(!AS_PatchListClass.Instance.sourceValid) {
			AS_MessageDialogClass.Show (ST.sys(12), null, CancelButtonClick, false);
			yield break;
		}

		AS_Log.Log ("DownLoadPatchList -e end");
		patchLoaded = true;
	}

	public void CancelButtonClick(){
		Application.LoadLevel ("AS_TitleScene");
	}

	IEnumerator CheckFile(){

		// Checking depends on the patch list and the character table, so both are awaited first,
		// then one more frame passes.
		while(!patchLoaded){
			yield return null;
		}

		// wait for game data loaded
		while(AS_CharacterTable.Instance == null || !AS_CharacterTable.Instance.loaded) {
			yield return null;
		}
		yield return null;

		// The lists are cleared before each check so that a second run does not add duplicates.
		CharFull.Clear ();
		CharCutIn.Clear ();
		CharIcon.Clear ();
		BattleChar.Clear ();
		GameData.Clear ();
		QuestIcon.Clear ();
		QuestLayer.Clear ();
		BGMList.Clear ();
		ZoneMapList.Clear ();
		BattleBGList.Clear ();
		EventList.Clear ();
		OtherList.Clear ();
		VoiceList.Clear ();

		string msg = string.Empty;

		// This counter is shared by several loops and is not reset between them, so it sets how
		// often the check yields a frame. With 13 characters, the first loop yields after the 5th
		// and 10th and leaves count at 3 for the later loops.
		int count = 0;

		DebugText.text = "Check Char cutin full icon";
		for(int i = 0; i < tutorialChar.Length; i++){
			if(!AS_PatchCheckTutorialClass.CharFullExist(tutorialChar[i])){
				CharFull.Add (tutorialChar[i]);
			}

			if(!AS_PatchCheckTutorialClass.CharCutInExist(tutorialChar[i])){
				CharCutIn.Add (tutorialChar[i]);
			}

			if(!AS_PatchCheckTutorialClass.CharIconExist(tutorialChar[i])){
				CharIcon.Add (tutorialChar[i]);
			}
			
			count++;
			if (count > 4) {
				count = 0;
				yield return null;
			}
		}
		
		DebugText.text = "Check Battle Char";
		for(int i = 0; i < tutorialBattleChar.Length; i++){
			if(!AS_PatchCheckTutorialClass.BattleCharExist(tutorialBattleChar[i])){
				BattleChar.Add (tutorialBattleChar[i]);
			}
		}

		DebugText.text = "Check quest icon";
		for(int i = 0; i < tutorialQuestIcon.Length; i++){
			if(!AS_PatchCheckTutorialClass.QuestIconExist(tutorialQuestIcon[i])){
				QuestIcon.Add (tutorialQuestIcon[i]);
			}
		}

		DebugText.text = "Check quest layer";
		for(int i = 0; i < tutorialQuestLayout.Length; i++){
			if(!AS_PatchCheckTutorialClass.QuestLayerExist(tutorialQuestLayout[i])){
				QuestLayer.Add (tutorialQuestLayout[i]);
			}
		}

		DebugText.text = "Check BGM";
		for(int i = 0; i < tutorialBGM.Length; i++){
			if(!AS_PatchCheckTutorialClass.BGMExist(tutorialBGM[i])){
				BGMList.Add (tutorialBGM[i]);
			}
			
			// Yields a frame after every BGM check.
			yield return null;
		}
		
		DebugText.text = "Check Zone";
		for(int i = 0; i < tutorialZoneMap.Length; i++){
			if(!AS_PatchCheckTutorialClass.ZoneMapExist(tutorialZoneMap[i])){
				ZoneMapList.Add (tutorialZoneMap[i]);
			}
		}

		DebugText.text = "Check BG";
		for(int i = 0; i < tutorialBG.Length; i++){
			if(!AS_PatchCheckTutorialClass.BattleBGExist(tutorialBG[i])){
				BattleBGList.Add (tutorialBG[i]);
			}

			count++;
			if (count > 5) {
				count = 0;
				yield return null;
			}
		}

		DebugText.text = "Check other";
		for(int i = 0; i < tutorialOther.Length; i++){
			if(!AS_PatchCheckTutorialClass.OtherExist(tutorialOther[i])){
				OtherList.Add (tutorialOther[i]);
			}
			
			count++;
			if (count > 10) {
				count = 0;
				yield return null;
			}
		}

		DebugText.text = "Check voice";
		for(int i = 0; i < tutorialVoice.Length; i++){
			if(!AS_PatchCheckTutorialClass.VoiceExist(tutorialVoice[i])){
				VoiceList.Add (tutorialVoice[i]);
			}

			count++;
			if (count > 10) {
				count = 0;
				yield return null;
			}
		}

		// Checking is finished, so the validation layer is hidden before the debug dialog or the
		// download starts.
		transform.Find ("ValiLayer").gameObject.SetActive (false);

		// In debug runs, confirming "Cancel Update?" jumps straight to the next scene. The loop
		// below waits until the dialog closes, and the update goes on if it was dismissed.
		if (isDebug) {
			AS_Log.Log (msg);
			if (AS_GlobalData.Instance.nextScene == AS_NextScene.AS_TUTORIAL) {
				AS_MessageDialogClass.Show ("Cancel Update?", () => {
					Application.LoadLevel("AS_NewGameScene");
				}, null, true);
			}else if (AS_GlobalData.Instance.nextScene == AS_NextScene.AS_BATTLE){
				AS_MessageDialogClass.Show ("Cancel Update?", () => {
					Application.LoadLevel("AS_BattleScene");
				}, null, true);
			}else{
				AS_MessageDialogClass.Show ("Cancel Update?", () => {
					Application.LoadLevel("AS_HomeScene");
				}, null, true);
			}

			while(AS_MessageDialogClass.instance.gameObject.activeSelf){
				yield return null;
			}
		}
		
		// Any missing item starts the download together with the mini drama and the animated
		// message. Otherwise the loading-speed probe runs and the next scene loads at once.
		if (CharFull.Count > 0 || CharIcon.Count > 0 || CharCutIn.Count > 0 || BattleChar.Count > 0 || GameData.Count > 0 || QuestIcon.Count > 0 ||
		    QuestLayer.Count > 0 ||  BGMList.Count > 0 || ZoneMapList.Count > 0 || BattleBGList.Count > 0 || EventList.Count > 0 || OtherList.Count > 0 || VoiceList.Count > 0) {
			StartButton();
			StartCoroutine(miniDrama());
			StartCoroutine(MessageEffect());
		} else {
			// check file loading
			yield return StartCoroutine(CheckLoadingSpeed());

			// The destination is chosen from AS_GlobalData.nextScene; any value besides tutorial
			// or battle goes to the home scene.
			if(AS_GlobalData.Instance.nextScene == AS_NextScene.AS_TUTORIAL){
				Application.LoadLevel("AS_NewGameScene");
			}else if(AS_GlobalData.Instance.nextScene == AS_NextScene.AS_BATTLE){
				Application.LoadLevel ("AS_BattleScene");
			}else{
				Application.LoadLevel ("AS_HomeScene");
			}
		}
	}

	/// <summary>
	/// Appends 0 to 3 dots to the message, moving on once a second. For example, c = 6 gives c % 4
	/// = 2 and two dots. It loops until this object is destroyed.
	/// </summary>
	IEnumerator MessageEffect(){
		int c = 0;
		while (true) {
			yield return new WaitForSeconds(1f);
			if(c % 4 == 0){
				DownLoadText.text = message;
			}else if(c % 4 == 1){
				DownLoadText.text = message + " ‧";
			}else if(c % 4 == 2){
				DownLoadText.text = message + " ‧‧";
			}else if(c % 4 == 3){
				DownLoadText.text = message + " ‧‧‧";
			}
			c++;
		}
	}

	IEnumerator ClientLoadPatch(){
		// -1 is Unity's NeverSleep value, so the screen stays awake. Together with
		// runInBackground, this keeps the download going, and both are restored after the tables
		// reload.
		Screen.sleepTimeout = -1;
		Application.runInBackground = true;

		// reset
		UpdateBar(0f);
		// Shows the starting totals before any file completes.
		UpdateCount();

		Debug.Log ("================================================dfdsf");

		AS_Log.Log ("----------- Download Game data ----------- " + GameData.Count);
		// Categories download in a fixed order, and each call finishes before the next starts, so
		// only one pair of downloads is in flight at any time. That is what lets the shared ID,
		// Str and MD5 fields serve every category.
		yield return StartCoroutine(DownloadLoopAll(GameData, "/GameData/", DownloadGameDataCallBack, DownloadGameDataCallBack2));

		AS_Log.Log ("----------- Download char box ----------- " + CharIcon.Count);
		yield return StartCoroutine(DownloadLoopAll(CharIcon, "/CharBox/", "Box_Mon_{0:D4}.unity3d", DownloadCharBoxCallBack, DownloadCharBoxCallBack2));

		AS_Log.Log ("----------- Download quest layer ----------- " + QuestLayer.Count);
		yield return StartCoroutine(DownloadLoopAll(QuestLayer, "/QuestLayer/", DownloadQuestLayerCallBack, DownloadQuestLayerCallBack2));

		AS_Log.Log ("----------- Download battle char ----------- " + BattleChar.Count);
		yield return StartCoroutine(DownloadLoopAll(BattleChar, "/BattleChar/", "BattleChar{0:D4}Prefab.unity3d", DownloadBattleCharCallBack, DownloadBattleCharCallBack2));

		AS_Log.Log ("----------- Download zone map ----------- " + ZoneMapList.Count);
		yield return StartCoroutine(DownloadLoopAll(ZoneMapList, "/ZoneMap/", DownloadZoneMapCallBack));

	    AS_Log.Log ("----------- Download char full ----------- " + CharFull.Count);
		yield return StartCoroutine(DownloadLoopAll(CharFull, "/CharFull/", "Mon_{0:D4}_n.unity3d", DownloadCharFullCallBack, DownloadCharFullCallBack2));

		AS_Log.Log ("----------- Download quest icon ----------- " + QuestIcon.Count);
		yield return StartCoroutine(DownloadLoopAll(QuestIcon, "/QuestIcon/", "QuestIcon_{0}.unity3d", DownloadQuestIconCallBack, DownloadQuestIconCallBack2));

		AS_Log.Log ("----------- Download char cutin ----------- " + CharCutIn.Count);
		yield return StartCoroutine(DownloadLoopAll(CharCutIn, "/CutIn/", "CutIn{0:D4}SpriteCollection.unity3d", DownloadCutInCallBack, DownloadCutInCallBack2));
		
		AS_Log.Log ("----------- Download BGM ----------- " + BGMList.Count);
		yield return StartCoroutine(DownloadLoopAll(BGMList, "/BGM/", DownloadBGMCallBack));
		
		AS_Log.Log ("----------- Download BattleBG ----------- " + BattleBGList.Count);
		yield return StartCoroutine(DownloadLoopAll(BattleBGList, "/BattleBG/", DownloadBattleBGCallBack));
		
		AS_Log.Log ("----------- Download Voice ----------- " + VoiceList.Count);
		yield return StartCoroutine(DownloadLoopAll(VoiceList, "/Voice/", DownloadVoiceCallBack, DownloadVoiceCallBack2));
		
		AS_Log.Log ("----------- Download Event ----------- " + EventList.Count);
		yield return StartCoroutine(DownloadLoopAll(EventList, "/Event/", DownloadEventCallBack));

		AS_Log.Log ("----------- Download other ----------- " + OtherList.Count);
		yield return StartCoroutine(DownloadLoopAll(OtherList, "/Other/", DownloadOtherCallBack));

		// next frame
		Resources.UnloadUnusedAssets();
		yield return null;
		
		// load complete
		DebugText.text = "download: complete";

		// Switches the label to the completion message and centres it with the same formula used
		// in Start.
		message = StringCommand.LimitMultiLine (ST.sys(14), 16);
		Vector3 _v = DownLoadText.transform.localPosition;
		_v.x = -(message.Length / 2f * 60f + 60f);
		DownLoadText.transform.localPosition = _v;

		yield return new WaitForSeconds (0.20f);

		UpdateCount();

		// wait for data reload
		ReloadGameData();
		
		// Each do-while yields at least one frame and then checks one table's loaded flag, so the
		// tables are awaited one after another in this order.
		do {
			yield return null;
		} while(!AS_CharacterTable.Instance.loaded);
		DebugText.text = "Character complete";
		
		do {
			yield return null;
		} while(!AS_ActionTable.Instance.loaded);
		DebugText.text = "Action complete";
		
		do {
			yield return null;
		} while(!AS_StringTable.Instance.loaded);
		DebugText.text = "String complete";
		
		do {
			yield return null;
		} while(!AS_CharacterFullPosTable.Instance.loaded);
		DebugText.text = "FullPos complete";
		
		do {
			yield return null;
		} while(!AS_EnemyTable.Instance.loaded);
		DebugText.text = "Enemy complete";
		
		do {
			yield return null;
		} while(!AS_QuestInfoTable.Instance.loaded);
		DebugText.text = "Quest complete";
		
		do {
			yield return null;
		} while(!AS_LevelTable.Instance.loaded);
		DebugText.text = "Level complete";
		
		do {
			yield return null;
		} while(!AS_SkillTable.Instance.loaded);
		DebugText.text = "Skill complete";
		
		do {
			yield return null;
		} while(!AS_SyncRateTable.instance.loaded);
		DebugText.text = "SyncRate complete";
		
		do {
			yield return null;
		} while(!AS_EvolveTable.instance.loaded);
		DebugText.text = "Evolve complete";
		
		do {
			yield return null;
		} while(!AS_ShopDefine.instance.loaded);
		DebugText.text = "Shop complete";
		
		do {
			yield return null;
		} while(!AS_ItemDataDefine.GetInstance().loaded);
		DebugText.text = "Item complete";
		
		// Restores the sleep and background settings changed at the start of ClientLoadPatch.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		Application.runInBackground = false;
		
		// check file loading
		yield return StartCoroutine(CheckLoadingSpeed());
		
		if (AS_GlobalData.Instance.nextScene == AS_NextScene.AS_TUTORIAL) {
			Application.LoadLevel ("AS_NewGameScene");
		} else if (AS_GlobalData.Instance.nextScene == AS_NextScene.AS_BATTLE){
			Application.LoadLevel ("AS_BattleScene");
		} else {
			Application.LoadLevel ("AS_HomeScene");
		}
	}

	/// <summary>
	/// Downloads a string list in pairs when callback2 is given, otherwise one by one. With 5 items
	/// and two callbacks it handles (0,1), (2,3) and then 4 alone. Blank entries are skipped, so a
	/// rerun after a retry fetches only what failed. Each file's name is the entry plus ".unity3d",
	/// e.g. "World_01" becomes "World_01.unity3d".
	/// </summary>
	IEnumerator DownloadLoopAll(List<string> strList, string folder, System.Action callback, System.Action callback2 = null){
		
		UpdateBar(0f);

		// step is 2 only when a second callback exists to record the second slot's MD5.
		int step = callback2 == null ? 1 : 2;

		for (int i = 0; i < strList.Count; i += step) {
			// reset flag
			DownloadFail = DownloadFail_2 = false;
			// Both slots start as complete, so the wait below does not block on a slot that gets
			// no file this round.
			DownloadComplete = DownloadComplete_2 = true;

			int count = 0;
			DebugText.text = "download: " + folder;

			if(!string.IsNullOrEmpty(strList[i])){
				count ++;
				DownloadStr = strList[i];
				DownloadComplete = false;
				StartCoroutine(ClientDownloadBase(folder, strList[i] + ".unity3d", callback));
				DebugText.text += " \n " + strList[i];
			}

			// The second slot is used only in paired mode, when an item exists at i + 1 and is
			// still non-blank.
			if(step == 2 && (i + 1) < strList.Count && !string.IsNullOrEmpty(strList[i + 1])){
				count ++;
				DownloadStr_2 = strList[i + 1];
				DownloadComplete_2 = false;
				StartCoroutine(ClientDownloadBase2(folder, strList[i + 1] + ".unity3d", callback2));
				DebugText.text += " \n " + strList[i + 1];
			}

			// Both entries were already done, so this pair is skipped with no wait and no progress
			// update.
			if(count == 0){
				continue;
			}
			
			AS_Log.Log (DebugText.text);
			
			// wait for loading file
			while (!DownloadComplete || !DownloadComplete_2) {
				// Waits until both slots report, whether they succeeded or failed.
				yield return null;
			}

			// A successful entry is blanked out so that a later pass over the same list skips it.
			if(!DownloadFail) {
				strList[i] = string.Empty;
			}

			if(step == 2 && (i + 1) < strList.Count && !DownloadFail_2) {
				strList[i + 1] = string.Empty;
			}
			
			if (DownloadFail || DownloadFail_2) {
				// error
				AS_PatchListClass.Instance.Save();
				// On any failure, the MD5s recorded so far are saved, the fail layer is shown and
				// the coroutine stops here, yielding every frame. RetryButton restarts the whole
				// sequence from ClientLoadPatch.
				FailLayer.SetActive (true);
				FailLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, true);
				while(true){
					yield return null;
				}
			}

			//set progress bar
			UpdateBar((float)(i + count) / (float)strList.Count);
		}

		// A category counts as one finished group only if it had items. Progress is saved, and
		// assets are unloaded after lists longer than 10.
		if (strList.Count > 0) {
			GroupCount++;
			UpdateCount ();
			AS_PatchListClass.Instance.Save();
			if(strList.Count > 10){
				Resources.UnloadUnusedAssets ();
			}
		}
	}

	/// <summary>
	/// Same pairing as the string version, for numeric IDs: -1 marks an entry as done, and the file
	/// name comes from a format string. "Box_Mon_{0:D4}.unity3d" with 38 gives
	/// "Box_Mon_0038.unity3d".
	/// </summary>
	IEnumerator DownloadLoopAll(List<int> strList, string folder, string filename, System.Action callback, System.Action callback2 = null){
		
		UpdateBar(0f);

		int step = callback2 == null ? 1 : 2;

		for (int i = 0; i < strList.Count; i += step) {
			
			// reset flag
			DownloadFail = DownloadFail_2 = false;
			DownloadComplete = DownloadComplete_2 = true;
			
			int count = 0;
			DebugText.text = "download: " + folder;

			// A negative ID marks an entry already downloaded.
			if(strList[i] >= 0){
				count ++;
				DownloadID = strList[i];
				DownloadComplete = false;
				StartCoroutine(ClientDownloadBase(folder, string.Format(filename, strList[i]), callback));
				DebugText.text += " \n " + strList[i];
			}

			if(step == 2 && (i + 1) < strList.Count && strList[i + 1] >= 0){
				count ++;
				DownloadID_2 = strList[i + 1];
				DownloadComplete_2 = false;
				StartCoroutine(ClientDownloadBase2(folder, string.Format(filename, strList[i + 1]), callback2));
				DebugText.text += " \n " + strList[i + 1];
			}

			if(count == 0){
				continue;
			}

			AS_Log.Log (DebugText.text);
			
			// wait for loading file
			while (!DownloadComplete || !DownloadComplete_2) {
				yield return null;
			}

			if(!DownloadFail) {
				// Marks the ID as done so that a restarted pass skips it.
				strList[i] = -1;
			}
			
			if(step == 2 && (i + 1) < strList.Count && !DownloadFail_2) {
				strList[i + 1] = -1;
			}
			
			if (DownloadFail || DownloadFail_2) {
				// error
				AS_PatchListClass.Instance.Save();
				// On failure, saved progress and the fail layer work as in the string version; the
				// loop waits here until it is stopped.
				FailLayer.SetActive (true);
				FailLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, true);
				while(true){
					yield return null;
				}
			}
			
			//set progress bar
			UpdateBar((float)(i + count) / (float)strList.Count);
		}
		
		if (strList.Count > 0) {
			GroupCount++;
			UpdateCount ();
			AS_PatchListClass.Instance.Save();
			if(strList.Count > 10){
				Resources.UnloadUnusedAssets ();
			}
		}
	}

	/// <summary>
	/// Each callback stores the MD5 just read for slot 1 or slot 2 against that slot's current ID
	/// or name. It runs only after a download succeeds with a non-empty MD5.
	/// </summary>
	void DownloadCharFullCallBack(){
		AS_PatchListClass.Instance.Md5CharFull (DownloadID, DownloadMD5);
	}
	void DownloadCharFullCallBack2(){
		AS_PatchListClass.Instance.Md5CharFull (DownloadID_2, DownloadMD5_2);
	}
	void DownloadCutInCallBack(){
		AS_PatchListClass.Instance.Md5CharCutIn (DownloadID, DownloadMD5);
	}
	void DownloadCutInCallBack2(){
		AS_PatchListClass.Instance.Md5CharCutIn (DownloadID_2, DownloadMD5_2);
	}
	void DownloadBattleCharCallBack(){
		AS_PatchListClass.Instance.Md5BattleChar (DownloadID, DownloadMD5);
	}
	void DownloadBattleCharCallBack2(){
		AS_PatchListClass.Instance.Md5BattleChar (DownloadID_2, DownloadMD5_2);
	}
	void DownloadCharBoxCallBack(){
		AS_PatchListClass.Instance.Md5CharBox (DownloadID, DownloadMD5);
	}
	void DownloadCharBoxCallBack2(){
		AS_PatchListClass.Instance.Md5CharBox (DownloadID_2, DownloadMD5_2);
	}
	void DownloadGameDataCallBack(){
		AS_PatchListClass.Instance.Md5GameData (DownloadStr, DownloadMD5);
	}
	void DownloadGameDataCallBack2(){
		AS_PatchListClass.Instance.Md5GameData (DownloadStr_2, DownloadMD5_2);
	}
	void DownloadQuestIconCallBack(){
		AS_PatchListClass.Instance.Md5QuestIcon (DownloadID, DownloadMD5);
	}
	void DownloadQuestIconCallBack2(){
		AS_PatchListClass.Instance.Md5QuestIcon (DownloadID_2, DownloadMD5_2);
	}
	void DownloadQuestLayerCallBack(){
		AS_PatchListClass.Instance.Md5QuestLayer (DownloadStr, DownloadMD5);
	}
	void DownloadQuestLayerCallBack2(){
		AS_PatchListClass.Instance.Md5QuestLayer (DownloadStr_2, DownloadMD5_2);
	}
	void DownloadBGMCallBack(){
		AS_PatchListClass.Instance.Md5BGM (DownloadStr, DownloadMD5);
	}
	void DownloadZoneMapCallBack(){
		AS_PatchListClass.Instance.Md5ZoneMap (DownloadStr, DownloadMD5);
	}
	void DownloadBattleBGCallBack(){
		AS_PatchListClass.Instance.Md5BattleBG (DownloadStr, DownloadMD5);
	}
	void DownloadEventCallBack(){
		AS_PatchListClass.Instance.Md5Event (DownloadStr, DownloadMD5);
	}
	void DownloadOtherCallBack(){
		AS_PatchListClass.Instance.Md5Other (DownloadStr, DownloadMD5);
	}
	void DownloadVoiceCallBack(){
		AS_PatchListClass.Instance.Md5Voice (DownloadStr, DownloadMD5);
	}
	void DownloadVoiceCallBack2(){
		AS_PatchListClass.Instance.Md5Voice (DownloadStr_2, DownloadMD5_2);
	}

	/// <summary>
	/// Runs one download in slot 1. A timeout sets the fail and complete flags and ends early. A
	/// parse error or a false result counts as failure. A success records the MD5 through the
	/// callback and advances fileCount. DownloadComplete is set last, after the MD5 and callback
	/// are done.
	/// </summary>
	IEnumerator ClientDownloadBase(string Folder, string FileName, System.Action Callback){
		AS_ClientImageLoader command = new AS_ClientImageLoader();
		command.Execute(Folder, FileName);

		// wait for reply
		do {
			yield return null;

			// error check
			if (command.IsTimeout()) {
				DownloadFail = true;
				DownloadComplete = true;
				yield break;
			}

		} while (!command.CheckReply()) ;

		if (command.ParseError ()) {
			DownloadFail = true;
		} else if(command.result) {
			DownloadMD5 = command.GetMd5();
			// A missing MD5 is logged but does not count as a failure; the file still counts as
			// downloaded, and no hash is recorded for it.
			if (!string.IsNullOrEmpty(DownloadMD5)) {			
				if(Callback != null) {
					Callback();
				}
			}else{
				AS_Log.Error ("No MD5 : " + FileName);
			}
			fileCount++;
			UpdateCount ();
		} else {
			DownloadFail = true;
		}

		DownloadComplete = true;
	}

	/// <summary>
	/// Same as ClientDownloadBase, but for slot 2, using the _2 fields.
	/// </summary>
	IEnumerator ClientDownloadBase2(string Folder, string FileName, System.Action Callback){
		AS_ClientImageLoader command = new AS_ClientImageLoader();
		command.Execute(Folder, FileName);
		
		// wait for reply
		do {
			yield return null;
			
			// error check
			if (command.IsTimeout()) {
				DownloadFail_2 = true;
				DownloadComplete_2 = true;
				yield break;
			}
			
		} while (!command.CheckReply()) ;
		
		if (command.ParseError ()) {
			DownloadFail_2 = true;
		} else if(command.result) {
			DownloadMD5_2 = command.GetMd5();
			if (!string.IsNullOrEmpty(DownloadMD5_2)) {			
				if(Callback != null) {
					Callback();
				}
			}else{
				AS_Log.Error ("No MD5 : " + FileName);
			}
			fileCount++;
			UpdateCount ();
		} else {
			DownloadFail_2 = true;
		}
		
		DownloadComplete_2 = true;
	}
	
	void UpdateCount(){
		// total is the sum of all list lengths. Entries are blanked rather than removed, so total
		// stays fixed during the download. total2 is the number of non-empty categories.
		int total = CharFull.Count + CharIcon.Count + CharCutIn.Count + BattleChar.Count + GameData.Count + QuestIcon.Count + QuestLayer.Count +  BGMList.Count + ZoneMapList.Count + BattleBGList.Count + EventList.Count + OtherList.Count + VoiceList.Count;
		int total2 = (CharFull.Count > 0 ? 1 : 0) + (CharIcon.Count > 0 ? 1 : 0) + (CharCutIn.Count > 0 ? 1 : 0) + (BattleChar.Count > 0 ? 1 : 0) + (GameData.Count > 0 ? 1 : 0) + (QuestIcon.Count > 0 ? 1 : 0) +
			(QuestLayer.Count > 0 ? 1 : 0) +  (BGMList.Count > 0 ? 1 : 0) + (ZoneMapList.Count > 0 ? 1 : 0) + (BattleBGList.Count > 0 ? 1 : 0) + (EventList.Count > 0 ? 1 : 0) + (OtherList.Count > 0 ? 1 : 0) + (VoiceList.Count > 0 ? 1 : 0);

		// fileCount and GroupCount are clamped to their totals, so a retry that counts files again
		// cannot go past 100%. For example, 5 of 20 files with 1 of 3 groups shows "25.0% 1/3".
		if (total > 0) {
			if(fileCount > total){
				fileCount = total;
			}
			if(GroupCount > total2){
				GroupCount = total2;
			}
			TextMeshCount.text = (fileCount * 100f / total).ToString("F1") + "% " + GroupCount + "/" + total2;
		}
	}
	
	void UpdateBar(float percentage){
		// percentage 0 leaves the cover at full width, and 1 scales it to zero, which shows the
		// full bar.
		BarCover.transform.localScale = new Vector3(1f - percentage, 1f, 1f);
	}

	public void StartButton(){
		transform.Find("DownLoad").gameObject.SetActive(true);
		transform.Find("StartLayer").GetComponent<UIFadeInOut>().ScaleHideEffect(false);
		// ClientLoadPatch is started by name so that RetryButton can stop it by name; Unity stops
		// coroutines by name only when they were started that way.
		StartCoroutine("ClientLoadPatch");

		StartCoroutine (StartGame ());
	}

	/// <summary>
	/// Hides the fail layer and restarts the download sequence from the beginning. Entries that
	/// already succeeded are blank or -1, so they are skipped.
	/// </summary>
	public void RetryButton(){
		FailLayer.SetActive (false);
		FailLayer.GetComponent<UIFadeInOut>().ScaleHideEffect(false);
		StopCoroutine("ClientLoadPatch");
		StartCoroutine("ClientLoadPatch");
	}
	
	public void CancelButton(){
		FailLayer.SetActive (false);
		transform.Find ("CompleteLayer").gameObject.SetActive (false);
		Application.LoadLevel ("AS_TitleScene");
	}

	/// <summary>
	/// Asks every game table to reload from the new data, and resets the two event tables.
	/// ClientLoadPatch then waits only on the tables it polls by name.
	/// </summary>
	public static void ReloadGameData(){

		AS_Log.Log ("===== Reload of Game Data =====");
		
		AS_CharacterTable.Instance.Reload();
		AS_ActionTable.Instance.Reload();
		AS_StringTable.Instance.Reload();
		AS_CharacterFullPosTable.Instance.Reload();
		AS_EnemyTable.Instance.Reload();
		AS_QuestInfoTable.Instance.Reload();
		AS_PointEventTableClass.Instance.Reset();
		AS_RaidEventTableClass.Instance.Reset();
		AS_LevelTable.Instance.Reload();
		AS_SkillTable.Instance.Reload();
		AS_SyncRateTable.instance.Reload();
		AS_EvolveTable.instance.Reload();
		AS_ShopDefine.instance.Reload();
		AS_ItemDataDefine.GetInstance().Reload();
		AS_SkillTerrainExchangeTable.instance.Reload();
		AS_ChainSkillFactorTable.Instance.Reload();
		AS_BattleBodyEffectTable.Instance.Reload();
		AS_AbilityTable.Instance.Reload();
		AS_AlchemyDefine.Instance.Reload();
		AS_PlayerRankTable.Instance.Reload();
	}

	public void AttacButton(){
	}

	IEnumerator StartGame(){
		yield return null;
	}

	/// <summary>
	/// Loads battle characters 6 and 38 one after the other through the single bundleLoader. Each
	/// load must be read from newChar and the loader reset before the next load starts.
	/// </summary>
	IEnumerator miniDrama(){
		GameObject[] charPrefab = new GameObject[2];

		// load char 0006
		bundleLoader.Load (6);
		do {
			yield return null;
		} while (!bundleLoader.Loaded);
		charPrefab[0] = bundleLoader.newChar;
		bundleLoader.Reset ();

		// load char 0038
		bundleLoader.Load (38);
		do {
			yield return null;
		} while (!bundleLoader.Loaded);
		charPrefab[1] = bundleLoader.newChar;
		bundleLoader.Reset ();

		// init
		GameObject MiniGame = transform.Find("MiniGame").gameObject;
		charPrefab[0].transform.parent = MiniGame.transform;
		charPrefab[1].transform.parent = MiniGame.transform;
		charPrefab[0].transform.localPosition = new Vector3 (650, 50, 0);
		charPrefab[0].transform.localScale = new Vector3 (35, 35, 0);
		charPrefab[0].GetComponent<SphereCollider> ().enabled = false;
		charPrefab[0].GetComponent<CharacterBillboard>().Enable(false);
		charPrefab[0].animation.Play ("Stand");
		
		charPrefab[1].transform.localPosition = new Vector3 (650, 50, 0);
		charPrefab[1].transform.localScale = new Vector3 (35, 35, 0);
		charPrefab[1].GetComponent<SphereCollider> ().enabled = false;
		charPrefab[1].GetComponent<CharacterBillboard>().Enable(false);
		charPrefab[1].animation.Play ("Stand");
	}

	IEnumerator CheckLoadingSpeed(){
		// Clears Unity's asset-bundle cache, then times three loads of character box 3. The first
		// two use LoadFromCache = true and the third uses LoadFromCache = false.
		Caching.CleanCache (); // clear cache
		
		AS_AssetsBundleLoaderClass abl = gameObject.GetComponent<AS_AssetsBundleLoaderClass> ();
		if(abl == null){
			abl = gameObject.AddComponent<AS_AssetsBundleLoaderClass> ();
		}
		
		AS_GlobalData.Instance.LoadFromCache = true;
		
		DateTime TimeNow = DateTime.Now;
		abl.Reset ();
		abl.CharBox (3);
		
		while(!abl.Loaded){
			yield return null;
		}
		
		DateTime TimeNow2 = DateTime.Now;
		float sec = (float)(TimeNow2 - TimeNow).TotalSeconds;
		
		abl.Reset ();
		Resources.UnloadUnusedAssets ();
		yield return new WaitForSeconds (0.75f);
		
		TimeNow = DateTime.Now;
		abl.Reset ();
		abl.CharBox (3);
		
		while(!abl.Loaded){
			yield return null;
		}
		
		TimeNow2 = DateTime.Now;
		float sec2 = (float)(TimeNow2 - TimeNow).TotalSeconds;
		
		abl.Reset ();
		yield return null;
		
		AS_GlobalData.Instance.LoadFromCache = false;
		
		TimeNow = DateTime.Now;
		abl.Reset ();
		abl.CharBox (3);
		
		while(!abl.Loaded){
			yield return null;
		}
		
		TimeNow2 = DateTime.Now;
		float sec3 = (float)(TimeNow2 - TimeNow).TotalSeconds;
		
		// LoadFromCache stays on only if the first timed load took less than 7 times as long as
		// the second. For example, 1.4 s and 0.3 s give 4.67, which keeps it on. The third timing
		// is only shown in DebugText.
		AS_GlobalData.Instance.LoadFromCache = ((sec / sec2) < 7);

		DebugText.text = "clear : " + sec + ", cache : " + sec2 + ", www : " + sec3;
	}

	void DebugButton01(){
		// The step moves forward when this button matches debugCode at the current step, and
		// resets to 0 otherwise. At step 6 the debug text shows, and further presses are ignored.
		if (debugSetp < debugCode.Length) {
			debugSetp = debugCode[debugSetp] == 0 ? debugSetp + 1 : 0;

			if (debugSetp == debugCode.Length) {
				DebugText.gameObject.SetActive(true);
			}
		}
	}

	void DebugButton02(){
		if (debugSetp < debugCode.Length) {
			// Matches code 1, so after one DebugButton01 press, five presses of this button take
			// the step from 1 to 6.
			debugSetp = debugCode[debugSetp] == 1 ? debugSetp + 1 : 0;
			
			if (debugSetp == debugCode.Length) {
				DebugText.gameObject.SetActive(true);
			}
		}
	}

}
