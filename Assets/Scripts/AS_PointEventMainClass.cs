/*
 * Drives a point-event screen: it fills an info panel with the player's points, rank and next
 * reward, loads a background and up to six menu buttons from the event table, and animates the
 * buttons and panel in and out. Show runs LoadInfo, LoadBG, LoadButton and ShowButton in that
 * order, and the server reply later fills the panel through LoadInfo2. WaitFade is shared by every
 * slide coroutine and blocks the back key and further clicks while one runs. LoadingCount counts
 * texture loads still pending, and Hide and button clicks wait for it to reach zero. Buttons open
 * help, reward or rank sub-screens, each given ShowButton as the callback to slide the menu back
 * in, or jump to a quest or zone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_PointEventMainClass : MonoBehaviour
{
	//--------------------------------------------------------------------------
	// Member Variable
	//--------------------------------------------------------------------------
	private List<GameObject> ButtonLayerList = new List<GameObject>();
	/// <summary>
	/// Names of the coroutines started by the slot at the same index, for example "ShowHelp" or
	/// "ToQuest1", rebuilt by LoadButton on each Show.
	/// </summary>
	private List<string> ButtonNameList = new List<string>();
	/// <summary>
	/// Maps ToQuest1..ToQuest3 (positions 0..2) to an index into the event table's ButtonList.
	/// </summary>
	private List<int> ButtonIDList = new List<int>();
	private List<GameObject> RewardList = new List<GameObject>();
	private List<GameObject> RankList = new List<GameObject>();
	public  GameObject PointEventLayer;
	private AS_BackButtonClass BackButtonChecker;
	private GameObject BackButton;
	private GameObject RewardLayer;
	private GameObject ButtonLayer;
	private GameObject HelpLayer;
	private GameObject InfoLayer;
	private GameObject RankLayer;
	private MeshRenderer MeshIcon;
	/// <summary>
	/// True while a slide coroutine runs; Update, BackButtonClick, ShowSubUI and ToQuest do nothing
	/// while it is set.
	/// </summary>
	private int ListTypeLayer;
	private tk2dUIScrollableArea ScrollableArea;
	/// <summary>
	/// Number of LoadTexture coroutines that have started but whose request has not finished.
	/// </summary>
	private int LoadingCount;
	private bool WaitFade;
	//--------------------------------------------------------------------------
	// Static Member Variable
	//--------------------------------------------------------------------------
	public static AS_PointEventMainClass instance;
	//--------------------------------------------------------------------------
	// Member Function
	//--------------------------------------------------------------------------
	private void Awake()
	{
		// Sets the static instance as soon as the prefab is instantiated, which CreateUI relies on
		// right after Instantiate returns.
		instance = this;

		BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
		BackButton = PointEventLayer.transform.Find("BackButton").gameObject;
		ButtonLayer = PointEventLayer.transform.Find("Button").gameObject;
		// Looks up exactly seven slots named with two digits, Button00 through Button06; a prefab
		// with fewer children fails here.
		for (int i=0 ; i<7 ; i++)
		{
			ButtonLayerList.Add(ButtonLayer.transform.Find(string.Format("Button{0:D2}",i)).gameObject);
		}
		RewardLayer = PointEventLayer.transform.Find("RewardLayer").gameObject;
		RewardLayer.SetActive(false);
		HelpLayer   = PointEventLayer.transform.Find("HelpLayer").gameObject;
		HelpLayer.SetActive(false);
		InfoLayer   = PointEventLayer.transform.Find("InfoLayer").gameObject;
		InfoLayer.SetActive( false );
		RankLayer   = PointEventLayer.transform.Find("RankLayer").gameObject;
		RankLayer.SetActive(false);
		// The character-card icon in the info panel; LoadInfo2 hides it and LoadIcon shows it once
		// its texture arrives.
		MeshIcon = InfoLayer.transform.Find("Icon/Char/Icon").GetComponent<MeshRenderer>();
		MeshIcon.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
	}

	private void Update()
	{
		// The back key is ignored while a slide runs so it cannot start a second transition
		// midway.
		if ( !WaitFade && BackButtonChecker.IsBackButtonClick(true) )
		{	BackButtonClick();	}
	}

	private void OnDestroy()
	{
		instance = null;
		AS_AssetsBundleLoaderClass tmpLoaderClass = gameObject.GetComponent<AS_AssetsBundleLoaderClass>()  ;
		if(tmpLoaderClass != null){
			// Resets any asset bundle loader on the same object when the screen is torn down.
			tmpLoaderClass.Reset ();
		}
	}

	public static void CreateUI()
	{
		// Creates the screen only once; while an instance exists further calls do nothing.
		if( instance == null )
		{
			GameObject prefab = Resources.Load("UIPrefabs/PointEventMainLayer", typeof(GameObject)) as GameObject;
			GameObject obj = Instantiate( prefab ) as GameObject;
			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			obj.transform.localPosition = prefab.transform.localPosition;
			// Left inactive so nothing is seen until Show activates PointEventLayer.
			obj.SetActive( false );

			// Uses the instance set by Awake during Instantiate to lay the layers out for the
			// current screen height.
			instance.calcListLayerSize();
		}
	}

	public static void DestroyUI()
	{
		if( instance != null )
		{
			Destroy( instance.PointEventLayer );
			instance = null;
		}
	}

	//前景のレイヤーをスクリーンに合わせて配置する
	private void calcListLayerSize()
	{
		// Positions assume a 1620-unit-high layout and shift by half the difference. At height
		// 1620 slot i sits at y = -510 + 165*i, so slot 0 is at -510 and slot 6 at 480; at height
		// 1920 every slot moves down 150.
		int height = ScreenCmd.HightUI();
		Vector3 tmpPos = ButtonLayerList[0].transform.localPosition;
		for (int i=0 ; i<ButtonLayerList.Count ; i++ )
		{
			tmpPos.y = (height-1620)*(-0.5f) + (-510) + i*165;
			ButtonLayerList[i].transform.localPosition = tmpPos;
		}
		Transform trans = BackButton.transform;
		tmpPos = trans.localPosition;
		// Keeps the back button 90 units below the top edge, e.g. y = 720 at height 1620.
		tmpPos.y = height*0.5f-90;
		trans.localPosition = tmpPos;
		trans = PointEventLayer.transform.Find("InfoLayer");
		tmpPos = trans.localPosition;
		// The info panel follows the same bottom anchoring as the buttons, y = -415 at height
		// 1620.
		tmpPos.y =(height-1620)*(-0.5f) + (-415);
		trans.localPosition = tmpPos;
	}

	public void Show()
	{
		// Show's order matters: LoadButton decides which slots are active before ShowButton
		// animates only the active ones.
		PointEventLayer.SetActive( true );
		// TopBarを非表示にする
		if ( AS_TopBarClass.instance != null )
		{	AS_TopBarClass.instance.gameObject.SetActive( false );	}

		LoadInfo();
		LoadBG();
		LoadButton();
		ShowButton();
	}
	
	public void Hide()
	{
		StartCoroutine( HideEffect() );
	}

	private IEnumerator HideEffect()
	{
		while ( LoadingCount > 0 ) yield return 0;
		// A fade already running owns WaitFade; wait for it so a second one does not clear it early.
		while ( WaitFade ) yield return 0;
		WaitFade = true;

		// The menu slides right by 750 and the info panel left by 750 only if the menu is still
		// shown; after that the top bar returns and the main button bar is told the screen has
		// closed.
		if ( ButtonLayer.activeSelf )
		{
			var fade = ButtonLayer.GetComponent<UIFadeInOut>();
			fade.MoveEffect( 0, 750, UIFadeInOut.DefSpeed, false );
			InfoLayer.GetComponent<UIFadeInOut>().MoveEffect( 0, -750, UIFadeInOut.DefSpeed, false );
			do{
				yield return 0;
			}while( !fade.IsMoveEnd() );
			ButtonLayer.SetActive(false);
		}
		WaitFade = false;

		// TopBarを再表示
		if ( AS_TopBarClass.instance != null )
		{	AS_TopBarClass.instance.gameObject.SetActive(true);	}

		// 画面終了通知
		if ( AS_MainButtonBarClass.instance != null )
		{	AS_MainButtonBarClass.instance.HideComplete();	}
	}

	private void BackButtonClick()
	{
		// The back key closes the open sub-screen first, checked in the order reward, help, rank;
		// with none open it leaves for home.
		if ( WaitFade ) return;
		if ( this.RewardLayer.activeSelf )
		{
			// ShowReward hid the back button, so it is shown again before the reward screen
			// closes.
			this.BackButton.SetActive( true );
			this.RewardLayer.GetComponent<AS_PointEventRewardClass>().CloseButton();
		}
		else if ( this.HelpLayer.activeSelf )
		{
			this.HelpLayer.GetComponent<AS_PointEventHelpClass>().CloseButton();
		}
		else if ( this.RankLayer.activeSelf )
		{
			this.RankLayer.GetComponent<AS_PointEventRankClass>().CloseButton();
		}
		else
		{
			AS_MainButtonBarClass.instance.ToHome();
		}
	}

	public void ShowButton()
	{
		// A previous slide leaves ButtonLayer at x = 750, so it is reset to 0 and each active slot
		// is instead moved off-screen to 750 and the info panel to -1100, ready for coShowButton.
		ButtonLayer.SetActive(true);
		Vector3 tmpPos = ButtonLayer.transform.localPosition;
		tmpPos.x = 0;
		ButtonLayer.transform.localPosition = tmpPos;
		for ( int i = 0 ; i < ButtonLayerList.Count ; i++ )
		{
			if (ButtonLayerList[i].activeSelf == false)
			{	 continue;}

			tmpPos = ButtonLayerList[i].transform.localPosition;
			tmpPos.x = 750;
			ButtonLayerList[i].transform.localPosition = tmpPos;
		}

		tmpPos = InfoLayer.transform.localPosition;
		tmpPos.x = -1100;
		InfoLayer.transform.localPosition = tmpPos;
		
		StartCoroutine( coShowButton() );
	}
	
	private IEnumerator coShowButton()
	{
		WaitFade = true;
		// Slides active slots from the highest index (top) down, each 0.1 seconds after the last,
		// from x = 750 to 320; WaitFade stays set until every slot has started moving and the info
		// panel slides in.
		for ( int i = ButtonLayerList.Count-1 ; i >= 0 ; i-- )
		{
			if (ButtonLayerList[i].activeSelf == false)
			{	 continue;}

			ButtonLayerList[i].GetComponent<UIFadeInOut>().MoveEffect( 750, 320, UIFadeInOut.DefSpeed, false );
			yield return new WaitForSeconds(0.1f);
		}
		BackButton.SetActive(true);
		InfoLayer.GetComponent<UIFadeInOut>().MoveEffect( -750, 0, UIFadeInOut.DefSpeed, false );

		WaitFade = false;
	}

	private void LoadInfo()
	{
		// Placeholder values shown until the server reply fills them in LoadInfo2.
		InfoLayer.transform.Find("Total").GetComponent<tk2dTextMesh>().text = "0";
		InfoLayer.transform.Find("Next").GetComponent<tk2dTextMesh>().text = "-";
		InfoLayer.transform.Find("Name").GetComponent<TextMesh>().text = string.Empty;
		InfoLayer.transform.Find("Count").gameObject.SetActive( false );
		InfoLayer.transform.Find("Rank").GetComponent<tk2dTextMesh>().text = "-";
		InfoLayer.transform.Find("Des").gameObject.SetActive( false );
		InfoLayer.transform.Find("TextRank1/Crown").gameObject.SetActive( false );
		AS_ConnectingMsgClass.Show();
		ClientGetPointEvent();
	}
	
	private void ClientGetPointEvent()
	{
		this.StartCoroutine( SendClientGetPointEvent() );
	}
	/// <summary>
	/// Sends the event request for the current event ID and polls once per frame until a reply
	/// arrives.
	/// </summary>
	private IEnumerator SendClientGetPointEvent()
	{
		AS_ClientGetPointEvent command = new AS_ClientGetPointEvent();
		command.Execute(AS_PointEventTableClass.instance.EventID);
		do{
			yield return 0;
			// On timeout the panel is filled from whatever global data is held, and the reconnect
			// prompt can start the whole request again through ClientGetPointEvent.
			if ( command.IsTimeout() )
			{
				LoadInfo2();
				AS_ConnectingMsgClass.ReConnecting(ClientGetPointEvent,null);
				yield break;
			}
		}while( command.CheckReply() == false );
		
		AS_ConnectingMsgClass.hide();
		// A reply that cannot be parsed reopens the connecting message and offers a retry.
		if( command.ParseError() )
		{
			AS_Log.Error( "Parse Reply Fail" );
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetPointEvent,null);
			yield break;
		}
		
		// On a failed result the server's message is shown and the panel keeps its placeholders.
		if( command.result == true )
		{
			AS_Log.Log( "AS_PointEventMainClass Success" );
			LoadInfo2();
		}
		else
		{
			AS_Log.Error( "AS_PointEventMainClass Fail" );
			AS_MessageDialogClass.Show(command.promptMsg,null,null, true);
		}
		yield break;
	}

	private void LoadInfo2()
	{
		InfoLayer.transform.Find("Total").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.PointEventPoint.ToString();
		InfoLayer.transform.Find("Des").gameObject.SetActive(true);
		// Shows the rank only when both rank and points are positive, otherwise "-".
		InfoLayer.transform.Find("Rank").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.PointEventRank>0&&AS_GlobalData.Instance.PointEventPoint>0? AS_GlobalData.Instance.PointEventRank.ToString():"-";
		Vector3 tmpPos = InfoLayer.transform.Find("TextRank1").localPosition;
		// The labels either side of the rank number move apart by 12.5 per extra digit: rank 7
		// puts TextRank1 70 left of Rank, rank 123 puts it 95 left, and TextRank2 mirrors this on
		// the right.
		tmpPos.x = InfoLayer.transform.Find("Rank").localPosition.x - 70 - 12.5f*(AS_GlobalData.Instance.PointEventRank.ToString().Length-1);
		InfoLayer.transform.Find("TextRank1").localPosition = tmpPos;
		GameObject crown = InfoLayer.transform.Find("TextRank1/Crown").gameObject;
		// A crown sprite "ranking_crown1" to "ranking_crown3" appears only for ranks 1 to 3 with
		// points above zero.
		if ( AS_GlobalData.Instance.PointEventPoint>0 && AS_GlobalData.Instance.PointEventRank>=1 && AS_GlobalData.Instance.PointEventRank<=3 )
		{
			crown.SetActive(true);
			crown.GetComponent<tk2dSprite>().SetSprite( "ranking_crown"+AS_GlobalData.Instance.PointEventRank );
		}
		else
		{
			crown.SetActive(false);
		}
		tmpPos = InfoLayer.transform.Find("TextRank2").localPosition;
		tmpPos.x = InfoLayer.transform.Find("Rank").localPosition.x + 70 + 12.5f*(AS_GlobalData.Instance.PointEventRank.ToString().Length-1);
		InfoLayer.transform.Find("TextRank2").localPosition = tmpPos;
		
		int GiftIndex = -1;
		// Finds the first gift whose positive Condition the player has not yet reached. With
		// conditions 100, 300, 500 and 250 points, GiftIndex is 1 and "Next" shows 50; gifts with
		// Condition 0 or below are skipped.
		for ( int i=0 ; i<AS_PointEventTableClass.instance.GiftList.Count ; i++ )
		{
			if (AS_PointEventTableClass.instance.GiftList[i].Condition>0 && 
			    AS_GlobalData.Instance.PointEventPoint < AS_PointEventTableClass.instance.GiftList[i].Condition)
			{
				GiftIndex = i;
				break;
			}
		}
		// Quantity shown on the Count label; it stays 0 for coins and friend points, whose amount
		// goes in the name instead.
		int cCount = 0;
		if ( 0<=GiftIndex && GiftIndex<AS_PointEventTableClass.instance.GiftList.Count )
		{
			InfoLayer.transform.Find("Next").GetComponent<tk2dTextMesh>().text = (AS_PointEventTableClass.instance.GiftList[GiftIndex].Condition - AS_GlobalData.Instance.PointEventPoint).ToString();
			AS_LoginGiftInfo gift = AS_PointEventTableClass.instance.GiftList[GiftIndex].Gift;
			GameObject Icon = InfoLayer.transform.Find("Icon/Icon").gameObject;
			string name = string.Empty;
			switch ( gift.type )
			{
			case AS_LoginGiftType.None:
				Icon = null;
				AS_Log.Error("error load event reward : "+GiftIndex);
				break;
			case AS_LoginGiftType.Coin:
				Icon.GetComponent<tk2dSprite>().SetSprite("Coin_big");
				name = gift.number+" G";
				break;
			case AS_LoginGiftType.Point:
				Icon.SetActive(true);
				Icon.GetComponent<tk2dSprite>().SetSprite("friendpoint_big");
				name = gift.number+" Pt";
				break;
			case AS_LoginGiftType.Stone:
				Icon.GetComponent<tk2dSprite>().SetSprite("magicstone_big");
				name = ST.sys(1017);
				cCount = gift.number;
				break;
			case AS_LoginGiftType.Ticket:
				Icon.GetComponent<tk2dSprite>().SetSprite("ticket_big");
				name = ST.sys(1020);
				cCount = gift.number;
				break;
			case AS_LoginGiftType.Stamina:
				Icon.GetComponent<tk2dSprite>().SetSprite("staminafruit_big");
				name = ST.sys(1018);
				cCount = gift.number;
				break;
			case AS_LoginGiftType.WarriorCoin:
				Icon.GetComponent<tk2dSprite>().SetSprite("continueitem_big");
				name = ST.sys(1019);
				cCount = gift.number;
				break;
			case AS_LoginGiftType.Card:
				Icon = InfoLayer.transform.Find("Icon/Char").gameObject;
				// Card gifts use gift.number as the character ID for the table, the element
				// sprite, the name string and the icon load, with the quantity taken from
				// gift.count.
				AS_CharacterDefine chr = AS_CharacterTable.Instance.characterTable[gift.number];
				Icon.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite( AS_Define.ParseElement(chr.element1, chr.spCard) );
				
				// The card icon stays hidden until LoadIcon has its texture.
				MeshIcon.renderer.enabled = false;
				StartCoroutine(LoadIcon(gift.number) );
				name = ST.s(600000+gift.number);
				cCount = gift.count;
				break;
			case AS_LoginGiftType.Item:
				Icon = InfoLayer.transform.Find("Icon/Item").gameObject;
				AS_ItemDefine item = AS_ItemDataDefine.GetInstance().Find(gift.number);
				// Item icons are named "Icon" plus the item's icon number padded to four digits.
				if ( item!=null ){	Icon.GetComponent<tk2dSlicedSprite>().SetSprite(string.Format("Icon{0:D4}",item.icon));	}
				name = item==null?"item no exist":item.name;
				cCount = gift.count;
				break;
			default:
				Icon = null;
				break;
			}
			if ( Icon!=null ){	Icon.SetActive(true);	}
			InfoLayer.transform.Find("Name").GetComponent<TextMesh>().text = name;
		}
		else
		{
			// With no unreached gift left, the completion text is shown only once the player has
			// points.
			if ( AS_GlobalData.Instance.PointEventPoint>0 )
			{
				InfoLayer.transform.Find("Complete").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine( ST.sys(815), 12);
			}
			InfoLayer.transform.Find("Complete").gameObject.SetActive(AS_GlobalData.Instance.PointEventPoint>0);
			InfoLayer.transform.Find("LineR").gameObject.SetActive(false);
		}

		InfoLayer.transform.Find("Count").gameObject.SetActive( cCount>0 );
		InfoLayer.transform.Find("Count").GetComponent<tk2dTextMesh>().text = cCount.ToString();
	}
	
	private void LoadButton()
	{
		ButtonNameList.Clear();
		// Slots fill in the fixed order help, reward, rank, each only when its list has entries,
		// then quest buttons; ButtonNameList.Count at each step is the next free slot.
		if ( AS_PointEventTableClass.instance.HelpList.Count > 0 )
		{
			LoadButtonIcon( ButtonNameList.Count, AS_PointEventTableClass.instance.EventHelp );
			ButtonNameList.Add("ShowHelp");
		}
		if ( AS_PointEventTableClass.instance.GiftList.Count > 0 )
		{
			LoadButtonIcon( ButtonNameList.Count, AS_PointEventTableClass.instance.EventReward );
			ButtonNameList.Add("ShowReward");
		}
		if ( AS_PointEventTableClass.instance.GiftRankList.Count > 0 )
		{
			LoadButtonIcon( ButtonNameList.Count, AS_PointEventTableClass.instance.EventRank );
			ButtonNameList.Add("ShowRank");
		}
		
		int Qindex = 1;
		// Takes up to three quest buttons from the end of ButtonList backwards. With five entries
		// and all three lists non-empty, slots 3, 4 and 5 become ToQuest1 to ToQuest3 for
		// ButtonList[4], [3] and [2].
		for ( int i = AS_PointEventTableClass.instance.ButtonList.Count-1 ; i >= 0 ; i-- )
		{
			LoadButtonIcon( ButtonNameList.Count, AS_PointEventTableClass.instance.ButtonList[i].ButtonIcon );
			ButtonNameList.Add("ToQuest"+Qindex);
			ButtonIDList.Add(i);
			Qindex++;
			if ( Qindex > 3 ){	break;	}
		}
		
		//配置
		for ( int i = 0 ; i < ButtonLayerList.Count ; i++ )
		{
			// At most six names can be added, so slot 6 and any slot past the name count are
			// hidden.
			ButtonLayerList[i].SetActive( i<ButtonNameList.Count );
		}
		InfoLayer.SetActive(true);
	}
	
	private void LoadButtonIcon(int index, string filename)
	{
		// Each slot's icon comes from an event asset bundle named by the table.
		MeshRenderer MeshIcon = ButtonLayerList[index].transform.Find("ButtonGraphic/Icon").GetComponent<MeshRenderer>();
		MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");
		StartCoroutine( LoadTexture(MeshIcon, filename) );
		return;
	}

	private void LoadBG()
	{
		// Both backgrounds are hidden until LoadTexture finishes and enables them.
		PointEventLayer.transform.Find("BG").GetComponent<MeshRenderer>().enabled = false;
		PointEventLayer.transform.Find("BG2").GetComponent<MeshRenderer>().enabled = false;
		MeshRenderer MeshBG = PointEventLayer.transform.Find("BG").GetComponent<MeshRenderer>();
		Shader shader = Shader.Find("Unlit Texture Alpha Blended");
		MeshBG.renderer.material.shader = shader;
		StartCoroutine( LoadTexture(MeshBG, AS_PointEventTableClass.instance.EventBG) );
		MeshBG = PointEventLayer.transform.Find("BG2").GetComponent<MeshRenderer>();
		MeshBG.renderer.material.shader = shader;
		StartCoroutine( LoadTexture(MeshBG, AS_PointEventTableClass.instance.EventBG2) );
		
		DateTime TimeNow = new DateTime();
		// Current time shifted back by the server offset in seconds, used as server time.
		TimeNow = TimeNow.AddSeconds((DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);
		DateTime ed = new DateTime();
		// If endTime does not parse, ed stays at DateTime's minimum value, so the time comparison
		// that follows shows the end banner.
		DateTime.TryParseExact( AS_PointEventTableClass.instance.endTime, "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture,0,out ed );
		if (TimeNow > ed)
		{
			MeshBG = PointEventLayer.transform.Find("TextEnd").GetComponent<MeshRenderer>();
			MeshBG.renderer.material.shader = shader;
			StartCoroutine( LoadTexture(MeshBG, "TextEnd") );
		}
	}

	/// <summary>
	/// Loads a texture from Event/&lt;filename&gt;.unity3d under persistent data, either through
	/// the version-1 cache or directly, and puts the bundle's main asset on the renderer.
	/// </summary>
	private IEnumerator LoadTexture(MeshRenderer MeshTexture, string filename)
	{
		LoadingCount++;
		string url = "file://" + Application.persistentDataPath + "/Event/" + filename + ".unity3d";
		while ( Caching.ready == false ){ yield return 0; }
		
		WWW www = AS_GlobalData.Instance.LoadFromCache?
					WWW.LoadFromCacheOrDownload(url, 1) :
					new WWW(url);
		yield return www;
		// Decremented once the request finishes, whether or not it failed, so Hide and clicks are
		// not blocked forever.
		LoadingCount--;
		
		if (!string.IsNullOrEmpty(www.error)){
			MeshTexture.renderer.material.mainTexture = null;
		}
		else if (null != www.assetBundle ){
			if (null != www.assetBundle.mainAsset){
				MeshTexture.renderer.material.mainTexture = (Texture)www.assetBundle.mainAsset;
			}
			// Unload(false) frees the bundle but keeps the texture that was just assigned.
			www.assetBundle.Unload (false);
		}
		www.Dispose();
		
		// The renderer is enabled only with a texture; an attached UIEffectColor fades its alpha
		// from 0 to 1 over 0.3 seconds.
		if ( MeshTexture.renderer.material.mainTexture != null )
		{
			MeshTexture.renderer.enabled = true;
			UIEffectColor eff = MeshTexture.GetComponent<UIEffectColor>();
			if (eff != null )
			{
				eff.ColorStart.a = 0;
				eff.ColorEnd.a = 1;
				eff.LifeTime = 0.3f;
				eff.ReStart();
			}
		}
	}

	private IEnumerator LoadIcon(int ID)
	{
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIcon(ID, false);
		// Polls each frame until the icon bundle reports it is loaded, then shows the icon only if
		// a texture came back.
		while ( obj.Loaded == false ){	yield return 0;	}
		MeshIcon.renderer.material.mainTexture = obj.texture;
		MeshIcon.renderer.enabled = MeshIcon.renderer.material.mainTexture != null;
		MeshIcon.renderer.material.color = new Color(1.0f,1.0f,1.0f,1.0f);
		yield break;
	}

	/// <summary>
	/// Each slot's click handler passes its own slot index.
	/// </summary>
	private void Button00Click() {	StartCoroutine(ShowSubUI(0));	}
	private void Button01Click() {	StartCoroutine(ShowSubUI(1));	}
	private void Button02Click() {	StartCoroutine(ShowSubUI(2));	}
	private void Button03Click() {	StartCoroutine(ShowSubUI(3));	}
	private void Button04Click() {	StartCoroutine(ShowSubUI(4));	}
	private void Button05Click() {	StartCoroutine(ShowSubUI(5));	}
	private void Button06Click() {	StartCoroutine(ShowSubUI(6));	}

	private IEnumerator ShowSubUI( int index )
	{
		// Clicks are ignored while any texture is still loading.
		if ( LoadingCount > 0 ) yield break;
		// Quest buttons are started by name at once; ToQuest checks WaitFade and plays the slide
		// itself, since it may refuse before sliding.
		if ( ButtonNameList[index].Contains("ToQuest") )
		{
			StartCoroutine( ButtonNameList[index] );
			yield break;
		}
		if ( WaitFade ) yield break;
		WaitFade = true;

		var fade = ButtonLayer.GetComponent<UIFadeInOut>();
		fade.MoveEffect( 0, 750, UIFadeInOut.DefSpeed, false );
		InfoLayer.GetComponent<UIFadeInOut>().MoveEffect( 0, -750, UIFadeInOut.DefSpeed, false );
		do{
			yield return 0;
		}while( !fade.IsMoveEnd() );
		ButtonLayer.SetActive(false);

		// StartCoroutine with a string runs the coroutine with that method name, such as
		// ShowReward; WaitFade is cleared after it returns.
		yield return StartCoroutine(ButtonNameList[index]);
		WaitFade = false;
	}
	
	private IEnumerator ToQuest(int index)
	{
		if ( WaitFade ) yield break;
		WaitFade = true;
		
		DateTime TimeNow = new DateTime();
		TimeNow = TimeNow.AddSeconds((DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);
		
		DateTime st;
		// An unparsable start time stays at DateTime's minimum value and never blocks; an
		// unparsable end time makes the quest read as ended.
		DateTime.TryParseExact( AS_PointEventTableClass.instance.ButtonList[index].startTime, "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture,0,out st );
		if (TimeNow < st)
		{
			// WaitFade is cleared on every early exit so the menu stays usable after the message.
			WaitFade = false;
			AS_MessageClass.Show( ST.sys(809)+AS_PointEventTableClass.instance.ButtonList[index].startTime );
			yield break;
		}
		DateTime ed;
		DateTime.TryParseExact( AS_PointEventTableClass.instance.ButtonList[index].endTime, "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture,0,out ed );
		if (TimeNow > ed)
		{
			WaitFade = false;
			AS_MessageClass.ShowSys(810);
			yield break;
		}
		
		var fade = ButtonLayer.GetComponent<UIFadeInOut>();
		fade.MoveEffect( 0, 750, UIFadeInOut.DefSpeed, false );
		InfoLayer.GetComponent<UIFadeInOut>().MoveEffect( 0, -750, UIFadeInOut.DefSpeed, false );
		do{
			yield return 0;
		}while( !fade.IsMoveEnd() );
		ButtonLayer.SetActive(false);
		WaitFade = false;
		
		// 6/14 イベントをスクロールするつもりだったが、都市まで移動するのが自然
		// exp/coinイベントが開催される都市で、そこまで行かないと出現しない仕様と留意
		AS_GlobalData.Instance.reloadEventList = true;
		// QuestId wins over ZoneId; the second argument to ToQuest is false for a quest and true
		// for a zone.
		if ( AS_PointEventTableClass.instance.ButtonList[index].QuestId > 0 )
		{
			AS_MainButtonBarClass.instance.ToQuest(AS_PointEventTableClass.instance.ButtonList[index].QuestId, false);
		}
		else if ( AS_PointEventTableClass.instance.ButtonList[index].ZoneId > 0 )
		{
			AS_MainButtonBarClass.instance.ToQuest(AS_PointEventTableClass.instance.ButtonList[index].ZoneId, true);
		}
		else if ( AS_PointEventTableClass.instance.ButtonList[index].EventID > 0 )
		{
		}
	}
	/// <summary>
	/// ToQuestN looks up the ButtonList index saved for quest slot N by LoadButton.
	/// </summary>
	private IEnumerator ToQuest1() {	StartCoroutine(ToQuest(ButtonIDList[0]));	yield break; }
	private IEnumerator ToQuest2() {	StartCoroutine(ToQuest(ButtonIDList[1]));	yield break; }
	private IEnumerator ToQuest3() {	StartCoroutine(ToQuest(ButtonIDList[2]));	yield break; }
	
	private IEnumerator ShowReward()
	{
		BackButton.SetActive(false);
		// Each sub-screen receives ShowButton so closing it slides the menu back in.
		RewardLayer.GetComponent<AS_PointEventRewardClass>().Show( AS_PointEventTableClass.instance.GiftList, ShowButton );
		yield break;
	}

	private IEnumerator ShowHelp()
	{
		BackButton.SetActive(true);
		HelpLayer.GetComponent<AS_PointEventHelpClass>().Show( AS_PointEventTableClass.instance.HelpList, ShowButton );
		yield break;
	}

	private IEnumerator ShowRank()
	{
		BackButton.SetActive(false);
		RankLayer.GetComponent<AS_PointEventRankClass>().Show( AS_PointEventTableClass.instance.EventID, ShowButton );
		yield break;
	}
}
