/*
 * Runs the gacha main screen. It asks the server for the gacha list, downloads any button and
 * banner images not yet on disk, shows the draw buttons and the player's balance for the selected
 * gacha, and performs a draw. Show starts the chain SendClientGetGachaList, then BuildGachaList,
 * and SelectGacha fills the buttons before calling LoadPlayerInfo. A draw button calls SetGacha or
 * SetFrinedGacha, which store GachaCount, the payment flags and ConfirmCallback and then open a
 * confirm dialog. ConfirmClick runs that callback, which checks balances and starts a polling
 * coroutine; on success the screen hides and hands the new characters to AS_GachaEffectClass, and
 * ShowFromEffect later reopens it with the stored GachaID.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Globalization;

public class AS_GachaMainExClass : MonoBehaviour {
	
	/// <summary>
	/// Timing values for the stages of the draw effect, set in the inspector; in this class only
	/// Step1BlackScreen is read, as the fade-in length of the full-screen overlay that covers the
	/// screen before the effect starts.
	/// </summary>
	public float Step1BlackScreen = 0.5f;
	public float Step2Rune = 0.5f;
	public float Step3RuneEff = 1.4f;
	public float Step3EggPopUp = 1.75f;
	public float Step4EggHide = 1.0f;
	public float Step5WhileScreen = 1.0f;
	public float Step6CutinWait = 0.5f;
	public float Step7CharNWhileScreen = 1.0f;

	/// <summary>
	/// Root of the whole screen; Awake finds every child layer and button under it by name, so the
	/// prefab hierarchy must keep these exact paths.
	/// </summary>
	public GameObject GachMainLayer;

    private GameObject PlayerInfoLayer;
	private UIFadeInOut PlayerFadeInOut;
	private tk2dTextMesh TextMeshPlayerPointF;
	private tk2dTextMesh TextMeshPlayerPoint;
	private tk2dTextMesh TextMeshPlayerTicket;

	private GameObject GachaConfirm;
	private UIFadeInOut ConfirmFadeInOut;

	private GameObject GachaConfirm1;
	private UIFadeInOut Confirm1FadeInOut;
	
	private GameObject TitleBarLayer;
	
	private GameObject ButtonList;
	private GameObject OnceGachaButton;
	private GameObject NineGachaButton;
	private GameObject TicketGachaButton;
	private GameObject NineTicketGachaButton;
	private GameObject OnceFriendButton;
	private GameObject NineFriendButton;

	private GameObject NoneGachaButton;
	
	private GameObject InfoLayer;

	/// <summary>
	/// Payment flags stored by SetGacha and SetFrinedGacha and read when the confirmed draw runs;
	/// GachaTicket is sent to the server and to the effect as the pay-by-ticket choice.
	/// </summary>
	private bool GachaStone;
	private bool GachaTicket;

	/// <summary>
	/// The action the open confirm dialog will run when ConfirmClick fires; set to NormalGacha or
	/// FrinedGacha just before a dialog is shown.
	/// </summary>
	private Action ConfirmCallback;
	
	private string DEFAULT_GACHA_RARE = "menu_bu_gacha1";
	private string DEFAULT_GACHA_FRIEND = "menu_bu_gacha2";

    /// <summary>
    /// Type of the selected gacha, matched against each entry's type field by FindGachaIndex rather
    /// than used as a list index; Show resets it to 1, and ShowFromEffect reuses whatever value it
    /// holds.
    /// </summary>
    private int GachaID = -1;
    /// <summary>
    /// Number of pulls for the pending draw, written by the Set methods and read by the balance
    /// check, the request and the effect.
    /// </summary>
    private int GachaCount = 1;

	/// <summary>
	/// Single live instance, assigned in Awake and cleared by DestroyUI and OnDestroy; CreateUI
	/// uses it to avoid a second copy.
	/// </summary>
	public static AS_GachaMainExClass instance;

	/// <summary>
	/// When isDebug is set, a confirmed draw skips the server and builds a local character list in
	/// debugGacha; debugFriend picks the friend effect and debugCount sets the number of
	/// characters.
	/// </summary>
	public bool isDebug = false;
	public bool debugFriend = false;
	public int debugCount = 1;
	
	/// <summary>
	/// Filled and used only by debugGacha as the fake draw result.
	/// </summary>
	List<AS_CharData> CharList = new List<AS_CharData>();

	/// <summary>
	/// Whether the gacha tutorial was running when Show was called; while true, only type 1 gachas
	/// are considered and no images are downloaded.
	/// </summary>
	bool tutorial;
	/// <summary>
	/// Set by the tutorial branch of NormalGacha; when set, a successful draw waits for a patch
	/// download of the first new character before the effect starts.
	/// </summary>
	bool DownloadPatch = false;

	/// <summary>
	/// Counts retries of image downloads in coBuildGachaList; after three, a failed download is
	/// skipped instead of retried, and a successful download or gacha list reply resets it.
	/// </summary>
	int DownloadError = 0;

	/// <summary>
	/// Caches child objects and their fade components once, before any Show call uses them;
	/// InfoLayer starts hidden until the list has been built.
	/// </summary>
	void Awake(){
		instance = this;
        PlayerInfoLayer = GachMainLayer.transform.Find("PlayerInfo").gameObject;
		PlayerFadeInOut = PlayerInfoLayer.transform.GetComponent<UIFadeInOut>();

        TitleBarLayer = GachMainLayer.transform.Find("TitleBar").gameObject;
		InfoLayer = GachMainLayer.transform.Find("InfoLayer").gameObject;
		InfoLayer.SetActive(false);

		ButtonList 			= GachMainLayer.transform.Find("Button").gameObject;
		OnceGachaButton 	= ButtonList.transform.Find("OnceGachaButton").gameObject;
		NineGachaButton 	= ButtonList.transform.Find("NineGachaButton").gameObject;
		TicketGachaButton	= ButtonList.transform.Find("TicketGachaButton").gameObject;
		NineTicketGachaButton = ButtonList.transform.Find("NineTicketGachaButton").gameObject;
		OnceFriendButton = ButtonList.transform.Find("OnceFriendButton").gameObject;
		NineFriendButton = ButtonList.transform.Find("NineFriendButton").gameObject;
		
		NoneGachaButton		= ButtonList.transform.Find("NoneGachaButton").gameObject;
		
		GachaConfirm = GachMainLayer.transform.Find("GachaConfirm").gameObject;
		ConfirmFadeInOut = GachaConfirm.GetComponent<UIFadeInOut>();

		GachaConfirm1 = GachMainLayer.transform.Find("GachaConfirm1").gameObject;
		Confirm1FadeInOut = GachaConfirm1.GetComponent<UIFadeInOut>();
	}
	
	// Use this for initialization
	void Start () {
		// Replaces the background texture and shader at start-up; MR.renderer is the legacy
		// shortcut to the same renderer component.
		MeshRenderer MR = GachMainLayer.transform.Find("BG").GetComponent<MeshRenderer>();
		MR.renderer.material.mainTexture = Resources.Load("BattleUI/Quest_Bg1", typeof(Texture)) as Texture;
		MR.renderer.material.shader = Shader.Find("Unlit/Transparent");
	}
	
	/// <summary>
	/// Instantiates the prefab only when no instance exists, parents it under the main UI camera
	/// anchor, keeps the prefab's local position and leaves it inactive; instance itself is
	/// assigned in Awake, not here.
	/// </summary>
	public static void CreateUI(){
		if(AS_GachaMainExClass.instance == null){
			GameObject prefab = Resources.Load("UIPrefabs/GachaExLayer", typeof(GameObject)) as GameObject;
			GameObject obj = Instantiate(prefab) as GameObject;
			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			obj.transform.localPosition = prefab.transform.localPosition;
			obj.SetActive(false);
		}
	}
	
	/// <summary>
	/// Destroys GachMainLayer, not necessarily the object that holds this script, and clears
	/// instance so the next CreateUI builds a new copy.
	/// </summary>
	public static void DestroyUI(){
		if(AS_GachaMainExClass.instance != null){
			Destroy(AS_GachaMainExClass.instance.GachMainLayer);
			AS_GachaMainExClass.instance = null;
		}
	}

	void OnDestroy(){
		AS_GachaMainExClass.instance = null;
	}

	/// <summary>
	/// Opens the screen with every sub-layer hidden and a connecting message up. The server list
	/// request then drives the rest of the setup, and the tutorial state is captured here for
	/// coBuildGachaList.
	/// </summary>
	public void Show(){
		if(AS_TopBarClass.instance != null){
			AS_TopBarClass.instance.gameObject.SetActive(false);
		}
		tutorial = AS_TutorialClass.Gacha();
		GachMainLayer.SetActive(true);
		TitleBarLayer.SetActive(false);
		InfoLayer.SetActive(false);
        PlayerInfoLayer.SetActive(false);
		GachaConfirm.SetActive(false);
		GachaConfirm1.SetActive(false);
		GachaID = 1;
		AS_ConnectingMsgClass.Show();
		ClientGetGachaList();
	}
	
	/// <summary>
	/// Reopens the screen after a draw effect without asking the server again; all layers come back
	/// visible and SelectGacha redraws the buttons for the stored GachaID with no slide-in effect.
	/// </summary>
	public void ShowFromEffect(){
		if(AS_TopBarClass.instance != null){
			AS_TopBarClass.instance.gameObject.SetActive(false);
		}
		GachMainLayer.SetActive(true);
        PlayerInfoLayer.SetActive(true);
	    TitleBarLayer.SetActive(true);
		InfoLayer.SetActive(true);
		GachaConfirm.SetActive(false);
		GachaConfirm1.SetActive(false);
        
		SelectGacha(GachaID, false);
	}
	
	/// <summary>
	/// Restores the top bar and lets the main button bar finish its hide; GachMainLayer itself is
	/// not deactivated here.
	/// </summary>
	public void Hide(){
		if(AS_TopBarClass.instance != null){
			AS_TopBarClass.instance.gameObject.SetActive(true);
		}
		AS_MainButtonBarClass.instance.HideComplete();
	}

	/// <summary>
	/// Shows the balance strip for the selected gacha, either sliding it in vertically or snapping
	/// it to y = 0. It fills price slots from PriceInfo0 upward and then centres the used slots
	/// horizontally.
	/// </summary>
	public void LoadPlayerInfo(bool effect = false){
        PlayerInfoLayer.SetActive(true);
		if(effect){
			PlayerFadeInOut.MoveEffectV(-150f, 0f, UIFadeInOut.DefSpeed, true);
		}else{
			Vector3 pos = PlayerInfoLayer.transform.localPosition;
			pos.y = 0f;
			PlayerInfoLayer.transform.localPosition = pos;
		}

		// FindGachaIndex returns -1 when no active entry has this type.
		int gachaIndex = FindGachaIndex(GachaID);
		var gachaInfo = AS_GachaList.Instance.infoList[gachaIndex];

		// Counts how many price slots are filled: one for friend points, one for an exclusive
		// ticket, or one for magic stones plus a second for gacha tickets when the entry allows
		// tickets.
		int count = 0;
		{
			// All four icons are turned off first so that only the one for the current payment
			// type ends up visible in the reused slot.
			var priceGO = PlayerInfoLayer.transform.Find("Anchor/PriceInfo"+count).gameObject;
			priceGO.transform.Find("Icon").gameObject.SetActive(false);
			priceGO.transform.Find("IconT2").gameObject.SetActive(false);
            priceGO.transform.Find("IconS").gameObject.SetActive(false);
			priceGO.transform.Find("IconT").gameObject.SetActive(false);
			if(gachaInfo.useFriendPoint){
				priceGO.transform.Find("Icon").gameObject.SetActive(true);
				priceGO.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.playerData.friendPoint.ToString();
				count++;
			}else
			if(gachaInfo.exTicketID > 0){
				priceGO.transform.Find("IconT2").gameObject.SetActive(true);
				// The shown number is the player's stock of this gacha's exclusive ticket, looked
				// up by exTicketID.
				AS_ItemData data = AS_GlobalData.Instance.GetExGachaTicketData(gachaInfo.exTicketID);
				priceGO.transform.Find("Point").GetComponent<tk2dTextMesh>().text = data.count.ToString();
				count++;
			}else{
                priceGO.transform.Find("IconS").gameObject.SetActive(true);
				priceGO.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
				count++;
				if(gachaInfo.useTicket){
					priceGO = PlayerInfoLayer.transform.Find("Anchor/PriceInfo"+count).gameObject;
					priceGO.transform.Find("Icon").gameObject.SetActive(false);
					priceGO.transform.Find("IconT2").gameObject.SetActive(false);
					priceGO.transform.Find("IconS").gameObject.SetActive(false);
					priceGO.transform.Find("IconT").gameObject.SetActive(true);
					priceGO.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.systemItem.gachaTicket.ToString();
					count++;
				}
			}
		}

		// Centres the filled slots 400 units apart. With count = 2, slot 0 gets x = (-0.5 + 0) *
		// 400 = -200 and slot 1 gets x = 200; with count = 1, slot 0 sits at x = 0 and slot 1 is
		// hidden.
		for(int i = 0; i < 2; ++i){
			Transform priceFG = PlayerInfoLayer.transform.Find("Anchor/PriceInfo"+i);
			priceFG.gameObject.SetActive(i < count);
			if(i < count){
				Vector3 v3 = priceFG.localPosition;
				v3.x = (-(count-1)/2f + i) * 400;
				PlayerInfoLayer.transform.Find("Anchor/PriceInfo" + i).localPosition = v3;
			}
		}
	}
	
	/// <summary>
	/// Makes gachaID current, writes the costs onto the draw buttons, decides which buttons are
	/// visible, pops each visible one with a scale effect and then refreshes the balance strip.
	/// buttonEffect only controls whether that strip slides in.
	/// </summary>
	public void SelectGacha(int gachaID, bool buttonEffect = true){
        AS_Log.Log("SelectGacha gachaID : " + gachaID);
		GachaID = gachaID;
		int gachaIndex = FindGachaIndex(GachaID);
		ButtonList.SetActive(true);
		var gachaInfo = AS_GachaList.Instance.infoList[gachaIndex];
		if(gachaInfo.useFriendPoint){
			// A friendPointCount of 0 means the entry has no own price and the default friend
			// point cost applies.
			int ConstFG = (gachaInfo.friendPointCount == 0)? AS_Define.DEFAULT_FRIEND_GACHA_POINT : gachaInfo.friendPointCount;
			// Pulls the player can afford, clamped to 2..9 for the multi-draw button. For example,
			// with 350 points at 100 each, 3 pulls cost 300; with 50 points the button still shows
			// 2 pulls costing 200.
			int count = (int)AS_GlobalData.Instance.playerData.friendPoint/ConstFG;
			count = (count < 2)? 2 : (count > 9)? 9 : count;
			OnceFriendButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text = ConstFG.ToString();
			NineFriendButton.transform.Find("ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = count.ToString();
			NineFriendButton.transform.Find("ButtonGraphic/CountShd").GetComponent<tk2dTextMesh>().text = count.ToString();
			NineFriendButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text = (count*ConstFG).ToString();
		}else
		if(gachaInfo.exTicketID > 0){
			TicketGachaButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text = gachaInfo.exTicketCount.ToString();
			// The multi ticket button is priced at nine times the per-pull ticket count. Its icon,
			// and the other IconT2 renderers, get their texture from LoadTicket.
			NineTicketGachaButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text = (gachaInfo.exTicketCount*9).ToString();
			TicketGachaButton.transform.Find("ButtonGraphic/Icon").gameObject.SetActive(false);
			TicketGachaButton.transform.Find("ButtonGraphic/IconT2").gameObject.SetActive(true);
			StartCoroutine(LoadTicket(gachaInfo.exTicketID));
		}else{
			// Stone gachas show fixed prices of 5 per pull and 45 for nine, matching the
			// 5-per-pull check in NormalGacha and the cost in SetGacha.
			OnceGachaButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text = "5";
			NineGachaButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text = "45";
			
			if(gachaInfo.useTicket && AS_GlobalData.Instance.systemItem.gachaTicket > 0){
				TicketGachaButton.transform.Find("ButtonGraphic/Expense").GetComponent<tk2dTextMesh>().text = "1";
				TicketGachaButton.transform.Find("ButtonGraphic/Icon").gameObject.SetActive(true);
				TicketGachaButton.transform.Find("ButtonGraphic/IconT2").gameObject.SetActive(false);
			}
		}

		// During the tutorial only the stone once and nine buttons are shown, whatever the entry's
		// payment type.
		if(AS_TutorialClass.Gacha()){
			OnceFriendButton.SetActive(false);
			NineFriendButton.SetActive(false);
			OnceGachaButton.SetActive(true);
			NineGachaButton.SetActive(true);
			TicketGachaButton.SetActive(false);
			NineTicketGachaButton.SetActive(false);
			NoneGachaButton.SetActive(false);
		}else{
			OnceFriendButton.SetActive(gachaInfo.useFriendPoint);
			NineFriendButton.SetActive(gachaInfo.useFriendPoint);
			#region once/nine gacha
			// The stone single button appears for plain stone gachas only when tickets cannot be
			// used: the entry does not take them or the player has none. Otherwise the ticket
			// button takes its place.
			bool buttonOn = false;
			if(!gachaInfo.useFriendPoint && gachaInfo.exTicketID == 0){
				if(!gachaInfo.useTicket || AS_GlobalData.Instance.systemItem.gachaTicket <= 0){
					buttonOn = true;
				}
			}
			OnceGachaButton.SetActive(buttonOn);

			buttonOn = false;
			if(!gachaInfo.useFriendPoint && gachaInfo.exTicketID == 0){
				buttonOn = true;
			}
			NineGachaButton.SetActive(buttonOn);
			#endregion

			// The ticket button appears for exclusive-ticket gachas and for stone gachas that
			// accept tickets when the player holds at least one. The nine-ticket button is kept
			// hidden in every case here.
			buttonOn = false;
			if(!gachaInfo.useFriendPoint){
				if(gachaInfo.exTicketID > 0){
					buttonOn = true;
				}else
				if(gachaInfo.useTicket && AS_GlobalData.Instance.systemItem.gachaTicket > 0){
					buttonOn = true;
				}
			}
			TicketGachaButton.SetActive(buttonOn);
			NineTicketGachaButton.SetActive(false);

			buttonOn = false;
			if(!gachaInfo.useFriendPoint && gachaInfo.exTicketID > 0){
				buttonOn = true;
			}
			NoneGachaButton.SetActive(buttonOn);

		}
		
		// Each visible button gets the same pop-in scale animation, so the check has to come after
		// all SetActive calls above.
		if(OnceFriendButton.activeSelf){
			OnceFriendButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f, true);
		}
		if(NineFriendButton.activeSelf){
			NineFriendButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f, true);
		}
		
		if(OnceGachaButton.activeSelf){
			OnceGachaButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f, true);
		}
		if(NineGachaButton.activeSelf){
			NineGachaButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f, true);
		}
		
		if(TicketGachaButton.activeSelf){
			TicketGachaButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f, true);
		}
		if(NineTicketGachaButton.activeSelf){
			NineTicketGachaButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f, true);
		}
		
		if(NoneGachaButton.activeSelf){
			NoneGachaButton.GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.05f, 3f, true);
		}
		LoadPlayerInfo(buttonEffect);
	}
	
	public void BuildGachaList(){
		StartCoroutine(coBuildGachaList());
	}

	/// <summary>
	/// Collects the button icon and banner files of every gacha active right now that are not yet
	/// in persistentDataPath/Image, then downloads them one at a time before building the title
	/// icons and showing InfoLayer.
	/// </summary>
	IEnumerator coBuildGachaList(){
		List<string> filenameList = new List<string>();

		// default DateTime is DateTime.MinValue, so this yields local now shifted back by
		// serverTSOffset seconds. For example, an offset of 30 gives a time 30 seconds earlier
		// than the device clock.
		DateTime TimeNow = new DateTime();
		TimeNow = TimeNow.AddSeconds((DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);

		for(int i = 0 ; i < AS_GachaList.Instance.infoList.Count ; i++){
			var data = AS_GachaList.Instance.infoList[i];
			if(tutorial && data.type != 1) continue;
			
			DateTime st;
			// When parsing fails, st or ed stays DateTime.MinValue. An entry whose end time fails
			// to parse never passes the window test, unless both time strings are empty, which
			// marks the entry as always active.
			DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out st);
			DateTime ed;
			DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out ed);
			
			if((st < TimeNow && TimeNow < ed) || (string.IsNullOrEmpty(data.startTime) && string.IsNullOrEmpty(data.endTime))){
				if(!string.IsNullOrEmpty(data.buttonIcon) && !File.Exists(Application.persistentDataPath + "/Image/" + data.buttonIcon)){
					filenameList.Add(data.buttonIcon);
				}
				
				for(int j = 0 ; j < data.bannerList.Count ; j++){
					if(!string.IsNullOrEmpty(data.bannerList[j]) && !File.Exists(Application.persistentDataPath + "/Image/" + data.bannerList[j])){
						filenameList.Add(data.bannerList[j]);
					}
				}
			}
		}

		// Each download is polled once per frame. On timeout, an error reply skips that file,
		// while a silent timeout restarts the whole build through ReConnecting, up to three times
		// in a row before the file is skipped.
		if(!tutorial){
			if(filenameList.Count > 0) AS_ConnectingMsgClass.Show();
			for(int i = 0 ; i < filenameList.Count ; i++){
				var loader = new AS_ClientImageLoader();
				loader.Execute(filenameList[i]);
				do{
					yield return null;
					if(loader.IsTimeout()){
						if(loader.IsError()){
							break;
						}else{
							if(DownloadError < 3){
								DownloadError++;
								AS_ConnectingMsgClass.ReConnecting(BuildGachaList);
								yield break;
							}else{
								break;
							}
						}
					}
				}while(loader.CheckReply() == false);
				// A parse error restarts the whole build with no retry limit. A failed result
				// without an error flag counts against the same three-retry budget; after that the
				// loop moves on to the next file.
				if(loader.ParseError()){
					AS_Log.Error("Parse Reply Fail - coBuildGachaList");
					AS_ConnectingMsgClass.ReConnecting(BuildGachaList);
					yield break;
				}else
				if(!loader.result){
					if(!loader.IsError()){
						if(DownloadError < 3){
							DownloadError++;
							AS_ConnectingMsgClass.ReConnecting(BuildGachaList);
							yield break;
						}
					}
				}
				DownloadError = 0;
			}
			if(filenameList.Count > 0) AS_ConnectingMsgClass.hide();
		}
		// Runs after the downloads, or straight away in tutorial mode; BuildTitleIcon works from
		// the list that was just prepared.
		AS_TutorialClass.Gacha(0);
		GetComponent<AS_GachaTitleClass>().BuildTitleIcon();
		InfoLayer.SetActive(true);
	}
	
	/// <summary>
	/// Closes one open confirm dialog per press, the friend dialog first; if neither is open the
	/// press does nothing.
	/// </summary>
	public void BackButtonDown(){
		if(GachaConfirm.activeSelf){
			GachaConfirm.SetActive(false);
			return;
		}
		if(GachaConfirm1.activeSelf){
			GachaConfirm1.SetActive(false);
			return;
		}
	}
	
	public void BuyButtonClick(){
		AS_MainButtonBarClass.instance.ToShop();
	}
	
	/// <summary>
	/// Both dialogs are closed before the stored action runs, so a draw started from either leaves
	/// no dialog on screen.
	/// </summary>
	public void ConfirmClick(){
		if(GachaConfirm.activeSelf){
			GachaConfirm.SetActive(false);
		}
		if(GachaConfirm1.activeSelf){
			GachaConfirm1.SetActive(false);
		}
		if(ConfirmCallback != null){
			ConfirmCallback();
		}
	}

	/// <summary>
	/// Confirmed friend draw. It refuses when the character list is already over its limit, and
	/// sends the request only if the friend points cover the per-pull cost times GachaCount.
	/// </summary>
	void FrinedGacha(){
		if(isDebug){
			debugGacha();
			return;
		}

		// Strictly greater: a list exactly at characterListLimit still passes this check.
		if(AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit){
            AS_MessageDialog2Class.CreateUI();
            AS_MessageDialog2Class.instance.Show();
			return;
		}

		int gachaIndex = FindGachaIndex(GachaID);
		var gachaInfo = AS_GachaList.Instance.infoList[gachaIndex];
		int ConstFG = (gachaInfo.friendPointCount == 0)? AS_Define.DEFAULT_FRIEND_GACHA_POINT : gachaInfo.friendPointCount;
		if(AS_GlobalData.Instance.playerData.friendPoint >= ConstFG * GachaCount){
			AS_ConnectingMsgClass.Show();
			AS_Client.NewSeqNo();
			ClientFriendGacha();
		}else{
		    AS_MessageClass.ShowSys(601);
		}
		GachaTicket = false;
	}

	/// <summary>
	/// Prepares a friend draw of count pulls, points ConfirmCallback at FrinedGacha and fills the
	/// confirm dialog with the gacha description, the current points and the total cost. For
	/// example, 3 pulls at 100 shows a cost of 300.
	/// </summary>
	void SetFrinedGacha(int count){
		GachaCount = count;
		GachaStone = false;
		GachaTicket = false;
		ConfirmCallback = FrinedGacha;
		GachaConfirm.SetActive(true);
		ConfirmFadeInOut.ScaleEffect(0.2f, false);
		int gachaIndex = FindGachaIndex(GachaID);
		GachaConfirm.transform.Find("Des").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(AS_GachaList.Instance.infoList[gachaIndex].info, 20);

		GachaConfirm.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.playerData.friendPoint.ToString();
		var gachaInfo = AS_GachaList.Instance.infoList[gachaIndex];
		int ConstFG = (gachaInfo.friendPointCount == 0)? AS_Define.DEFAULT_FRIEND_GACHA_POINT : gachaInfo.friendPointCount;
		GachaConfirm.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = (GachaCount*ConstFG).ToString();
	}

	public void OneFrinedGachaClick(){
		SetFrinedGacha(1);
	}

	/// <summary>
	/// Uses the same 2..9 clamp as the multi-draw button label in SelectGacha, so the dialog
	/// matches the count shown on the button.
	/// </summary>
	public void NineFrinedGachaClick(){
		int gachaIndex = FindGachaIndex(GachaID);
		var gachaInfo = AS_GachaList.Instance.infoList[gachaIndex];
		int ConstFG = (gachaInfo.friendPointCount == 0)? AS_Define.DEFAULT_FRIEND_GACHA_POINT : gachaInfo.friendPointCount;
		int count = (int)AS_GlobalData.Instance.playerData.friendPoint/ConstFG;
		SetFrinedGacha((count < 2)? 2 : (count > 9)? 9 : count);
	}

	void ClientFriendGacha(){
		StartCoroutine(SendClientFriendGacha(GachaCount));
	}

	/// <summary>
	/// Polls the friend draw request once per frame; a timeout restarts it through ReConnecting
	/// with the same GachaCount. The balance strip is refreshed before the result is checked, so it
	/// reflects the reply's new balance.
	/// </summary>
	IEnumerator SendClientFriendGacha(int count){
		var command = new AS_ClientFriendGacha();
		command.Execute(count);
		do{
			yield return null;
			if(command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientFriendGacha);
				yield break;
			}
		}while(!command.CheckReply());

        LoadPlayerInfo(false);
		if(AS_TutorialClass.Gacha()){
		}

		AS_ConnectingMsgClass.hide();

		if(command.ParseError()){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientFriendGacha);
			yield break;
		}else
		if(command.result){
			AS_GlobalData.Instance.AddHimts(AS_Define.UI_HIMTS_CHAR);
			AS_BackBarClass.Hide();
			GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
			UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
			FullScreenLayer.SetActive(true);
			UIeff.FadeIn(Step1BlackScreen);
			
			GachMainLayer.SetActive(false);
			AS_GachaEffectClass.CreateUI();
			AS_GachaEffectClass.instance.ShowFriend(command.newCharList, GachaID, count);
        }else{
			AS_Log.Error("Fail to gacha");
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true); 
		}
	}

	/// <summary>
	/// Confirmed stone or ticket draw. During the tutorial it hands itself to the tutorial's
	/// GachaEnd, marks DownloadPatch and returns without sending a request.
	/// </summary>
	void NormalGacha(){
		if(AS_TutorialClass.Gacha()){
			AS_TutorialClass.instance.GachaEnd(NormalGacha);
			DownloadPatch = true;
			return;
		}

		if(isDebug){
			debugGacha();
			return;
		}

		if(AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit){
            AS_MessageDialog2Class.CreateUI();
            AS_MessageDialog2Class.instance.Show();
			return;
		}
		#region check item count
		int gachaIndex = FindGachaIndex(GachaID);
		var gachaInfo = AS_GachaList.Instance.infoList[gachaIndex];
		if(AS_GlobalData.Instance.newGachaEnabled && gachaInfo.exTicketID > 0){
			if(AS_GlobalData.Instance.GetExGachaTicketData(gachaInfo.exTicketID).count < GachaCount * gachaInfo.exTicketCount){
				AS_MessageClass.ShowSys(912);
				return;
			}
		}else
		if(GachaTicket){
			if(AS_GlobalData.Instance.systemItem.gachaTicket < GachaCount){
				AS_MessageClass.ShowSys(912);
				return;
			}
		}else if(AS_GlobalData.Instance.playerData.totalMagicStone < 5*GachaCount){
			AS_MessageClass.ShowSys(602);
			return;
		}
		#endregion
		AS_ConnectingMsgClass.Show();
		// NewSeqNo is called only before the first send; the timeout and parse-error paths call
		// ClientRareGacha directly and do not call it again.
		AS_Client.NewSeqNo();
		ClientRareGacha();

	}

	/// <summary>
	/// Prepares a stone or ticket draw and fills the second confirm dialog. Balance and cost come
	/// from the exclusive ticket when the entry has one, else from gacha tickets (one per pull),
	/// else from stones (count * 5, so 9 pulls shows 45). The dialog's buttons and icons are then
	/// toggled to match.
	/// </summary>
	void SetGacha(int count, bool useStone, bool useTicket){
		GachaCount = count;
		GachaStone = true;
		GachaTicket = useTicket;
		ConfirmCallback = NormalGacha;
		GachaConfirm1.SetActive(true);
		Confirm1FadeInOut.ScaleEffect(0.2f, false);
		int gachaIndex = FindGachaIndex(GachaID);
		GachaConfirm1.transform.Find("Des").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(AS_GachaList.Instance.infoList[gachaIndex].info, 20);
		var gachaInfo = AS_GachaList.Instance.infoList[gachaIndex];
		if(gachaInfo.exTicketID > 0){
			var ticketInfo = AS_GlobalData.Instance.GetExGachaTicketData(gachaInfo.exTicketID);
			GachaConfirm1.transform.Find("Point").GetComponent<tk2dTextMesh>().text = ticketInfo.count.ToString();
			GachaConfirm1.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = (GachaCount*gachaInfo.exTicketCount).ToString();
		}else
		if(useTicket){
			GachaConfirm1.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.systemItem.gachaTicket.ToString();
			GachaConfirm1.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = count.ToString();
		}else{
			GachaConfirm1.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			GachaConfirm1.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = (count*5).ToString();
		}

		// Exclusive-ticket entries get the second cancel button and no buy button; in every other
		// case the shop and cancel buttons are shown.
		GachaConfirm1.transform.Find("GachaButton").gameObject.SetActive(!useTicket);
		GachaConfirm1.transform.Find("TicketButton").gameObject.SetActive(useTicket || gachaInfo.exTicketID > 0);

		GachaConfirm1.transform.Find("Icon").gameObject.SetActive(!useTicket);
		GachaConfirm1.transform.Find("Icon2").gameObject.SetActive(!useTicket);
		GachaConfirm1.transform.Find("IconT").gameObject.SetActive(useTicket && gachaInfo.exTicketID == 0);
		GachaConfirm1.transform.Find("IconT2").gameObject.SetActive(useTicket && gachaInfo.exTicketID == 0);
		GachaConfirm1.transform.Find("IconTE").gameObject.SetActive(gachaInfo.exTicketID > 0);
		GachaConfirm1.transform.Find("IconTE2").gameObject.SetActive(gachaInfo.exTicketID > 0);

		GachaConfirm1.transform.Find("BuyButton").gameObject.SetActive(gachaInfo.exTicketID <= 0);
		GachaConfirm1.transform.Find("CancelButton").gameObject.SetActive(gachaInfo.exTicketID <= 0);
		GachaConfirm1.transform.Find("Cancel2Button").gameObject.SetActive(gachaInfo.exTicketID > 0);
	}
	
	/// <summary>
	/// Also informs the tutorial (Gacha(1)); the other draw buttons ignore clicks while the
	/// tutorial runs, so this is the only draw available then.
	/// </summary>
	public void OneGachaClick(){
		AS_TutorialClass.Gacha(1);
		SetGacha(1, true, false);
	}
	
	public void NineGachaClick(){
		if(AS_TutorialClass.Gacha()){
			return;
		}
		SetGacha(9, true, false);
	}
	
	public void TicketGachaClick(){
		if(AS_TutorialClass.Gacha()){
			return;
		}
		SetGacha(1, true, true);
	}
	
	public void NineTicketGachaClick(){
		if(AS_TutorialClass.Gacha()){
			return;
		}
		SetGacha(9, true, true);
	}
	
	void ClientRareGacha(){
		StartCoroutine(SendClientRareGacha());
	}

	/// <summary>
	/// Sends GachaCount, the ticket flag and GachaID, then polls once per frame. SelectGacha runs
	/// before the result is read so the button costs and balances reflect the reply.
	/// </summary>
	IEnumerator SendClientRareGacha(){
		var command = new AS_ClientRareGacha();

		AS_Log.Log("GachaCount, GachaTicket, GachaID : " + GachaCount + ", " + GachaTicket + ", " + GachaID);
		
		command.Execute(GachaCount, GachaTicket, GachaID);

		do{
			yield return null;
			if(command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientRareGacha);
				yield break;
			}
		}while(!command.CheckReply());

		SelectGacha(GachaID, false);
		
		AS_ConnectingMsgClass.hide();
		if(command.ParseError()){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientRareGacha);
			yield break;
		}else
		if(command.result){

			// In the tutorial flow the effect waits until the patch for the first new character
			// has finished downloading.
			if(DownloadPatch){
				var dl = GetComponent<AS_GachaDownloadClass>();
				dl.DownloadPatch(command.newCharList[0].ID);
				while(!dl.Loaded){
					yield return null;
				}
			}
			AS_GlobalData.Instance.AddHimts(AS_Define.UI_HIMTS_CHAR);
			AS_BackBarClass.Hide();
			GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
			UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
			FullScreenLayer.SetActive(true);
			UIeff.FadeIn(Step1BlackScreen);
			
			GachMainLayer.SetActive(false);
			AS_GachaEffectClass.CreateUI();
			AS_GachaEffectClass.instance.DownloadPatch = DownloadPatch;
			AS_GachaEffectClass.instance.ShowRare(command.newCharList, GachaID, GachaTicket, GachaCount);
		}else{
			AS_Log.Error("Fail to gacha");
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true); 
		}
	}
	
	void ClientGetGachaList(){
		StartCoroutine(SendClientGetGachaList());
	}

	/// <summary>
	/// The patch timestamp is recorded before the request; if the reply changes it, the home screen
	/// checks for updated patch files before the gacha list is built.
	/// </summary>
	IEnumerator SendClientGetGachaList(){
		uint lastPatchTS = AS_GlobalData.Instance.patchTS;
		var command = new AS_ClientGetGachaList();
		command.Execute();
		do{
			yield return null;
			if(command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientGetGachaList);
				yield break;
			}
		}while(!command.CheckReply());
		AS_ConnectingMsgClass.hide();

		if(command.ParseError()){
			AS_Log.Error("Parse Reply Fail - GetGachaList");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetGachaList);
			yield break;
		}else
		if(command.result){
			if(lastPatchTS != AS_GlobalData.Instance.patchTS){
				AS_HomeMainClass.instance.CheckPatchFileUpdate();
			}
			DownloadError = 0;
			BuildGachaList();
		}else{
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true); 
		}
	}

	/// <summary>
	/// Loads the exclusive ticket icon from a local asset bundle Ticket&lt;id&gt;.unity3d into
	/// every ticket icon renderer at once. The renderers stay active but invisible until a texture
	/// arrives, then are shown only if one was set.
	/// </summary>
	IEnumerator LoadTicket(int id){
		TicketGachaButton.transform.Find("ButtonGraphic/IconT2").gameObject.SetActive(false);
		NineTicketGachaButton.transform.Find("ButtonGraphic/IconT2").gameObject.SetActive(false);

		MeshRenderer[] meshList = new MeshRenderer[] {
			TicketGachaButton.transform.Find("ButtonGraphic/IconT2").GetComponent<MeshRenderer>(),
			NineTicketGachaButton.transform.Find("ButtonGraphic/IconT2").GetComponent<MeshRenderer>(),
			GachaConfirm1.transform.Find("IconTE").GetComponent<MeshRenderer>(),
			GachaConfirm1.transform.Find("IconTE2").GetComponent<MeshRenderer>(),
			PlayerInfoLayer.transform.Find("Anchor/PriceInfo0/IconT2").GetComponent<MeshRenderer>(),
			PlayerInfoLayer.transform.Find("Anchor/PriceInfo1/IconT2").GetComponent<MeshRenderer>(),
			PlayerInfoLayer.transform.Find("Anchor/PriceInfo2/IconT2").GetComponent<MeshRenderer>(),
		};
		for(int i = 0; i < meshList.Length; ++i){
			meshList[i].gameObject.SetActive(true);
			meshList[i].renderer.enabled = false;
			meshList[i].renderer.material.shader = Shader.Find("Unlit/Transparent");
		}

		string url = "file://" + Application.persistentDataPath + "/Other/Ticket" + id + ".unity3d";
		// The loader waits for the cache system to be ready before the request is created.
		while(!Caching.ready){
			yield return null;
		}
	    WWW wwwTicket = new WWW(url);
	    yield return wwwTicket;

		if (!string.IsNullOrEmpty(wwwTicket.error)) {
			AS_Log.Error("Error or time out : " + wwwTicket.error);
			for(int i = 0; i < meshList.Length; ++i){
				meshList[i].renderer.material.mainTexture = null;
			}
		}
		else if (wwwTicket.assetBundle != null) {
			if(wwwTicket.assetBundle.mainAsset != null){
				for(int i = 0; i < meshList.Length; ++i){
					meshList[i].renderer.material.mainTexture = (Texture)wwwTicket.assetBundle.mainAsset;
				}
			}
			wwwTicket.assetBundle.Unload(false);
		}
		wwwTicket.Dispose();
		wwwTicket = null;
		for(int i = 0; i < meshList.Length; ++i){
			meshList[i].renderer.enabled = meshList[i].renderer.material.mainTexture != null;
		}

	}
	
	/// <summary>
	/// Builds a local result of up to debugCount characters (at most 9) with fixed IDs and runs the
	/// same overlay and effect start-up as a real draw, without contacting the server.
	/// </summary>
	void debugGacha(){
		AS_Log.Log("Debug GachaCount, GachaTicket, GachaID : " + GachaCount + ", " + GachaTicket + ", " + GachaID);

        int Count = debugCount;
        if (Count < 0 ) Count = 1;
        if (Count > 9 ) Count = 9;
        CharList.Clear();
        for (int i = 0; i < Count; i++ )
        {
            AS_CharData Data = new AS_CharData();
            Data.ID = UnityEngine.Random.Range(0, 3) != 0 ? 37 : (UnityEngine.Random.Range(0, 3) != 0 ? 19 : (UnityEngine.Random.Range(0, 1) == 0 ? 287 : 288));
            if (i == 5) Data.ID = 105;
            CharList.Add(Data);
        }
        CharList[0].ID = 215;

		AS_BackBarClass.Hide();
		GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
		UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
		FullScreenLayer.SetActive(true);
		UIeff.FadeIn(Step1BlackScreen);
		
		GachMainLayer.SetActive(false);
		AS_GachaEffectClass.CreateUI();
		AS_GachaEffectClass.instance.isDebug = true;
		if(debugFriend){
			AS_GachaEffectClass.instance.ShowFriend(CharList, Count);
		}else{
			AS_GachaEffectClass.instance.ShowRare(CharList, GachaID, false, CharList.Count);
		}

	}

	/// <summary>
	/// Returns the list index of the first entry whose type equals id and that is active now, using
	/// the same server-adjusted clock and time window as coBuildGachaList, or -1 when none matches.
	/// </summary>
	int FindGachaIndex(int id){
		DateTime TimeNow = new DateTime();
		TimeNow = TimeNow.AddSeconds((DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);

		for(int i = 0 ; i < AS_GachaList.Instance.infoList.Count ; i++){
			var data = AS_GachaList.Instance.infoList[i];
			if(id == data.type){
				DateTime st;
				DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out st);
				DateTime ed;
				DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out ed);

				if((st < TimeNow && TimeNow < ed) || (string.IsNullOrEmpty(data.startTime) && string.IsNullOrEmpty(data.endTime))){
					return i;
				}
			}
		}
		return -1;
	}
}
