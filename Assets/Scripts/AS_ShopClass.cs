/*
 * Drives the in-game shop screen: it finds its child layers once, slides the info panel and a
 * column of expand buttons in and out, and routes each button to a confirm dialog, a stamina
 * dialog or another screen. A static instance lets other code create, show and destroy it. Each
 * paid action follows one path: a button stores the chosen ACTION, ConfirmButton dispatches on it,
 * and a Client* method shows the connecting message, bumps the sequence number and starts a
 * coroutine. That coroutine polls a server command until it replies or times out, then refreshes
 * the shown counts or reports failure. Buttons, slide offsets and the info height are all set up
 * in Awake and calcListLayerSize before Show is called.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Works as a single live instance: Awake stores it in the static field and OnDestroy or DestroyUI
/// clears it.
/// </summary>
public class AS_ShopClass : MonoBehaviour 
{
	/// <summary>
	/// The button handlers set the pending action and ConfirmButton reads it back. NONE is the
	/// default value until a button has been pressed.
	/// </summary>
	enum ACTION
	{
		NONE,
		BUY,
		USE,
		STAMINA_RECOVER,
		ARENA_RECOVER,
		ADD_CHAR_LIMIT,
		ADD_FRIEND_LIMIT,
		ADD_ITEM_LIMIT,
		ADD_TEAM_LIMIT,
	}
	
	public GameObject			ShopLayer;
	GameObject					TitleLayer;
	GameObject					ConfirmLayer;
	GameObject					InfoLayer;
	GameObject					ExpandListLayer;
	
	GameObject					UseItemDialog;

	UIFadeInOut					ConfirmFadeInOut;
	UIFadeInOut					InfoFadeInOut;
	/// <summary>
	/// Holds the buttons in the order they slide in. Seven slots fit the case where both optional
	/// buttons are enabled; when a flag is off, the unused slots stay null at the end of the array
	/// and every loop skips them.
	/// </summary>
	UIFadeInOut[]				ButtonFadeInOut = new UIFadeInOut[7];
	
	tk2dTextMesh				TextMeshMagicStone;
	tk2dTextMesh				TextMeshGacha;
	tk2dTextMesh				TextMeshRevive;
	tk2dTextMesh				TextMeshStamina;
	
	/// <summary>
	/// Written by the button handlers just before ShowConfirm, and read by ConfirmButton when the
	/// player accepts.
	/// </summary>
	private	ACTION				Action;
	/// <summary>
	/// Each button handler sets its own number from 2 to 6, and GetActionID exposes it.
	/// </summary>
	private	int					ActionID;
	private	int					timestamp = 0;
	private	string				ActionItem;
	/// <summary>
	/// Chooses between a stamina ticket (true) and magic stone (false) for the stamina recovery
	/// request. StaminaUseItem or StaminaUseMagicStone must set it before ClientRecoverStamina
	/// runs.
	/// </summary>
	private	bool				UseTicket;
	/// <summary>
	/// Set while HideUI is running, so a second Hide during the slide-out returns at once. Show
	/// clears it again.
	/// </summary>
	private bool				WaitFadeOut;
	private bool				WaitChangeLayer;
	/// <summary>
	/// Vertical offset of the info panel, set by calcListLayerSize from the screen height. Show and
	/// HideUI add it to both ends of the panel's slide.
	/// </summary>
	private float				InfoHigt;
	
	 // static instance
	public static AS_ShopClass instance;
	
	public int GetActionID()
	{
		return ActionID;
	}
	
	/// <summary>
	/// Every Find path below must exist in the ShopLayer prefab, or the chained .gameObject or
	/// GetComponent call throws.
	/// </summary>
	void Awake() 
	{
		// set instance
		instance = this;
		
		TitleLayer  = ShopLayer.transform.Find("Title").gameObject;
		InfoLayer  = ShopLayer.transform.Find("Info").gameObject;
		InfoFadeInOut = InfoLayer.GetComponent<UIFadeInOut>();
		ExpandListLayer = ShopLayer.transform.Find("ExpandList").gameObject;

		// confirm
		ConfirmLayer  = ShopLayer.transform.Find("Confirm").gameObject;
		ConfirmFadeInOut = ConfirmLayer.GetComponent<UIFadeInOut>();
		
		// The index counts only the buttons actually added, so an optional button that is switched
		// off leaves no gap. For example, with buyQuestEnabled off, BasicButton_1 goes into slot 1
		// and not slot 2.
		int i=0;
		ButtonFadeInOut[i++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BuyButton").GetComponent<UIFadeInOut>();
		if( AS_GlobalData.Instance.buyQuestEnabled )
		{
			ButtonFadeInOut[i++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BasicButton_5").GetComponent<UIFadeInOut>();
			// The optional buttons are turned on here, only when their flag is set.
			ButtonFadeInOut[i-1].gameObject.SetActive(true);
		}
		ButtonFadeInOut[i++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BasicButton_1").GetComponent<UIFadeInOut>();
		ButtonFadeInOut[i++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BasicButton_2").GetComponent<UIFadeInOut>();
		if( AS_GlobalData.Instance.shopPartyTeamLimitEnabled )
		{
			ButtonFadeInOut[i++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BasicButton_6").GetComponent<UIFadeInOut>();
			ButtonFadeInOut[i-1].gameObject.SetActive(true);
		}
		ButtonFadeInOut[i++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BasicButton_4").GetComponent<UIFadeInOut>();
		ButtonFadeInOut[i++] = ExpandListLayer.transform.Find("ScrollableArea/Content/BasicButton_3").GetComponent<UIFadeInOut>();
		
		TextMeshMagicStone = InfoLayer.transform.Find("MagicStone").GetComponent<tk2dTextMesh>();
		TextMeshGacha = InfoLayer.transform.Find("Gacha").GetComponent<tk2dTextMesh>();
		TextMeshRevive = InfoLayer.transform.Find("Revive").GetComponent<tk2dTextMesh>();
		TextMeshStamina = InfoLayer.transform.Find("Stamina").GetComponent<tk2dTextMesh>();

		UseItemDialog  = ShopLayer.transform.Find("UseItemDialog").gameObject;
		
	}
	
	void Start()
	{
		// Fills the stamina dialog's two labels from the system string table. The second label is
		// wrapped with LimitMultiLine at 17.
		UseItemDialog.transform.Find("Text1").GetComponent<TextMesh>().text = ST.sys(193);
		UseItemDialog.transform.Find("Text2").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(194),17); 
	}
	
	void OnDestroy() 
	{
		// remove instance
		instance = null;
	}

	/// <summary>
	/// Does nothing if an instance already exists. Otherwise, instantiating the prefab runs Awake,
	/// which sets instance, so instance.calcListLayerSize can be called straight after. The layer
	/// is then left inactive until Show.
	/// </summary>
	public static void CreateUI()
	{
		if(instance == null){
			GameObject prefab    = (GameObject)Resources.Load("UIPrefabs/ShopLayer", typeof(GameObject));
			GameObject ShopLayer = Instantiate( prefab ) as GameObject;
			// The layer is placed under the main UI camera's middle-centre anchor and keeps the
			// prefab's local position.
			ShopLayer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			ShopLayer.transform.localPosition = prefab.transform.localPosition;
			instance.calcListLayerSize();
			ShopLayer.SetActive(false);
		}
	}
	
	public	static	void	DestroyUI()
	{
		// Destroys the whole ShopLayer hierarchy and clears the static reference, so a later
		// CreateUI builds a fresh copy.
		if(instance != null)
		{
			Destroy( instance.ShopLayer );
			instance	=	null;
		}
	}
	
	/// <summary>
	/// Scales the list, its mask, its scroll bar and the info panel offset linearly with how far
	/// the UI height falls below 1920. At height 1920 the list sits at y 160, the mask at -1.06 and
	/// InfoHigt at -170. At height 1620 the difference is 300, which gives list y 0, mask -0.75 and
	/// InfoHigt -10.
	/// </summary>
	void calcListLayerSize()
	{
		int height = ScreenCmd.HightUI();
		Vector3 pos = ExpandListLayer.transform.localPosition;
		pos.y = 160f - (1920 - height) * 160f/300f;
		ExpandListLayer.transform.localPosition = pos;
		
		Transform maskBottom = ExpandListLayer.transform.Find("ScrollableArea/Masks/BottomMask");
		pos	=	maskBottom.localPosition;
		pos.y = -1.06f + (1920 - height) * 0.31f/300f;
		maskBottom.localPosition = pos;
		
		tk2dUIScrollableArea area = ExpandListLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		// The visible length is the mask's distance below zero. For example, a mask at -0.75 gives
		// 0.75. The collider is then resized to that length and shifted down by half of it, so its
		// top edge stays at the area's origin.
		area.VisibleAreaLength = Mathf.Abs(pos.y);
		BoxCollider box	= area.GetComponent<BoxCollider>();
		pos = box.size;
		pos.y = area.VisibleAreaLength;
		box.size = pos;
		pos = box.center;
		pos.y = box.size.y * -0.5f;
		box.center = pos;
		
		InfoHigt = -170f - (1920 - height) * -160f/300f;
		
		// The bar is the visible length minus 0.175: 0.75 gives 0.575. Its background sprite is
		// sized at 1000 times that, here 575, and its collider gets the same top-anchored resize
		// as the area.
		area.scrollBar.scrollBarLength = area.VisibleAreaLength - 0.05f - 0.125f;
		tk2dSlicedSprite bar = area.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
		Vector2 dim = bar.dimensions;
		dim.y = area.scrollBar.scrollBarLength * 1000f;
		bar.dimensions = dim;
		
		box	=	area.scrollBar.gameObject.GetComponent<BoxCollider>();
		pos = box.size;
		pos.y = area.scrollBar.scrollBarLength;
		box.size	=	pos;
		pos = box.center;
		pos.y = box.size.y * -0.5f;
		box.center	=	pos;
	}


	/// <summary>
	/// Refreshes the four counters from global data each time the shop opens, so the values shown
	/// are current when it appears.
	/// </summary>
	public void Show()
	{
		WaitFadeOut = false;
		ShopLayer.SetActive(true);
		InfoLayer.SetActive(true);
		ExpandListLayer.SetActive(true);
		UseItemDialog.SetActive(false);

		TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
		TextMeshGacha.text = AS_GlobalData.Instance.systemItem.gachaTicket.ToString();
		TextMeshRevive.text = AS_GlobalData.Instance.systemItem.continueTicket.ToString();
		TextMeshStamina.text = AS_GlobalData.Instance.systemItem.staminaTicket.ToString();
		
		AS_BackBarClass.Show(TitleLayer);
		
		// Slides the info panel up from 500 units below its resting height to that height. Both
		// ends are shifted by InfoHigt.
		InfoFadeInOut.MoveEffectV(-500f + InfoHigt, 0f + InfoHigt, UIFadeInOut.DefSpeed, true);
		for(int i = 0;i < ButtonFadeInOut.Length; ++i)
		{
			if(ButtonFadeInOut[i] == null) continue;
			Vector3 pos = ButtonFadeInOut[i].transform.localPosition;
			// Each button starts 0.15 lower than the one before it and off to the right at x 1.6.
			// Slot 2, for example, sits at y -0.4885834. ShowEfect then slides them in.
			pos.y = -0.1885834f - 0.150f * i;
			pos.x = 1.6f;
			ButtonFadeInOut[i].transform.localPosition = pos;
		}
		tk2dUIScrollableArea area = ExpandListLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		// The content length is measured again after the buttons move, so that scrolling covers
		// every button that is shown.
		area.ContentLength = area.MeasureContentLength();
		
		if( AS_GlobalData.Instance.buyQuestEnabled )
			StartCoroutine(LoadBuyQuestIcon());
		
		StartCoroutine(ShowEfect());
	}

	/// <summary>
	/// Starts each button's slide from x 1.6 to 0.5, 0.065 seconds after the previous one, which
	/// gives a staggered entrance.
	/// </summary>
	IEnumerator	ShowEfect()
	{
		for(int i = 0;i < ButtonFadeInOut.Length; ++i)
		{
			if(ButtonFadeInOut[i] == null) continue;
			ButtonFadeInOut[i].MoveEffect(1.6f, 0.5f, UIFadeInOut.DefSpeed, true);
			yield return new WaitForSeconds(0.065f);
		}
	}


	/// <summary>
	/// When the age confirmation dialog is open, Back closes only that dialog and the shop stays
	/// visible.
	/// </summary>
	public void Hide()
	{
		if(AS_AgeConfirmClass.instance != null)
		{
			AS_AgeConfirmClass.instance.Hide();
		}
		else
		{
			StartCoroutine(HideUI());
		}
	}
	
	/// <summary>
	/// Slides the panel and buttons out in the same staggered way as the entrance. It then waits
	/// only on the last non-null button, because that one started last; the break leaves the loop
	/// after that wait.
	/// </summary>
	IEnumerator HideUI()
	{
		if(WaitFadeOut) yield break;
		WaitFadeOut = true;
		ConfirmLayer.SetActive(false);
		
		AS_BackBarClass.Hide();
		InfoFadeInOut.MoveEffectV(0f + InfoHigt, -500f + InfoHigt, UIFadeInOut.DefSpeed, false);
		for(int i = 0;i < ButtonFadeInOut.Length; ++i)
		{
			if(ButtonFadeInOut[i] == null) continue;
			ButtonFadeInOut[i].MoveEffect(0.5f, 1.6f, UIFadeInOut.DefSpeed, true);
			yield return new WaitForSeconds(0.065f);
		}
		for(int i = (ButtonFadeInOut.Length-1);i >= 0; --i)
		{
			if(ButtonFadeInOut[i] == null) continue;
			while(!ButtonFadeInOut[i].IsMoveEnd())  yield return null;
			break;
		}
		WaitFadeOut = false;
		
		// Puts the title back under ShopLayer before deactivating it, then tells the main button
		// bar that the hide has finished.
		TitleLayer.transform.parent = ShopLayer.transform;
		ShopLayer.SetActive(false);
		
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	/// <summary>
	/// Outside the JAPAN localization, the store opens at once. Inside it, the AgeConfirm value
	/// decides the path. 0 asks for an age. 1 and 2 block the store with ShowLimit once
	/// TotalExpense exceeds 5000 or 30000. Any other value opens the store. For example, AgeConfirm
	/// 1 with a TotalExpense of exactly 5000 is not above the threshold, so the store opens.
	/// </summary>
	public void BuyButtonClick()
	{
		AS_Localization	loc	= AS_ProjectSetting.Instance.localization;
		
		if( loc	!=	AS_Localization.JAPAN )
		{
			AS_MainButtonBarClass.instance.ToShopGoogle();
			return;
		}
			
		switch(AS_GlobalData.Instance.AgeConfirm)
		{
		case	0 :
			AS_AgeConfirmClass.CreateUI();
			AS_AgeConfirmClass.instance.ShowChooseAge();
			return;
		case	1 :
			if(AS_GlobalData.Instance.TotalExpense > 5000f)
			{
				AS_AgeConfirmClass.CreateUI();
				AS_AgeConfirmClass.instance.ShowLimit();
			}
			else
			{
				AS_MainButtonBarClass.instance.ToShopGoogle();
			}
			return;
		case	2 :
			if(AS_GlobalData.Instance.TotalExpense > 30000f)
			{
				AS_AgeConfirmClass.CreateUI();
				AS_AgeConfirmClass.instance.ShowLimit();
			}
			else
			{
				AS_MainButtonBarClass.instance.ToShopGoogle();
			}
			return;
		default :
			AS_MainButtonBarClass.instance.ToShopGoogle();
			return;
		}
	}
	
	public void	HPButton()
	{
		// When stamina is already at or above its maximum, a message is shown and the dialog stays
		// closed.
		if( AS_GlobalData.Instance.playerData.stamina >= AS_GlobalData.Instance.playerData.maxStamina )
		{
			AS_MessageClass.ShowSys(605);
			return;
		}
		ShowUseItemDialog();
	}
	
	/// <summary>
	/// Needs at least one magic stone. Accepting only logs, because ConfirmButton makes no request
	/// for this action.
	/// </summary>
	public void	ArenaButton()
	{
		if( AS_GlobalData.Instance.playerData.totalMagicStone <= 0 )
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		Action = AS_ShopClass.ACTION.ARENA_RECOVER;
		ActionID = 2;
		ShowConfirm( ST.sys(1001) , ST.sys(1003), string.Empty );
	}
	
	public void	CharButton()
	{
		if( AS_GlobalData.Instance.playerData.totalMagicStone <= 0 )
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		Action = AS_ShopClass.ACTION.ADD_CHAR_LIMIT;
		ActionID = 3;
		// The third line fills the current character limit into a format string, and 1 is shown as
		// the cost.
		ShowConfirm( ST.sys(1001) , ST.sys(1004), string.Format(ST.sys(1007), AS_GlobalData.Instance.playerData.characterListLimit), 1 );
	}
	
	public void	FriendButton()
	{
		if( AS_GlobalData.Instance.playerData.totalMagicStone <= 0 )
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		Action = AS_ShopClass.ACTION.ADD_FRIEND_LIMIT;
		ActionID = 4;
		// The limit shown is the base friend limit plus what has already been bought in the shop.
		int max	=	AS_GlobalData.Instance.playerData.friendListLimit + AS_GlobalData.Instance.playerData.shopFriendLimit;
		ShowConfirm( ST.sys(1001) , ST.sys(1005), string.Format(ST.sys(1007), max), 1 );
	}
	
	public void	ItemButton()
	{
		if( AS_GlobalData.Instance.playerData.totalMagicStone <= 0 )
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		Action = AS_ShopClass.ACTION.ADD_ITEM_LIMIT;
		ActionID = 5;
		ShowConfirm( ST.sys(1001) , ST.sys(1006), string.Format(ST.sys(1007), AS_GlobalData.Instance.playerData.itemListLimit), 1 );
	}

	public void	PartyTeamButton()
	{
		// Needs 3 magic stones, unlike the other expand buttons, which need only 1. The confirm
		// shows a cost of 3 and the current number of parties.
		if( AS_GlobalData.Instance.playerData.totalMagicStone < 3 )
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		Action = AS_ShopClass.ACTION.ADD_TEAM_LIMIT;
		ActionID = 6;
		ShowConfirm( ST.sys(1001) , ST.sys(1026), string.Format(ST.sys(1027), AS_GlobalData.Instance.partyData.Count), 3 );
	}
	
	/// <summary>
	/// Plays a scale pop, wraps the two message lines at 18 characters, writes the cost into
	/// UsePoint and then shows the layer. The first message argument is not used here.
	/// </summary>
	void ShowConfirm( string msg1, string msg2, string msg3, int use = 1 )
	{
		ConfirmFadeInOut.ScaleEffect(0.2f, 1.15f, 5f, false);
		ConfirmLayer.transform.Find("Text_2").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(msg2,18);
		ConfirmLayer.transform.Find("Text_3").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(msg3,18);
		ConfirmLayer.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = use.ToString();

		ConfirmLayer.SetActive(true);
	}
	
	public void	ConfirmCloseButton()
	{
		ConfirmLayer.SetActive(false);
	}
	
	/// <summary>
	/// Hides the dialog first, then starts the server request for the stored action. USE and
	/// ARENA_RECOVER only write to the log.
	/// </summary>
	public void	ConfirmButton()
	{
		ConfirmLayer.SetActive(false);
		if( Action == ACTION.USE )
		{
			AS_Log.Log("USE ITEM");
		}
		else if( Action == ACTION.STAMINA_RECOVER )
		{
			AS_Log.Log("STAMINA_RECOVER");
			ClientRecoverStamina();
		}
		else if( Action == ACTION.ARENA_RECOVER )
		{
			AS_Log.Log("ARENA_RECOVER");
		}
		else if( Action == ACTION.ADD_CHAR_LIMIT )
		{
			AS_Log.Log("ADD_CHAR_LIMIT");
			ClientAddCharLimit();
		}
		else if( Action == ACTION.ADD_FRIEND_LIMIT )
		{
			AS_Log.Log("ADD_FRIEND_LIMIT");
			ClientAddFriendLimit();
		}
		else if( Action == ACTION.ADD_ITEM_LIMIT )
		{
			AS_Log.Log("ADD_ITEM_LIMIT");
			ClientAddItemLimit();
		}
		else if( Action == ACTION.ADD_TEAM_LIMIT )
		{
			AS_Log.Log("ADD_TEAM_LIMIT");
			ClientAddTeamLimit();
		}
	}
	
	
	public void	ButtonBack()
	{
				
	   	AS_MainButtonBarClass.instance.ToHome();
	}
	
	/// <summary>
	/// Shows the connecting message and takes a new sequence number before the request starts. The
	/// Redo variant restarts only the coroutine, so a retry keeps the current sequence number and
	/// the message already on screen.
	/// </summary>
	public void	ClientAddCharLimit()
	{
		AS_ConnectingMsgClass.Show();
		
		// Sequence Number++
		AS_Client.NewSeqNo();
		StartCoroutine (SendClientAddCharLimit ());
	}
	public void RedoClientAddCharLimit() {
		StartCoroutine (SendClientAddCharLimit());
	}
	/// <summary>
	/// The statistics events sit inside the coroutine, so each retry through Redo sends them again.
	/// </summary>
	private IEnumerator	SendClientAddCharLimit()
	{

		// statistics
		AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "unitexpand");
		AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "cubeuse");
		AS_ClientAddCharLimit	command	=	new	AS_ClientAddCharLimit();
		command.Execute();
		
		// Polls the command once per frame. On timeout, ReConnecting is given the Redo method as
		// its retry callback, and this coroutine ends with the connecting message still shown.
		do
		{
			yield return null;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(RedoClientAddCharLimit, null);
				yield break;
			}
		} while( !command.CheckReply() );
		
		AS_ConnectingMsgClass.hide();
		
		if( command.ParseError() )
		{
			AS_Log.Error( "Parse Reply Fail" );
			// An unreadable reply shows the connecting message again before offering the retry,
			// because it was hidden just above.
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientAddCharLimit, null);
			yield break;
		}
		
		// On success, only the magic stone counter is refreshed from global data, which the
		// command is expected to have updated. On failure, the server's prompt message is shown.
		if(command.result)
		{
			AS_MessageClass.ShowSys(607);
			TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
		}
		else
		{
			AS_MessageClass.Show( command.promptMsg );
			AS_Log.Error( "AS_ClientAddCharLimit Fail" );
		}
	}
	
	public void ShowUseItemDialog()
	{
		UseItemDialog.SetActive(true);
		UseItemDialog.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		// Counts of 100 or more show as "99+". For example, 100 stones show "(99+)" and 99 show
		// "(99)".
		string stone = AS_GlobalData.Instance.playerData.totalMagicStone < 100 ? AS_GlobalData.Instance.playerData.totalMagicStone.ToString() : "99+";
		UseItemDialog.transform.Find("MagicStoneButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = "(" + stone + ")";
		string recoveryItem = AS_GlobalData.Instance.systemItem.staminaTicket < 100 ? AS_GlobalData.Instance.systemItem.staminaTicket.ToString() : "99+";
		UseItemDialog.transform.Find("ItemButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = "(" + recoveryItem + ")";
	}
	
	public void StaminaCancel()
	{
		UseItemDialog.SetActive(false);
	}
	
	/// <summary>
	/// Checks again that stamina is below its maximum and that a ticket exists. It then marks the
	/// request as ticket-paid and asks for confirmation, whose accept callback is
	/// ClientRecoverStamina.
	/// </summary>
	public void StaminaUseItem()
	{
		if( AS_GlobalData.Instance.playerData.stamina >= AS_GlobalData.Instance.playerData.maxStamina )
		{
			AS_MessageClass.ShowSys(605);
			return;
		}
		
		if( AS_GlobalData.Instance.systemItem.staminaTicket <= 0 )
		{
			AS_MessageClass.ShowSys(926);
			return;
		}
		
		UseTicket = true;
		UseItemDialog.SetActive(false);
		AS_MessageDialogClass.Show( ST.sys(925), ClientRecoverStamina, null, false );
	}
	
	/// <summary>
	/// Same flow as StaminaUseItem, but paid with magic stone, so at least one stone is required.
	/// </summary>
	public void StaminaUseMagicStone()
	{
		if( AS_GlobalData.Instance.playerData.stamina >= AS_GlobalData.Instance.playerData.maxStamina )
		{
			AS_MessageClass.ShowSys(605);
			return;
		}
		
		if( AS_GlobalData.Instance.playerData.totalMagicStone <= 0 )
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		
		UseTicket = false;
		UseItemDialog.SetActive(false);
		AS_MessageDialogClass.Show( ST.sys(608), ClientRecoverStamina, null, false );
	}
	
	public void	ClientRecoverStamina()
	{
		AS_ConnectingMsgClass.Show();
		
		// Sequence Number++
		AS_Client.NewSeqNo();
		StartCoroutine (SendClientRecoverStamina ());
	}
	public void RedoClientRecoverStamina() {
		StartCoroutine (SendClientRecoverStamina());
	}
	private IEnumerator	SendClientRecoverStamina()
	{
		// statistics
		AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "staminarecover");
		// The extra "cubeuse" event is sent only when magic stone pays, not a ticket.
		if( !UseTicket )
			AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "cubeuse");
		
		AS_ClientRecoverStamina	command	=	new	AS_ClientRecoverStamina();
		// Passes the payment choice to the server command. UseTicket is read when the coroutine
		// runs, so it must already be set.
		command.Execute(UseTicket);
		
		do
		{
			yield return null;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(RedoClientRecoverStamina, null);
				yield break;
			}
		} while( !command.CheckReply() );
		
		AS_ConnectingMsgClass.hide();
		
		if( command.ParseError() )
		{
			AS_Log.Error( "Parse Reply Fail" );
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientRecoverStamina, null);
			yield break;
		}

		if(command.result)
		{
			// Both counters are refreshed because either the stone count or the ticket count may
			// have changed. Failure shows a modal dialog here, not a short message.
			TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			TextMeshStamina.text = AS_GlobalData.Instance.systemItem.staminaTicket.ToString();
			AS_MessageClass.ShowSys(604);
		}
		else
		{
			AS_Log.Error( "AS_ClientRecoverStamina Fail" );
			AS_MessageDialogClass.Show( command.promptMsg, null, null, true );
		}
	}

	public void	ClientAddItemLimit()
	{
		AS_ConnectingMsgClass.Show();
		
		// Sequence Number++
		AS_Client.NewSeqNo();
		StartCoroutine (SendClientAddItemLimit ());
	}
	public void RedoClientAddItemLimit() {
		StartCoroutine (SendClientAddItemLimit());
	}
	/// <summary>
	/// Same request, retry and reply pattern as SendClientAddCharLimit, with its own statistics
	/// event and success message.
	/// </summary>
	private IEnumerator	SendClientAddItemLimit()
	{

		// statistics
		AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "Itemexpand");
		AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "cubeuse");
		AS_ClientAddItemLimit	command	=	new	AS_ClientAddItemLimit();
		command.Execute();
		
		do
		{
			yield return null;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(RedoClientAddItemLimit, null);
				yield break;
			}
		} while( !command.CheckReply() );
		
		AS_ConnectingMsgClass.hide();
		
		if( command.ParseError() )
		{
			AS_Log.Error( "Parse Reply Fail" );
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientAddItemLimit, null);
			yield break;
		}
		
		if(command.result)
		{
			TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			AS_MessageClass.ShowSys(1015);
		}
		else
		{
			AS_MessageClass.Show( command.promptMsg );
			AS_Log.Error( "AS_ClientAddItemLimit Fail" );
		}
	}
	
	public void	ClientAddFriendLimit()
	{
		AS_ConnectingMsgClass.Show();
		
		// Sequence Number++
		AS_Client.NewSeqNo();
		StartCoroutine (SendClientAddFriendLimit ());
	}
	public void RedoClientAddFriendLimit() {
		StartCoroutine (SendClientAddFriendLimit());
	}
	/// <summary>
	/// Same pattern again for the friend limit. Success refreshes only the stone counter.
	/// </summary>
	private IEnumerator	SendClientAddFriendLimit()
	{

		// statistics
		AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "friendexpand");
		AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "cubeuse");
		AS_ClientAddFriendLimit	command	=	new	AS_ClientAddFriendLimit();
		command.Execute();
		
		do
		{
			yield return null;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(RedoClientAddFriendLimit, null);
				yield break;
			}
		} while( !command.CheckReply() );
		
		AS_ConnectingMsgClass.hide();
		
		if( command.ParseError() )
		{
			AS_Log.Error( "Parse Reply Fail" );
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientAddFriendLimit, null);
			yield break;
		}
		
		if(command.result)
		{
			TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			AS_MessageClass.ShowSys(1016);
		}
		else
		{
			AS_MessageClass.Show( command.promptMsg );
			AS_Log.Error( "AS_ClientAddFriendLimit Fail" );
		}
	}
	
	public void	ClientAddTeamLimit()
	{
		AS_ConnectingMsgClass.Show();
		
		// Sequence Number++
		AS_Client.NewSeqNo();
		StartCoroutine (SendClientAddTeamLimit ());
	}
	public void RedoClientAddTeamLimit() {
		StartCoroutine (SendClientAddTeamLimit());
	}
	/// <summary>
	/// Same request pattern, but it sends no statistics events.
	/// </summary>
	private IEnumerator	SendClientAddTeamLimit()
	{
		AS_ClientAddTeamLimit	command	=	new	AS_ClientAddTeamLimit();
		command.Execute();
		
		do
		{
			yield return null;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(RedoClientAddTeamLimit, null);
				yield break;
			}
		} while( !command.CheckReply() );
		
		AS_ConnectingMsgClass.hide();
		
		if( command.ParseError() )
		{
			AS_Log.Error( "Parse Reply Fail" );
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientAddTeamLimit, null);
			yield break;
		}
		
		if(command.result)
		{
			TextMeshMagicStone.text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			AS_MessageClass.ShowSys(1028);
		}
		else
		{
			AS_MessageClass.Show( command.promptMsg );
			AS_Log.Error( "AS_ClientAddItemLimit Fail" );
		}
	}
	
	public void BuyQuestButton()
	{
		AS_MainButtonBarClass.instance.ToShopQuest();
	}
	
	/// <summary>
	/// Keeps the quest button's icon hidden until a texture is available. It tries the asset bundle
	/// first, and if that gives no texture, the Resources fallback under QuestIcon/.
	/// </summary>
	IEnumerator LoadBuyQuestIcon()
	{
		int icon = 21112;// QUEST MARK
		Transform IconQuest = ExpandListLayer.transform.Find("ScrollableArea/Content/BasicButton_5/ButtonGraphic/Icon");
		MeshRenderer MeshIcon = IconQuest.GetComponent<MeshRenderer>();
		// Switches to an unlit transparent shader so the loaded texture's alpha shows.
		MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");
		MeshIcon.renderer.enabled = false;
		
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadQuestIcon(icon, false);
		while(!obj.Loaded)
			yield return null;
		
		MeshIcon.renderer.material.mainTexture = obj.texture;
		if(MeshIcon.renderer.material.mainTexture == null)
			MeshIcon.renderer.material.mainTexture = (Texture)Resources.Load( "QuestIcon/QuestIcon_" + icon , typeof(Texture) );
		
		if(MeshIcon.renderer.material.mainTexture != null)
		{
			MeshIcon.renderer.enabled = true;
			// Sizes the quad at 1.2 times the texture's pixel size. A 100 by 80 texture, for
			// example, gives a scale of 120 by 96.
			float w = MeshIcon.renderer.material.mainTexture.width * 1.2f;
			float h = MeshIcon.renderer.material.mainTexture.height * 1.2f;
			IconQuest.transform.localScale = new Vector3(w, h, 1f);
			
			UIEffectColor eff = IconQuest.GetComponent<UIEffectColor>();
			if(eff != null)
			{
				// Fades the icon's alpha from 0 to 1 over 0.25 seconds, but only when the effect
				// component is present.
				eff.ColorStart.a = 0;
				eff.ColorEnd.a = 1f;
				eff.LifeTime = 0.25f;
				eff.ReStart();
			}
		}
	}
}
