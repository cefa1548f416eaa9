/*
 * Runs the character upgrade screen: the player picks a base character from a shared list, fills
 * material slots, previews the cost and experience gained, and sends the upgrade to the server.
 * Show opens the list in single-select mode with UIDSelectCallBack, which fills the info panel
 * through LoadInfo and slides the panels in. SlotButton reopens the list in multi-select mode with
 * UIDMultiSelectCallBack, which packs the chosen UIDs and computes the preview. The picks live in
 * AS_GlobalData.CharUIDSelect and CharUIDsSelect, shared with the list and AS_CharacterUpgrade,
 * with 0 meaning empty. ExecuteCharUpgrade checks the selection before SendClientCharUpgrade waits
 * for the reply and hands off to the effect screen, which returns through EffectCallBack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.dB.Maltese;
using UnityEngine;

/// <summary>
/// Child references are found by name under CharUpgradeLayer in Awake, so renaming a child in the
/// prefab makes that lookup fail there.
/// </summary>
public class AS_CharUpgradeMainClass : MonoBehaviour
{
	/// <summary>
	/// Root of the panel; every Find in Awake and LoadInfo is relative to it, and DestroyUI
	/// destroys it.
	/// </summary>
	public GameObject CharUpgradeLayer;
	
	/// <summary>
	/// Passed to AS_BackBarClass.Show; Hide and HideEffect put it back under CharUpgradeLayer
	/// before the layer is hidden.
	/// </summary>
	private GameObject TitleLayer;
	
	private AS_CharacterListUpgradeClass CharListMain;
	private tk2dSprite SpriteElement;
	private TextMesh TextMeshName;
	private TextMesh TextMeshNameShd;
	private tk2dSprite SpriteType;
	private UIFadeInOut InfoFadeInOut;
	
	/// <summary>
	/// LoadInfo activates the first rare entries, e.g. rare 3 shows Star_0 to Star_2.
	/// </summary>
	private GameObject[] Star = new GameObject[8];
	private TextMesh TextMeshSkName;
	private tk2dTextMesh TextMeshSkLevel;
	private tk2dTextMesh TextMeshSkPoint;
	
	/// <summary>
	/// Index order is HP, ATK, DEF, HEL (the Rej child); TextMeshSync and TextMeshBreak use the
	/// same order, so SyncRateEffect can swap whole rows in the same spots.
	/// </summary>
	private tk2dTextMesh[] TextMeshValue = new tk2dTextMesh[4];
	
	private tk2dTextMesh[] TextMeshSync = new tk2dTextMesh[4];
	private tk2dTextMesh[] TextMeshBreak = new tk2dTextMesh[4];
	
	private tk2dSprite SpriteChar;
	/// <summary>
	/// Cut-in texture loader for SpriteChar, reset before and after each load and in OnDestroy.
	/// </summary>
	private TextureLoaderClass Loader;
	
	private tk2dTextMesh TextMeshLevel;
	private tk2dTextMesh TextMeshLevelNext;
	private tk2dTextMesh TextMeshExp;
	private GameObject ExpBarCover;
	
	private UIFadeInOut StuffFadeInOut;
	/// <summary>
	/// One entry per material slot, indexed like CharUIDsSelect.
	/// </summary>
	private tk2dSprite[] SpriteStuffElement = new tk2dSprite[AS_Define.MAX_SELECT];
	private MeshRenderer[] MeshIcon = new MeshRenderer[AS_Define.MAX_SELECT];
	private tk2dTextMesh[] TextMeshStuffLevel = new tk2dTextMesh[AS_Define.MAX_SELECT];
	
	private UIFadeInOut PayFadeInOut;
	private tk2dTextMesh TextMeshExpense;
	private tk2dTextMesh TextMeshGetExp;
	/// <summary>
	/// Set by UIDMultiSelectCallBack and checked again against the player's money in
	/// ExecuteCharUpgrade, so it holds the last preview.
	/// </summary>
	private int TotalExpense;
	
	/// <summary>
	/// Keeps Hide from starting a second HideEffect while the slide-out runs; HideEffect and Show
	/// clear it.
	/// </summary>
	private bool WaitFadeOut;
	
	/// <summary>
	/// Indexed by (int)CharDef.element1 in LoadInfo; a value outside 0 to 5 throws.
	/// </summary>
	private string[] iconElement = new string[] { "ele_light", "ele_fire", "ele_water", "ele_wind", "ele_light", "ele_dark" };
	
	void Awake()
	{	
		// Instance is set as soon as the prefab is instantiated and cleared in OnDestroy or
		// DestroyUI.
		Instance = this;
		
		// CreateUI calls AS_CharacterListUpgradeClass.CreateUI before instantiating this prefab,
		// which is the order this lookup depends on.
		CharListMain = AS_CharacterListUpgradeClass.instance;
		TitleLayer = CharUpgradeLayer.transform.Find("Title").gameObject;
		
		Transform TempTrans;
		
		TempTrans = CharUpgradeLayer.transform.Find("Info");
		InfoFadeInOut = TempTrans.GetComponent<UIFadeInOut>();
		SpriteElement = TempTrans.Find("Element").GetComponent<tk2dSprite>();
		TextMeshName = TempTrans.Find("Name").GetComponent<TextMesh>();
		TextMeshNameShd = TempTrans.Find("NameShd").GetComponent<TextMesh>();
		// The Star child must hold children named Star_0 to Star_7.
		for(int i=0; i<8; i++)
			Star[i] = TempTrans.Find("Star").Find("Star_" + i).gameObject;
		SpriteType = TempTrans.Find("Type").GetComponent<tk2dSprite>();
		TextMeshSkName = TempTrans.Find("SkillName").GetComponent<TextMesh>();
		TextMeshSkLevel = TempTrans.Find("SkillLevel").GetComponent<tk2dTextMesh>();
		TextMeshSkPoint = TempTrans.Find("SkillPoint").GetComponent<tk2dTextMesh>();
		SpriteChar = TempTrans.Find("CutIn").GetComponent<tk2dSprite>();
		Loader = SpriteChar.gameObject.GetComponent<TextureLoaderClass>();
		
		TextMeshValue[0] = TempTrans.Find("Hp").GetComponent<tk2dTextMesh>();
		TextMeshValue[1] = TempTrans.Find("Atk").GetComponent<tk2dTextMesh>();
		TextMeshValue[2] = TempTrans.Find("Def").GetComponent<tk2dTextMesh>();
		TextMeshValue[3] = TempTrans.Find("Rej").GetComponent<tk2dTextMesh>();
		
		TextMeshSync[0] = TempTrans.Find("SyncRateHp").GetComponent<tk2dTextMesh>();
		TextMeshSync[1] = TempTrans.Find("SyncRateAtk").GetComponent<tk2dTextMesh>();
		TextMeshSync[2] = TempTrans.Find("SyncRateDef").GetComponent<tk2dTextMesh>();
		TextMeshSync[3] = TempTrans.Find("SyncRateRej").GetComponent<tk2dTextMesh>();
		
		TextMeshBreak[0] = TempTrans.Find("BreakHp").GetComponent<tk2dTextMesh>();
		TextMeshBreak[1] = TempTrans.Find("BreakAtk").GetComponent<tk2dTextMesh>();
		TextMeshBreak[2] = TempTrans.Find("BreakDef").GetComponent<tk2dTextMesh>();
		TextMeshBreak[3] = TempTrans.Find("BreakRej").GetComponent<tk2dTextMesh>();
		
		TextMeshLevel = TempTrans.Find("Level").GetComponent<tk2dTextMesh>();
		TextMeshLevelNext = TempTrans.Find("LevelNext").GetComponent<tk2dTextMesh>();
		TextMeshExp = TempTrans.Find("Exp").GetComponent<tk2dTextMesh>();
		ExpBarCover = TempTrans.Find("ExpBarCover").gameObject;
		
		// The sync-rate background is shown or hidden once here; LoadInfo reads the same flag to
		// decide whether to fill the sync and break texts.
		TempTrans.Find("SyncRateBG").gameObject.SetActive(AS_GlobalData.Instance.syncRateUIEnabled);
		
		TempTrans = CharUpgradeLayer.transform.Find("Slot");
		StuffFadeInOut = TempTrans.GetComponent<UIFadeInOut>();
		// Slot children are named Cover, Icon and Level with suffixes 0 to MAX_SELECT-1.
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
		{
			SpriteStuffElement[i] = TempTrans.Find("Cover" + i).GetComponent<tk2dSprite>();
			MeshIcon[i] = TempTrans.Find("Icon" + i).GetComponent<MeshRenderer>();
			// LoadStuffIcon switches this shader to Unlit/Transparent each time a slot is filled.
			MeshIcon[i].renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
			TextMeshStuffLevel[i] = TempTrans.Find("Level" + i).GetComponent<tk2dTextMesh>();
		}
		
		TempTrans = CharUpgradeLayer.transform.Find("Pay");
		PayFadeInOut = TempTrans.GetComponent<UIFadeInOut>();
		TextMeshExpense = TempTrans.Find("Expense").GetComponent<tk2dTextMesh>();
		TextMeshGetExp = TempTrans.Find("GetExp").GetComponent<tk2dTextMesh>();
	}
	
	void OnDestroy()
	{
		Loader.Reset();
		
		Instance = null;
	}

	public static AS_CharUpgradeMainClass Instance;
	
	/// <summary>
	/// Builds the list UI first, then instantiates the prefab only when no instance exists. Local
	/// position is copied from the prefab because assigning transform.parent keeps world position;
	/// the layer starts inactive.
	/// </summary>
	public static void CreateUI()
	{
		AS_CharacterListUpgradeClass.CreateUI();
		
		if(Instance == null)
		{
			GameObject AS_Panel = Resources.Load("UIPrefabs/CharUpgradeLayer", typeof(GameObject)) as GameObject;
			GameObject PanelLayer = (GameObject)UnityEngine.Object.Instantiate(AS_Panel);
			PanelLayer.transform.parent = GameObject.Find ("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			PanelLayer.transform.localPosition = AS_Panel.transform.localPosition;
			PanelLayer.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(Instance != null)
		{
			// Instance is cleared right away rather than waiting for OnDestroy, because Destroy
			// takes effect at the end of the frame and a CreateUI call in between must see null to
			// build a fresh layer.
			UnityEngine.Object.Destroy(Instance.CharUpgradeLayer);
			Instance = null;
		}
		
		AS_CharacterListUpgradeClass.DestroyUI();
	}
	
	/// <summary>
	/// Clears the base and all material UIDs to 0 and zeroes the pay texts. It then opens the list
	/// in single-select mode with UIDSelectCallBack and keeps this layer hidden until a base is
	/// chosen. BackButton repeats this sequence.
	/// </summary>
	public void Show()
	{
		WaitFadeOut = false;
		
		AS_GlobalData.Instance.CharUIDSelect = 0;
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
			AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
		
		TextMeshExpense.text = "0";
		TextMeshGetExp.text = "0";
		
		CharListMain.PopUp(UIDSelectCallBack);
		
		// Back Button
		AS_BackBarClass.Show(TitleLayer);
		CharListMain.Mode(false);
		CharUpgradeLayer.SetActive(false);
		
		AS_TutorialClass.Upgrade(0);
	}
	
	/// <summary>
	/// With the panel visible it slides out first; otherwise only the list is up, so the title is
	/// reattached and the list hidden directly.
	/// </summary>
	public void Hide()
	{	
		if(CharUpgradeLayer.activeSelf)
		{
			if(WaitFadeOut)
				return;
			
			WaitFadeOut = true;
			StartCoroutine(HideEffect());
		}
		else
		{
			TitleLayer.transform.parent = CharUpgradeLayer.transform;
			CharListMain.Hide();
		}
	}
	
	/// <summary>
	/// All three panels move 1100 units at DefSpeed, so only the info panel is waited on.
	/// HideComplete runs last, after the layer is inactive and WaitFadeOut is cleared.
	/// </summary>
	private IEnumerator HideEffect()
	{
		AS_BackBarClass.Hide();
		
		InfoFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed);
		PayFadeInOut.MoveEffect(0, 1100, UIFadeInOut.DefSpeed);
		StuffFadeInOut.MoveEffect(0, 1100, UIFadeInOut.DefSpeed);
		
		while(!InfoFadeInOut.IsMoveEnd())
			yield return null;
		
		TitleLayer.transform.parent = CharUpgradeLayer.transform;
		CharUpgradeLayer.SetActive(false);
		
		WaitFadeOut = false;
		
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	/// <summary>
	/// Fills the info panel for one character. If the character or its define is missing it logs
	/// and returns, leaving the previous contents on screen.
	/// </summary>
	private void LoadInfo(int UID)
	{
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(UID);
		if(CharData == null)
		{
			AS_Log.Log("no find Char UID" + UID.ToString());
			return;
		}
		
		AS_CharacterDefine CharDef = AS_CharacterTable.Instance.characterTable[CharData.ID];
		if(CharDef == null)
		{
			AS_Log.Log("no find Char Define " + CharData.ID.ToString ());
			return;
		}
		
		// Name string id is 600000 plus the character ID, e.g. ID 12 gives 600012; the shadow text
		// gets the same string.
		TextMeshNameShd.text = TextMeshName.text = ST.s(600000+CharData.ID);
		
		string Name;
		SpriteElement.SetSprite(iconElement[(int)CharDef.element1]);
		for(int i=0; i<8; i++)
		{	
			Star[i].SetActive((i<CharDef.rare));
		}
		{AS_StringTable.Instance.stringMap.TryGetValue(CharDef.skill+1000000, out Name);}
		TextMeshSkName.text = Name;
		// Shows "MAX" once skillLevel reaches maxSkillLevel, otherwise "current/max", e.g. "2/5".
		TextMeshSkLevel.text = CharData.skillLevel >= CharDef.maxSkillLevel ? "MAX" : CharData.skillLevel.ToString ()+"/"+CharDef.maxSkillLevel.ToString();
		TextMeshSkLevel.gameObject.SetActive(CharDef.SP > 0);
		// Points shown are SP minus (skillLevel - 1), e.g. SP 5 at skill level 2 gives 4; both
		// texts are hidden when SP is 0 or below.
		TextMeshSkPoint.text = (CharDef.SP-(CharData.skillLevel-1)).ToString();
		TextMeshSkPoint.gameObject.SetActive(CharDef.SP > 0);
		
		SpriteChar.gameObject.SetActive(true);
		// The renderer stays off until LoadCuteIn finishes, so the previous character's cut-in is
		// not shown meanwhile.
		SpriteChar.renderer.enabled = false;
		StartCoroutine(LoadCuteIn(CharData.ID));
		
		SpriteType.SetSprite("Icon_Type" + (int)CharDef.type1);
		
		TextMeshLevelNext.gameObject.SetActive(false);
		
		if(CharData.level < CharDef.maxLevel)
		{
			TextMeshLevel.text = CharData.level + "/" + CharDef.maxLevel;
		}
		else
		{
			TextMeshLevel.text =  "MAX";
		}
		
		// ExpBarCover covers the unfilled part of the bar: x scale 1 means an empty bar and 0 a
		// full one.
		Vector3 ExpBarScale = new Vector3(1, 1, 1);
		
		int ExpValue = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, CharData.level);
		int ExpNext = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, CharData.level+1);
		// Example: ExpValue 100, ExpNext 300, exp 150 shows 150 remaining and a scale of 1 -
		// 50/200 = 0.75, clamped to 0 to 1. At max level, or with no next entry, the text is 0 and
		// the scale is 0.
		if(ExpNext > 0 && CharData.level < CharDef.maxLevel)
		{
			if(ExpNext - CharData.exp > 0)
				TextMeshExp.text = (ExpNext - CharData.exp).ToString();
			else
				TextMeshExp.text = "0";
			
			ExpBarScale.x = 1.0f - (float)(CharData.exp - ExpValue)/(float)(ExpNext - ExpValue);
			if(ExpBarScale.x < 0) ExpBarScale.x = 0;
			if(ExpBarScale.x > 1) ExpBarScale.x = 1;
		}
		else
		{
			TextMeshExp.text = "0";
			ExpBarScale.x = 0;
		}
		
		ExpBarCover.transform.localScale = ExpBarScale;
		
		// The stat array is indexed by the current level, so it must have an entry for it.
		AS_LevelStat Stat = AS_LevelTable.Instance.levelTable[CharData.ID].stat[CharData.level];
		
		TextMeshValue[0].text = Stat.HP.ToString();
		TextMeshValue[1].text = Stat.ATK.ToString();
		TextMeshValue[2].text = Stat.DEF.ToString();
		TextMeshValue[3].text = Stat.HEL.ToString();
		
		if(AS_GlobalData.Instance.syncRateUIEnabled)
		{
			AS_SyncRateDefine SyncDef = AS_SyncRateTable.instance.Find(CharData.ID);
			Transform TempTrans = CharUpgradeLayer.transform.Find("Info/SyncRateBG");
			// Up to 5 break steps use 32-unit spacing at full width; more use 20 units at half
			// width so that up to ten Point children fit.
			float unitW = SyncDef.breakLimit <= 5? 32f : 20f;
			float unitS = SyncDef.breakLimit <= 5? 1f : 0.5f;
			for(int i=0; i<10; i++)
			{
				Transform PointObj = TempTrans.Find("Point" + i);
				// Turns off the preview animation and tint that UIDMultiSelectCallBack may have
				// set on these points.
				PointObj.GetComponent<Animator>().enabled = false;
				PointObj.GetComponent<tk2dAnimationAdapter>().color = Color.white;
				
				// Example: breakMaxSync 2 and breakLimit 5 fill points 0 and 1 with grid_1, give
				// points 2 to 4 the background, and hide 5 to 9. Filled points use grid_2 once the
				// limit is reached.
				if(i < CharData.breakMaxSync)
				{
					PointObj.gameObject.SetActive(true);
					PointObj.localPosition = new Vector3(i*unitW, 0, -0.5f);
					PointObj.localScale = new Vector3(unitS, 1, 1);
					PointObj.GetComponent<tk2dSprite>().SetSprite(CharData.breakMaxSync == SyncDef.breakLimit ? "synchronism_grid_2" : "synchronism_grid_1");
				}
				else if(i < SyncDef.breakLimit)
				{
					PointObj.gameObject.SetActive(true);
					PointObj.localPosition = new Vector3(i*unitW, 0, -0.5f);
					PointObj.localScale = new Vector3(unitS, 1, 1);
					PointObj.GetComponent<tk2dSprite>().SetSprite("synchronism_gridbg");
				}
				else
				{
					PointObj.gameObject.SetActive(false);
				}
			}
			
			// Bonus text is yellow when it equals that stat's maximum, green when partial, and
			// white when zero (the text is then empty).
			Color SyncColorSp = new Color(0.989f, 0.848f, 0.0f, 1.0f);
			Color SyncColor = new Color(0.598f, 0.989f, 0.410f, 1.0f);
			Color BreakColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			
			TextMeshSync[0].text = CharData.addHp > 0 ? "+" + CharData.addHp : string.Empty;
			TextMeshSync[0].color = CharData.addHp <= 0 ? BreakColor : CharData.addHp == SyncDef.maxAddHp ? SyncColorSp : SyncColor;
			
			TextMeshSync[1].text = CharData.addAtk > 0 ? "+" + CharData.addAtk : string.Empty;
			TextMeshSync[1].color = CharData.addAtk <= 0 ? BreakColor : CharData.addAtk == SyncDef.maxAddAtk ? SyncColorSp : SyncColor;
			
			TextMeshSync[2].text = CharData.addDef > 0 ? "+" + CharData.addDef : string.Empty;
			TextMeshSync[2].color = CharData.addDef <= 0 ? BreakColor : CharData.addDef == SyncDef.maxAddDef ? SyncColorSp : SyncColor;
			
			TextMeshSync[3].text = CharData.addHel > 0 ? "+" + CharData.addHel : string.Empty;
			TextMeshSync[3].color = CharData.addHel <= 0 ? BreakColor : CharData.addHel == SyncDef.maxAddHel ? SyncColorSp : SyncColor;
			
			// Break bonus is breakMaxSync times the per-step value, e.g. 3 steps with breakHp 20
			// shows "+60".
			TextMeshBreak[0].text = CharData.breakMaxSync > 0 ? "+" + CharData.breakMaxSync*SyncDef.breakHp : string.Empty;
			TextMeshBreak[1].text = CharData.breakMaxSync > 0 ? "+" + CharData.breakMaxSync*SyncDef.breakAtk : string.Empty;
			TextMeshBreak[2].text = CharData.breakMaxSync > 0 ? "+" + CharData.breakMaxSync*SyncDef.breakDef : string.Empty;
			TextMeshBreak[3].text = CharData.breakMaxSync > 0 ? "+" + CharData.breakMaxSync*SyncDef.breakHel : string.Empty;
			
			int TotalSync = CharData.addHp + CharData.addAtk + CharData.addDef + CharData.addHel;
			for(int i=0; i<4; i++)
			{
				TextMeshSync[i].gameObject.SetActive(TotalSync > 0);
				TextMeshBreak[i].gameObject.SetActive(CharData.breakMaxSync > 0);
			}
			
			// The string form is kept because StopCoroutine by name only stops coroutines started
			// by name.
			StopCoroutine("SyncRateEffect");
			if(CharData.breakMaxSync > 0 || TotalSync > 0)
				StartCoroutine("SyncRateEffect");
			else
			{
				// With nothing to cycle, the stat values get alpha 1 again, since an earlier
				// SyncRateEffect run may have left them transparent.
				for(int i=0; i<4; i++)
				{	
					Color TextMeshColor;
					TextMeshColor = TextMeshValue[i].color;
					TextMeshColor.a = 1.0f;
					TextMeshValue[i].color = TextMeshColor;
				}
			}
		}
		else
		{
			for(int i=0; i<4; i++)
			{	
				TextMeshSync[i].gameObject.SetActive(false);
				TextMeshBreak[i].gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Polls Loaded each frame, then assigns the sprite named with the ID padded to four digits,
	/// e.g. 7 gives Cut-in_Monster0007.
	/// </summary>
	IEnumerator LoadCuteIn(int id)
	{
		Loader.Reset();
		Loader.CharCutin(id);
		do
		{
			yield return null;
		} while(!Loader.Loaded);
		SpriteChar.renderer.enabled = true;
		SpriteChar.SetSprite(Loader.Collection, "Cut-in_Monster" + string.Format ("{0:D4}",id));
		Loader.Reset();
	}
	
	/// <summary>
	/// Loops forever until stopped by name, showing in the same spots the base values (TextMeshSw
	/// 0), then the sync bonuses (1), then the break bonuses (2). Each row lasts 2 seconds, and all
	/// rows start transparent.
	/// </summary>
	IEnumerator SyncRateEffect()
	{
		float TimeUpdate = 0;
		int TextMeshSw = 0;
		
		for(int i=0; i<4; i++)
		{
			Color TextMeshColor;
			TextMeshColor = TextMeshSync[i].color;
			TextMeshColor.a = 0;
			TextMeshSync[i].color = TextMeshColor;
			
			TextMeshColor = TextMeshBreak[i].color;
			TextMeshColor.a = 0;
			TextMeshBreak[i].color = TextMeshColor;
			
			TextMeshColor = TextMeshValue[i].color;
			TextMeshColor.a = 0;
			TextMeshValue[i].color = TextMeshColor;
		}
		
		tk2dTextMesh[] UseMesh = TextMeshSync;
		
		while(true)
		{
			TimeUpdate += Time.deltaTime*1.0f;
			// Every 2 seconds the current row goes transparent and the row index advances,
			// skipping any row whose first text is inactive. Example: with sync hidden and break
			// shown, 0 goes to 1, is bumped to 2, and then past 2 back to 0.
			if(TimeUpdate > 2.0f)
			{
				TimeUpdate -= 2.0f;
				
				if(UseMesh != null)
				{
					for(int i=0; i<UseMesh.Length; i++)
					{
						Color TextMeshColor;
						TextMeshColor = UseMesh[i].color;
						TextMeshColor.a = 0;
						UseMesh[i].color = TextMeshColor;
					}
				}
				
				TextMeshSw = TextMeshSw + 1;
				
				if(TextMeshSw == 1)
				{
					if(!TextMeshSync[0].gameObject.activeSelf)
						TextMeshSw++;
				}
				
				if(TextMeshSw == 2)
				{
					if(!TextMeshBreak[0].gameObject.activeSelf)
						TextMeshSw++;
				}
				
				if(TextMeshSw > 2)
				{
					TextMeshSw = 0;
				}
			}
			
			float Value;
			// Alpha is 2(2t - t²), clamped to 1: it reaches 1 at about t = 0.29, holds, and from
			// about t = 1.71 falls back toward 0 as t nears 2 and the row switches.
			Value = (-1.0f * TimeUpdate * TimeUpdate + 2.0f * TimeUpdate) * 2.0f;
			if(Value > 1.0f) Value = 1.0f;
			
			if(TextMeshSw == 0) UseMesh = TextMeshValue;
			else if(TextMeshSw == 1) UseMesh = TextMeshSync;
			else UseMesh = TextMeshBreak;
			
			for(int i=0; i<UseMesh.Length; i++)
			{
				Color TextMeshColor;
				TextMeshColor = UseMesh[i].color;
				TextMeshColor.a = Value;
				UseMesh[i].color = TextMeshColor;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// A UID above 0 fills the slot; 0 or below clears it. Failed lookups log and return, leaving
	/// the slot as it was.
	/// </summary>
	private void LoadStuffIcon(int Slot, int UID)
	{
		if(UID > 0)
		{
			AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(UID);
			if(CharData == null)
			{
				AS_Log.Log("no find Char UID" + UID.ToString());
				return;
			}
			
			AS_CharacterDefine CharDef = AS_CharacterTable.Instance.characterTable[CharData.ID];
			if(CharDef == null)
			{
				AS_Log.Log("no find Char Define " + CharData.ID.ToString ());
				return;
			}
			
			SpriteStuffElement[Slot].gameObject.SetActive(true);
			SpriteStuffElement[Slot].SetSprite(AS_Define.ParseElement(CharDef.element1, CharDef.spCard));
			
			MeshIcon[Slot].gameObject.SetActive(true);
			
			TextMeshStuffLevel[Slot].gameObject.SetActive(true);
			// Level is shown in white, or "MAX" in red once maxLevel is reached.
			if(CharData.level < CharDef.maxLevel)
			{
				TextMeshStuffLevel[Slot].text = CharData.level.ToString();
				TextMeshStuffLevel[Slot].color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			}
			else
			{
				TextMeshStuffLevel[Slot].text = "MAX";
				TextMeshStuffLevel[Slot].color = new Color(1.0f, 0.25f, 0.25f, 1.0f);
			}
			
			// The icon stays hidden until LoadStuffIconTexture assigns a texture.
			MeshIcon[Slot].renderer.enabled = false;
			MeshIcon[Slot].renderer.material.shader = Shader.Find("Unlit/Transparent");
			
			StartCoroutine(LoadStuffIconTexture(Slot, CharData.ID));
		}
		else
		{
			SpriteStuffElement[Slot].gameObject.SetActive(false);
			MeshIcon[Slot].gameObject.SetActive(false);
			TextMeshStuffLevel[Slot].gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Waits for the icon from the asset bundle, then shows the renderer only if a texture came
	/// back.
	/// </summary>
	private IEnumerator LoadStuffIconTexture(int Slot, int CharID)
	{
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIcon(CharID, true);
		while(!obj.Loaded)
			yield return null;
		MeshIcon[Slot].renderer.material.mainTexture = obj.texture;
		MeshIcon[Slot].renderer.enabled = MeshIcon[Slot].renderer.material.mainTexture != null;
	}
	
	/// <summary>
	/// Called by the list when the single selection closes. The chosen UID is stored even on
	/// cancel, and cancelling returns to the home screen.
	/// </summary>
	public void UIDSelectCallBack()
	{
		AS_GlobalData.Instance.CharUIDSelect = CharListMain.charUIDSelected;
		
		if(!CharListMain.CancelSelect)
		{	
			AS_TutorialClass.Upgrade(1);
			
			CharUpgradeLayer.SetActive(true);
			
			// Clears every material slot before the new base is shown.
			for(int i=0; i<AS_Define.MAX_SELECT; i++)
				LoadStuffIcon(i, 0);
			
			// Back Button
			AS_BackBarClass.Show(BackButton, TitleLayer);
			
			LoadInfo(AS_GlobalData.Instance.CharUIDSelect);
			
			TextMeshExpense.text = "0";
			TextMeshGetExp.text = "0";
			
			// Panels slide in from 1100 units off each side.
			InfoFadeInOut.MoveEffect(-1100, 0, UIFadeInOut.DefSpeed, true);
			PayFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
			StuffFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
		}
		else
		{
			AS_MainButtonBarClass.instance.ToHome();
		}
	}
	
	/// <summary>
	/// On confirm, copies the list's picks into the global slots, skipping locked characters, which
	/// leave the previous value in that slot. On cancel, it drops any kept slot whose character is
	/// now locked.
	/// </summary>
	public void UIDMultiSelectCallBack()
	{
		if(!CharListMain.CancelSelect)
		{
			for(int i=0; i<AS_Define.MAX_SELECT; i++)
			{
				if(!AS_GlobalData.Instance.GetLockChar(CharListMain.charUIDMultiSelected[i]))
					AS_GlobalData.Instance.CharUIDsSelect[i] = CharListMain.charUIDMultiSelected[i];
			}
		}
		else
		{
			for(int i=0; i<AS_Define.MAX_SELECT; i++)
			{
				if(AS_GlobalData.Instance.CharUIDsSelect[i] != 0 && AS_GlobalData.Instance.GetLockChar(AS_GlobalData.Instance.CharUIDsSelect[i]))
					AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
			}
		}
		
		CharUpgradeLayer.SetActive(true);
		
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
		int MainCharID = 0;
		if(CharData != null)
		{
			MainCharID = CharData.ID;
		}
		
		int asSync = 0;
		int nSelected = 0;
		// Each empty slot pulls forward the next filled one, so filled UIDs end up at the front in
		// their original order, e.g. [0,5,0,9] becomes [5,9,0,0].
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
		{
			// Parse Upgrade Char
			if(AS_GlobalData.Instance.CharUIDsSelect[i] == 0)
			{
				for(int j=i+1; j<AS_Define.MAX_SELECT; j++)
				{
					if(AS_GlobalData.Instance.CharUIDsSelect[j] != 0)
					{
						AS_GlobalData.Instance.CharUIDsSelect[i] = AS_GlobalData.Instance.CharUIDsSelect[j];
						AS_GlobalData.Instance.CharUIDsSelect[j] = 0;
						break;
					}
				}
			}
			
			// Draw Char Icon
			LoadStuffIcon(i, AS_GlobalData.Instance.CharUIDsSelect[i]);
			
			if(AS_GlobalData.Instance.CharUIDsSelect[i] > 0)
			{
				nSelected++;
				
				if(MainCharID > 0)
				{
					AS_CharacterDefine MainCharDef = AS_CharacterTable.Instance.characterTable[MainCharID];
					
					AS_CharData StuffCharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDsSelect[i]);
					if(StuffCharData != null)
					{
						AS_CharacterDefine StuffCharDef = AS_CharacterTable.Instance.characterTable[StuffCharData.ID];
						
						// asSync counts the break steps the materials would add. A material of the
						// base's syncGroup adds its breakMaxSync + 1, one of ALL_SYNC_GROUP adds
						// 1, and any other adds nothing; e.g. same-group materials with 0 and 2
						// give 1 + 3 = 4.
						if(MainCharDef.syncGroup == StuffCharDef.syncGroup)
						{
							asSync += StuffCharData.breakMaxSync+1;
						}
						else if(StuffCharDef.syncGroup == AS_Define.ALL_SYNC_GROUP)
						{
							asSync += 1;
						}
					}
				}
			}
		}
		
		int GetExp = 0;
		TotalExpense = 0;
		// Exp and cost are computed only with a base and at least one material; otherwise both
		// stay 0.
		if(AS_GlobalData.Instance.CharUIDSelect > 0 && nSelected > 0)
		{
			GetExp = AS_CharacterUpgrade.Exp(AS_GlobalData.Instance.CharUIDSelect, AS_GlobalData.Instance.CharUIDsSelect);
			TotalExpense = AS_CharacterUpgrade.Expense(AS_GlobalData.Instance.CharUIDSelect, AS_GlobalData.Instance.CharUIDsSelect);
		}
		
		TextMeshLevelNext.gameObject.SetActive(false);
		if(GetExp > 0)
		{
			AS_CharData CharDataTemp = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
			if(CharDataTemp.level < AS_Define.MAX_LEVEL && CharData != null)
			{
				AS_CharacterDefine CharDef = AS_CharacterTable.Instance.characterTable[CharData.ID];
				
				// Predicts the level from the current level and exp plus GetExp, shown as
				// "level/max" or "MAX".
				int Level = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID, CharData.level, CharData.exp + GetExp);
				
				if(Level >= CharDef.maxLevel)
				{
					TextMeshLevelNext.text = "MAX";
				}
				else
				{
					TextMeshLevelNext.text = Level + "/" + CharDef.maxLevel;
				}
				
				TextMeshLevelNext.gameObject.SetActive(true);
			}
		}
		
		// The cost turns red when it exceeds the player's money, and is brown otherwise.
		if(TotalExpense > AS_GlobalData.Instance.playerData.playerMoney)
			TextMeshExpense.color = new Color(1.0f, 0.0f, 0.0f, 1.0f);
		else
			TextMeshExpense.color = new Color(114.0f/255.0f, 85.0f/255.0f, 77.0f/255.0f, 1.0f);
		
		TextMeshExpense.text = TotalExpense.ToString();
		TextMeshGetExp.text = GetExp.ToString();
		
		InfoFadeInOut.MoveEffect(-1100, 0, UIFadeInOut.DefSpeed, true);
		PayFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
		StuffFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
		
		if(AS_GlobalData.Instance.syncRateUIEnabled && CharData != null)
		{
			AS_SyncRateDefine SyncDef = AS_SyncRateTable.instance.Find(CharData.ID);
			Transform TempTrans = CharUpgradeLayer.transform.Find("Info/SyncRateBG");
			
			// Preview: from the current breakMaxSync up to the limit, points that asSync would
			// fill animate as grid_1 and the rest show the background. E.g. breakMaxSync 1, asSync
			// 2 and limit 5 animate points 1 and 2.
			for(int i=CharData.breakMaxSync; i<SyncDef.breakLimit; i++)
			{
				Transform PointObj = TempTrans.Find("Point" + i);
				PointObj.GetComponent<tk2dAnimationAdapter>().color = Color.white;
				
				if(i < CharData.breakMaxSync+asSync)
				{
					PointObj.GetComponent<tk2dSprite>().SetSprite("synchronism_grid_1");
					PointObj.GetComponent<Animator>().enabled = true;
				}
				else
				{
					PointObj.GetComponent<tk2dSprite>().SetSprite("synchronism_gridbg");
					PointObj.GetComponent<Animator>().enabled = false;
				}
			}
			
			int TotalSync = CharData.addHp + CharData.addAtk + CharData.addDef + CharData.addHel;
			for(int i=0; i<4; i++)
			{
				TextMeshSync[i].gameObject.SetActive(TotalSync > 0);
				TextMeshBreak[i].gameObject.SetActive(CharData.breakMaxSync > 0);
			}
			
			StopCoroutine("SyncRateEffect");
			if(CharData.breakMaxSync > 0 || TotalSync > 0)
				StartCoroutine("SyncRateEffect");
		}
		
		// Back Button
		AS_BackBarClass.Show(BackButton, TitleLayer);
		
		AS_TutorialClass.Upgrade(2);
	}
	
	/// <summary>
	/// Same reset as Show, plus clearing the slot icons, so the player goes back to choosing a
	/// base.
	/// </summary>
	public void BackButton()
	{
		AS_GlobalData.Instance.CharUIDSelect = 0;
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
			AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
		
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
			LoadStuffIcon(i, 0);
		
		CharListMain.PopUp(UIDSelectCallBack);
		
		// Back Button
		AS_BackBarClass.Show(TitleLayer);
		CharListMain.Mode(false);
		CharUpgradeLayer.SetActive(false);
		
		AS_TutorialClass.Upgrade(0);
	}
	
	/// <summary>
	/// Runs after the upgrade effect: reloads the info from the updated data, then clears the slots
	/// and the selections in both the list and the global data.
	/// </summary>
	public void EffectCallBack()
	{
		CharUpgradeLayer.SetActive(true);
		
		TextMeshExpense.text = "0";
		TextMeshGetExp.text = "0";
		LoadInfo(AS_GlobalData.Instance.CharUIDSelect);
		for(int i=0; i<5; i++)
			LoadStuffIcon(i, 0);
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
		{
			CharListMain.charUIDMultiSelected[i] = 0;
			AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
		}
		
		// LoadInfo has just turned the renderer off; turning it back on keeps the current sprite
		// visible while LoadCuteIn reloads it.
		SpriteChar.renderer.enabled = true;
		
		AS_BackBarClass.Show(BackButton, TitleLayer);
		
		InfoFadeInOut.MoveEffect(-1100, 0, UIFadeInOut.DefSpeed, false);
		PayFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, false);
		StuffFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, false);
		
		AS_TutorialClass.Home(0);
	}
	
	/// <summary>
	/// Opens the list in multi-select mode, with back routed to the list's own ButtonBack; the
	/// layer stays hidden until UIDMultiSelectCallBack.
	/// </summary>
	public void SlotButton()
	{	
		CharListMain.PopUp(UIDMultiSelectCallBack);
		
		AS_BackBarClass.Show(CharListMain.ButtonBack, TitleLayer);
		CharListMain.Mode(true);
		CharUpgradeLayer.SetActive(false);
		
		AS_TutorialClass.Upgrade(3);
	}

	/// <summary>
	/// Checks in order: tutorial interception (with this method as the continuation), money
	/// (message 301), at least one material (401), and any material of rare 3 or more (a
	/// confirmation dialog that continues to ClientStartCharUpgrade).
	/// </summary>
	public void ExecuteCharUpgrade()
	{
		if(AS_TutorialClass.Upgrade())
		{
			AS_TutorialClass.instance.UpgradeEnd(ExecuteCharUpgrade);
			return;
		}
		
		if(TotalExpense > AS_GlobalData.Instance.playerData.playerMoney)
		{
			AS_MessageClass.ShowSys(301);
			return;
		}
		
		int SelectedCount = 0;
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
		{
			if(AS_GlobalData.Instance.CharUIDsSelect[i] > 0)
			{
				SelectedCount++;
				// Stops at the first filled slot, so SelectedCount is only 0 or 1.
				break;
			}
		}
		if(SelectedCount == 0)
		{
			AS_MessageClass.ShowSys(401);
			return;
		}
		
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
		{
			if(AS_GlobalData.Instance.CharUIDsSelect[i] > 0)
			{
				AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDsSelect[i]);
				if(CharData != null)
				{
					if(AS_CharacterTable.Instance.characterTable[CharData.ID].rare >= 3)
					{
						AS_MessageDialogClass.Show(ST.sys(205), ClientStartCharUpgrade);
						return;
					}
				}
			}
		}

		ClientStartCharUpgrade();
	}
	
	/// <summary>
	/// The sequence number is taken once here; retries go through ClientCharUpgrade and reuse it.
	/// </summary>
	public void ClientStartCharUpgrade()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo ();
		ClientCharUpgrade();
	}
	
	public void ClientCharUpgrade()
	{
		StartCoroutine(SendClientCharUpgrade());
	}
	
	/// <summary>
	/// The values captured before sending are compared with the character data fetched again after
	/// the reply.
	/// </summary>
	IEnumerator SendClientCharUpgrade()
	{
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
		
		int charID = CharData.ID;
		int Exp = CharData.exp;
		int SkillLevel = CharData.skillLevel;
		
		// Counts filled slots and reads that many from the front, relying on the front-packed
		// order UIDMultiSelectCallBack leaves.
		int stuff = 0;
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
		{
			if(AS_GlobalData.Instance.CharUIDsSelect[i] > 0)
				stuff += 1;
		}
		int[] stuffID = new int[stuff];
		for(int i=0; i<stuff; i++)
		{
			if(AS_GlobalData.Instance.CharUIDsSelect[i] > 0)
			{
				AS_CharData stuffData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDsSelect[i]);
				if(stuffData != null)
				{
					stuffID[i] = stuffData.ID;
				}
			}
		}
		
		int syncOld = CharData.breakMaxSync;
		int[] AddOld = new int[4];
		AddOld[0] = CharData.addHp;
		AddOld[1] = CharData.addAtk;
		AddOld[2] = CharData.addDef;
		AddOld[3] = CharData.addHel;
		
		var command = new AS_ClientCharComposite();
		command.Execute(AS_GlobalData.Instance.CharUIDSelect, AS_GlobalData.Instance.CharUIDsSelect);
		
		// Polls for the reply each frame; on timeout the reconnect message is given
		// ClientCharUpgrade, which starts this coroutine again.
		do {
			yield return null;
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientCharUpgrade);
				yield break;
			}
		} while (!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		// A reply that fails to parse brings back the connecting message and retries the same way.
		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientCharUpgrade);
			yield break;
		}
		
		if (command.result)
		{
			bool syncUp = false;
			int[] AddNew = new int[4];
			
			CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
			if(CharData != null)
			{
				AS_CharacterDefine CharDef = AS_CharacterTable.Instance.characterTable[CharData.ID];
				
				TextMeshLevel.text = CharData.level + "/" + CharDef.maxLevel;
				
				Vector3 ExpBarScale = new Vector3(1, 1, 1);
				
				int ExpNext = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, CharData.level+1);
				if(ExpNext > 0 && CharData.level < CharDef.maxLevel)
				{
					TextMeshExp.text = (ExpNext - CharData.exp).ToString();
					ExpBarScale.x = 1.0f - (float)CharData.exp/(float)ExpNext;
					if(ExpBarScale.x < 0) ExpBarScale.x = 0;
				}
				else
				{
					TextMeshExp.text = "0";
					ExpBarScale.x = 0;
				}
				
				ExpBarCover.transform.localScale = ExpBarScale;
				
				// syncUp and the per-stat increases go to the effect screen.
				syncUp = CharData.breakMaxSync > syncOld;
				AddNew[0] = CharData.addHp - AddOld[0];
				AddNew[1] = CharData.addAtk - AddOld[1];
				AddNew[2] = CharData.addDef - AddOld[2];
				AddNew[3] = CharData.addHel - AddOld[3];
			}
			TextMeshLevelNext.gameObject.SetActive(false);
			
			// The back bar and layer are hidden at once; the effect screen returns through
			// EffectCallBack.
			AS_BackBarClass.HideImmid();
			CharUpgradeLayer.SetActive(false);
			
			AS_CharEffectUpgradeClass.ShowUpgradeEff(charID, stuffID, SkillLevel, command.totalSkillUp, command.bigSuccess, Exp, CharData.exp, syncUp, AddNew, EffectCallBack);
		}
		else 
		{	
			// A failed result shows system message 407 and leaves the screen as it is.
			AS_MessageClass.ShowSys(407);
			AS_Log.Error("Fail");
		}
	}
}
