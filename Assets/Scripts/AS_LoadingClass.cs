/*
 * Runs the loading scene. Start frees leftover assets, requests the battle tables when a battle is
 * next, and then runs WaitDataAndStart, which branches on AS_GlobalData.Instance.nextScene and
 * ends by loading the next scene. Each server request has a public starter that launches a private
 * coroutine. That coroutine executes a command object, polls CheckReply once per frame and, on
 * success, raises one of the bool flags that WaitDataAndStart spins on. Timeouts, parse errors and
 * most failures pass that same starter to AS_ConnectingMsgClass.ReConnecting as the retry action,
 * while the waiting loop keeps polling the flag.
 */
using UnityEngine;
using System.Collections;

public class AS_LoadingClass : MonoBehaviour 
{
	/// <summary>
	/// Completion flags: each starts false, is raised by one request coroutine on success and is
	/// polled by WaitDataAndStart. Apart from charDataSuccess, which SendClientEnterGame may clear,
	/// no code here sets one back to false.
	/// </summary>
	bool checkServerSuccess = false;
	bool enterGameSuccess = false;
	bool friendDataSuccess = false;
	/// <summary>
	/// SendClientEnterGame sets this true when the server's character timestamp equals the local
	/// one, which lets WaitDataAndStart skip ClientGetAllChar. Otherwise it is set false so the
	/// full character list is fetched.
	/// </summary>
	bool charDataSuccess = false;
	bool gachaListSuccess = false;
	bool getNoticeSuccess = false;
	bool getLoginGiftTableSuccess = false;
	bool getTSOffsetSuccess = false;
	/// <summary>
	/// sendCharGain and sendParty are awaited only when AS_GlobalData reports the matching upload
	/// flag as 0.
	/// </summary>
	bool sendCharGain = false;
	bool sendParty = false;
	public GameObject dataBattle;
	bool patchLoaded = false;
	bool patchFileValid = false;
	/// <summary>
	/// Found by name in Awake so it is ready before Start's coroutine toggles it. It is hidden
	/// while the connecting message shows, and again when a server notice replaces the screen.
	/// </summary>
	GameObject loadingUI;
	
	void Awake()
	{
		loadingUI = GameObject.Find ("LoadingUIPrefab");
	}
	// Use this for initialization
	void Start () 
	{
		AS_Log.Log ("AS_LoadingClass:Start() : Resources.UnloadUnusedAssets()");
		// Release all resource that are not required now
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		// Only the battle path needs these four tables. Each is loaded only if it is not already
		// loaded, and WaitDataAndStart later waits on their loaded flags alongside the other
		// tables.
		if ( AS_GlobalData.Instance.nextScene == AS_NextScene.BATTLE ) {
			if ( !AS_AbilityTable.Instance.loaded )
					AS_AbilityTable.Instance.LoadData();
			if ( !AS_ActionTable.Instance.loaded )
				AS_ActionTable.Instance.LoadData();
			if ( !AS_BattleBodyEffectTable.Instance.loaded )
					AS_BattleBodyEffectTable.Instance.LoadData();
			if ( !AS_EnemyTable.Instance.loaded ) 
					AS_EnemyTable.Instance.LoadData();
		}
		// Started by name on this component, so the coroutine stops if the component's object is
		// destroyed.
		StartCoroutine("WaitDataAndStart");
 	}
	
	/// <summary>
	/// Repeats the asset unload and collection from Start when the loading scene is torn down,
	/// releasing memory used only while loading.
	/// </summary>
	void OnDestroy()
	{
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
	#region - Check file update -
	/// <summary>
	/// AS_DataFileLoader calls this after a download. The table reloads from the new file only on
	/// success; on failure the data already in memory stays. The banner, gacha banner and shop
	/// banner callbacks below follow the same pattern.
	/// </summary>
	void LoadNoticeTableCallback( string fileName, bool isSuccess )
	{
		AS_Log.Log("### Notice updated:"+fileName);
		
		if( isSuccess )
		{
			AS_NoticeTable.Instance.LoadData();
		}
	}
	
	void LoadBannerTableCallback( string fileName, bool isSuccess )
	{
		AS_Log.Log("### Banner updated:"+fileName);
		
		if( isSuccess )
		{
			AS_BannerTable.instance.LoadData();
		}
	}
	
	void LoadGachaBannerTableCallback( string fileName, bool isSuccess )
	{
		AS_Log.Log("### Gacha Banner updated:"+fileName);
		
		if( isSuccess )
		{
			AS_GachaBannerDefine.instance.LoadData();
		}
	}
	void LoadShopBannerTableCallback( string fileName, bool isSuccess )
	{
		AS_Log.Log("### Shop Banner updated:"+fileName);
		
		if( isSuccess )
		{
			AS_ShopBannerDefine.instance.LoadData();
		}
	}
	
	void LoadPatchData (string fileName , bool isSuccess)
	{
		patchLoaded = true;
	}
	#endregion
	
	/// <summary>
	/// Waits for getting all data from server and launch next scene.
	/// </summary>
	/// <returns>The data and start.</returns>
	private IEnumerator WaitDataAndStart()
	{
		// CONNECTING path: a server check, skipped when AS_Define.DEBUG_CB_ACCOUNT is set,
		// followed by either the tutorial patch scene or the new game scene.
		if ( AS_GlobalData.Instance.nextScene == AS_NextScene.CONNECTING ) {
			loadingUI.SetActive(false);
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.AnchorTop();
			if( !AS_Define.DEBUG_CB_ACCOUNT )
			{
				ClientCheckServer();
				// Waits one frame at a time. If the check never succeeds and the player cancels
				// from the reconnect prompt, CancelButtonClick loads the title scene instead.
				while (!checkServerSuccess) {
					yield return 0;
				}
			}
			{
				// A missing tutorial patch sends the player to its download scene; a present one
				// goes straight to new game.
				if(!AS_PatchCheckTutorialClass.PatchExist())
				{
					Application.LoadLevel ("AS_DownPatchTutorialScene");
				}
				else
				{
					Application.LoadLevel ("AS_NewGameScene");
				}
			}
		}
		else if (AS_GlobalData.Instance.nextScene == AS_NextScene.ENTERGAME)
		{
			float elapsedTime;
			loadingUI.SetActive(false);
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.AnchorTop();
			// The enter-game reply also decides charDataSuccess, so it must finish before the
			// character fetch below reads that flag.
			StartClientEnterGame();
			while (!enterGameSuccess) {
				yield return 0;
			}
			
			elapsedTime = 0;
			// Waits up to about 10 seconds of frame time for the local notice table to load or to
			// report that it has no file, then continues anyway. Example: at 60 fps, deltaTime is
			// about 0.0167, so the loop gives up after roughly 600 frames.
			while( true )
			{
				if ( AS_NoticeTable.Instance.notExist || AS_NoticeTable.Instance.loaded )
				{
					AS_Log.Log("### Read Local notice complete");
					break;
				}
				elapsedTime += Time.deltaTime;
				if( elapsedTime >= 10 ) break;
				
				yield return null;
			}

			// A mismatch with the server-supplied md5 starts a background download. This coroutine
			// neither waits for it nor checks its result.
			if( AS_NoticeTable.Instance.md5 != AS_GlobalData.Instance.md5Notice )
			{
				AS_DataFileLoader loader = new AS_DataFileLoader();
				StartCoroutine( loader.Load( "AS_NoticeTable.json", new EventDataLoaderCallback(LoadNoticeTableCallback) ) );
			}
			else
			{
				AS_Log.Log("### Notice not updated");
			}
			
			elapsedTime = 0;
			// The same bounded 10-second wait, applied to the local login gift table.
			while( true )
			{
				if ( AS_LoginGiftTable.Instance.notExist || AS_LoginGiftTable.Instance.loaded )
				{
					AS_Log.Log("### >>> Read Local AS_LoginGiftTable complete");
					break;
				}
				elapsedTime += Time.deltaTime;
				if( elapsedTime >= 10 ) break;
				
				yield return null;
			}

			// The gift table is refetched if its year or month differs from the current date held
			// in AS_GlobalData, or if its md5 differs. For example, a table for month 4 read when
			// curMonth is 5 forces a refetch. Unlike the banner files, this fetch is awaited.
			if( AS_LoginGiftTable.Instance.loginGift.year != AS_GlobalData.Instance.curYear || //年份改变
			   AS_LoginGiftTable.Instance.loginGift.month != AS_GlobalData.Instance.curMonth ||	//月份改变
			   AS_LoginGiftTable.Instance.md5 != AS_GlobalData.Instance.md5LoginGift )	//md5变化
			{
				AS_Log.Log ("### >>> Get AS_LoginGiftTable from server");
				ClientGetLoginGiftTable();
				while (!getLoginGiftTableSuccess) {
					yield return 0;
				}
			}

			// The three banner files follow the notice pattern: each is downloaded in the
			// background only on an md5 mismatch, without waiting.
			if( AS_BannerTable.instance.md5 != AS_GlobalData.Instance.md5Banner )
			{
				AS_DataFileLoader loader = new AS_DataFileLoader();
				StartCoroutine( loader.Load( "AS_BannerDefine.json", new EventDataLoaderCallback(LoadBannerTableCallback) ) );
			}
			else
			{
				AS_Log.Log("### Banner not updated");
			}
			
			if( AS_GachaBannerDefine.instance.md5 != AS_GlobalData.Instance.md5GachaBanner )
			{
				AS_DataFileLoader loader = new AS_DataFileLoader();
				StartCoroutine( loader.Load( "AS_GachaBannerDefine.json", new EventDataLoaderCallback(LoadGachaBannerTableCallback) ) );
			}
			else
			{
				AS_Log.Log("### Gacha Banner not updated");
			}
			if (AS_ShopBannerDefine.instance.md5 != AS_GlobalData.Instance.md5ShopBanner){
				AS_DataFileLoader loader = new AS_DataFileLoader();
				StartCoroutine (loader.Load ("AS_ShopBannerDefine.json", new EventDataLoaderCallback(LoadShopBannerTableCallback)));
			}
			else{
				AS_Log.Log ("### Shop Banner not updated");
			}

			
			// Friend data is always fetched and awaited. Its failure prompt retries until
			// friendDataSuccess is raised or the player cancels to the title.
			ClientGetAllFriend();
			while (!friendDataSuccess) {
				yield return 0;
			}
			
			// Skipped when SendClientEnterGame found matching character timestamps; the wait below
			// then passes at once.
			if (!charDataSuccess) {
				ClientGetAllChar();
			}
			while (!charDataSuccess) {
				yield return 0;
			}
			
			// Each upload runs only while its global flag is 0. Its coroutine sets the flag to 1
			// on success, so a later pass through this scene skips it.
			if (AS_GlobalData.Instance.charGainUploaded == 0) {
				if (!sendCharGain) {
					ClientSetCharGainList();
				}
				while (!sendCharGain) {
					yield return 0;
				}
			}
			if (AS_GlobalData.Instance.partyUploaded == 0) {
				if (!sendParty) {
					ClientSetParty();
				}
				while (!sendParty) {
					yield return 0;
				}
			}
			
			// Swaps the connecting message back for the loading UI before the remaining waits on
			// local tables and the patch list.
			AS_ConnectingMsgClass.HideImmediately();
			loadingUI.SetActive(true);
			AS_Log.Log("WaitDataAndStart - AS_MainButtonBarClass.instance.ToHome() start");
			
			// No timeout here: this loops until the character, level and player rank tables all
			// report loaded.
			while (!AS_CharacterTable.Instance.loaded || !AS_LevelTable.Instance.loaded || !AS_PlayerRankTable.Instance.loaded) 
			{
				yield return 0;
			}
			AS_Log.Log("### AS_HomeMainClass all data loaded");

			string patchFileName = "AS_Patch.json";
			// iPhone builds, or the debug flag isDebugIPhoneAssetBundle, use the iOS patch list
			// file.
			if( Application.platform == RuntimePlatform.IPhonePlayer || AS_GlobalData.Instance.isDebugIPhoneAssetBundle )
			{
				patchFileName = "AS_PatchIOS.json";
			}
			
			// Fetches the patch list file, yielding a frame before each check. A timeout or a
			// false result shows the ST.sys(12) dialog, whose button returns to the title scene,
			// and the coroutine stops there.
			AS_ClientImageLoader command = new AS_ClientImageLoader();
			command.Execute("/",patchFileName);
			do
			{
				yield return 0;
				if(command.IsTimeout())
				{
					AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, false);
					yield break;
				}
			}
			while(!command.CheckReply());
			
			if(!command.result)
			{
				AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, false);
				yield break;
			}

			// LoadSource must finish and report a valid source before the patch check. An invalid
			// source takes the same dialog exit as a failed download.
			AS_PatchListClass.Instance.LoadSource();
			while(!AS_PatchListClass.Instance.loadedSource) yield return 0;
			
			if(!AS_PatchListClass.Instance.sourceValid)
			{
				AS_MessageDialogClass.Show(ST.sys(12), null, CancelButtonClick, false);
				yield break;
			}

			bool patch = false;
			// Once quest 1003 is cleared, the full patch check applies: a missing patch routes to
			// the patch download scene, otherwise the list is saved and home loads. Before that
			// quest is cleared, only the tutorial patch is checked, and its absence sends the
			// player to the tutorial download.
			if(AS_GlobalData.Instance.CheckQuestClear(1003))
			{
				while(!AS_PatchListClass.Instance.loaded) yield return 0;

				if(!AS_PatchCheckClass.PatchExist())
				{
					patch = true;
				}

				if(!patch) AS_PatchListClass.Instance.Save();
			}
			else if(!AS_PatchCheckTutorialClass.PatchExist())
			{
				Application.LoadLevel ("AS_DownPatchTutorialScene");
				yield break;
			}
			
			if(patch)
			{
				Application.LoadLevel ("AS_DownPatchScene");
			}
			else
			{
				Application.LoadLevel ("AS_HomeScene");
			}
		}
		else if (AS_GlobalData.Instance.nextScene == AS_NextScene.BATTLE) {
			// A fixed 1.5-second pause comes first. After it, the loop below waits with no timeout
			// until all twelve listed tables report loaded.
			yield return new WaitForSeconds(1.5f);
			
			AS_Log.Log("WaitDataAndStart - AS_NextScene.BATTLE start");
			while (true) {	
				if ( AS_CharacterTable.Instance.loaded &&
				    AS_HitDropTable.Instance.loaded &&
				    AS_LevelTable.Instance.loaded &&
				    AS_PlayerRankTable.Instance.loaded &&
				    AS_StringTable.Instance.loaded &&
				    AS_SyncRateTable.instance.loaded &&
				    AS_AbilityTable.Instance.loaded &&
				    AS_ActionTable.Instance.loaded &&
				    AS_BattleBodyEffectTable.Instance.loaded &&
				    AS_EnemyTable.Instance.loaded &&
				    AS_SkillTable.Instance.loaded &&
				    AS_ItemDataDefine.GetInstance().loaded ) 
				{
					AS_Log.Log("### WaitDataAndStart - AS_NextScene.BATTLE loaded");
					break;
				}
				yield return 0;
			}
			
			// The battle scene loads asynchronously while the loading screen stays up.
			yield return Application.LoadLevelAsync("AS_BattleScene");
		}
		else if (AS_GlobalData.Instance.nextScene == AS_NextScene.HOME) {
			// The home path only pauses 1.5 seconds; it waits on no tables and no server calls.
			yield return new WaitForSeconds(1.5f);
			yield return Application.LoadLevelAsync("AS_HomeScene");
		}	
	}
	/// <summary>
	/// Raises the 取消 button click event.
	/// </summary>
	public void CancelButtonClick()
	{
		// Serves as the cancel action for every reconnect prompt and error dialog in this class,
		// so abandoning any step returns to the title scene.
		Application.LoadLevel("AS_TitleScene");
	}
	
	/// <summary>
	/// マーケットボタン click
	/// </summary>
	public void GooglePlayButtonClick()
	{
		// Opens the store link taken from the string table and then leaves for the title scene.
		// The version-failure dialogs use this as their action.
		Application.OpenURL(ST.sys(541));
		Application.LoadLevel("AS_TitleScene");
	}
	public void AppStorePlayButtonClick()
	{
		Application.OpenURL(ST.sys(536));
		Application.LoadLevel("AS_TitleScene");
	}
	/// <summary>
	/// 更新ボタン click
	/// </summary>
	public void TestUpdateButtonClick()
	{
		Application.OpenURL(ST.sys(536));
		Application.LoadLevel("AS_TitleScene");
	}
	
	#region - Server interractive -
	
	public void StartClientEnterGame()
	{
		StartCoroutine(SendClientEnterGame());
	}
	
	/// <summary>
	/// Sends the player's UID and polls once per frame. It yields before the first check, so a
	/// reply is never read in the same frame as Execute.
	/// </summary>
	private IEnumerator SendClientEnterGame()
	{
		AS_ClientEnterGame command = new AS_ClientEnterGame();
		command.Execute(AS_GlobalData.Instance.playerData.UID);

		do
		{
			yield return 0;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(StartClientEnterGame,CancelButtonClick);
				yield break;
			}
		}
		while(!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(StartClientEnterGame,CancelButtonClick);
			yield break;
		}
		
		if(command.result)
		{
			// A backend inheritance reply shows the ST.s(1302000) dialog and leaves
			// enterGameSuccess false. WaitDataAndStart therefore keeps waiting until the dialog's
			// cancel returns to the title.
			if( command.isBackendInheritance )
			{
				AS_MessageDialogClass.Show(ST.s(1302000), new Vector3(0,0,-615f), null, CancelButtonClick, true);
			}
			else
			{
				enterGameSuccess = true;
				if ( command.serverCharDataTS != AS_GlobalData.Instance.charDataTS ) {
					charDataSuccess = false;
					AS_Log.Log("Char local timestamp is different from server. Reload from server");
				} else {
					charDataSuccess = true;
				}
				AS_Log.Log("SendClientEnterGame Success");
			}
		}
		else
		{
			AS_Log.Log("SendClientEnterGame Fail: " + command.promptMsg);
			// A failure with a notice builds a system notice from the server message and hides the
			// loading UI. A version failure appends ST.sys(15) and offers the store button. Any
			// other failure shows the message with a return to the title. None of these retry, so
			// the awaited flag stays false.
			if ( command.showNotice )
			{
				AS_NoticeMainClass.CreateUI();
				
				AS_Notice notice = new AS_Notice();
				notice.title = ST.sys(934);
				notice.content = command.promptMsg;
				notice.summary = string.Empty;
				notice.startTime = string.Empty;
				notice.endTime = string.Empty;
				
				AS_NoticeMainClass.instance.ShowSystemNotice(notice);
				
				loadingUI.gameObject.SetActive(false);
			}
			else if( command.versionFail)
			{
				AS_MessageDialogClass.Show(command.promptMsg + ST.sys(15), null, GooglePlayButtonClick, true);
			}
			else
			{
				AS_MessageDialogClass.Show(command.promptMsg, null, CancelButtonClick, false);
			}
		}
	}
	
	public void ClientCheckServer()
	{
		StartCoroutine(SendClientCheckServer());
	}
	
	/// <summary>
	/// Same request, polling and failure handling as SendClientEnterGame, but success only raises
	/// checkServerSuccess.
	/// </summary>
	private IEnumerator SendClientCheckServer()
	{
		AS_ClientCheckServer command = new AS_ClientCheckServer();
		command.Execute();

		do
		{
			yield return 0;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientCheckServer,CancelButtonClick);
				yield break;
			}
		}
		while(!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientCheckServer,CancelButtonClick);
			yield break;
		}
		if(command.result)
		{
			checkServerSuccess = true;
			AS_Log.Log("SendClientCheckServer Success");
		}
		else
		{
			AS_Log.Log("SendClientCheckServer Fail: " + command.promptMsg);
			if ( command.showNotice )
			{
				AS_NoticeMainClass.CreateUI();
				
				AS_Notice notice = new AS_Notice();
				notice.title = ST.sys(934);
				notice.content = command.promptMsg;
				notice.summary = string.Empty;
				notice.startTime = string.Empty;
				notice.endTime = string.Empty;
				
				AS_NoticeMainClass.instance.ShowSystemNotice(notice);
				
				loadingUI.gameObject.SetActive(false);
			}
			else if( command.versionFail)
			{
				AS_MessageDialogClass.Show(command.promptMsg + ST.sys(15), null, GooglePlayButtonClick, true);
			}
			else
			{
				AS_MessageDialogClass.Show(command.promptMsg, null, CancelButtonClick, false);
			}
		}
	}
	
	//get the notice from server
	public void ClientGetNotice()
	{
		StartCoroutine(SendClientGetNotice());
	}
	
	/// <summary>
	/// A false result here is only logged, with no prompt, so getNoticeSuccess simply stays false.
	/// </summary>
	private IEnumerator SendClientGetNotice()
	{
		AS_ClientGetNotice command = new AS_ClientGetNotice();
		command.Execute ();

		do
		{
			yield return 0;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientGetNotice,CancelButtonClick);
				yield break;
			}
		}
		while(!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetNotice,CancelButtonClick);
			yield break;
		}
		
		if(command.result)
		{
			getNoticeSuccess = true;
			AS_Log.Log("AS_ClientGetNotice Success");
		}
		else
		{
			AS_Log.Error("AS_ClientGetNotice Fail");
		}
	}
	
	// 获取登陆礼包配置表
	public void ClientGetLoginGiftTable()
	{
		StartCoroutine(SendClientGetLoginGiftTable());
	}
	
	/// <summary>
	/// A plain failure, with no timeout and no parse error, is logged and offers the retry/cancel
	/// choice, so the caller keeps waiting on getLoginGiftTableSuccess until a retry succeeds.
	/// </summary>
	private IEnumerator SendClientGetLoginGiftTable()
	{
		AS_ClientGetLoginGiftTable command = new AS_ClientGetLoginGiftTable();
		command.Execute();

		do
		{
			yield return 0;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientGetLoginGiftTable,CancelButtonClick);
				yield break;
			}
		}
		while(!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetLoginGiftTable,CancelButtonClick);
			yield break;
		}
		
		if(command.result)
		{
			getLoginGiftTableSuccess = true;
			AS_Log.Log("AS_ClientGetLoginGiftTable Success");
		}
		else
		{
			AS_Log.Error("AS_ClientGetLoginGiftTable Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetLoginGiftTable,CancelButtonClick);
		}
	}
	
	public void ClientGetAllFriend()
	{
		StartCoroutine(SendClientGetAllFriend());
	}
	
	/// <summary>
	/// Every failure here, including a false result, offers reconnect, so the caller's wait ends
	/// only on success or on a cancel to the title.
	/// </summary>
	private IEnumerator SendClientGetAllFriend()
	{
		AS_ClientGetAllFriend command = new AS_ClientGetAllFriend();
		command.Execute();

		do
		{
			yield return 0;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriend,CancelButtonClick);
				yield break;
			}
		}
		while(!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriend,CancelButtonClick);
			yield break;
		}
		
		if(command.result)
		{
			friendDataSuccess = true;
			AS_Log.Log("AS_ClientGetAllFriend Success");
		}
		else
		{
			AS_Log.Error("AS_ClientGetAllFriend Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriend,CancelButtonClick);
		}
	}
	
	public void ClientGetAllChar()
	{
		StartCoroutine(SendClientGetAllChar());
	}
	
	/// <summary>
	/// Same retry pattern as SendClientGetAllFriend; success raises charDataSuccess.
	/// </summary>
	private IEnumerator SendClientGetAllChar()
	{
		AS_ClientGetAllChar command = new AS_ClientGetAllChar();
		command.Execute();

		do
		{
			yield return 0;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllChar,CancelButtonClick);
				yield break;
			}
		}
		while(!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllChar,CancelButtonClick);
			yield break;
		}
		
		if(command.result)
		{
			charDataSuccess = true;
			AS_Log.Log("SendClientGetAllChar Success");
		}
		else
		{
			AS_Log.Error("SendClientGetAllChar Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllChar,CancelButtonClick);
		}
	}
	
	public void ClientSetCharGainList()
	{
		StartCoroutine(SendClientSetCharGainList());
	}
	
	/// <summary>
	/// Same retry pattern as SendClientGetAllFriend. Success also sets charGainUploaded to 1 so
	/// later loads skip this upload.
	/// </summary>
	private IEnumerator SendClientSetCharGainList()
	{
		AS_ClientSetCharGainList command = new AS_ClientSetCharGainList();
		command.Execute();

		do
		{
			yield return 0;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientSetCharGainList,CancelButtonClick);
				yield break;
			}
		}
		while(!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientSetCharGainList,CancelButtonClick);
			yield break;
		}
		
		if(command.result)
		{
			sendCharGain = true;
			AS_GlobalData.Instance.charGainUploaded = 1;
			AS_Log.Log("SendClientSetCharGainList Success");
		}
		else
		{
			AS_Log.Error("SendClientSetCharGainList Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientSetCharGainList,CancelButtonClick);
		}
	}
	
	public void ClientSetParty()
	{
		StartCoroutine(SendClientSetParty());
	}
	
	/// <summary>
	/// Same retry pattern as SendClientGetAllFriend. Success also sets partyUploaded to 1 so later
	/// loads skip this upload.
	/// </summary>
	private IEnumerator SendClientSetParty()
	{
		AS_ClientSetParty command = new AS_ClientSetParty();
		command.Execute();

		do
		{
			yield return 0;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientSetParty,CancelButtonClick);
				yield break;
			}
		}
		while(!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientSetParty,CancelButtonClick);
			yield break;
		}
		
		if(command.result)
		{
			sendParty = true;
			AS_GlobalData.Instance.partyUploaded = 1;
			AS_Log.Log("SendClientSetParty Success");
		}
		else
		{
			AS_Log.Error("SendClientSetParty Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientSetParty,CancelButtonClick);
		}
	}

	public void ClientGetGachaList()
	{
		StartCoroutine(SendClientGetGachaList());
	}
	
	/// <summary>
	/// As with the notice request, a false result is only logged and gachaListSuccess stays false.
	/// </summary>
	private IEnumerator SendClientGetGachaList()
	{
		AS_ClientGetGachaList command = new AS_ClientGetGachaList();
		command.Execute();

		do
		{
			yield return 0;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientGetGachaList,CancelButtonClick);
				yield break;
			}
		}
		while(!command.CheckReply());
		
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetGachaList,CancelButtonClick);
			yield break;
		}
		
		if(command.result)
		{
			gachaListSuccess = true;
			AS_Log.Log("AS_ClientGetGachaList Success");
		}
		else
		{
			AS_Log.Error("AS_ClientGetGachaList Fail");
		}
	}

	#endregion
}
