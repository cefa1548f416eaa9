/*
 * Runs a screen that pairs a chosen character with a second "stuff" character and sends both to
 * the server to change the first one's terrain skill. Show opens the character list with
 * UIDSelectCallBack, which fills the info panels. SlotButtonClick reopens the list with
 * StuffUIDSelectCallBack to fill the stuff slot and cost. ExecuteTerrainSkill checks money and the
 * slot, then starts SendClientTerrainSkill. On success that hands off to an effect screen that
 * returns through EffectCallBack. The picks live in AS_GlobalData.Instance.CharUIDSelect and
 * CharUIDsSelect[0], where zero means nothing is picked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AS_CharTerrainSkillClass :MonoBehaviour {
	public GameObject CharTerrainSkillLayer;
	
	GameObject TitleLayer;
	
	UIFadeInOut InfoFade;
	UIFadeInOut InfoSkillFade;
	UIFadeInOut PayFade;
	UIFadeInOut StuffSlotFade;
	tk2dTextMesh TextMeshExpense;
	/// <summary>
	/// The cost last worked out by Stuff, which ExecuteTerrainSkill compares with the player's
	/// money; it is set back to 0 whenever the stuff slot is emptied.
	/// </summary>
	int TotalExpense = 0;
	/// <summary>
	/// True while HideEffect runs, so a second Hide call during the slide-out is ignored.
	/// </summary>
	bool WaitFade = false;
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy and DestroyUI; the static CreateUI and DestroyUI use
	/// it to tell whether the layer already exists.
	/// </summary>
	public static AS_CharTerrainSkillClass instance;
	
	void Awake() {
		instance = this;
		// All panels are looked up by child name under CharTerrainSkillLayer, so renaming a child
		// in the prefab breaks these lookups.
		TitleLayer = CharTerrainSkillLayer.transform.Find("Title").gameObject;

		Transform t = CharTerrainSkillLayer.transform.Find("Info");
		InfoFade = t.GetComponent<UIFadeInOut>();

		t = CharTerrainSkillLayer.transform.Find("InfoSkill");
		InfoSkillFade = t.GetComponent<UIFadeInOut>();
		
		t = CharTerrainSkillLayer.transform.Find("Pay");
		PayFade = t.GetComponent<UIFadeInOut>();
		TextMeshExpense = t.Find("Expense").GetComponent<tk2dTextMesh>();
		
		t = CharTerrainSkillLayer.transform.Find("StuffSlot");
		StuffSlotFade = t.GetComponent<UIFadeInOut>();
	}
	
	void Start () {
		CharTerrainSkillLayer.transform.Find("StuffSlot/DesDefault").GetComponent<TextMesh>().text = ST.sys(411);
		AS_AssetsBundleLoaderClass.Count = 0;
	}
	
	void OnDestroy() {
		instance = null;
	}
	
	public static void CreateUI() {
		if (instance == null)
		{
			GameObject resObj = Resources.Load("UIPrefabs/CharTerrainSkillLayer", typeof(GameObject)) as GameObject;
			GameObject UI = Instantiate(resObj) as GameObject;
			// Setting parent keeps the world position, so the prefab's local position is assigned
			// again to place the layer under the anchor.
			UI.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			UI.transform.localPosition = resObj.transform.localPosition;
			UI.SetActive(false);
		}
		// The character list UI is created on every call, whether or not this layer already
		// existed.
		AS_CharacterListTnSkillClass.CreateUI();
	}
	
	public static void DestroyUI() {
		if(instance != null) {
			Destroy(instance.CharTerrainSkillLayer);
			instance = null;
		}
		AS_CharacterListTnSkillClass.DestroyUI();
	}
	
	public void Show() {
		// Clears the cost and both picks before opening the list; this layer stays hidden until
		// the list reports back through UIDSelectCallBack.
		TotalExpense = 0;
		TextMeshExpense.text = "0";
		AS_GlobalData.Instance.CharUIDSelect = 0;
		for(int count = 0; count < AS_Define.MAX_SELECT; ++count) {
			AS_GlobalData.Instance.CharUIDsSelect[count] = 0;
		}
		AS_CharacterListTnSkillClass.instance.PopUp(UIDSelectCallBack);
		AS_CharacterListTnSkillClass.instance.Mode(false);
		AS_BackBarClass.Show(TitleLayer);
		
		CharTerrainSkillLayer.SetActive(false);
	}
	
	void ShowEffect() {
		// Slides the three panels in from off-screen; the Pay panel is pinned at y = -1000 first,
		// and coShowEffect starts its slide 0.2 s later so it arrives after the others.
		InfoFade.MoveEffect(-1100,0,UIFadeInOut.DefSpeed,true);
		InfoSkillFade.MoveEffect(1000,0,UIFadeInOut.DefSpeed,true);
		StuffSlotFade.MoveEffectV(-1000,0,UIFadeInOut.DefSpeed,true);
		
		var pos = PayFade.transform.localPosition;
		pos.y = -1000;
		PayFade.transform.localPosition = pos;
		
		StartCoroutine(coShowEffect());
	}
	
	IEnumerator coShowEffect() {
		
		yield return new WaitForSeconds(0.2f);
		
		PayFade.MoveEffectV(-1000,0,UIFadeInOut.DefSpeed,true);
	}
	
	public void Hide() {
		// Returns the title to this layer before hiding it, whichever branch follows.
		TitleLayer.transform.parent = CharTerrainSkillLayer.transform;
		TitleLayer.gameObject.SetActive(false);
		
		// If this layer is visible it is animated out; otherwise the character list is what is
		// showing, so the list is closed instead.
		if(CharTerrainSkillLayer.activeSelf) {
			if(WaitFade) return;
			WaitFade = true;
			StartCoroutine(HideEffect());
		} else {
			AS_CharacterListTnSkillClass.instance.Hide();
		}
	}
	
	IEnumerator HideEffect() {
		InfoFade.MoveEffect( 0, -1100, UIFadeInOut.DefSpeed, true);
		InfoSkillFade.MoveEffect( 0, 1000, UIFadeInOut.DefSpeed, true);
		StuffSlotFade.MoveEffectV( 0, -1000,UIFadeInOut.DefSpeed, true);
		PayFade.MoveEffectV( 0, -1000,UIFadeInOut.DefSpeed, true);
		
		AS_BackBarClass.Hide();
		
		while(!InfoFade.IsMoveEnd()) yield return null;
		
		CharTerrainSkillLayer.SetActive(false);
		
		WaitFade = false;
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	//Callback
	public void UIDSelectCallBack() {
		
		CharTerrainSkillLayer.SetActive(true);
		
		// Panels are filled only for a positive UID; otherwise the layer reappears with its
		// earlier contents. Stuff(0) then empties the stuff slot and sets the cost to 0.
		if(AS_CharacterListTnSkillClass.instance.charUIDSelected > 0) {
			AS_GlobalData.Instance.CharUIDSelect = AS_CharacterListTnSkillClass.instance.charUIDSelected;
			Info(AS_GlobalData.Instance.CharUIDSelect);
			
			Stuff(0);
		}
		
		ShowEffect();
		
		AS_BackBarClass.Show(BackButtonClick,TitleLayer);
	}
	public void StuffUIDSelectCallBack() {
		
		CharTerrainSkillLayer.SetActive(true);
		// On cancel the earlier stuff pick and cost are kept; only slot 0 of CharUIDsSelect is
		// used by this screen.
		if(!AS_CharacterListTnSkillClass.instance.CancelSelect) {
			AS_GlobalData.Instance.CharUIDsSelect[0]= AS_CharacterListTnSkillClass.instance.charUIDSelected;
			Stuff(AS_GlobalData.Instance.CharUIDsSelect[0]);
		}
		
		ShowEffect();
		
		AS_BackBarClass.Show(BackButtonClick,TitleLayer);
	}
	
	/// <summary>
	/// Reopens the list in stuff mode; the back bar's back button is routed to the list's own
	/// ButtonBack while it is open.
	/// </summary>
	public void SlotButtonClick() {
		AS_CharacterListTnSkillClass.instance.PopUp(StuffUIDSelectCallBack);
		
		AS_CharacterListTnSkillClass.instance.Mode(true);
		AS_BackBarClass.Show(AS_CharacterListTnSkillClass.instance.ButtonBack,TitleLayer);
		CharTerrainSkillLayer.SetActive(false);
	}
	
	/// <summary>
	/// Drops both picks, then slides the panels out and returns to the main character list, as Show
	/// does.
	/// </summary>
	public void BackButtonClick() {
		AS_GlobalData.Instance.CharUIDSelect = 0;
		for(int count = 0; count < AS_Define.MAX_SELECT; ++count) {
			AS_GlobalData.Instance.CharUIDsSelect[count] = 0;
		}
		
		StartCoroutine(BackButtonEffect());
	}
	
	IEnumerator BackButtonEffect() {
		InfoFade.MoveEffect( 0, -1100, UIFadeInOut.DefSpeed, true);
		InfoSkillFade.MoveEffect( 0, 1000, UIFadeInOut.DefSpeed, true);
		StuffSlotFade.MoveEffectV( 0, -1000,UIFadeInOut.DefSpeed, true);
		PayFade.MoveEffectV( 0, -1000,UIFadeInOut.DefSpeed, true);
		
		AS_BackBarClass.Hide();
		
		while(!InfoFade.IsMoveEnd()) yield return null;
		
		AS_CharacterListTnSkillClass.instance.PopUp(UIDSelectCallBack);
		AS_CharacterListTnSkillClass.instance.Mode(false);
		AS_BackBarClass.Show(TitleLayer);
		
		CharTerrainSkillLayer.SetActive(false);
	}
	
	/// <summary>
	/// Fills the Info and InfoSkill panels; if the character or its definition is not found, it
	/// logs and returns, and the previous contents stay.
	/// </summary>
	void Info(int UID) {
		
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(UID);
		if(CharData == null) { AS_Log.Log("no find Char UID"+UID); return; }

		AS_CharacterDefine tData = AS_CharacterTable.Instance.characterTable[CharData.ID];
		if(tData == null) { AS_Log.Log("no find Char Define "+CharData.ID); return; }
		
		CharTerrainSkillLayer.transform.Find("StuffSlot/Des").GetComponent<TextMesh>().text = string.Empty;
		CharTerrainSkillLayer.transform.Find("StuffSlot/DesDefault").gameObject.SetActive(true);

		Transform t = CharTerrainSkillLayer.transform.Find("Info");
		// Text IDs are offsets from a base: name 600000 + ID, skill name 800000 + skill ID, skill
		// text 900000 + skill ID, stuff text 1600000 + ID. For example, character ID 12 reads
		// ST.s(600012).
		t.Find("Name").GetComponent<TextMesh>().text = ST.s(600000 + CharData.ID);
		t.Find("NameShd").GetComponent<TextMesh>().text = ST.s(600000 + CharData.ID);
		string[] ElementSymbol = {"ele_light","ele_fire","ele_water","ele_wind","ele_light","ele_dark"};
		// element1 is used as an index, so its integer value must be 0 to 5.
		t.Find("Element").GetComponent<tk2dSprite>().SetSprite(ElementSymbol[(int)tData.element1]);
		t.Find("Cost").GetComponent<tk2dTextMesh>().text = tData.cost.ToString();

		// The character's level is used directly as the index into the stat array.
		AS_LevelStat Stat = AS_LevelTable.Instance.levelTable[CharData.ID].stat[CharData.level];
		t.Find("Hp").GetComponent<tk2dTextMesh>().text = Stat.HP.ToString();
		t.Find("Atk").GetComponent<tk2dTextMesh>().text = Stat.ATK.ToString();
		t.Find("Def").GetComponent<tk2dTextMesh>().text = Stat.DEF.ToString();
		t.Find("Rej").GetComponent<tk2dTextMesh>().text = Stat.HEL.ToString();
		t.Find("Level").GetComponent<tk2dTextMesh>().text = CharData.level+"/"+tData.maxLevel;

		t = t.Find("Star");
		// There are eight star objects; a rare value of 3 shows Star_0 to Star_2 and hides the
		// rest.
		for (int count = 0; count < 8; count++) {
			t.transform.Find("Star_" + count).gameObject.SetActive(count < tData.rare);
		}
		StartCoroutine(LoadCutIn(CharData.ID));

		//Terrain Skill
		t = CharTerrainSkillLayer.transform.Find("InfoSkill");
		string lv = string.Empty;
		// Level 5 shows " Lv.Max", level 3 shows " Lv.3", and level 0 adds no suffix.
		if(CharData.terrainSkillLevel == 5) lv = " Lv.Max";
		else if(CharData.terrainSkillLevel > 0) lv = " Lv." + CharData.terrainSkillLevel;
		
		t.Find("AreaName").GetComponent<TextMesh>().text = ST.s(CharData.terrainSkillID + 800000) + lv;
		
		string desc = string.Empty;
		if(CharData.terrainSkillID != 0) {
			// The shown number is displayValue plus the skill level: displayValue 10 at level 2
			// gives "12". It is coloured green when the level is above 0, then placed into the
			// format string.
			float value = ((AS_SupportDefine)AS_SkillTable.Instance.GetSkillDefine(CharData.terrainSkillID)).displayValue + CharData.terrainSkillLevel;
			desc = value.ToString();
			if(CharData.terrainSkillLevel > 0) desc = "<color=#00F000FF>"+desc+"</color>";
			desc = string.Format( ST.s( CharData.terrainSkillID + 900000), desc);
		}
		t.Find("AreaDes").GetComponent<TextMesh>().text = CharData.terrainSkillID != 0 ? StringCommand.LimitMultiLine(desc,8) : string.Empty;
		
		int pos;
		if(CharData.terrainSkillID != 0) {
			t = t.Find("Slot3x3");
			//Source
			bool[] Source = new bool[9];
			bool[] Target = new bool[9];
			
			var sk = AS_SkillTable.Instance.GetSkillDefine(CharData.terrainSkillID);
			foreach (var CE in sk.sourceCondition) {
				if(CE.GetType() == typeof(AS_RowCondition)) {
					pos = ((AS_RowCondition)CE).row-1;
					Source[pos] = Source[pos+3] = Source[pos+6] = true;
				} else if(CE.GetType() == typeof(AS_ColCondition)) {
					pos = (((AS_ColCondition)CE).col-1)*3;
					Source[pos] = Source[pos+1] = Source[pos+2] = true;
				} else if(CE.GetType() == typeof(AS_PosCondition)) {
					Source[((AS_PosCondition)CE).pos-1] = true;
				}
			}
			
			//Target
			Target = new bool[9];
			foreach (var CE in sk.targetCondition) {
				if(CE.GetType() == typeof(AS_RowCondition)) {
					pos = ((AS_RowCondition)CE).row-1;
					Target[pos] = Target[pos+3] = Target[pos+6] = true;
				} else if(CE.GetType() == typeof(AS_ColCondition)) {
					pos = (((AS_ColCondition)CE).col-1)*3;
					Target[pos] = Target[pos+1] = Target[pos+2] = true;
				} else if(CE.GetType() == typeof(AS_PosCondition)) {
					Target[((AS_PosCondition)CE).pos-1] = true;
				} else if (CE.GetType() == typeof(AS_HPUnderCondition) ||
				           CE.GetType() == typeof(AS_HPOverCondition) ||
				           CE.GetType() == typeof(AS_UnitTypeCondition))
				{
					for (int count=0; count < Target.Length; count++)
					{
						Target[count] = true;
					}
				}
			}
			
			for(int count = 0; count < Target.Length; ++count) {
				tk2dSprite tk2dSlot = t.Find("Slot" + count).GetComponent<tk2dSprite>();
				tk2dSlot.gameObject.SetActive(Target[count]);
				tk2dSlot.SetSprite("SkillGrid_Blue");
				
				// Slots mark target cells. Jewels mark source cells, or the target cells when the
				// skill has no source conditions.
				t.Find("jewel"+count).gameObject.SetActive(sk.sourceCondition.Count == 0 ? Target[count] : Source[count]);
			}
		} else {
			// With no terrain skill, every slot and jewel is hidden.
			t = t.Find("Slot3x3");
			for(int count = 0; count < 9; ++count) {
				t.Find("Slot" + count).gameObject.SetActive(false);
				t.Find("jewel" + count).gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// A non-zero UID fills the description, element cover, cost and icon; 0 empties the slot. A
	/// failed lookup returns early and leaves the slot partly updated.
	/// </summary>
	void Stuff(int UID) {
		Transform t = CharTerrainSkillLayer.transform.Find("StuffSlot");
		TextMesh des = t.Find("Des").GetComponent<TextMesh>();
		tk2dSprite ele = t.Find("Cover").GetComponent<tk2dSprite>();
		GameObject MeshIcon = t.Find("Icon").gameObject;
		
		if(UID != 0) {
			AS_CharData StuffManData = AS_GlobalData.Instance.FindCharByUID(UID);
			if(StuffManData == null) { AS_Log.Log("no find Char UID"+UID); return; }
			AS_CharacterDefine StuffManDef = AS_CharacterTable.Instance.characterTable[StuffManData.ID];
			if(StuffManDef == null) { AS_Log.Log("no find Char Define "+StuffManData.ID); return; }
			
			des.text = StringCommand.LimitMultiLine(ST.s(1600000+StuffManData.ID),15);
			CharTerrainSkillLayer.transform.Find("StuffSlot/DesDefault").gameObject.SetActive(false);
			
			ele.SetSprite(AS_Define.ParseElement(StuffManDef.element1));
			ele.gameObject.SetActive(true);
			
			// The cost is worked out from the main pick together with the whole stuff array.
			TotalExpense = AS_CharacterUpgrade.Expense(AS_GlobalData.Instance.CharUIDSelect, AS_GlobalData.Instance.CharUIDsSelect);
			TextMeshExpense.text = TotalExpense.ToString();
			
			StartCoroutine(LoadCharIcon(StuffManData.ID));
		} else {
			TotalExpense = 0;
			TextMeshExpense.text = "0";
			
			des.text = string.Empty;
			
			ele.gameObject.SetActive(false);
			MeshIcon.SetActive(false);
		}
	}
	
	IEnumerator LoadCharIcon(int ID) {
		Transform t = CharTerrainSkillLayer.transform.Find("StuffSlot");

		MeshRenderer MeshIcon = t.Find("Icon").GetComponent<MeshRenderer>();

		// The icon stays hidden until the bundle reports Loaded. The loop has no time limit, and
		// the renderer is enabled only if a texture actually arrived.
		MeshIcon.renderer.enabled = false;
		MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");
		MeshIcon.gameObject.SetActive(false);
		
		AssetsBundleObj obj = null;
		obj = AS_AssetsBundleManageClass.instance.LoadIcon(ID,false);
		
		while(!obj.Loaded) {
			yield return null;
		}
		
		MeshIcon.gameObject.SetActive(true);
		MeshIcon.renderer.material.mainTexture = obj.texture;
		MeshIcon.renderer.enabled = MeshIcon.renderer.material.mainTexture != null;
	}

	IEnumerator LoadCutIn(int ID) {
		Transform t = CharTerrainSkillLayer.transform.Find("Info");
		t = t.Find("CutIn");

		tk2dClippedSprite CutIn = t.GetComponent<tk2dClippedSprite>();
		
		CutIn.renderer.enabled = false;
		
		AS_AssetsBundleLoaderClass Loader = t.GetComponent<AS_AssetsBundleLoaderClass>();
		Loader.Reset();
		Loader.CharCutin(ID);

		// The do-while always yields at least one frame before checking Loaded.
		do {
			yield return null;			
		} while(!Loader.Loaded);

		if(Loader.Collection != null) {
			CutIn.renderer.enabled = true;
			// The sprite name pads the ID to four digits, so ID 12 gives "Cut-in_Monster0012"; the
			// clip rect starts at 0.13 and spans 0.87, cutting a 13% band off one edge.
			CutIn.SetSprite(Loader.Collection, "Cut-in_Monster" + string.Format("{0:D4}", ID) );

			CutIn.ClipRect = new Rect(0.0f, 0.13f, 1.0f, 0.87f);
		}
		
		// The loader is reset whether or not a collection came back.
		Loader.Reset();
	}

	
	//Callback
	public void EffectCallBack() {
		// Used after the effect screen returns. It redraws Info for the same main character, and
		// the assignment both clears CharUIDsSelect[0] and passes 0 to Stuff.
		AS_AssetsBundleLoaderClass.Count = 0;
		CharTerrainSkillLayer.SetActive(true);
		Info(AS_GlobalData.Instance.CharUIDSelect);
		
		Stuff(AS_GlobalData.Instance.CharUIDsSelect[0]=0);
		
		ShowEffect();
		
		AS_BackBarClass.Show(BackButtonClick,TitleLayer);
	}
	
	//Button Call
	public void ExecuteTerrainSkill() {
		// Money is checked before the stuff slot; an empty slot leaves TotalExpense at 0, so it
		// normally reaches the 401 message.
		if(TotalExpense > AS_GlobalData.Instance.playerData.playerMoney){
			AS_MessageClass.ShowSys(301);
			return;
		}
		
		if(AS_GlobalData.Instance.CharUIDsSelect[0] == 0) {
			AS_MessageClass.ShowSys(401);
			return;
		}
		
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		// Retries after a timeout or parse error call ClientTerrainSkill directly, so they skip
		// the checks above and the NewSeqNo call.
		ClientTerrainSkill();
	}
	
	// Server Call
	public void ClientTerrainSkill() {
		
		StartCoroutine(SendClientTerrainSkill());
	}
	
	IEnumerator SendClientTerrainSkill() {
		
		AS_ClientCharExchangeTerrain command = new AS_ClientCharExchangeTerrain();
		// The stuff character's ID is read before sending, because the effect screen needs it
		// after the reply.
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDsSelect[0]);
		int stuffID = CharData.ID;
		command.Execute(AS_GlobalData.Instance.CharUIDSelect, AS_GlobalData.Instance.CharUIDsSelect[0]);
		AS_Log.Log("SendClientTerrainSkill : "+ AS_GlobalData.Instance.CharUIDSelect+" "+AS_GlobalData.Instance.CharUIDsSelect[0]);
		// Polls once per frame; on timeout it hands ClientTerrainSkill to ReConnecting as the
		// retry and ends this coroutine.
		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting( ClientTerrainSkill, null );
				yield break;
			}
		} while (!command.CheckReply());		
		
		AS_ConnectingMsgClass.hide();
		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			// The connecting message is shown again so the retry runs with it visible, just as the
			// first attempt did.
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting( ClientTerrainSkill, null );
			yield break;
		}
		
		// On success the back bar is hidden at once, and the effect screen gets the new skill ID
		// and timestamp. On failure the server's prompt text is shown and this layer stays open.
		if (command.result) {
			AS_BackBarClass.HideImmid();
			CharTerrainSkillLayer.SetActive(false);
			AS_CharEffectTnSkillClass.ShowTerrainSkill(AS_GlobalData.Instance.CharUIDSelect,stuffID,command.newTerrainSkillID,command.timestamp,EffectCallBack);
		} else {
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
			AS_Log.Error("Fail");
		}
	}
}
