/*
 * Shows the shop's list of purchasable quests and runs its buy flow. Entries are fetched from the
 * server, and one button is built per entry by cloning a hidden template; the buttons then slide
 * in. One live instance is kept in the static instance field, which Awake sets and OnDestroy or
 * DestroyUI clears. Server calls are coroutines that poll a command each frame and hand timeouts
 * and parse errors to AS_ConnectingMsgClass for a retry; on success they rebuild the buttons.
 * BuyQuestConfirm stores the chosen quest ID and price in fields that ConfirmBuyButton and the buy
 * request read later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_ShopQuestListClass : MonoBehaviour {
	
	public GameObject ShopQuestListLayer;
	public GameObject QuestListLayer;
	GameObject TitleLayer;
	
	GameObject ConfirmLayer;
	
	tk2dUIScrollableArea ScrollAreaClass;
	
	/// <summary>
	/// Holds the live clones of DummyButton in display order; BuiildList destroys them and refills
	/// the list.
	/// </summary>
	List<AS_ShopQuestButtonClass> StageButton = new List<AS_ShopQuestButtonClass>();
	GameObject DummyButton;
	
	public List<AS_ShopQuestInfo> QuestInfoList;
	
	int BuyQuestID;
	int BuyQuestMagicStone;
	
	public static AS_ShopQuestListClass instance;
	
	/// <summary>
	/// Guards ShowEff and HideEff, so a second call while one is running exits at once instead of
	/// overlapping.
	/// </summary>
	bool WaitFade = false;

	void Awake()
	{
		instance =  this;
		TitleLayer = ShopQuestListLayer.transform.Find("Title").gameObject;
	//Quest Label
		QuestListLayer = ShopQuestListLayer.transform.Find("ScrollableArea").gameObject;
	//Sub Label
		ConfirmLayer = ShopQuestListLayer.transform.Find("Confirm").gameObject;
		(ConfirmLayer.transform.Find("Des").GetComponent<TextMesh>()).text = 
			StringCommand.LimitMultiLine(ST.sys(1022), 20);
		(ConfirmLayer.transform.Find("Des2").GetComponent<TextMesh>()).text = ST.sys(1024);
		ScrollAreaClass = QuestListLayer.GetComponent<tk2dUIScrollableArea>();
		// The Dummy child is the template that every list button is cloned from.
		DummyButton = ScrollAreaClass.contentContainer.transform.Find("Dummy").gameObject;
	}
	
	void OnDestroy()
	{
		instance = null; 
	}
	
	public static void CreateUI(){
		if(instance == null){
			GameObject prefab = Resources.Load("UIPrefabs/ShopQuestListLayer", typeof(GameObject)) as GameObject;
			GameObject gameObj = Instantiate(prefab) as GameObject;
			gameObj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			gameObj.transform.localPosition = prefab.transform.localPosition;
			
			// Unity runs Awake inside Instantiate for an active prefab, so instance already points
			// at the new copy here. The layer is then deactivated until Show is called.
			instance.calcListSize();
			
			gameObj.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if (instance != null)
		{
			Destroy(instance.ShopQuestListLayer);
			instance = null;
		}
	}
	
	public void calcListSize(){
		int deltaH = ScreenCmd.HightUI();
		// The visible length grows as ScreenCmd.HightUI shrinks: 1920 gives 1.35, and 1620 gives
		// 1.35 - 0.3 = 1.05.
		float H = -1.35f - (1920 - deltaH) * -0.3f/300;
		ScrollAreaClass.VisibleAreaLength = System.Math.Abs(H);
		BoxCollider collider = ScrollAreaClass.GetComponent<BoxCollider>();
		Vector3 size = collider.size;
		
		size.y = ScrollAreaClass.VisibleAreaLength;
		collider.size = size;
		
		Vector3 center = collider.center;
		// A center at minus half the height makes the hit box extend downward from the area's
		// origin, the same direction the rows are laid out in.
		center.y = collider.size.y * -0.5f;
		collider.center = center;
	}
	
	public void Show(){
		ShopQuestListLayer.SetActive(true);
		// BackButton is passed as the back bar's handler, which returns to the shop.
		AS_BackBarClass.Show(BackButton, TitleLayer);
		AS_ConnectingMsgClass.Show();
		
		CleintGetShopQuestList();
	}
	IEnumerator ShowEff()
	{
		if (WaitFade)
			yield break;
		
		WaitFade = true;
		UIFadeInOut fade = null;
		// Each button starts 1.1 to the right (set after the fetch) and slides to 0 in turn, 0.02
		// s apart; only the last button's motion is awaited.
		for (int i = 0; i < StageButton.Count; i++)
		{
			fade = StageButton[i].GetComponent<UIFadeInOut>();
			fade.MoveEffect(1.1f, 0.0f, UIFadeInOut.DefSpeed, false);
			yield return new WaitForSeconds(0.02f);
		}
		
		if (fade != null)
		{
			while (fade.IsMoveEnd() == false)
			{
				yield return null;
			}
		}
		
		WaitFade = false;
	}
	
	public void Hide(){
		StartCoroutine(HideEff());
	}
	IEnumerator HideEff() {
		if (WaitFade)
			yield break;
		
		WaitFade = true;
		AS_BackBarClass.Hide();
		
		UIFadeInOut fade = QuestListLayer.GetComponent<UIFadeInOut>();
		fade.MoveEffect(-455, -1555, UIFadeInOut.DefSpeed, false);
		
		while (fade.IsMoveEnd() == false)
			yield return null;
		
		// This runs only after the list has slid out, so the button bar learns of the hide once it
		// is visually finished.
		AS_MainButtonBarClass.instance.HideComplete();
		
		WaitFade = false;
	}
	
	public void BackButton()
	{
		if (AS_MainButtonBarClass.instance != null)
		{
			AS_MainButtonBarClass.instance.ToShop();
		}
	}
		
	
	#region ShopItemList
	void BuiildList(){
		// Old buttons are destroyed first, so calling this again after a purchase redraws every
		// entry from QuestInfoList.
		foreach (AS_ShopQuestButtonClass obj in StageButton)
			Destroy(obj.gameObject);
		StageButton.Clear();
		
	//create quest buttons
		
		foreach (AS_ShopQuestInfo data in QuestInfoList)
		{
			GameObject objInst = Instantiate(DummyButton) as GameObject;
			objInst.SetActive(true);
			objInst.transform.parent = DummyButton.transform.parent;
			objInst.transform.localScale = DummyButton.transform.localScale;
			
			AS_ShopQuestButtonClass buttonClass = objInst.GetComponent<AS_ShopQuestButtonClass>();
			StageButton.Add(buttonClass);
			buttonClass.SetInfo(data, this.gameObject);
		}
		//build pos
		for( int i = 0; i < StageButton.Count;i++){
			Vector3 vpos = DummyButton.transform.localPosition;
			// Rows keep the template's x and z and sit 0.275 apart: index 0 at y -0.275, index 2
			// at -0.825.
			vpos.y =  -0.275f - 0.275f * i;
			StageButton[i].transform.localPosition = vpos;
		}
		
		if(StageButton.Count > 0){
			// Adds 0.05 of padding past the measured content; with no entries the length is zeroed
			// and the scroll bar hidden.
			ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength() + 0.05f;
		}else{
			ScrollAreaClass.ContentLength = 0;
			ScrollAreaClass.scrollBar.gameObject.SetActive(false);
		}
	}

#endregion
	
	#region Client
	void CleintGetShopQuestList(){
		StartCoroutine(coCleintGetShopQuestList());
	}
	IEnumerator coCleintGetShopQuestList(){
		AS_ClientGetShopQuest command = new AS_ClientGetShopQuest();
		command.Execute();
		
		// waiting reply
		while (true){
			yield return null;
			if (command.IsTimeout()){
				// On timeout the whole request is restarted through CleintGetShopQuestList once
				// reconnecting succeeds.
				AS_ConnectingMsgClass.ReConnecting(CleintGetShopQuestList, null);
				yield break;
			}
			if (command.CheckReply())
				break;
		}
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError()){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(CleintGetShopQuestList, null);
			yield break;
		}else
		if (command.result){
			if(QuestInfoList != null)
				QuestInfoList.Clear();
			
			QuestInfoList = command.QuestList;
			BuiildList();
			for (int i = 0; i < StageButton.Count; i++)
			{
				// Offsets each fresh button by 1.1 so that ShowEff can slide it back to x 0.
				StageButton[i].transform.localPosition = StageButton[i].transform.localPosition + new Vector3(1.1f, 0, 0);
			}
			StartCoroutine(ShowEff());
		}else{
			AS_Log.Error("AS_ClientGetShopQuestList Fail");
			AS_MessageDialogClass.Show(command.promptMsg, null);
		}
	}
	#endregion
	
	#region debug quest
	void debugQuestList(){
		if(QuestInfoList == null ||QuestInfoList.Count == 0){
			QuestInfoList = new List<AS_ShopQuestInfo>();
			AS_ShopQuestInfo data = new AS_ShopQuestInfo();
			data.count = 1;
			data.magicStone = 1;
			data.countMax = 1;
			data.quest = new AS_QuestInfo();
			data.quest.ID = 24081;
			data.quest.icon = 24081;
			QuestInfoList.Add(data);
			
			data = new AS_ShopQuestInfo();
			data.count = 0;
			data.magicStone = 1;
			data.countMax = 1;
			data.quest = new AS_QuestInfo();
			data.quest.ID = 24081;
			data.quest.icon = 24081;
			data.quest.reward = new AS_QuestReward();
			data.quest.firstReward = new AS_QuestReward();
			QuestInfoList.Add(data);
			
			BuiildList();
		}
	}
	#endregion
	
#region BuyQuest
	public void BuyQuestConfirm(int questID){
		BuyQuestID = questID;
		// The price is reset here, so a quest ID not in the list leaves it at 0 and opens no
		// dialog.
		BuyQuestMagicStone = 0;
		AS_ShopQuestInfo quest = null;
		for (int i = 0; i < QuestInfoList.Count; i++)
		{
			if (questID == QuestInfoList[i].quest.ID)
			{
				quest = QuestInfoList[i];
				break;
			}
		}
		
		if (quest != null)
		{
			ConfirmLayer.SetActive(true);
			ConfirmLayer.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, true);
			
			ConfirmLayer.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(500000+quest.quest.ID);
			ConfirmLayer.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
			
			BuyQuestMagicStone = quest.magicStone;
			ConfirmLayer.transform.Find("UsePoint").GetComponent<tk2dTextMesh>().text = quest.magicStone.ToString();
		}
	}
	
	/// <summary>
	/// Compares the price stored by BuyQuestConfirm against the player's stones. Only when there
	/// are enough does it send the purchase and close the dialog.
	/// </summary>
	public void ConfirmBuyButton(){
		//check magic stone count
		if (AS_GlobalData.Instance.playerData.totalMagicStone < BuyQuestMagicStone)
		{
			AS_MessageClass.ShowSys(602);
			return;
		}
		ClientBuyQuest();
		ConfirmCloseButton();
	}
	
	public void ConfirmCloseButton()
	{
		ConfirmLayer.GetComponent<UIFadeInOut>().ScaleHideEffect(false);
	}
	#endregion
	
	#region BuyQuestClient
	public void ClientBuyQuest()
	{
		AS_ConnectingMsgClass.Show();
		
		// A new sequence number is taken only here. Retries go through RedoClientBuyQuest, which
		// restarts the same request without taking another.
		AS_Client.NewSeqNo();
		
		StartCoroutine(SendClientBuyQuest());
	}
	
	public void RedoClientBuyQuest(){
		StartCoroutine(SendClientBuyQuest());
	}
	
	IEnumerator SendClientBuyQuest()
	{
		AS_ClientBuyQuest command = new AS_ClientBuyQuest();
		command.Execute(BuyQuestID);
		
		
		do {
			yield return null;
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(RedoClientBuyQuest, null);
				yield break;
			}
		} while(command.CheckReply() == false);
		
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientBuyQuest, null);
			yield break;
		}
		
		if (command.result)
		{
			AS_MessageClass.ShowSys(1021);
			foreach (AS_ShopQuestInfo data in QuestInfoList)
			{
				if (data.quest.ID == BuyQuestID)
				{
					// The local count rises by one, capped at countMax, and BuiildList then
					// redraws, so a sold-out button greys out and disables.
					data.count++;
					if (data.count > data.countMax)
						data.count = data.countMax;
					break;
				}
			}
			
			BuiildList();
		}
		else
		{
			AS_MessageClass.Show(command.promptMsg);
			AS_Log.Error("AS_ClientAddFriendLimit Fail");
		}
	}
	#endregion
}
