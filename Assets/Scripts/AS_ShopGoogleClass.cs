/*
 * Runs the shop screen as a single instance, built from a prefab under either the main UI camera
 * or the battle camera. Show builds the goods list, shows a banner or a regulation panel depending
 * on localization, and slides everything in. A purchase goes from BuyButton (age-limit checks for
 * Japan, then a confirm dialog) to ClientBuyItem, which starts a Unibiller purchase. ClientAMS
 * then sends the stored count and receipt to the server and rebuilds the list on success. Hide
 * slides the parts out, waits for the list to stop, and deactivates the layer. It then notifies
 * the main button bar or, in battle, runs the callback and destroys the UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public class AS_ShopGoogleClass : MonoBehaviour {
	public GameObject ShopGoogleLayer;
	GameObject TitleLayer;
	GameObject GoodsListLayer;
	GameObject scrollArea;
	
	UIFadeInOut BannerFadeInOut;
	UIFadeInOut RegulationFadeInOut;
	UIFadeInOut GoodsListFadeInOut;
	
	List<AS_ShopGoodsButtonClass> GoodListButton = new List<AS_ShopGoodsButtonClass>();
	private AS_ShopDefine ShopDefine;
	
	UIEffectColor BGEffect;
	UIFadeInOut BackBarEffect;
	
	/// <summary>
	/// ActionItem and ActionID hold the goods id and count chosen in BuyButton. Later purchase
	/// steps read them, so a new BuyButton call replaces what the server command will send.
	/// </summary>
	string ActionItem = string.Empty;
	int ActionID = 0;
	string Receipt = string.Empty;	
	int timestamp = 0;
	/// <summary>
	/// Index of the banner shown, or -1 when no banner window covers the current time.
	/// BannerButtonClick reads it.
	/// </summary>
	int CurBanner = -1;
	/// <summary>
	/// True while HideUI runs, so repeated Hide calls start only one fade-out.
	/// </summary>
	bool WaitFadeOut = false;
	bool WaitChangeLayer = false;
	/// <summary>
	/// Vertical offset set by calcListLayerSize and reused by the show and hide movements of the
	/// banner and regulation panel.
	/// </summary>
	float BannerHight = 0;
	
	public int GetActionID() { return ActionID; }
	
	public static AS_ShopGoogleClass instance;
	bool IsBattle = false;
	Action HideCallback = null;
	
	private void Awake() {
		// Static access point used by the static create, show and destroy methods. It is cleared
		// in OnDestroy and DestroyUI.
		instance = this;
		
		TitleLayer = ShopGoogleLayer.transform.Find("Title").gameObject;
		
		GoodsListLayer = ShopGoogleLayer.transform.Find("GoodsList").gameObject;		
		scrollArea = GoodsListLayer.transform.Find("ScrollableArea").gameObject;
		GoodsListFadeInOut = scrollArea.transform.GetComponent<UIFadeInOut>();
		
		BannerFadeInOut = GoodsListLayer.transform.Find("Banner").GetComponent<UIFadeInOut>();
		RegulationFadeInOut = GoodsListLayer.transform.Find("Regulation").GetComponent<UIFadeInOut>();
		
		BGEffect = ShopGoogleLayer.transform.Find("BG").GetComponent<UIEffectColor>();		
		BackBarEffect = ShopGoogleLayer.transform.Find("BackBarTitle").GetComponent<UIFadeInOut>();		
	}
	
	void Update() {
		// In battle, the Escape key is polled every frame as the back action.
		if(IsBattle)
			BattleBackButton();
	}
	
	void OnDestroy() {
		instance = null;
	}
	
	public static void CreateUI() {
		// Only one shop exists at a time; a second create call does nothing.
		if(instance != null)
			return;
		
		GameObject Prefab = Resources.Load("UIPrefabs/ShopGoogleLayer", typeof(GameObject)) as GameObject;
		GameObject now = Instantiate(Prefab) as GameObject;
		now.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
		now.transform.localPosition = Prefab.transform.localPosition;
		// Relies on the new object's Awake having set instance. The main-UI copy lays out for the
		// real UI height.
		instance.calcListLayerSize();
		
		now.SetActive(false);
	}
	
	public static void CreateUIInBattle() {
		if(instance != null)
			return;
		
		GameObject Prefab = Resources.Load("UIPrefabs/ShopGoogleLayer", typeof(GameObject)) as GameObject;
		GameObject now = Instantiate(Prefab) as GameObject;
		now.transform.parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;
		Vector3 pos = Prefab.transform.localPosition;
		// The battle copy sits at z -200, and its layout uses the fixed reference height 1620.
		pos.z = -200f;
		now.transform.localPosition = pos;
		instance.NoCalcListLayerSize();
		
		now.SetActive(false);
	}
	
	public static void DestroyUI() {
		if(instance == null)
			return;
		// instance is cleared at once because Destroy takes effect later in the frame, so a create
		// call in the same frame builds a new shop.
		Destroy(instance.ShopGoogleLayer);
		instance = null;
	}
	
	private void calcListLayerSize() {
		int height = ScreenCmd.HightUI();
		
		calcListLayerSize(height);
	}
	
	private void NoCalcListLayerSize() {
		calcListLayerSize(1620);
	}
	
	/// <summary>
	/// Lays out the list for a UI height, taking 1920 and 1620 as reference heights. For 1620,
	/// BannerHight is -170 + 300*160/300 = -10, so the regulation panel sits at y -390.
	/// </summary>
	private void calcListLayerSize(int height) {
		// 縮放Layer
		// 改大頭
		BannerHight = -170f - (1920 - height) * -160f / 300f;
		Transform reg = ShopGoogleLayer.transform.Find("GoodsList/Regulation");
		Vector3 vreg = reg.localPosition;
		vreg.y = -380f + BannerHight;
		reg.localPosition = vreg;
		
		// 改貨品列表
		// 貨品置中
		Transform scrollAreaTr = ShopGoogleLayer.transform.Find("GoodsList/ScrollableArea");
		Vector3 pos = scrollAreaTr.localPosition;
		// The list and the scrollbar move up by half the difference from 1620; a height of 1920
		// lifts them by 150.
		pos.y += (height - 1620) / 2f;
		scrollAreaTr.localPosition = pos;
		
		pos = scrollArea.transform.localPosition;
		// x is fixed at -510, the point HideUI's list slide starts from.
		pos.x = -510f;
		scrollArea.transform.localPosition = pos;
		
		// 改貨品列表範圍
		// 底部Mask改動(scrollbar會用到)
		tk2dUIScrollableArea script = scrollAreaTr.GetComponent<tk2dUIScrollableArea>();
		scrollAreaTr = ShopGoogleLayer.transform.Find("GoodsList/ScrollableArea/Masks/BottomMask");		
		pos = scrollAreaTr.localPosition;
		// The bottom mask's depth sets the visible scroll length. For 1620 it is -1.165 + 0.31 =
		// -0.855, giving VisibleAreaLength 0.855; for 1920 it is 1.165.
		pos.y = -1.165f + (1920 - height) * 0.31f / 300f; 
		scrollAreaTr.transform.localPosition = pos;
		script.VisibleAreaLength = Mathf.Abs(pos.y);
		
		BoxCollider box = script.GetComponent<BoxCollider>();
		pos = box.size;
		pos.y = script.VisibleAreaLength;
		box.size = pos;
		
		pos = box.center;
		// A center at minus half the size makes the collider extend down from the area's origin.
		pos.y = box.size.y * -0.5f;
		box.center = pos;
				
		// 改Scrollbar
		scrollAreaTr = ShopGoogleLayer.transform.Find("GoodsList/Scrollbar");
		pos = scrollAreaTr.localPosition;
		pos.y += (height - 1620) / 2f;
		scrollAreaTr.localPosition = pos;
		
		if(script.scrollBar != null) {
			// The scrollbar is 0.175 shorter than the visible length, so 0.855 gives 0.68. Its
			// background sprite is 1000 times that, here 680.
			script.scrollBar.scrollBarLength = script.VisibleAreaLength - 0.05f - 0.125f * 1f;
			tk2dSlicedSprite slice = script.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
			Vector2 dim = slice.dimensions;
			dim.y = script.scrollBar.scrollBarLength * 1000;
			slice.dimensions = dim;
			
			box = script.scrollBar.gameObject.GetComponent<BoxCollider>();
			pos = box.size;
			pos.y = script.scrollBar.scrollBarLength;
			box.size = pos;
			
			pos = box.center;
			pos.y = box.size.y * -0.5f;
			box.center = pos;
		}
	}
	
	public static void ShowOnBattle(Action hideCallback) {
		CreateUIInBattle();
		
		// These are set before Show so that Show adds the battle effects and HideUI later runs the
		// callback.
		instance.IsBattle = true;
		instance.HideCallback = hideCallback;
		
		instance.Show();
	}
	
	public void Show() {	
		// Clearing this lets a later Hide start a new fade-out.
		WaitFadeOut = false;
		ShopGoogleLayer.SetActive(true);
		GoodsListLayer.SetActive(true);
		AS_BackBarClass.Show(BackButton, TitleLayer);
		
		if(IsBattle) {
			BGEffect.gameObject.SetActive(true);
			BGEffect.LifeTime = 0.25f;
			BGEffect.ColorStart.a = 0f;
			BGEffect.ColorEnd.a = 1f;
			BGEffect.ReStart();
			
			BackBarEffect.gameObject.SetActive(true);
			BackBarEffect.MoveEffect(-1200f, -550f, UIFadeInOut.DefSpeed, false);
		}
		
		// The buttons must exist before ShowEffect animates them.
		LoadShop();
		
		switch(AS_ProjectSetting.Instance.localization) {
		// For Japan the banner is hidden and the regulation panel is shown, shifted 1000 down.
		// Every other localization shows the banner and loads its image.
		case AS_Localization.Japan:	
			GoodsListLayer.transform.Find("Banner").gameObject.SetActive(false);
			GoodsListLayer.transform.Find("Regulation").gameObject.SetActive(true);
			GoodsListLayer.transform.Find("Regulation").transform.localPosition -= new Vector3(0f, 1000f, 0f);
			break;
		default:
			GoodsListLayer.transform.Find("Banner").gameObject.SetActive(true);
			GoodsListLayer.transform.Find("Regulation").gameObject.SetActive(false);
			CliendLoadBanner();
			break;
		}					
		
		StartCoroutine(ShowEffect());
	}
	
	IEnumerator ShowEffect() {
		// Banner and regulation rise from -640 to -380, offset by BannerHight. Each goods button
		// then slides in 0.065 seconds after the previous one.
		BannerFadeInOut.MoveEffectV(-640f + BannerHight, -380f + BannerHight, UIFadeInOut.DefSpeed);
		RegulationFadeInOut.MoveEffectV(-640f + BannerHight, -380f + BannerHight, UIFadeInOut.DefSpeed);
		
		for(int i = 0; i < GoodListButton.Count; i++) {
			
			GoodListButton[i].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0f, UIFadeInOut.DefSpeed, false);			
			yield return new WaitForSeconds(0.065f);
		}
	}
	
	public void BackButton() {
		// An open regulation window takes the back action first and only closes itself.
		if(AS_RegulationClass.instance != null) {
			AS_RegulationClass.instance.CloseButton();
			return;
		}
		if(AS_MainButtonBarClass.instance != null) {
			// Outside battle, the main button bar handles leaving; in battle, the shop hides
			// itself.
			AS_MainButtonBarClass.instance.ToShop();
		}
		if(IsBattle)
			Hide();
	}
	
	public void BattleBackButton() {
		if(!(Input.GetKeyDown(KeyCode.Escape)))
			return;
		
		if(AS_RegulationClass.instance != null) {
			AS_RegulationClass.instance.CloseButton();
			return;
		}
		// Escape is ignored while a message dialog is showing.
		if(AS_MessageDialogClass.instance != null && AS_MessageDialogClass.instance.IsEnable())
			return;
		
		Hide();
	}
	
	public void Hide() {		
		if(WaitFadeOut == false) {
			WaitFadeOut = true;
			StartCoroutine(HideUI());
		}
	}
	
	IEnumerator HideUI() {
		AS_BackBarClass.Hide();
		
		if(IsBattle) {
			BackBarEffect.MoveEffect(-550f, -1200f, UIFadeInOut.DefSpeed, false);
		}
		
		if(GoodsListLayer.activeSelf) {
			GoodsListFadeInOut.MoveEffect(-510f, -1610f, UIFadeInOut.DefSpeed);
			
			BannerFadeInOut.MoveEffectV(-380f + BannerHight, -640f + BannerHight, UIFadeInOut.DefSpeed);
			RegulationFadeInOut.MoveEffectV(-380f + BannerHight, -640f + BannerHight, UIFadeInOut.DefSpeed);
		}
		
		// Only the list's movement is awaited before the layer is switched off.
		do {
			yield return null;
		} while(GoodsListFadeInOut.IsMoveEnd() == false);
		
		WaitFadeOut = false;
		
		// The title layer goes back under the shop layer so it is hidden along with it.
		TitleLayer.transform.parent = ShopGoogleLayer.transform;
		ShopGoogleLayer.SetActive(false);
		
		if(!IsBattle) {
			AS_MainButtonBarClass.instance.HideComplete();
		}
		else {
			// In battle the UI is destroyed only when a callback was given, right after that
			// callback runs.
			if(HideCallback != null) {
				HideCallback();
				DestroyUI();
			}
		}
	}
	
	private void LoadShop() {
		ShopDefine = AS_ShopDefine.instance;
		tk2dUIScrollableArea scrollArea = ShopGoogleLayer.transform.Find("GoodsList/ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		// Template from which every goods button is cloned.
		GameObject DummyButton = scrollArea.contentContainer.transform.Find("DummyButton").gameObject;
		
		float HeightOffset = 0f;
		int goodsIndex = 0;
		
		// Existing buttons are destroyed and the list emptied, so each call builds the buttons
		// from scratch.
		for(int i = 0; i < GoodListButton.Count; i++) {
			Destroy(GoodListButton[i].gameObject);
		}
		GoodListButton.Clear();
		
		DateTime now = new DateTime();
		// Server time: local now shifted back by serverTSOffset seconds. It is compared with each
		// goods' event window.
		now = now.AddSeconds((DateTime.Now - DateTime.MinValue).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);
		
		int goodslen = ShopDefine.GoodsList.Length;
		for(int i = 0; i < goodslen; i++) {
			// One-time goods are left out once FirstBuyGoods is set.
			if(ShopDefine.GoodsList[i].OneTime && AS_GlobalData.Instance.FirstBuyGoods)
				continue;
		
			GameObject curobj;
			if(goodsIndex >= GoodListButton.Count) {
				curobj = Instantiate(DummyButton) as GameObject;
				GoodListButton.Add(curobj.GetComponent<AS_ShopGoodsButtonClass>());
				
				// Names use the goods index plus one, so skipped goods leave gaps in the
				// numbering.
				curobj.name = "Goods_" + (i + 1);
				curobj.SetActive(true);
				curobj.transform.parent = scrollArea.contentContainer.transform;
			}
			else {
				curobj = GoodListButton[goodsIndex].gameObject;
			}	
			
			bool inbonustime = false;
			// The bonus window includes both its start and end times.
			if(now >= ShopDefine.GoodsList[i].eventStartTime && now <= ShopDefine.GoodsList[i].eventEndTime)
				inbonustime = true;
			
			GoodListButton[goodsIndex].SetInfo(ShopDefine.GoodsList[i], inbonustime, gameObject);
			
			// Buttons are 0.185 apart starting at -0.2, each lowered by the summed extra height of
			// earlier buttons scaled by 0.001. If button 0 has AdditionalSize 50, button 1 sits at
			// -0.2 - 0.185 - 0.05 = -0.435. x starts at 1.1 for ShowEffect's slide.
			curobj.transform.localPosition = new Vector3(1.1f, -0.2f + goodsIndex * -0.185f - HeightOffset, 0f);
			curobj.transform.localScale = new Vector3(0.001f, 0.001f, 1f);
			HeightOffset += GoodListButton[goodsIndex].AdditionalSize * 0.001f;
			goodsIndex++;
		}
		scrollArea.ContentLength = scrollArea.MeasureContentLength() + 0.05f * 1f;
	}
	
	// 初始所有item x = 0
	private void ShopPos() {
		// After a rebuild outside Show, this places the buttons at x 0 directly, without the
		// slide.
		Vector3 pos;
		for(int i = 0; i < GoodListButton.Count; i++) {
			pos = GoodListButton[i].transform.localPosition;
			pos.x = 0;
			GoodListButton[i].transform.localPosition = pos;
		}
	}
	
	public void BuyButton(string goods) {
		ActionItem = goods;
		AS_GoodsDefine good = ShopDefine.Find(goods);
		
		switch(AS_ProjectSetting.Instance.localization) {
		case AS_Localization.Japan:
			// Japan only. AgeConfirm 0 opens the age choice. Values 1 and 2 block purchases that
			// would push TotalExpense above 5000 or 30000; for example, 4800 spent plus a price of
			// 300 under value 1 shows the limit.
			switch(AS_GlobalData.Instance.AgeConfirm) {
			case 0:
				AS_AgeConfirmClass.CreateUI();
				AS_AgeConfirmClass.instance.ShowChooseAge();
				return;
			case 1:
				if(AS_GlobalData.Instance.TotalExpense + good.price > 5000f) {
					AS_AgeConfirmClass.CreateUI();
					AS_AgeConfirmClass.instance.ShowLimit();
					return;
				}
				break;
			case 2:
				if(AS_GlobalData.Instance.TotalExpense + good.price > 30000f) {
					AS_AgeConfirmClass.CreateUI();
					AS_AgeConfirmClass.instance.ShowLimit();
					return;
				}
				break;
			}
			break;
		}
		
		ActionID = good.count;
		// Only goods with a non-empty id get the confirm dialog, and confirming runs
		// ClientBuyItem.
		if(good.id != string.Empty) {
			AS_MessageDialogClass.Show(ST.sys(1008) + "\n" + good.Name + "\n" + string.Format(ST.sys(1009), good.price), ClientBuyItem, null, false);
			// In battle the dialog moves to z -515, in front of the shop.
			if(IsBattle)
				AS_MessageDialogClass.instance.SetPos(new Vector3(0f, 0f, -515));
		}
	}
	
	public void ClientBuyItem() {
		AS_GoodsDefine good = ShopDefine.Find(ActionItem);
		
		AS_ConnectingMsgClass.Show();
		Unibiller.initiatePurchase(good.id, string.Empty);
		
		// If billing is not initialised, the connecting message gives way to an error dialog.
		if(!Unibiller.Initialised) {
			AS_ConnectingMsgClass.hide();
			AS_MessageDialogClass.Show(ST.sys(9047));
		}
		
		AS_Log.Log(good.id);
	}
	
	public void SetTimestamp(int _timestamp) {
		timestamp = _timestamp;
	}
	
	public void SetReceipt(string e) {
		Receipt = e;
	}
	
	public void ClientAMS() {
		// ClientAMS takes a new sequence number first; RedoClientAMS resends without taking one.
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientAddMagicStone());
	}
	public void RedoClientAMS() {
		StartCoroutine(SendClientAddMagicStone());
	}
	public void CancelAMS() {
		AS_MessageDialogClass.Show(ST.sys(6));
		if(IsBattle)
			AS_MessageDialogClass.instance.SetPos(new Vector3(0f, 0f, -515));
	}
	/// <summary>
	/// Sends the count and receipt, then polls once per frame for the reply. On a timeout or an
	/// unparsable reply it offers retry (RedoClientAMS) or cancel (CancelAMS) and stops.
	/// </summary>
	IEnumerator SendClientAddMagicStone() {
		AS_ClientAddMagicStone command = new AS_ClientAddMagicStone();
		command.count = ActionID;
		command.receipt = Receipt;
		command.Execute();
		
		do {
			yield return null;
			
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(RedoClientAMS, CancelAMS);
				yield break;
			}
		} while(command.CheckReply() == false);
		
		AS_ConnectingMsgClass.hide();
		
		if(command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientAMS, CancelAMS);
			yield break;
		}
		
		// On success, a one-time item sets FirstBuyGoods so the rebuilt list omits it. The receipt
		// is recorded with the stored timestamp, with a last argument of 0 on success and 1 on
		// failure.
		if(command.result) {
			AS_GoodsDefine goodsinfo = ShopDefine.Find(ActionItem);
			
			if(goodsinfo.OneTime) {
				AS_GlobalData.Instance.FirstBuyGoods = true;
			}
			
			LoadShop();
			ShopPos();
			
			AS_MessageDialogClass.Show(string.Format(ST.sys(610), goodsinfo.Name));
			
			AS_GlobalData.Instance.isDirty = true;
			AS_GlobalData.Instance.SetPurchaseReceived(timestamp, command.receipt, 1, 0);
		}
		else {
			AS_Log.Error("AS_ClientAddMagicStone Fail");
			
			AS_MessageDialogClass.Show(ST.sys(6));
			
			AS_GlobalData.Instance.SetPurchaseReceived(timestamp, command.receipt, 1, 1);
		}
	}
	
	//----------------------------------------------------------------
	
	void CliendLoadBanner() {
		// Retries and a finished download restart LoadBanner from the beginning.
		StartCoroutine(LoadBanner());
	}
	
	IEnumerator LoadBanner() {
		if(AS_ShopBannerDefine.instance == null) {
			yield break;
		}
		
		string filename = "banner-e_20140606_01.png";
		// The default filename is used when no banner's window covers the current time.
		CurBanner = -1;
		
		AS_BannerDefine data = null;
		DateTime st;
		DateTime ed;
		DateTime TimeNow = DateTime.MinValue;
		TimeSpan Seconds = DateTime.Now - DateTime.MinValue;
		
		TimeNow = TimeNow.AddSeconds(Seconds.TotalSeconds - AS_GlobalData.Instance.serverTSOffset);
		
		for(int index = 0; index < AS_ShopBannerDefine.instance.BannerList.Count; ++index) {
			data = AS_ShopBannerDefine.instance.BannerList[index];
			// Times are parsed as day-month-year hour:minute:second, and a failed parse yields
			// DateTime.MinValue. The first banner whose window strictly contains now is chosen.
			DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s", null, DateTimeStyles.None, out st);
			DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s", null, DateTimeStyles.None, out ed);
			
			if(st < TimeNow && TimeNow < ed) {
				CurBanner = index;
				AS_BannerDefine banner = AS_ShopBannerDefine.instance.BannerList[index];
				filename = banner.name;
				break;
			}
		}
		
		BannerFadeInOut.gameObject.SetActive(false);
		
		if(string.IsNullOrEmpty(filename))
			yield break;

		string url = Application.persistentDataPath + "/Image/" + filename;
		MeshRenderer MeshBanner = GoodsListLayer.transform.Find("Banner/Banner").GetComponent<MeshRenderer>();
		MeshBanner.renderer.material.shader = Shader.Find("Unlit/Transparent");
		
		// A missing file is downloaded first. On success the load restarts and finds the file on
		// disk; on a false result nothing is shown.
		if(!File.Exists(url)) {
			AS_ConnectingMsgClass.Show();
			AS_ClientImageLoader command = new AS_ClientImageLoader();
			command.Execute(filename);
			
			do {
				yield return null;
				
				if(command.IsTimeout()) {
					AS_ConnectingMsgClass.ReConnecting(CliendLoadBanner, null);
					yield break;
				}
			} while(command.CheckReply() == false);
			
			AS_ConnectingMsgClass.hide();
			
			if(command.ParseError()) {
				AS_Log.Error("Parse Reply Fail");
				AS_ConnectingMsgClass.Show();
				AS_ConnectingMsgClass.ReConnecting(CliendLoadBanner, null);
				yield break;
			}
			
			if(command.result) {
				CliendLoadBanner();
				yield break;
			}
			else {
				yield break;
			}
		}
		
		if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
			try{
				FileStream f = new FileStream(url, FileMode.Open);
				BinaryReader br = new BinaryReader(f);
				Texture2D tt = new Texture2D(1, 1);
				tt.LoadImage(br.ReadBytes((int)f.Length));
				MeshBanner.renderer.material.mainTexture = tt;
				f.Close();
				f.Dispose();
				BannerFadeInOut.gameObject.SetActive(true);
			} catch (System.Exception exp) {
				AS_Log.Error("ERROR: Data parsing error. File:" + url);
				AS_Log.Error("Exception:" + exp.ToString());
				yield break;
			}
		}
		else {
			url = "file://" + url;
			
			WWW www = new WWW(url);
			float elapsedTime = 0.0f;
			
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if( elapsedTime > 10.0f )
					break;
				
				yield return null;
			}
			
			if ( true == www.isDone && string.IsNullOrEmpty(www.error) ) {
				
			} else {
				AS_Log.Error("Error or time out : " + www.error);
				
				BannerFadeInOut.gameObject.SetActive(false);
				yield break;
			}
			
			BannerFadeInOut.gameObject.SetActive(true);		
			if(www.texture == null) {
				BannerFadeInOut.gameObject.SetActive(false);
				yield break;
			}		
			MeshBanner.renderer.material.mainTexture = www.texture;
			if(MeshBanner.renderer.material.mainTexture.width < 32) {
				BannerFadeInOut.gameObject.SetActive(false);
			}
		}
		
		// The banner is scaled to width 1024 with the image's aspect ratio, so a 512x128 image
		// gets height 256. It is then moved down by half its height so its top stays at the
		// parent's origin.
		float height = 1024f * MeshBanner.renderer.material.mainTexture.height / (float)MeshBanner.renderer.material.mainTexture.width;
		MeshBanner.transform.localScale = new Vector3(1024f, height, 1f);
		MeshBanner.renderer.enabled = true;
		
		Vector3 _v = MeshBanner.transform.localPosition;
		_v.y = height * -0.5f;
		MeshBanner.transform.localPosition = _v;
		
		BannerFadeInOut.gameObject.SetActive(true);	
	}
	
	public void BannerButtonClick() {
		// Does nothing unless a banner was chosen and its index is still inside the list.
		if(AS_ShopBannerDefine.instance == null) return;
		if(CurBanner < 0) return;
		if(CurBanner >= AS_ShopBannerDefine.instance.BannerList.Count) return;
		
		AS_BannerCommandClass.Cmd(
			AS_ShopBannerDefine.instance.BannerList[CurBanner].Type, 
			AS_ShopBannerDefine.instance.BannerList[CurBanner].value, 
			AS_ShopBannerDefine.instance.BannerList[CurBanner].valueStr
			);
	}
	
	//----------------------------------------------------------------
	
	public void RegulationButton() {
		AS_RegulationClass.CreateUI();
		AS_RegulationClass.instance.ShowRegulationShopping();
	}
	
	public void RegulationShoppingButton() {		
		AS_RegulationClass.CreateUI();
		AS_RegulationClass.instance.ShowCopyright();
	}
}
