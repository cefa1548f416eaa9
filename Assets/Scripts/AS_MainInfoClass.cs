/*
 * Drives the home screen. It shows the current party leader's full-body portrait over an
 * element-coloured background with a particle effect, then runs the startup popups in turn, and it
 * recovers purchases whose currency was never granted. CreateUI instantiates the layers once, Show
 * activates them and starts the loading coroutines, and Hide fades the shortcut bar out before
 * HideEffect deactivates everything. Portrait placement comes from the texture height unless the
 * full-position table has an entry for the character. Purchase recovery sends one log at a time
 * and, after each reply, looks for the next unreceived one.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AS_MainInfoClass : MonoBehaviour {
	public GameObject MainInfoLayer;
	public GameObject ShortCutLayer;
	private GameObject DummyBG;
	private GameObject DummyMonster;
	private GameObject DummyShadow;
	private GameObject Floor;
	
	/// <summary>
	/// Read in Start to decide whether both layers begin active. Being static, it is shared by
	/// every instance and survives DestroyUI.
	/// </summary>
	public static bool UIHomeFlag = false;
	/// <summary>
	/// True from Hide until HideEffect finishes, so a second Hide in that window is ignored; Show
	/// clears it.
	/// </summary>
	private bool WaitFadeOut;
	
	private int MonsterID;
	private GameObject BGEffect;
	/// <summary>
	/// Floor's local y and the portrait root's scale as set in the prefab. LoadBGnChar restores
	/// both before applying size or per-character adjustments, so repeated loads do not accumulate
	/// offsets.
	/// </summary>
	private float orgHight;
	private Vector3 orgScale;
	
	// Bannaer
	private readonly string FILENAME = "/Data/AS_BannerDefine.json";
	
	/// <summary>
	/// Indexed by the element number passed to LoadBG (0..5), and entries 0 and 4 name the same
	/// light background. It must stay the same length as BGEff, because LoadBG indexes both with
	/// one clamped ID.
	/// </summary>
	private string[] ele = {
		"Gamebg_ele-light",
		"Gamebg_ele-fire",
		"Gamebg_ele-water",
		"Gamebg_ele-wood",
		"Gamebg_ele-light",
		"Gamebg_ele-dark"
	};
	
	private string[] BGEff = {
		"BG_Particle_light",
		"BG_Particle_fire",
		"BG_Particle_water",
		"BG_Particle_Wood",
		"BG_Particle_light",
		"BG_Particle_Dark"
	};
	
	private int CurChar = -1;
	private int CurBG = -1;

	private int curBGEffID = -1;
	
	/// <summary>
	/// Set by Awake and cleared by OnDestroy and DestroyUI; the static methods use it to tell
	/// whether the UI exists.
	/// </summary>
	public static AS_MainInfoClass instance;
	
	//purchaseLog recover
	private AS_PurchaseLog lastPurchaseLog;
	
	void Awake() {
		instance = this;
		
		// These child paths must match the MainInfoLayer prefab. If a child is missing, Find
		// returns null and the .gameObject access throws.
		DummyBG = MainInfoLayer.transform.Find("PlaceBG/CharBG").gameObject;
		DummyMonster = MainInfoLayer.transform.Find("CharFull").gameObject;
		DummyShadow = MainInfoLayer.transform.Find("CharFullShadow").gameObject;
		Floor = MainInfoLayer.transform.Find("PlaceBG").gameObject;
		orgHight = Floor.transform.localPosition.y;
		orgScale = DummyMonster.transform.localScale;
	}
	
	void OnDestroy() {
		instance = null;
	}
	
	private void LinkObj()
	{
	}
	
	void Start ()
	{
		MainInfoLayer.SetActive(UIHomeFlag);
		
		if (ShortCutLayer != null) {
			ShortCutLayer.SetActive(UIHomeFlag);
		}
		
		AS_Log.Log("*** MainInfo: set home: " + UIHomeFlag);
	}
	
	public static void CreateUI()
	{
		// Only builds the UI when no instance exists. After instantiating MainInfoLayer the code
		// reads instance, so an Awake run during Instantiate must already have set it. The
		// shortcut layer is then handed to that instance because it lives under a different
		// anchor.
		if (instance == null) {
			AS_BannerClass.CreateUI();
			
			GameObject p = (GameObject) Resources.Load("UIPrefabs/MainInfoLayer", typeof(GameObject));
			GameObject go = Instantiate(p)  as GameObject;
			
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = p.transform.localPosition;
			// Both layers are left inactive until Show activates them.
			go.SetActive(false);
			
			p = (GameObject) Resources.Load("UIPrefabs/ShortCutLayer", typeof(GameObject));
			go = Instantiate(p)  as GameObject;
			
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			go.transform.localPosition = p.transform.localPosition;
			go.SetActive(false);
			
			instance.ShortCutLayer = go;
			
			instance.LinkObj();
		}
	}
	
	public static void DestroyUI()
	{
		// The banner is torn down even when no instance exists.
		AS_BannerClass.DestroyUI();
		if (instance != null) {
			Destroy(instance.MainInfoLayer);
			Destroy(instance.ShortCutLayer);
			instance = null;
		}
	}
	public void Show()
	{
		WaitFadeOut = false;
		MainInfoLayer.SetActive(true);
		ShortCutLayer.SetActive(true);
		ShortCutLayer.GetComponent<AS_ShortCutClass>().Show();
		
		// The leader is found through the current party's charLeader slot. A missing character
		// (null charData) falls back to background 4 and ID 0, which hides the portrait.
		AS_PartyData party = AS_GlobalData.Instance.partyData[AS_GlobalData.Instance.curParty];
		AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(party.charUID[party.charLeader]);
		if(charData != null){
			AS_CharacterDefine d1 = AS_CharacterTable.Instance.characterTable[charData.ID];
			//Show new BG picture
			if(MonsterID == 0 ||MonsterID != charData.ID){
				LoadBG((int)d1.element1);
				StartCoroutine(LoadBGnChar(charData.ID,(int)d1.element1));
			}
		}else{
			//Empty
			LoadBG(4);
			StartCoroutine(LoadBGnChar(0,4));
		}

		// The popup sequence is skipped while AS_TutorialClass.Gacha() returns true.
		if(!AS_TutorialClass.Gacha()){
			StartCoroutine(Schedule());
		}
	}
	
	/// <summary>
	/// Shows the startup popups one after another. Each step polls every frame until that dialog's
	/// static instance goes null, which happens once the dialog is destroyed, and only then moves
	/// on. The order is friend points, login bonus and notice, then the banner after a further 0.15
	/// s.
	/// </summary>
	private IEnumerator Schedule()
	{
		yield return new WaitForSeconds(0.15f);

		if(AS_GlobalData.Instance.friendPointAdd > 0){
			AS_PresentDialogClass.SetMsg(ST.sys(531));
			AS_PresentDialogClass.ShowFdPoint(new AS_Gift(){ friendPoint=AS_GlobalData.Instance.friendPointAdd }); 
			do
			{
				yield return null;
			} while (AS_PresentDialogClass.instance != null);
			AS_GlobalData.Instance.friendPointAdd = 0;
		}

		// The login bonus appears only when the gift table has days and the stored month login
		// count differs from the new one.
		if (AS_LoginGiftTable.Instance.loginGift.totalDay > 0 && AS_GlobalData.Instance.monthLoginCount != AS_GlobalData.Instance.newMonthLoginCount) {
			AS_LoginBonusClass.CreateUI();
			AS_LoginBonusClass.instance.Show();
			
			do {
				yield return null;
			} while (AS_LoginBonusClass.instance != null);
		}
		
		// noticeFlag is set before showing, so the notice appears at most once while the flag
		// stays true.
		if(AS_GlobalData.Instance.noticeFlag == false){
			AS_GlobalData.Instance.noticeFlag = true;
		
			AS_NoticeMainClass.CreateUI();
			AS_NoticeMainClass.instance.Show();
			
			do {
				yield return null;
			} while (AS_NoticeMainClass.instance != null);
		}
		
		// Marqee
		yield return new WaitForSeconds(0.15f);
		if (AS_BannerClass.instance != null) {
			AS_BannerClass.instance.Show();
		}
	}
	
	/// <summary>
	/// Starts the hide; the layers stay active until HideEffect sees the shortcut bar's effect
	/// finish.
	/// </summary>
	public void Hide()
	{
		if(WaitFadeOut == true){
			return;
		}
		WaitFadeOut = true;

		ShortCutLayer.GetComponent<AS_ShortCutClass>().Hide();
		// Marqee
		if (AS_BannerClass.instance != null) {
			AS_BannerClass.instance.Hide();
		}
		StartCoroutine(HideEffect());
	}
	
	/// <summary>
	/// Polls the shortcut bar every frame until its hide effect ends. It then deactivates both
	/// layers, tells the main button bar the hide is complete and destroys the background particle
	/// object, so the next LoadBG creates a fresh one.
	/// </summary>
	private IEnumerator HideEffect()
	{
		AS_ShortCutClass shct = ShortCutLayer.GetComponent<AS_ShortCutClass>();
		while(shct.IsEffectEnd() == false){
			yield return null;
		}
		WaitFadeOut = false;
		MainInfoLayer.SetActive(false);
		ShortCutLayer.SetActive(false);

		AS_MainButtonBarClass.instance.HideComplete();

		if(BGEffect != null){
			Destroy(BGEffect);
		}
		BGEffect = null;
	}
	
	private void LoadBG(int BGID)
	{
		// IDs outside 0..5 fall back to 0. For example, an element value of 7 loads
		// Gamebg_ele-light and BG_Particle_light.
		if(BGID < 0 || BGID > 5){
			BGID = 0;
		}
		CurBG = BGID;

		DummyBG.SetActive(true);
		MeshRenderer MeshBG = DummyBG.GetComponent<MeshRenderer>();
		MeshBG.renderer.material.shader = Shader.Find("Unlit/Transparent");
		MeshBG.renderer.material.mainTexture = (Texture) Resources.Load ("CharBG/"+ele[BGID], typeof(Texture));
		if(MeshBG.renderer.material.mainTexture == null)
		{	// BGIDに対応するBGが無い場合は光を代入
			MeshBG.renderer.material.mainTexture = (Texture) Resources.Load ("CharBG/Gamebg_ele-light", typeof(Texture));
		}
		MeshBG.renderer.enabled = true;

		curBGEffID = BGID;

		// The previous effect is only deactivated here, and the field then points at the new
		// instance.
		if(BGEffect != null){
			BGEffect.SetActive(false);
		}

		GameObject go = (GameObject) Resources.Load("Prefabs/"+BGEff[BGID], typeof(GameObject));
		BGEffect = Instantiate(go) as GameObject;
		BGEffect.name = BGEff[BGID];
		BGEffect.transform.parent = DummyBG.transform;
		BGEffect.transform.localPosition = go.transform.localPosition;
	}

	/// <summary>
	/// Loads the character's full texture through the TextureLoaderClass on this GameObject, then
	/// sizes and places the portrait and shadow from it. While loading, the renderers stay disabled
	/// with no texture, so the previous character is not shown. An ID of 0 hides both objects.
	/// </summary>
	private IEnumerator LoadBGnChar(int ID, int BGID)
	{
		if(ID != 0){
			CurChar = ID;
			DummyMonster.SetActive(true);
			MeshRenderer MeshMonster = DummyMonster.transform.Find("CharFull").GetComponent<MeshRenderer>();
			MeshMonster.renderer.material.mainTexture = null;
			MeshMonster.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
			MeshMonster.renderer.enabled = false;
			
			DummyShadow.SetActive(true);
			MeshRenderer MeshShadow = DummyShadow.transform.Find("CharFullShadow").GetComponent<MeshRenderer>();
			MeshShadow.renderer.material.mainTexture = null;
			MeshShadow.renderer.material.shader = Shader.Find("Unlit2DShadow");
			MeshShadow.renderer.enabled = false;
			
			TextureLoaderClass Loader = gameObject.GetComponent<TextureLoaderClass>();
			//スプライトに画像を設定
			Loader.CharFull(ID, false);
			
			//読み込み待ち
			while (Loader.Loaded != true)
			{
				yield return null;
			}
			
			//画像貼り付け
			MeshMonster.renderer.material.mainTexture = Loader.texture;
			MeshShadow.renderer.material.mainTexture = Loader.texture;
			//スプライトからもたせた画像のポインタを破棄
			Loader.Reset();
			
			//テクスチャを読み込めていたら画像を表示
			if (MeshMonster.renderer.material.mainTexture != null)
			{
				MeshMonster.renderer.enabled = true;
				MeshShadow.renderer.enabled = true;
				// The quad is raised by half the texture height and scaled to its pixel size; a
				// 512-high texture gives y = 256 and scale (width, 512, 1).
				MeshMonster.transform.localPosition = new Vector3(0,MeshMonster.renderer.material.mainTexture.height*0.5f,0);
				MeshShadow.transform.localPosition = new Vector3(0,MeshMonster.renderer.material.mainTexture.height*0.5f,0);
				
				MeshMonster.transform.localScale = new Vector3(MeshMonster.renderer.material.mainTexture.width, MeshMonster.renderer.material.mainTexture.height, 1.0f);
				MeshShadow.transform.localScale = new Vector3(MeshMonster.renderer.material.mainTexture.width, MeshMonster.renderer.material.mainTexture.height, 1.0f);
				
				// The floor position and root scale are reset to their prefab values before each
				// layout.
				Floor.transform.localPosition = new Vector3(Floor.transform.localPosition.x, orgHight, Floor.transform.localPosition.z);
				DummyMonster.transform.localScale = orgScale;
				// The fallback heights start from the floor's world y and are used as local y when
				// the table has no entry. For a 512-high texture with the floor at world y 100,
				// height = -480 and the shadow goes to -430.
				float height = Floor.transform.position.y;
				float heightShd = height;
				
				// A 1024-high texture hides the shadow, lowers the floor by 200, scales the root
				// by 1.7 and moves the quad back to the origin.
				if(MeshMonster.renderer.material.mainTexture.height == 1024){	// 1024
					DummyShadow.SetActive(false);
					Floor.transform.position = new Vector3(Floor.transform.position.x, height-200, Floor.transform.position.z);
					DummyMonster.transform.localScale = new Vector3(1.7f, 1.7f, 1f);
					height = -510;
					heightShd = height + 90;
					MeshMonster.transform.localPosition = new Vector3(0,0,0);
				}else if(MeshMonster.renderer.material.mainTexture.height == 512){
					height -= 580;
					heightShd = height + 50;
				}else{
					height -= 540;
					heightShd = height + 20;
				}
				
				AS_CharPosDefine data;
				// A table entry for the ID overrides the computed positions and scale. Its floor
				// offset applies only when the table version is above 0 and the offset is
				// non-zero, and its shadow scale applies only when both x and y are non-zero.
				if(AS_CharacterFullPosTable.Instance.PosMTable.TryGetValue(ID, out data)){
					DummyMonster.transform.localPosition = new Vector3(data.Pos.x, data.Pos.y, DummyMonster.transform.localPosition.z);
					DummyShadow.transform.localPosition = new Vector3(data.PosShd.x, data.PosShd.y, DummyShadow.transform.localPosition.z);

					if( AS_CharacterFullPosTable.Instance.version > 0 ){
						if( data.PosBG.x != 0 || data.PosBG.y != 0 || data.PosBG.z != 0 ){
							Floor.transform.localPosition = new Vector3(data.PosBG.x, data.PosBG.y, Floor.transform.localPosition.z);
						}
					}

					DummyMonster.transform.localScale = data.Scale;
					if(data.ScaleShd.x != 0 && data.ScaleShd.y != 0){
						DummyShadow.transform.localScale = data.ScaleShd;
					}
				}else{
					DummyMonster.transform.localPosition = new Vector3(0, height, DummyMonster.transform.localPosition.z);
					DummyShadow.transform.localPosition = new Vector3(0, heightShd, DummyShadow.transform.localPosition.z);
				}
			
				//フェードイン処理
				UIEffectColor eff = MeshMonster.GetComponent<UIEffectColor>();
				eff.ColorStart.a = 0;
				eff.ColorEnd.a = 1;
				eff.LifeTime = 0.3f;
				eff.ReStart();
				
			} else {
				//キャラクター画像がなかったら非表示
				DummyMonster.SetActive(false);
				DummyShadow.SetActive(false);
			}
		}else{
			//キャラクター画像がなかったら非表示
			DummyMonster.SetActive(false);
			DummyShadow.SetActive(false);
		}
	}
	
	/// <summary>
	/// Picks the first purchase log with received == 0 and starts granting it; only one log is sent
	/// per call.
	/// </summary>
	public void CheckUnreceivedPurchase() {
    	for (int i = 0; i < AS_GlobalData.Instance.purchaseLogList.Count; i++) {
			if (AS_GlobalData.Instance.purchaseLogList[i].received == 0) {		// 0=not receive, 1=receive
				lastPurchaseLog = AS_GlobalData.Instance.purchaseLogList[i];
				ClientAMS();
				break;
			}
		}
	}
	
	public void ClientAMS() {
		AS_ConnectingMsgClass.Show();
		// A fresh send takes a new sequence number, while RedoClientAMS retries the same log
		// without one.
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientAddMagicStone(lastPurchaseLog));
	}
	
	public void RedoClientAMS() {
		StartCoroutine(SendClientAddMagicStone(lastPurchaseLog));
	}
	
	/// <summary>
	/// Sends the receipt and count, then polls each frame for the reply. On a timeout or a parse
	/// error it passes RedoClientAMS to AS_ConnectingMsgClass.ReConnecting and exits, leaving the
	/// log unreceived. A reply with result true grants the stones and marks the log received. Any
	/// other reply marks it both received and errored, so it is not sent again.
	/// </summary>
	private IEnumerator SendClientAddMagicStone(AS_PurchaseLog purchaseLog) {
		AS_ClientAddMagicStone command = new AS_ClientAddMagicStone();
        command.count = purchaseLog.count;
		command.receipt = purchaseLog.receipt;

		command.Execute();
		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(RedoClientAMS, null);
				yield break;
			}
		} while (!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientAMS, null);
			yield break;
		} else if (command.result == true) {
			//Add Magic Stone success
			AS_MessageDialogClass.Show(String.Format(ST.sys(609), command.count), null, null, true);
			AS_GlobalData.Instance.isDirty = true;
			purchaseLog.received = 1;
		} else {
			AS_Log.Error("AS_ClientAddMagicStone Fail");
			AS_MessageDialogClass.Show(ST.sys(6), null, null, true);
			purchaseLog.received = 1;
			purchaseLog.error = 1;
		}

		// After a reply, the next unreceived log, if there is one, is processed through the same
		// chain.
		if (AS_GlobalData.Instance.TotalUnreceivedPurchase() > 0) {
			CheckUnreceivedPurchase();
		}
	}
}
