/*
 * Runs the title screen. Awake caches the effect objects, the start button, the player-ID label
 * and the debug widgets. Start hides them, writes the version text, activates Google Play Games
 * with saved games, initializes Facebook and launches WaitDataAndStart. That coroutine waits until
 * the global data reports started, may offer to resume a saved quest snapshot, and then reveals
 * the start button. Pressing start plays the staged effect, and EnterGameOrNewGame then loads the
 * town or the tutorial scene. The system menu leads to a file restore and to an account
 * inheritance chain: sign out, load the cloud state, confirm, send AS_ClientUseInheritanceCode,
 * and reload this scene on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Facebook;

public class AS_TitleClass : MonoBehaviour {

	/// <summary>
	/// Assigned in the inspector. Awake finds Effect0–Effect3 and StartButton as its direct
	/// children, so it must be set before the scene starts.
	/// </summary>
	public GameObject TitleLayer;
	public GameObject SystemLayer;
	/// <summary>
	/// Optional: FileRestoreButtonClick opens it only when it is set, and its child named Text
	/// holds the restore prompt.
	/// </summary>
	public GameObject FileRestoreLayer;

	private GameObject debugNotice;
	private GameObject sic; // debug id input

	private int oldUID = 0;

	/// <summary>
	/// Effect[0] is the idle effect shown once the title is ready, and Effect[1..3] are the three
	/// layers StartEffect plays; EffectFadeInOut holds the UIFadeInOut at the same index.
	/// </summary>
	private GameObject[] Effect = new GameObject[4];
	private UIFadeInOut[] EffectFadeInOut = new UIFadeInOut[4];
	
	private GameObject StartButton;
	private tk2dTextMesh PlayerID;

	private float waiting = 0.5f; // wait 0.5'

	private bool IsStart = false;

	private GameObject loadingUI;

	// ゲームが起動したときに一度だけ実行される
    void Awake()
    {
		// With vSync on, Unity ignores targetFrameRate, so it is switched off for the 60 fps cap
		// to apply.
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 60;

		Caching.maximumAvailableDiskSpace = 0x6400000; // 100[MB]

		for(int i=0; i<4; i++){
			this.Effect[i] = this.TitleLayer.transform.Find("Effect"+i).gameObject;
			this.EffectFadeInOut[i] = this.Effect[i].GetComponent<UIFadeInOut>();
		}

		this.StartButton = this.TitleLayer.transform.Find("StartButton").gameObject;
		this.PlayerID = GameObject.Find("ASPlayerID").GetComponent<tk2dTextMesh>();

		// GameObject.Find only returns active objects, so sic and DebugNotice2 must be active in
		// the scene when Awake runs; they are hidden at once and later shown by
		// RefreshDebugNotice.
		this.sic = GameObject.Find("sic");
		this.sic.SetActive(false);
		
		this.debugNotice = GameObject.Find("DebugNotice2");
		this.debugNotice.SetActive(false);

		// Stays visible until WaitDataAndStart hides it after the data is ready.
		this.loadingUI = GameObject.Find("LoadingUIPrefab");
    }

	// Use this for initialization
	void Start(){
		// Nothing interactive shows until WaitDataAndStart sees the global data started.
		this.StartButton.SetActive(false);

		this.Effect[0].SetActive(false);
		this.Effect[1].SetActive(false);
		this.Effect[2].SetActive(false);
		this.Effect[3].SetActive(false);

		if(AS_ProjectSetting.Instance.localization == AS_Localization.JAPANESE) {
			GameObject.Find("ASClientVersion").GetComponent<tk2dTextMesh>().text = "Version " + AS_Define.CLIENT_VERSION_STR_JP;
			GameObject.Find("ASClientVersionShd").GetComponent<tk2dTextMesh>().text = "Version " + AS_Define.CLIENT_VERSION_STR_JP;
		} else {
			GameObject.Find("ASClientVersion").GetComponent<tk2dTextMesh>().text = "Version " + AS_Define.CLIENT_VERSION_STR;
			GameObject.Find("ASClientVersionShd").GetComponent<tk2dTextMesh>().text = "Version " + AS_Define.CLIENT_VERSION_STR;
		}

		// cloud save google play gamesc begin
		PlayGamesPlatform.DebugLogEnabled = true;
		// Saved games must be enabled before Activate for AS_GoogleCloudSave to use cloud state.
		// Activate also makes PlayGamesPlatform the Social.Active provider, which
		// DoubleConfirmLoadCloudState casts back.
		var config = new PlayGamesClientConfiguration.Builder()
			.EnableSavedGames()
				.Build();
		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.Activate();
		// cloud save google play gamesc end

		// Init Facebook
		FB.Init(this.SetInit, null, null);

		base.StartCoroutine("WaitDataAndStart");
	}

	void ImageLoaderCallback(string fileName){
		AS_Log.Log("### TEST load file:"+fileName);
	}
	
	/// <summary>
	/// Frees assets no longer referenced when leaving the title, for example after LoadLevel to the
	/// loading or tutorial scene.
	/// </summary>
	void OnDestroy(){
	    Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Ignored until the global data has started. Japanese builds show the declaration dialog first
	/// when the UID is still 0, passing StartGame as its continuation; every other case starts at
	/// once.
	/// </summary>
	public void StarButtonClick(){
		if(!AS_GlobalData.Instance.started) return;

		AS_Localization language = AS_ProjectSetting.Instance.localization;

		if(language == AS_Localization.JAPANESE) {
			if(AS_GlobalData.Instance.playerData.UID == 0) {
				AS_DeclarDialogClass.CreateUI();
				AS_DeclarDialogClass.instance.Show(StartGame);
			} else {
				StartGame();
			}
		} else {
			StartGame();
		}
	}

	/// <summary>
	/// The start button is hidden first so it cannot be pressed again while the effect runs.
	/// </summary>
	public void StartGame(){
		this.StartButton.SetActive(false);

		StartCoroutine(this.StartEffect());
	}

	/// <summary>
	/// Hides the idle effect and scales the three layers with staggered arguments (0/0.4/0.8 and
	/// 1.6/1.9/2.2). It polls once per frame, switching each layer off as its own scale ends, and
	/// hands off to EnterGameOrNewGame only after all three report IsScaleEnd.
	/// </summary>
	IEnumerator StartEffect(){

		this.Effect[0].SetActive(false);
		this.Effect[1].SetActive(true);
		this.Effect[2].SetActive(true);
		this.Effect[3].SetActive(true);

		this.EffectFadeInOut[1].ScaleEffect(0f,   1.02f, 1.6f);
		this.EffectFadeInOut[2].ScaleEffect(0.4f, 1.02f, 1.9f);
		this.EffectFadeInOut[3].ScaleEffect(0.8f, 1.02f, 2.2f);

		bool endEff = false;
		while(!endEff){
			for(int i=1; i<4; i++){
				if(this.EffectFadeInOut[i].IsScaleEnd()){
					this.Effect[i].SetActive(false);
				}
			}

			if(this.EffectFadeInOut[1].IsScaleEnd() && this.EffectFadeInOut[2].IsScaleEnd() && this.EffectFadeInOut[3].IsScaleEnd()){
				endEff = true;
			}
			
			yield return null;
		}

		StartCoroutine("EnterGameOrNewGame");
	}

	IEnumerator WaitDataAndStart(){
		while(true){
			if(AS_GlobalData.Instance.started){
				break;
			}
			yield return null;
		}

		// UID 0 reports tutorialphase1 to APSALAR only, while a player's first login after the
		// tutorial reports tutorialphase45 to both. EnterGameOrNewGame clears that flag later.
		if(AS_GlobalData.Instance.playerData.UID == 0){
	    	AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase1");
	    }else if(AS_GlobalData.Instance.firstLoginAfterTutorial){
	    	AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "tutorialphase45");
		}
		
		AudioListener.volume = AS_GlobalData.Instance.mainVolume;

		AS_GlobalData.Instance.purchaseLogChecked = false;

		this.PlayerID.text = "ID: "+AS_GlobalData.Instance.playerData.UID;
		oldUID = AS_GlobalData.Instance.playerData.UID;

		this.RefreshDebugNotice();
		
		// A snapshot is offered only when snapshots are enabled and the prediction file exists.
		// The prompt uses string-table text, so the coroutine first waits for the table to load.
		if(AS_GlobalData.Instance.battleSnapshotEnabled){
			string questPredictionPath = Application.persistentDataPath + AS_QuestPrediction.PREDICTION_SAVE;
			if(System.IO.File.Exists(questPredictionPath)){
				while(true){
					if(AS_StringTable.Instance.loaded){
						break;
					}
					yield return null;
				}
				
				// The coroutine does not wait for an answer and reveals the start button below
				// while the question is still open.
				this.ShowRestoreQuestion();
			}
		}
		
		tk2dUIAudioManager.Instance.Volume(AS_GlobalData.Instance.sfxVolume);

		yield return new WaitForSeconds(0.2f);

		this.loadingUI.SetActive(false);

		this.StartButton.SetActive(true);
		
		this.Effect[0].SetActive(true);

		tk2dUIAudioManager.Instance.Volume(AS_GlobalData.Instance.sfxVolume);
	}
	
	/// <summary>
	/// Loads the saved prediction JSON with snapshotDecoded. Only if that load succeeds does it
	/// mark it as a snapshot and go through the loading scene to battle; otherwise the title stays.
	/// </summary>
	private void RestoreQuest() {
		string questPredictionPath = Application.persistentDataPath + AS_QuestPrediction.PREDICTION_SAVE;
		AS_QuestPrediction.Instance.LoadJSONFile(questPredictionPath, AS_GlobalData.Instance.snapshotDecoded);
		if(AS_QuestPrediction.Instance.loaded){
			AS_QuestPrediction.Instance.isSnapshot = true;
			AS_GlobalData.Instance.tipsWait = true;
			AS_GlobalData.Instance.nextScene = AS_NextScene.BATTLE;
			Application.LoadLevel("AS_LoadingScene");
		}
	}

	/// <summary>
	/// Yes resumes through RestoreQuest. No opens CancelQuest's second confirmation, whose cancel
	/// returns here, so the two dialogs alternate until the player resumes or confirms deletion.
	/// </summary>
	private void ShowRestoreQuestion() {
		//メッセージ「クエストの状態が開始時点から保存されています。前回の続きから再開しますか？」
		AS_MessageDialogClass.Show(ST.sys(938),
		                           RestoreQuest,
		                           CancelQuest, true);
	}

	private void ConfirmCancelQuest() {
		this.DeleteSnapshot();
	}

	private void CancelQuest(){
		//最初からやり直して、保存した状態からやり直さない、よろしいですか？ と聞く
		AS_MessageDialogClass.Show(ST.sys(939), ConfirmCancelQuest, ShowRestoreQuestion, true);
	}
	
	/// <summary>
	/// Removes both the prediction file and the battle snapshot; File.Delete does not throw when a
	/// file is already absent.
	/// </summary>
	private void DeleteSnapshot(){
		string questPredictionPath = Application.persistentDataPath + AS_QuestPrediction.PREDICTION_SAVE;
		System.IO.File.Delete(questPredictionPath);
		string path = Application.persistentDataPath + AS_BattleMainClass.SNAPSHOT_FILENAME;
		System.IO.File.Delete(path);
	}

	/// <summary>
	/// Waits one frame, then enters the town only if base data is loaded and the UID is nonzero;
	/// otherwise it starts a new game through the tutorial scene.
	/// </summary>
	private IEnumerator EnterGameOrNewGame(){
		yield return null;

		AS_GlobalData.Instance.noticeFlag = false;

		if(AS_GlobalData.Instance.baseLoaded && AS_GlobalData.Instance.playerData.UID != 0){
			if(AS_GlobalData.Instance.firstLoginAfterTutorial){
				AS_GlobalData.Instance.firstLoginAfterTutorial = false;
			}

			AS_GlobalData.Instance.tipsWait = true;
			AS_GlobalData.Instance.nextScene = AS_NextScene.TOWN;
			Application.LoadLevel("AS_LoadingScene");
		}else{
			AS_GlobalData.Instance.tipsWait = true;
			AS_GlobalData.Instance.nextScene = AS_NextScene.NEW_GAME;
			Application.LoadLevel("AS_DownPatchTutorialScene");
		}
	}

	public void LoginClick(){
		AS_Log.Log("###: LoginClick");
		AS_GoogleCloudSave.Instance.SaveState(1, 2);
	}

	public void SystemButtonClick(){
		// The menu opens only while the start button is visible, that is, after WaitDataAndStart
		// finished and before start was pressed.
		if(this.StartButton.activeSelf == false) return;

		if(this.SystemLayer != null){
			this.SystemLayer.SetActive(true);
		    this.SystemLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f);
		}
	}

	public void SystemCloseButtonClick(){
		this.SystemLayer.SetActive(false);
	}

	/// <summary>
	/// Signs out of cloud save first. Once the data has started, StartLoadCloudState runs, and
	/// LoadState routes success to DoubleConfirmLoadCloudState and failure to LoadCloudStateFailed.
	/// </summary>
	public void InheritnaceButtonClick(){
		AS_Log.Log("###: InheritnaceButtonClick");
		this.SystemLayer.SetActive(false);

		AS_GoogleCloudSave.Instance.SignOut();
		if(AS_GlobalData.Instance.started){
			StartCoroutine(this.StartLoadCloudState());
		}
	}

	public void FileRestoreButtonClick(){
		this.SystemLayer.SetActive(false);
		
		if(this.FileRestoreLayer != null){
			TextMesh text = this.FileRestoreLayer.transform.Find("Text").GetComponent<TextMesh>();
			// The prompt is filled only the first time, wrapped by LimitMultiLine with a limit of
			// 18; later openings keep it.
			if(string.IsNullOrEmpty(text.text)){
				text.text = StringCommand.LimitMultiLine(ST.sys(18),18);
			}

			this.FileRestoreLayer.SetActive(true);
		    this.FileRestoreLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f);
		}
	}

	public void FileRestoreCancel(){
		this.FileRestoreLayer.SetActive(false);
	}

	/// <summary>
	/// Hands the restore to AS_PatchListClass, then deletes the Image folder under
	/// persistentDataPath with all its contents and recreates it empty.
	/// </summary>
	public void FileRestore(){
		this.FileRestoreLayer.SetActive(false);

		AS_PatchListClass.Instance.FileRestore();
		System.IO.Directory.Delete(Application.persistentDataPath + "/Image/" , true);
		string appDataPath_Image = Application.persistentDataPath + "/Image";
		System.IO.Directory.CreateDirectory( appDataPath_Image );

		AS_MessageDialogClass.Show(ST.sys(17), null, null, true);
	}
		

	public void AudioButtonClick(){
	    this.SystemLayer.SetActive(false);
	}

	/// <summary>
	/// Shows the cloud UID and the Play Games display name, and runs ProcUseInheritanceCode on
	/// confirmation.
	/// </summary>
	public void DoubleConfirmLoadCloudState () {
		AS_Log.Log("###: DoubleConfirmLoadCloudState");
		AS_ConnectingMsgClass.hide();
		AS_MessageDialogClass.Show(ST.sys(928) + AS_GoogleCloudSave.Instance.UID + "@" + ((PlayGamesPlatform) Social.Active).GetUserDisplayName(), ProcUseInheritanceCode);
	}

	public void LoadCloudStateFailed () {
		AS_Log.Log("###: LoadCloudStateFailed");
		AS_ConnectingMsgClass.hide();
		// Declining here leads to StartNewGame, which asks once more; confirming resets and saves
		// the global data, then re-enters StarButtonClick, so the Japanese declaration check
		// applies to the reset data.
		AS_MessageDialogClass.Show(ST.sys(929), StartNewGame);
	}

	public void StartNewGame () {
		AS_Log.Log("###: StartNewGame");
		AS_MessageDialogClass.Show(ST.sys(930), ConfirmedStartNewGame);
	}

	public void ConfirmedStartNewGame () {
		AS_Log.Log("###: ConfirmedStartNewGame");
		AS_GlobalData.Instance.Reset();
		AS_GlobalData.Instance.Save();
		StarButtonClick();
	}

	private IEnumerator StartLoadCloudState () {
		AS_Log.Log("###: StartLoadCloudState");
		AS_ConnectingMsgClass.Show();
		// The connecting message stays up for 2 seconds before the cloud load is requested.
		yield return new WaitForSeconds(2f);
		AS_GoogleCloudSave.Instance.LoadState(DoubleConfirmLoadCloudState, LoadCloudStateFailed);
	}
	
	public void ProcUseInheritanceCode () {
		AS_Log.Log("###: ProcUseInheritanceCode");
		AS_ConnectingMsgClass.Show();
		// Only this entry takes a new sequence number. Retries from the reconnect prompt call
		// ClientUseInheritanceCode directly and keep the current one.
		AS_Client.NewSeqNo();
		ClientUseInheritanceCode();
	}

	public void ClientUseInheritanceCode () {
		AS_Log.Log("###: ClientUseInheritanceCode");
		StartCoroutine(SendClientUseInheritanceCode());
	}
	
	/// <summary>
	/// Sends the UID, code and password held by AS_GoogleCloudSave, then polls once per frame. A
	/// timeout hands control to ReConnecting with ClientUseInheritanceCode as the retry, and a
	/// reply ends the loop.
	/// </summary>
	IEnumerator SendClientUseInheritanceCode()
	{
		AS_ClientUseInheritanceCode command = new AS_ClientUseInheritanceCode();
		int newUID = AS_GoogleCloudSave.Instance.UID;
		int inheritanceCode = AS_GoogleCloudSave.Instance.code;
		int password = AS_GoogleCloudSave.Instance.password;
		command.Execute(newUID, inheritanceCode, password);

		while(true) {
			yield return null;
			
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientUseInheritanceCode, null);
				yield break;
			}
			if (command.CheckReply())
				break;
		}
		AS_ConnectingMsgClass.hide();

		// An unreadable reply shows the connecting message again and offers the same retry as a
		// timeout.
		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientUseInheritanceCode, null);
			yield break;
		}

		// On success the dialog's button reloads the title scene, the label shows the UID now in
		// global data, and the local snapshot files are removed. On failure the server's promptMsg
		// is shown.
		if (command.result) {
			AS_MessageDialogClass.Show(ST.s(1302000), new Vector3(0f, 0f, -615f), null, OnButtonClick, true);

			this.PlayerID.text = "ID:" + AS_GlobalData.Instance.playerData.UID;
			this.DeleteSnapshot();
		} else {
			AS_MessageDialogClass.Show(command.promptMsg, new Vector3(0f, 0f, -615f), null, null, true);
		}
	}
	
	public void OnButtonClick() {
		Application.LoadLevel("AS_TitleScene");
	}

	// Facebook
	void SetInit() {
		// Callback given to FB.Init in Start; the deep link is requested only outside the editor.
		AS_Log.Log("FB.Init: SetInit");
		
		FB.ActivateApp();
		
		AS_Log.Log("FB.GetDeepLink");
		if(!Application.isEditor){
			FB.GetDeepLink(this.DeepLinkCallback);
		}
	}
	
	public void DeepLinkCallback(FBResult result) {
		// An empty link is only logged. Otherwise the query is checked for request_ids, split on
		// '=' and logged.
		if(string.IsNullOrEmpty(result.Text)) {
			AS_Log.Warning("FB.DeepLinkCallback: result: '" + result.Text + "' Error: '" + result.Error + "'");
		} else {
			int request = new Uri(result.Text).Query.IndexOf("request_ids");
			if( request != -1){
				string[] arr = new Uri(result.Text).Query.Split('=');
				AS_Log.Log("Come from FB!! " + arr[0] + ":" + arr[1]+arr[2]);
			}
		}
	}

	void Update(){
		// In debug builds, sicbox runs every frame.
		if(Debug.isDebugBuild){ // debug code
			this.sicbox();
		}
	}
	
	/// <summary>
	/// Each frame, a nonempty id field is parsed into the player's UID, with 0 when it is not a
	/// number, and shown on the label, replacing the loaded UID.
	/// </summary>
	private void sicbox(){ // debug code
		if(Debug.isDebugBuild){
			string id = this.sic.transform.Find("id").GetComponent<tk2dUITextInput>().Text;
			if(id != string.Empty){
				int val = 0;
				int.TryParse(id, out val);
				AS_GlobalData.Instance.playerData.UID = val;
				this.PlayerID.text = "ID:" + AS_GlobalData.Instance.playerData.UID.ToString();
			}
		}
	}

	public void RefreshDebugNotice() {
		// Unity's bool conversion treats a destroyed or missing object as false.
		if(!this.debugNotice){
			return;
		}
		// Shown in debug builds or when any debug flag or debug string is set, and always on the
		// TEST server.
		bool visible  = Debug.isDebugBuild || AS_GlobalData.Instance.isDebugSkill || AS_GlobalData.Instance.isDebugDamageNotFinalize || AS_GlobalData.Instance.debugServerPath != string.Empty || AS_GlobalData.Instance.debugNotice != string.Empty;
		if (AS_ProjectSetting.Instance.server == AS_ServerType.TEST) {
			visible = true;
		}

		if(this.sic){
			this.sic.SetActive(Debug.isDebugBuild || false);
		}
		
		this.debugNotice.SetActive(visible);
		if(visible){
			tk2dTextMesh tkText = this.debugNotice.GetComponent<tk2dTextMesh>();
			// The text is the custom notice or DEBUG MODE, with TEST SERVER on a second line for
			// the test server. Commit applies the tk2d text change.
			if (AS_GlobalData.Instance.debugNotice != string.Empty) {
				tkText.text = AS_GlobalData.Instance.debugNotice;
			} else {
				tkText.text = "DEBUG MODE";
			}
			if (AS_ProjectSetting.Instance.server == AS_ServerType.TEST) {
				tkText.text += "\n" + "TEST SERVER";
			}
			tkText.Commit();
		}
	}	

	public void WebViewButtonClick(){
	}
}
