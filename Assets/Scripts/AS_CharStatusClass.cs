/*
 * Builds and drives a character detail popup. It is a singleton MonoBehaviour that CreateUI makes
 * from a prefab, Show opens with either a character UID or a character data object, and BackButton
 * tears down through DestroyUI. Awake caches every child by path and recenters the layers for the
 * screen height. LoadStatue then fills the header, skill, terrain-skill, ability, status,
 * sync-rate and story texts, and starts the background, particle-effect and full-body image loads.
 * The opening scale animation stays paused until LoadCharFull sets LoadCharComplete; only then are
 * the status and story pages shown, side by side 1100 units apart, for NextButton, LastButton or a
 * drag to slide. Sharing captures the screen, asks for a caption through the on-screen keyboard,
 * posts it through the Facebook SDK and sends a share command whose reply is polled.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Facebook.MiniJSON;

/// <summary>
/// Char status Page.
/// </summary>
public class AS_CharStatusClass : MonoBehaviour
{
	/// <summary>
	/// Static handle to the live page. Show and CreateUI test it to decide whether a new prefab
	/// copy is needed, and OnDestroy and DestroyUI clear it.
	/// </summary>
	static public AS_CharStatusClass instance;
	
	public bool			debugMode;
	public int 			debugUID = 1;
	/// <summary>
	/// 角色UID
	/// </summary>
	private int			charUID;
	/// <summary>
	/// 角色ID
	/// </summary>
	private int			charID;
	
	/// <summary>
	/// Root of the popup. Awake finds every other object below it by path, so renaming a child in
	/// the prefab breaks the matching Find.
	/// </summary>
	public GameObject	CharStatusLayer;
	/// <summary>
	/// Scale animation of the whole popup. ShowStatue starts it paused from zero scale, and Effect
	/// resumes it once the full-body image has loaded.
	/// </summary>
	private UIFadeInOut	CharStatusFadeInOut;
	private UIFadeInOut	StatusFadeInOut;
	private UIFadeInOut	Story1FadeInOut;
	private UIFadeInOut Story2FadeInOut;
	
	private GameObject	NextButtonLayer;
	private GameObject	LastButtonLayer;
	/// <summary>
	/// Index of the page currently in view, counted from 0 on the status page and reset on every
	/// show.
	/// </summary>
	private int			curPage;
	/// <summary>
	/// Set on every show to 2 when the sync-rate UI is on (status, sync detail, story) and to 1
	/// otherwise (status, story).
	/// </summary>
	private int			MaxPage = 1;

	
	public GameObject	HeaderLayer;
	private GameObject	AreaSkill;
	private GameObject	Ability;
	private GameObject	SkillLayer;
	private tk2dTextMesh	TextMeshSkLevel;
	
	private GameObject 	StatusPage;
	private tk2dSprite 	SpriteType;
	private TextMesh	TextMeshSeries;
	private tk2dSprite 	SpriteWeaponIcon;
	private TextMesh	TextMeshWeapon	;
	private tk2dTextMesh	TextMeshValue;
	/// <summary>
	/// Sync bonus labels in the order HP, ATK, DEF, HEL, matching the SyncRate children assigned in
	/// Awake and the add values written in LoadStatue.
	/// </summary>
	private tk2dTextMesh[]	TextMeshSync = new tk2dTextMesh[4];
	private tk2dTextMesh	TextMeshBreak;
	private tk2dTextMesh	TextMeshLevel;
	private tk2dTextMesh 	TextMeshExp;
	private GameObject		ExpBarCover;
	
	private GameObject	StoryPage1;

	private TextMesh	TextMeshStory1;

	private GameObject	DummyBG;
	private GameObject	DummyMonster;
	private GameObject	DummyShadow;
	private GameObject	CharBG;

	/// <summary>
	/// Recorded at the end of calcLayerSize, after the screen-height shift; only the z values are
	/// reused when the background and character are placed.
	/// </summary>
	private Vector3		OrgBG;
	private Vector3		OrgMonster;
	private Vector3		OrgShadow;
	
	/// <summary>
	/// Both tables are indexed by the character's element value; entries 0 and 4 name the same
	/// light assets.
	/// </summary>
	string[] eleBG = {"Gamebg_ele-light","Gamebg_ele-fire","Gamebg_ele-water","Gamebg_ele-wood","Gamebg_ele-light","Gamebg_ele-dark"};
	string[] BGEff = {"BG_Particle_light","BG_Particle_fire","BG_Particle_water","BG_Particle_Wood","BG_Particle_light","BG_Particle_Dark"};
	/// <summary>
	/// Element of the background currently built. The -1 start value forces the first LoadStatue to
	/// build one, and an unchanged element keeps the existing background.
	/// </summary>
	private int			curBGID = -1;
	private GameObject	BGEffect;
	/// <summary>
	/// Same rule as curBGID, for the particle effect parented under the background.
	/// </summary>
	private int			curBGEffID = -1;
	
	private GameObject	DragArea;
	/// <summary>
	/// True while the draggable button is held. Update turns a horizontal drag of more than 100
	/// units into one page turn and clears the flag, so one drag turns at most one page.
	/// </summary>
	private bool		DragDown;
	/// <summary>
	/// Rest position of the draggable button, restored on release and used as the zero point for
	/// drag distance.
	/// </summary>
	private Vector3		DragOrgPos;
	private GameObject	DragButton;
	private GameObject	DesType;
	private UIFadeInOut	DesTypeFadeInOut;
	private GameObject	DesTerrian;
	private UIFadeInOut	DesTerrianFadeInOut;
	private GameObject	DesSync;
	private UIFadeInOut	DesSyncFadeInOut;
	private GameObject	DesAbility;
	private UIFadeInOut	DesAbilityFadeInOut;

	/// <summary>
	/// Set true on every show, so an Escape press seen in the first Update after opening is
	/// ignored; any later frame without a new press clears it.
	/// </summary>
	private bool IsBackButtonDown = true;
	
	// set wait for load
	private int curCharUID = 0;
	/// <summary>
	/// Gate read by Effect: the intro animation waits until LoadCharFull sets it. LoadCharFull
	/// leaves it unchanged when asked for the image already shown.
	/// </summary>
	private bool LoadCharComplete = false;
	/// <summary>
	/// ID of the full-body image currently on screen; LoadCharFull skips the download when asked
	/// for the same ID again.
	/// </summary>
	private int curCharID = -1;

	// callback
	private AS_LockCharCallback	LockCharCallBack;

	// fb
	private GameObject			shareButton;
	private GameObject			backButton;
	private GameObject			FBCaption;
	private TextMesh			CaptionText;
	private TouchScreenKeyboard	keyboard;
	/// <summary>
	/// Raw caption text from the keyboard. CaptionText shows a copy of it with line breaks
	/// inserted.
	/// </summary>
	private string				strOutput = string.Empty;
	/// <summary>
	/// Set by FBOKButton and FBCancelButton, polled by screenShotFB, which clears both when it
	/// finishes.
	/// </summary>
	private bool				bFBOK	= false;
	private bool				bFBCancel = false;

	private void Awake()
	{
		// Set first so that static Show calls made right after instantiation reach this copy.
		instance = this;
		
		CharStatusFadeInOut = CharStatusLayer.GetComponent<UIFadeInOut>();
		
		HeaderLayer = CharStatusLayer.transform.Find("Header").gameObject;
		AreaSkill = HeaderLayer.transform.Find("AreaSkill").gameObject;
		Ability = HeaderLayer.transform.Find("Ability").gameObject;
		// The header ability block needs the global flag here; LoadStatue also requires a
		// non-empty ability list.
		Ability.SetActive(AS_GlobalData.Instance.abilityEnabled);
		
		Transform tr = CharStatusLayer.transform.Find("Skill");
		SkillLayer = tr.gameObject;
		TextMeshSkLevel = tr.Find("SkillLevel").GetComponent<tk2dTextMesh>();
		shareButton		= tr.Find("ShareButton").gameObject;
		
		Transform tf = CharStatusLayer.transform.Find("Status");
		StatusPage = tf.gameObject;
		SpriteType = tf.Find("Grade").GetComponent<tk2dSprite>();
		TextMeshSeries = tf.Find("Series").GetComponent<TextMesh>();
		SpriteWeaponIcon = tf.Find("WeaponIcon").GetComponent<tk2dSprite>();
		TextMeshWeapon = tf.Find("WeaponName").GetComponent<TextMesh>();
		TextMeshValue = tf.Find("Value").GetComponent<tk2dTextMesh>();
		TextMeshSync[0] = tf.Find("SyncRateHp").GetComponent<tk2dTextMesh>();
		TextMeshSync[1] = tf.Find("SyncRateAtk").GetComponent<tk2dTextMesh>();
		TextMeshSync[2] = tf.Find("SyncRateDef").GetComponent<tk2dTextMesh>();
		TextMeshSync[3] = tf.Find("SyncRateHel").GetComponent<tk2dTextMesh>();
		TextMeshBreak = tf.Find("SyncRateBreak").GetComponent<tk2dTextMesh>();
		TextMeshLevel = tf.Find("Level").GetComponent<tk2dTextMesh>();
		// In the sync layout the level label and its caption move by (250, -55) to fit the
		// sync-rate background enabled below.
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			TextMeshLevel.transform.localPosition += new Vector3(250f, -55f, 0f);
			tf.Find("TypeLevel").localPosition += new Vector3(250f, -55f, 0f);
		}
		TextMeshExp = tf.Find("Exp").GetComponent<tk2dTextMesh>();
		ExpBarCover = tf.Find("ExpBarCover").gameObject;
		// The remaining-exp text and its caption are hidden in the sync layout, but LoadStatue
		// still updates the exp bar cover.
		TextMeshExp.gameObject.SetActive(!AS_GlobalData.Instance.syncRateUIEnabled);
		tf.Find("TypeExp").gameObject.SetActive(!AS_GlobalData.Instance.syncRateUIEnabled);

		StatusFadeInOut = tf.GetComponent<UIFadeInOut>();
		
		// Exactly one of the two series backgrounds is shown, chosen by the sync flag.
		tf.Find("SeriesBGNew").gameObject.SetActive(AS_GlobalData.Instance.syncRateUIEnabled);
		tf.Find("SeriesBG").gameObject.SetActive(!AS_GlobalData.Instance.syncRateUIEnabled);
		tf.Find("SyncRateBG").gameObject.SetActive(AS_GlobalData.Instance.syncRateUIEnabled);
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			TextMeshSeries.transform.localPosition += new Vector3(50f, -90f, 0);
			tf.Find("Grade").localPosition += new Vector3(0f, -108f, 0);
		}
		
		StoryPage1 = CharStatusLayer.transform.Find("Story1").gameObject;
		Story1FadeInOut = StoryPage1.GetComponent<UIFadeInOut>();

		TextMeshStory1 = StoryPage1.transform.Find("Msg").GetComponent<TextMesh>();
		
		DummyBG = CharStatusLayer.transform.Find("CharBG").gameObject;
		DummyMonster = CharStatusLayer.transform.Find("CharPos/CharFull").gameObject;
		DummyShadow = CharStatusLayer.transform.Find("CharPos/CharFullShadow").gameObject;
		
		DragArea = CharStatusLayer.transform.Find("DragArea").gameObject;
		DragButton = DragArea.transform.Find("DraggableButton").gameObject;
		NextButtonLayer = DragArea.transform.Find("NextButton").gameObject;
		LastButtonLayer = DragArea.transform.Find("LastButton").gameObject;

		backButton		= HeaderLayer.transform.Find("ButtonBack").gameObject;

		FBCaption = CharStatusLayer.transform.Find("FBCaption").gameObject;
		CaptionText = FBCaption.transform.Find("CaptionText").GetComponent<TextMesh>();

		DesType = CharStatusLayer.transform.Find("Status/DesType").gameObject;
		DesTypeFadeInOut = DesType.GetComponent<UIFadeInOut>();
		DesTerrian = HeaderLayer.transform.Find("DesTerrain").gameObject;
		DesTerrianFadeInOut = DesTerrian.GetComponent<UIFadeInOut>();
		DesSync = CharStatusLayer.transform.Find("DesSync").gameObject;
		DesSyncFadeInOut = DesSync.GetComponent<UIFadeInOut>();
		DesAbility = HeaderLayer.transform.Find("DesAbility").gameObject;
		DesAbilityFadeInOut = DesAbility.GetComponent<UIFadeInOut>();
		
		// Captured before calcLayerSize. That method shifts DragArea, but the button's local
		// position inside DragArea does not change.
		DragOrgPos = DragButton.transform.localPosition;
		
		// Must run after every lookup above, because it moves the cached layers and then records
		// OrgBG, OrgMonster and OrgShadow.
		calcLayerSize();
	}

	private void OnDestroy()
	{
		// Resets the texture loader on this object and clears the static handle, so the next Show
		// builds a fresh page through CreateUI.
		TextureLoaderClass loader = gameObject.GetComponent<TextureLoaderClass>();
		loader.Reset();
		instance = null;
	}
	
	private void Update()
	{
		// Offset is measured from DragOrgPos: more than +100 to the right goes back a page, more
		// than -100 to the left goes forward.
		if (DragDown) {
			if (DragButton.transform.localPosition.x - DragOrgPos.x > 100) {
				DragDown = false;
				LastButton();
			}
			else if (DragButton.transform.localPosition.x - DragOrgPos.x < -100) {
				DragDown = false;
				NextButton();
			}
		}

		// Off iOS, Escape (which Unity also raises for the Android back key) acts like the back
		// button, at most once per press.
		if (Application.platform != RuntimePlatform.IPhonePlayer) {
			if (Input.GetKeyDown(KeyCode.Escape)) {
				if (IsBackButtonDown == false) {
					IsBackButtonDown = true;
					BackButton();
				}
			}
			else {
				IsBackButtonDown = false;
			}
		}
	}

	/// <summary>
	/// Works out the visible screen height in a 1080-wide design space and shifts the layers so the
	/// 1920-high layout stays centered. FitHeight assumes exactly 1920. None divides 2048 or 1024
	/// by the camera scale, for example 2048 at scale 2 gives 1024. Any other mode maps the real
	/// aspect ratio to width 1080, capped at 1920.
	/// </summary>
	private void calcLayerSize()
	{
		/** 計算實際螢幕高度 **/
		int ScreenHeight = 0;
		
		GameObject Camera = null;
		
		if((Camera = GameObject.Find("tk2dCamera MainUI")) == null)
			Camera = GameObject.Find("tk2dCamera");
		
		tk2dCameraResolutionOverride.AutoScaleMode mode = Camera.GetComponent<tk2dCamera>().CurrentResolutionOverride.autoScaleMode;
		
		if(mode == tk2dCameraResolutionOverride.AutoScaleMode.FitHeight)	{
			ScreenHeight = 1920;
		} else if(mode == tk2dCameraResolutionOverride.AutoScaleMode.None) {
			float scale = Camera.GetComponent<tk2dCamera>().CurrentResolutionOverride.scale;
			
			if(scale > 1)
				ScreenHeight = (int)(2048 / scale);
			else
				ScreenHeight = (int)(1024 / scale);
		} else {
			// Integer math: a 1536x2048 screen gives 2048*1080/1536 = 1440, and a 1080x2340 screen
			// gives 2340, capped to 1920.
			ScreenHeight = Screen.height * 1080 / Screen.width;
			
			if(ScreenHeight > 1920)
				ScreenHeight = 1920;
		}
		
		// 調整物件位置，依目前解析度置中
		Vector3 temp;
		
		temp = HeaderLayer.transform.localPosition;
		// The header is set absolutely while the other layers are moved relative to their prefab
		// positions: at height 1440 the header goes to y = -240 and the other layers rise by 240.
		temp.y = (ScreenHeight - 1920)/2;
		HeaderLayer.transform.localPosition = temp;

		temp = SkillLayer.transform.localPosition;
		temp.y += (1920 - ScreenHeight)/2;
		SkillLayer.transform.localPosition = temp;

		temp = StatusPage.transform.localPosition;
		temp.y += (1920 - ScreenHeight)/2;
		StatusPage.transform.localPosition = temp;

		temp = DummyBG.transform.localPosition;
		temp.y += (1920 - ScreenHeight)/2;
		DummyBG.transform.localPosition = temp;

		temp = StoryPage1.transform.localPosition;
		temp.y += (1920 - ScreenHeight)/2;
		StoryPage1.transform.localPosition = temp;

		temp = DragArea.transform.localPosition;
		temp.y += (1920 - ScreenHeight)/2;
		DragArea.transform.localPosition = temp;
		
		temp = CharStatusLayer.transform.Find("CharPos").localPosition;
		// CharPos is also set absolutely: a height of 1440 gives (1620-1440)/2 = 90, and 1920
		// gives -150.
		temp.y = (1620 - ScreenHeight)/2;
		CharStatusLayer.transform.Find("CharPos").localPosition = temp;

		OrgBG = DummyBG.transform.localPosition;
		OrgMonster = DummyMonster.transform.localPosition;
		OrgShadow = DummyShadow.transform.localPosition;
	}


	static public void CreateUI()
	{
		// Creates a copy only when none is alive. The copy sits under the MiddleCenter anchor of
		// whichever UI camera exists, keeps the prefab's local position and stays inactive until
		// ShowStatue enables it.
		if (instance == null) {
			// Create GameObject
			GameObject prefab1 = Resources.Load("UIPrefabs/CharStatusLayer", typeof(GameObject)) as GameObject;
			GameObject go1 = Instantiate(prefab1) as GameObject;
			// Set parent object
			if (GameObject.Find("tk2dCamera MainUI") != null)
				go1.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			else if (GameObject.Find("tk2dCamera") != null)
				go1.transform.parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;
			else
				return ;
			// Local position from prefab
			go1.transform.localPosition = prefab1.transform.localPosition;
			
			// Set active false
			go1.SetActive(false);
		}
	}

	static public void DestroyUI()
	{
		// Destroys the popup root and clears the handle at once, so a Show in the same frame
		// creates a new copy instead of reusing the one being destroyed.
		if (instance != null) {
			Destroy(instance.CharStatusLayer);
			instance = null;
		}
	}
	
	/// <summary>
	/// Show char status page.
	/// </summary>
	public static void Show(int UID, AS_LockCharCallback callback = null)
	{
		// UID path: the lock button and the share command work from here, because both need the
		// UID recorded by LoadStatue(int).
		if (instance == null)
			CreateUI();
		
		instance.ShowStatue(UID, callback);
	}

	/// <summary>
	/// Show char status page.
	/// </summary>
	public void ShowStatue(int UID, AS_LockCharCallback callback)
	{
		IsBackButtonDown = true;
		// Stored for LockButton, which calls it with the UID after each toggle; null means no
		// caller is notified.
		LockCharCallBack = callback;

		curCharUID = UID;

		GameObject lockBtn = CharStatusLayer.transform.Find("Status/LockButton").gameObject;
		lockBtn.SetActive(true);
		// The lock icon mirrors the stored lock state of this UID when the page opens.
		if (AS_GlobalData.Instance.GetLockChar(curCharUID)) {
			lockBtn.transform.Find("ButtonGraphic").GetComponent<tk2dSprite>().SetSprite("Icon_Lock");
		} else {
			lockBtn.transform.Find("ButtonGraphic").GetComponent<tk2dSprite>().SetSprite("Icon_Unlock");
		}

		curPage = 0;
		
		MaxPage = AS_GlobalData.Instance.syncRateUIEnabled ? 2 : 1;
		
		NextButtonLayer.SetActive(true);
		LastButtonLayer.SetActive(false);
		
		// displayed
		CharStatusLayer.SetActive(true);
		
		// Runs after the root is activated, because LoadStatue starts coroutines and Unity will
		// not start them on an inactive object.
		LoadStatue(UID);
		
		// Collapsed to zero scale so the paused scale effect grows the popup from nothing.
		CharStatusLayer.transform.localScale = new Vector3(0.0f,0.0f,1.0f);
		
		Vector3 temp;
		// Pages laid out 1100 apart: status at x 0, sync detail at 1100 (sync UI only), story at
		// 1100 or 2200. NextButton and LastButton slide all of them together by 1100.
		temp = StatusFadeInOut.transform.localPosition;
		temp.x = 0.0f;
		StatusFadeInOut.transform.localPosition = temp;
		
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			temp.x += 1100f;
			DesSyncFadeInOut.transform.localPosition = temp;
		}
		
		DesSync.SetActive(AS_GlobalData.Instance.syncRateUIEnabled);
		
		temp.x += 1100f;
		Story1FadeInOut.transform.localPosition = temp;
		
		CharStatusFadeInOut.ScaleEffect(0.02f, true);
		// Held paused; Effect resumes it once LoadCharComplete is set.
		CharStatusFadeInOut.Pause(true);
		
		// Hidden until the scale-in ends, then Effect shows them.
		StatusPage.SetActive(false);
		StoryPage1.SetActive(false);
		
		StartCoroutine(Effect());
	}


	public static void Show(AS_CharData CharData)
	{
		if (instance == null)
			CreateUI();
		
		// Unlike the UID overload, this one checks that CreateUI actually produced a page before
		// using it.
		if (instance != null)
			instance.ShowStatue(CharData);
	}
	
	/// <summary>
	/// Show char status page.
	/// </summary>
	public void ShowStatue(AS_CharData CharData)
	{
		IsBackButtonDown = true;
		// Data path: curCharUID is 0 and the lock button is hidden. charUID and charID are not
		// touched, so the share command keeps the values from the last UID-based load.
		curCharUID = 0;
		
		CharStatusLayer.transform.Find("Status/LockButton").gameObject.SetActive(false);
				
		curPage = 0;
		
		MaxPage = AS_GlobalData.Instance.syncRateUIEnabled ? 2 : 1;
		
		NextButtonLayer.SetActive(true);
		LastButtonLayer.SetActive(false);
		
		// displayed
		CharStatusLayer.SetActive(true);
		
		LoadStatue(CharData);
		
		CharStatusLayer.transform.localScale = new Vector3(0.0f,0.0f,1.0f);
		
		Vector3 temp;
		temp = StatusFadeInOut.transform.localPosition;
		temp.x = 0.0f;
		StatusFadeInOut.transform.localPosition = temp;
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			temp.x += 1100f;
			DesSyncFadeInOut.transform.localPosition = temp;
		}
		
		DesSync.SetActive(AS_GlobalData.Instance.syncRateUIEnabled);
		
		temp.x += 1100f;
		Story1FadeInOut.transform.localPosition = temp;
		
		CharStatusFadeInOut.ScaleEffect(0.02f, true);
		CharStatusFadeInOut.Pause(true);
		
		StatusPage.SetActive(false);
		StoryPage1.SetActive(false);
		
		StartCoroutine(Effect());
	}
	
	
	/// <summary>
	/// Create effect.
	/// </summary>
	private IEnumerator Effect()
	{
		// If the same character was loaded before, LoadCharFull returns at once and this flag
		// keeps its earlier value.
		while (LoadCharComplete == false) {
			yield return null;
		}

		CharStatusFadeInOut.Pause(false);
		
		// Pages are revealed only after the scale-in finishes, so their contents do not show
		// during the growth.
		while (!CharStatusFadeInOut.IsScaleEnd())
			yield return null;
		
		StatusPage.SetActive(true);
		StoryPage1.SetActive(true);	
	}

	private void LoadStatue(int UID)
	{
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(UID);
		// An unknown UID is logged and leaves the previous contents on screen.
		if (CharData == null) {
			AS_Log.Log("no find Char UID" + UID);
			return;
		}
		
		// Recorded only on this path; SendClienFbShareChar sends these two values.
		charUID = UID;
		charID = CharData.ID;

		LoadStatue(CharData);
	}
	/// <summary>
	/// Load char statue 
	/// </summary>
	private void LoadStatue(AS_CharData CharData)
	{
		AS_CharacterDefine CharDefine = AS_CharacterTable.Instance.characterTable[CharData.ID];

		if (CharDefine == null) {
			AS_Log.Log("no find Char Define " + CharData.ID);
			return;
		}
		
		// The ID is zero-padded to three digits, e.g. 7 becomes "No. 007"; each header label has a
		// shadow twin with the same text.
		HeaderLayer.transform.Find("No").GetComponent<tk2dTextMesh>().text = "No. " + CharDefine.ID.ToString().PadLeft(3,'0');
		HeaderLayer.transform.Find("NoShd").GetComponent<tk2dTextMesh>().text = "No. " + CharDefine.ID.ToString().PadLeft(3,'0');
		
		// The name string is looked up with ST.s at 600000 plus the character ID.
		HeaderLayer.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(600000 + CharData.ID);
		HeaderLayer.transform.Find("NameShd").GetComponent<TextMesh>().text = ST.s(600000 + CharData.ID);

		
		HeaderLayer.transform.Find("Cost").GetComponent<tk2dTextMesh>().text = CharDefine.cost.ToString();

		string[] eleIcon = {"Element-light-b", "Element-fire-b", "Element-water-b", "Element-wood-b", "Element-light-b", "Element-dark-b"};

		HeaderLayer.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(eleIcon[(int)CharDefine.element1]);
		
		// Eight star slots: a rare value of 5 shows Star_0 to Star_4 and hides the rest.
		for (int i = 0; i < 8; i++)
			HeaderLayer.transform.Find("Star/Star_"+i).gameObject.SetActive((i < CharDefine.rare) ? true : false);
		
		// Skill level
		int SP = CharDefine.SP - (CharData.skillLevel - 1);
		// Shown SP is the define's SP minus levels gained past 1: SP 10 at skill level 3 shows 8,
		// right-aligned in five characters. The label is hidden when the define's SP is 0 or less.
		tk2dTextMesh dec = TextMeshSkLevel;
		dec.text = "Lv." + CharData.skillLevel + '/' + CharDefine.maxSkillLevel + " " + SP.ToString().PadLeft(5);
		TextMeshSkLevel.gameObject.SetActive((CharDefine.SP > 0) ? true : false);
		
		// Name and description keys are the skill ID offset by 1000000 and 1100000; the sync block
		// below may switch them to a break skill.
		int SkillID = CharDefine.skill + 1000000;
		int SkillDesID = CharDefine.skill + 1100000;
		
		if (AS_GlobalData.Instance.syncRateUIEnabled) {
			AS_SyncRateDefine SyncDefine = AS_SyncRateTable.instance.Find(CharData.ID);
			// A breakMaxSync between 1 and the breakSkill count picks breakSkill[breakMaxSync-1],
			// e.g. 2 takes the second entry; 0 or an out-of-range value keeps the base skill.
			if (SyncDefine.breakSkill.Count > 0 && CharData.breakMaxSync > 0 && CharData.breakMaxSync <= SyncDefine.breakSkill.Count) {
				SkillID = SyncDefine.breakSkill[CharData.breakMaxSync-1] + 1000000;
				SkillDesID = SyncDefine.breakSkill[CharData.breakMaxSync-1] + 1100000;
			}
			
			// Limits up to 5 use full-size points 32 apart; larger limits use half-width points 20
			// apart, so all ten fit.
			float PosX = (SyncDefine.breakLimit <= 5) ? 32f : 20f;
			float ScaX = (SyncDefine.breakLimit <= 5) ? 1f : 0.5f;
			
			Transform t = CharStatusLayer.transform.Find("Status/SyncRateBG");
			// Example with breakLimit 8 and breakMaxSync 3: points 0-2 get grid_1 at x 0, 20, 40;
			// points 3-7 stay visible at x 60 to 140 without a sprite change; points 8-9 are
			// hidden. Filled points switch to grid_2 only when breakMaxSync equals the limit.
			for (int i = 0; i < 10; i++) {
				Transform t2 = t.Find("Point" + i);
				if (i < CharData.breakMaxSync) {
					t2.gameObject.SetActive(true);
					t2.localPosition = new Vector3(i * PosX, 0f, -0.5f);
					t2.localScale = new Vector3(ScaX, 1f, 1f);
					t2.GetComponent<tk2dSprite>().SetSprite((CharData.breakMaxSync == SyncDefine.breakLimit)? "synchronism_grid_2" : "synchronism_grid_1");
				} else if (i < SyncDefine.breakLimit) {
					t2.gameObject.SetActive(true);
					t2.localPosition = new Vector3(i * PosX, 0f, -0.5f);
					t2.localScale = new Vector3(ScaX, 1f, 1f);
				} else {
					t2.gameObject.SetActive(false);
				}
			}
		}
		
		SkillLayer.transform.Find("SkillName").GetComponent<TextMesh>().text = ST.s(SkillID);
		SkillLayer.transform.Find("SkillDes").GetComponent<TextMesh>().text = ST.s(SkillDesID);

		SkillLayer.transform.Find("LeaderSkillName").GetComponent<TextMesh>().text = ST.s(CharDefine.leaderSkill + 300000);
		SkillLayer.transform.Find("LeaderSkillDes").GetComponent<TextMesh>().text = ST.s(CharDefine.leaderSkill + 400000);
		// Started on every load; it scrolls descriptions longer than 50 units and does nothing
		// otherwise.
		StartCoroutine(startSkillTextHints());

		// Terrian skill
		AreaSkill.SetActive((CharData.terrainSkillID != 0) ? true : false);

		if (CharData.terrainSkillID != 0) {

			// The grid cells are indexed 0-8. A row condition r marks r-1, r+2 and r+5, a column
			// condition c marks 3c-3 to 3c-1, and a position p marks p-1. For example, row 2 marks
			// 1, 4, 7 and column 2 marks 3, 4, 5.
			bool [] success_pos = new bool[9];
			bool [] target_pos =  new bool[9];
			AS_SkillDefine SillDef = AS_SkillTable.Instance.GetSkillDefine(CharData.terrainSkillID);
			
			foreach(AS_SkillCondition con in SillDef.sourceCondition) {
				if (typeof(AS_RowCondition) == con.GetType()) {
					int row = (((AS_RowCondition)con).row-1);
					success_pos[row] = success_pos[row+3] = success_pos[row+6] = true;
				} else if (typeof(AS_ColCondition) == con.GetType()) {
					int col = (((AS_ColCondition)con).col-1)*3;
					success_pos[col] = success_pos[col+1] = success_pos[col+2] = true;
				} else if (typeof(AS_PosCondition) == con.GetType()) {
					success_pos[((AS_PosCondition)con).pos-1] = true;
				}
			}
			
			foreach(AS_SkillCondition con in SillDef.targetCondition) {
				if (typeof(AS_RowCondition) == con.GetType()) {
					int row = (((AS_RowCondition)con).row-1);
					target_pos[row] = target_pos[row+3] = target_pos[row+6] = true;
				}
				if (typeof(AS_ColCondition) == con.GetType()) {
					int col = (((AS_ColCondition)con).col-1)*3;
					target_pos[col] = target_pos[col+1] = target_pos[col+2] = true;
				}
				if (typeof(AS_PosCondition) == con.GetType()) {
					target_pos[((AS_PosCondition)con).pos-1] = true;
				}
				// HP-threshold and unit-type target conditions have no position, so they mark all
				// nine cells.
				if (typeof(AS_HPUnderCondition) == con.GetType() ||
					typeof(AS_HPOverCondition) == con.GetType() ||
					typeof(AS_UnitTypeCondition) == con.GetType() ) {
					for(int i=0; i<target_pos.Length; i++)
						target_pos[i] = true;
				}
			}
			
			// Each slot shows a target cell. Each jewel shows a source cell, or the targets when
			// the skill has no source conditions.
			for (int i=0; i<target_pos.Length; i++) {
				tk2dSprite spr = DesTerrian.transform.Find("Slot3x3/Slot" + i).GetComponent<tk2dSprite>();
				spr.SetSprite("SkillGrid_Blue");
				spr.gameObject.SetActive(target_pos[i]);
				DesTerrian.transform.Find("Slot3x3/jewel" + i).gameObject.SetActive(SillDef.sourceCondition.Count == 0 ? target_pos[i] : success_pos[i]);
			}
			
			string lvStr = string.Empty;
			// Terrain level 5 shows " Lv.Max", 1 to 4 show " Lv.n", and 0 adds nothing.
			if (CharData.terrainSkillLevel == 5)
				lvStr = " Lv.Max";
			else if (CharData.terrainSkillLevel > 0)
				lvStr = " Lv." + CharData.terrainSkillLevel;
			
			TextMesh t1 = AreaSkill.transform.Find("AreaName").GetComponent<TextMesh>();
			TextMesh t2 = AreaSkill.transform.Find("AreaNameShd").GetComponent<TextMesh>();
			t1.text = ST.s(CharData.terrainSkillID + 800000) + lvStr;
			t2.text = ST.s(CharData.terrainSkillID + 800000) + lvStr;
			DesTerrian.transform.Find("Title").GetComponent<TextMesh>().text = ST.sys(104);
			DesTerrian.transform.Find("Des").GetComponent<TextMesh>().text = ST.sys(105);
			DesTerrian.transform.Find("AreaName").GetComponent<TextMesh>().text = t1.text;
			string desc = string.Empty;
			if (CharData.terrainSkillID != 0) {
				// The shown value is the skill's displayValue plus the terrain level. It is
				// green-tinted when the level is above 0, inserted into the format string at
				// 900000 plus the skill ID, and wrapped at 12 per line by LimitMultiLine.
				float d = ((AS_SupportDefine)AS_SkillTable.Instance.GetSkillDefine(CharData.terrainSkillID)).displayValue + CharData.terrainSkillLevel;
				desc = d.ToString();
				if (CharData.terrainSkillLevel > 0)
					desc = "<color=#00F000FF>" + desc + "</color>";
				desc = string.Format(ST.s(CharData.terrainSkillID + 900000), desc);
			}
			DesTerrian.transform.Find("AreaDes").GetComponent<TextMesh>().text = (CharData.terrainSkillID != 0) ? StringCommand.LimitMultiLine(desc, 12) : string.Empty;
		}
		
		Ability.SetActive(AS_GlobalData.Instance.abilityEnabled && CharDefine.abilityList.Count > 0);
		if (CharDefine.abilityList.Count > 0) {
			int cnt = 0;
			TextMesh t = Ability.transform.Find("Name").GetComponent<TextMesh>();
			string str = string.Empty;
			// Entries whose name string is empty are skipped and not counted. Detail slot i
			// follows the list position, and cnt counts only named entries.
			for (int i=0; i<CharDefine.abilityList.Count; i++) {
				str = ST.s(CharDefine.abilityList[i] + 1700000);
				if (str != string.Empty) {
					t.text += str + '\n';
					DesAbility.transform.Find("Icon" + i).gameObject.SetActive(true);
					DesAbility.transform.Find("Name" + i).gameObject.SetActive(true);
					DesAbility.transform.Find("Des" + i).gameObject.SetActive(true);
					DesAbility.transform.Find("Name" + i).GetComponent<TextMesh>().text = str;
					DesAbility.transform.Find("Des" + i).GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.s(CharDefine.abilityList[i] + 1800000), 18);
					cnt ++;
				}
			}
			if (cnt > 0) {
				Ability.transform.Find("NameShd").GetComponent<TextMesh>().text = t.text;
				
				tk2dSlicedSprite sp = Ability.transform.Find("BG").GetComponent<tk2dSlicedSprite>();
				Vector2 v = sp.dimensions;
				// Sizes follow the named-entry count: with cnt 2, the header background is 130
				// high, the detail background 400, the corner sprites move down 160, and the
				// button collider is 150 high at y -30.
				v.y = 10 + cnt*60;
				sp.dimensions = v;
				
				sp = DesAbility.transform.Find("BG").GetComponent<tk2dSlicedSprite>();
				v = sp.dimensions;
				v.y = 80 + (cnt*160);
				sp.dimensions = v;
				DesAbility.transform.Find("SpriteBL").transform.localPosition -= new Vector3(0, (cnt-1)*160, 0);
				DesAbility.transform.Find("SpriteBR").transform.localPosition -= new Vector3(0, (cnt-1)*160, 0);

				BoxCollider c = Ability.transform.Find("BasicButton").GetComponent<BoxCollider>();
				v = c.size;
				v.y = 30 + cnt*60;
				c.size = v;
				v = c.transform.localPosition;
				v.y = (cnt-1) * -30;
				c.transform.localPosition = v;
			} else {
				Ability.SetActive(false);
			}
		}
		
		// Type
		SpriteType.SetSprite("Icon_Type" + (int)CharDefine.type1);
		
		// The type popup reuses the sprite just chosen through its spriteId. Name and description
		// come from system strings 105 and 111 plus the type value, the description wrapped at 13
		// per line.
		DesType.transform.Find("TypeIcon").GetComponent<tk2dSprite>().SetSprite(SpriteType.spriteId);
		DesType.transform.Find("TypeName").GetComponent<TextMesh>().text = ST.sys(105 + (int)CharDefine.type1);
		DesType.transform.Find("TypeDes").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(111 + (int)CharDefine.type1), 13);

		// A second race, when above 0, is appended after a slash.
		TextMeshSeries.text = ST.s(CharDefine.race + 1400000);
		if (CharDefine.race2 > 0)
			TextMeshSeries.text += "/" + ST.s(CharDefine.race2 + 1400000);
		
		TextMeshLevel.text = CharData.level + "/" + CharDefine.maxLevel;
		
		// Set char status.
		AS_LevelStat Stat = AS_LevelTable.Instance.levelTable[CharData.ID].stat[CharData.level];
		// Base stats come from the level table row at the current level, one per line in HP, ATK,
		// DEF, HEL order.
		TextMeshValue.text = Stat.HP.ToString() + '\n' + Stat.ATK.ToString() + '\n' + Stat.DEF.ToString() + '\n' + Stat.HEL.ToString();
		
		if (AS_GlobalData.Instance.syncRateUIEnabled)
		{
			Color colorMax = new Color(0.989f, 0.848f, 0, 1.0f); //fcd800
			Color colorAdd = new Color(0.598f, 0.989f, 0.41f, 1.0f); // 98fd69
			Color colorNull = new Color(1.0f,1.0f,1.0f, 1.0f);
			
			DesSync.transform.Find("TextSync").GetComponent<TextMesh>().text = ST.sys(421);
			
			// Status
			AS_SyncRateDefine syncRate = AS_SyncRateTable.instance.Find(CharData.ID);
			
			tk2dTextMesh t;
			t = DesSync.transform.Find("TextHp").GetComponent<tk2dTextMesh>();
			t.text = CharData.addHp.ToString();
			tk2dTextMesh max;
			max = DesSync.transform.Find("TextHpMax").GetComponent<tk2dTextMesh>();
			max.text = syncRate.maxAddHp.ToString();
			// Color rule used for every stat below: 0 or less is white, equal to the maximum is
			// gold, anything between is green.
			max.color = t.color = CharData.addHp <= 0 ? colorNull : CharData.addHp == syncRate.maxAddHp ? colorMax: colorAdd;

			t = DesSync.transform.Find("TextAtk").GetComponent<tk2dTextMesh>();
			t.text = CharData.addAtk.ToString();
			max = DesSync.transform.Find("TextAtkMax").GetComponent<tk2dTextMesh>();
			max.text = syncRate.maxAddAtk.ToString();
			max.color = t.color = CharData.addAtk <= 0 ? colorNull : CharData.addAtk== syncRate.maxAddAtk ? colorMax: colorAdd;

			t = DesSync.transform.Find("TextDef").GetComponent<tk2dTextMesh>();
			t.text = CharData.addDef.ToString();
			max = DesSync.transform.Find("TextDefMax").GetComponent<tk2dTextMesh>();
			max.text = syncRate.maxAddDef.ToString();
			max.color = t.color = CharData.addDef <= 0 ? colorNull : CharData.addDef == syncRate.maxAddDef ? colorMax: colorAdd;
			
			t = DesSync.transform.Find("TextRej").GetComponent<tk2dTextMesh>();
			t.text = CharData.addHel.ToString();
			max = DesSync.transform.Find("TextRejMax").GetComponent<tk2dTextMesh>();
			max.text = syncRate.maxAddHel.ToString();
			max.color = t.color = CharData.addHel <= 0 ? colorNull : CharData.addHel == syncRate.maxAddHel ? colorMax: colorAdd;
			
			tk2dSlicedSprite color;
			color = DesSync.transform.Find("ColorBarHp").GetComponent<tk2dSlicedSprite>();
			color.gameObject.SetActive(CharData.addHp > 0);
			if (CharData.addHp > 0) {
				color.SetSprite(CharData.addHp == syncRate.maxAddHp ? "bar color" : "bar color2");
				Vector2 v  = color.dimensions;
				// Bar width is 7 plus the filled share of 300: addHp 50 of maxAddHp 100 gives 157,
				// and a full bonus gives 307.
				v.x = 7f + ((float)CharData.addHp/(float)syncRate.maxAddHp) * 300;
				color.dimensions = v;
			}
			color = DesSync.transform.Find("ColorBarAtk").GetComponent<tk2dSlicedSprite>();
			color.gameObject.SetActive(CharData.addAtk > 0);
			if (CharData.addAtk > 0) {
				color.SetSprite(CharData.addAtk == syncRate.maxAddAtk ? "bar color" : "bar color2");
				Vector2 v  = color.dimensions;
				v.x = 7f + ((float)CharData.addAtk/(float)syncRate.maxAddAtk)*300;
				color.dimensions = v;
			}
			color = DesSync.transform.Find("ColorBarDef").GetComponent<tk2dSlicedSprite>();
			color.gameObject.SetActive(CharData.addDef > 0);
			if (CharData.addDef > 0) {
				color.SetSprite(CharData.addDef == syncRate.maxAddDef ? "bar color" : "bar color2");
				Vector2 v  = color.dimensions;
				v.x = 7f + ((float)CharData.addDef/(float)syncRate.maxAddDef)*300;
				color.dimensions = v;
				color.gameObject.SetActive(CharData.addDef > 0);
			}
			color = DesSync.transform.Find("ColorBarRej").GetComponent<tk2dSlicedSprite>();
			color.gameObject.SetActive(CharData.addHel > 0);
			if (CharData.addHel > 0) {
				color.SetSprite(CharData.addHel == syncRate.maxAddHel ? "bar color" : "bar color2");
				Vector2 v  = color.dimensions;
				v.x = 7f + ((float)CharData.addHel/(float)syncRate.maxAddHel)*300;
				color.dimensions = v;
			}

			TextMeshSync[0].text = CharData.addHp > 0 ? "+" + CharData.addHp : string.Empty;
			TextMeshSync[0].color = CharData.addHp <= 0 ? colorNull : CharData.addHp == syncRate.maxAddHp ? colorMax: colorAdd;
			TextMeshSync[1].text = CharData.addAtk> 0 ? "+" + CharData.addAtk : string.Empty;
			TextMeshSync[1].color =  CharData.addAtk <= 0 ? colorNull : CharData.addAtk== syncRate.maxAddAtk ? colorMax: colorAdd;
			TextMeshSync[2].text = CharData.addDef > 0 ? "+" + CharData.addDef : string.Empty;
			TextMeshSync[2].color =  CharData.addDef <= 0 ? colorNull : CharData.addDef == syncRate.maxAddDef ? colorMax: colorAdd;
			TextMeshSync[3].text = CharData.addHel > 0 ? "+" + CharData.addHel : string.Empty;
			TextMeshSync[3].color =  CharData.addHel <= 0 ? colorNull : CharData.addHel == syncRate.maxAddHel ? colorMax: colorAdd;
			
			// Breakthrough
			TextMeshBreak.text = CharData.breakMaxSync > 0 ? "+" + CharData.breakMaxSync * syncRate.breakHp : string.Empty;
			// Four lines of break bonus, each breakMaxSync times the per-stat break value:
			// breakMaxSync 3 with breakHp 20 shows "+60".
			TextMeshBreak.text += "\n" + (CharData.breakMaxSync > 0 ? "+" + CharData.breakMaxSync * syncRate.breakAtk : string.Empty);
			TextMeshBreak.text += "\n" + (CharData.breakMaxSync > 0 ? "+" + CharData.breakMaxSync * syncRate.breakDef : string.Empty);
			TextMeshBreak.text += "\n" + (CharData.breakMaxSync > 0 ? "+" + CharData.breakMaxSync * syncRate.breakHel : string.Empty);
			
			// The bonus labels show only when at least one add value makes the sum positive.
			int val = CharData.addHp + CharData.addAtk + CharData.addDef + CharData.addHel;
			for (int i=0; i<4; i++) {
				TextMeshSync[i].gameObject.SetActive(val > 0);
			}
			TextMeshBreak.gameObject.SetActive(CharData.breakMaxSync > 0);
			// The alternating blink runs only when both a break level and sync bonuses exist;
			// otherwise the visible labels stay at full alpha.
			if (CharData.breakMaxSync > 0 && val > 0)
				StartCoroutine(SyncRateEffect());
		} else {
			for (int i=0; i<4; i++) {
				TextMeshSync[i].gameObject.SetActive(false);
			}
			TextMeshBreak.gameObject.SetActive(false);
		}
		
		Vector3 Sc = new Vector3(1, 1, 1);
		// Exp needed for the current level and for the next, from the character's exp table.
		int ExpNow = AS_CharacterExpTable.instance.GetExp(CharDefine.expTableID, CharData.level);
		int ExpNext = AS_CharacterExpTable.instance.GetExp(CharDefine.expTableID, CharData.level + 1);
		
		if(ExpNext > 0 && CharData.level < CharDefine.maxLevel)
		{
			if(ExpNext - CharData.exp > 0)
				TextMeshExp.text = (ExpNext - CharData.exp).ToString();
			else
				TextMeshExp.text = "0";
		
			// Example: ExpNow 100, ExpNext 300, exp 150 shows 150 remaining and a cover of 1 -
			// 50/200 = 0.75; the cover shrinks as exp grows and is clamped to 0..1.
			Sc.x = 1.0f - (CharData.exp - ExpNow)/(float)(ExpNext - ExpNow);
			
			if(Sc.x < 0) Sc.x = 0;
			if(Sc.x > 1) Sc.x = 1;
		}
		else
		{
			// At max level, or when the table has no next value, the text is 0 and the cover is
			// collapsed.
			TextMeshExp.text = "0";
			Sc.x = 0;	
		}
		
		ExpBarCover.transform.localScale = Sc;
		
		// Page 1
		
		try {
			// Story text is keyed at 700000 plus the ID and wrapped at 21 per line; a failure is
			// logged and the previous text stays.
			TextMeshStory1.text = StringCommand.LimitMultiLine(ST.s(CharDefine.ID+700000), 21);
		} catch (Exception e) {
			AS_Log.Error("Exception:" + e.ToString());
		}

		// The background is rebuilt only when the element changes. The old copy is deactivated and
		// a new clone of DummyBG takes its place.
		if (curBGID != (int)CharDefine.element1) {
			curBGID = (int)CharDefine.element1;
			
			if (curBGID < 0 || curBGID > 5)
				curBGID = 0;

			if (CharBG != null)
				CharBG.SetActive(false);

			CharBG = Instantiate(DummyBG) as GameObject;
			CharBG.SetActive(true);
			CharBG.transform.parent = DummyBG.transform.parent;
			CharBG.transform.localPosition = DummyBG.transform.localPosition;

			MeshRenderer mr = CharBG.GetComponent<MeshRenderer>();

			mr.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
			mr.renderer.material.mainTexture = Resources.Load("CharBG/" + eleBG[(int)CharDefine.element1],typeof(Texture)) as Texture;

			// A missing element texture falls back to the light background.
			if (mr.renderer.material.mainTexture == null) {
				mr.renderer.material.mainTexture = Resources.Load("CharBG/Gamebg_ele-light",typeof(Texture)) as Texture;
			}
			mr.renderer.enabled	= true;

			// Placed by the Skill layer's world y plus 1100, keeping OrgBG's depth.
			float temp = SkillLayer.transform.position.y + 1100f;

			CharBG.transform.localPosition = new Vector3(0, temp, OrgBG.z);

		}

		if (curBGEffID != (int)CharDefine.element1) {
			curBGEffID = (int)CharDefine.element1;

			if (BGEffect != null)
				BGEffect.SetActive(false);

			GameObject goObject;
			
			goObject = Resources.Load("Prefabs/" + BGEff[(int)CharDefine.element1], typeof(GameObject)) as GameObject;
			BGEffect		= (GameObject)Instantiate(goObject);
			BGEffect.SetActive(false);
			BGEffect.name = BGEff[(int)CharDefine.element1];
			// Parented under CharBG, so it relies on the background block above having run for
			// this element.
			BGEffect.transform.parent		= CharBG.transform;
			BGEffect.transform.localPosition = goObject.transform.localPosition - new Vector3(0, 0, 2);
		
			// The effect stays inactive until the intro scale has finished.
			StartCoroutine(BGEffectWait());
		}

		// Always requested; LoadCharFull returns at once when this ID is already shown.
		StartCoroutine(LoadCharFull(CharDefine.ID));
	}

	private IEnumerator BGEffectWait()
	{
		// Keeps the particle effect hidden while the popup is still growing, then turns it on.
		if (BGEffect != null) {
			while (!CharStatusFadeInOut.IsScaleEnd())
				yield return null;
		
			BGEffect.SetActive(true);
		}
	}
	
	/// <summary>
	/// Blinks the break label and the four sync labels in turn, forever, starting with the break
	/// label.
	/// </summary>
	private IEnumerator SyncRateEffect()
	{
		float t = 0;
		bool B = false;
		tk2dTextMesh[] syncT = null;
		tk2dTextMesh[] Break = new tk2dTextMesh[] { TextMeshBreak };
		
		// 數值初始化為0
		for (int i=0; i<4; i++)
		{
			Color c = TextMeshSync[i].color;
			c.a = 0;
			TextMeshSync[i].color = c;
		}
		Color bc = TextMeshBreak.color;
		bc.a = 0;
		TextMeshBreak.color = bc;
		
		while (true) {
			// Time runs at 0.75 per second and wraps at 2, so each group gets about 2.67 s. On
			// wrap the group just shown drops to alpha 0 and B flips to the other group.
			t += Time.deltaTime * 0.75f;
			
			// 數值歸0
			if (t > 2.0f) {
				t -= 2.0f;

				if (syncT != null) {
					// Set <syncT> 
					for (int i=0; i<syncT.Length; i++)
					{
						Color c = syncT[i].color;
						c.a = 0;
						syncT[i].color = c;
					}
				}
				// 交換
				B = !B;
			}
			
			// Alpha is 2(2t - t²) capped at 1: 0 at t 0, full from about t 0.29 to 1.71, back to 0
			// at t 2.
			float alpa = (-1*t*t + 2*t) * 2;
			alpa = alpa > 1 ? 1 : alpa;
			
			syncT = B ? TextMeshSync : Break;
			// Set <syncT> 
			for (int i=0; i<syncT.Length; i++)
			{
				Color c = syncT[i].color;
				c.a = alpa;
				syncT[i].color = c;
			}
			
			yield return null;
		}
	}

	private IEnumerator LoadCharFull(int id)
	{
		// The same image is not downloaded twice in a row.
		if (curCharID == id)
			yield break;
		curCharID = id;

		MeshRenderer Mr, Mr2;
		Mr = DummyMonster.transform.Find("CharFull").GetComponent<MeshRenderer>();
		DummyMonster.SetActive(true);
		Mr.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		Mr.renderer.material.color = new Color(1,1,1,1);
		// Both renderers stay hidden until a texture arrives.
		Mr.renderer.enabled	= false;
		
		Mr2 = DummyShadow.transform.Find("CharFullShadow").GetComponent<MeshRenderer>();
		DummyShadow.SetActive(true);
		Mr2.renderer.material.shader = Shader.Find("Unlit2DShadow");
		Mr2.renderer.material.color = new Color(1,1,1,1);
		Mr2.renderer.enabled = false;

		
		// 從網路取得
		TextureLoaderClass TL = gameObject.GetComponent<TextureLoaderClass>();

		// Start load at first
		LoadCharComplete = false;
		// LoadCharComplete is cleared before the load starts, so Effect waits for this download.
		TL.CharFull(id, true);

		// Wait to finish loading
		while (TL.Loaded == false) {
			yield return null;
		}

		// Set even when no texture came back, so the intro never waits forever; the character then
		// stays hidden.
		LoadCharComplete = true;

		Mr.renderer.material.mainTexture = Mr2.renderer.material.mainTexture = TL.texture;
		// The loader is reset only after its texture reference has been copied to both materials.
		TL.Reset();

		if (Mr.renderer.material.mainTexture != null) {
			Mr.renderer.enabled = true;
			Mr2.renderer.enabled = true;

			float PosY, PosYShd;
			
			Mr2.transform.localPosition =
			Mr.transform.localPosition = new Vector3(0, Mr.renderer.material.mainTexture.height * 0.5f, 0);
			Mr2.transform.localScale = 
			Mr.transform.localScale = new Vector3(Mr.renderer.material.mainTexture.width, Mr.renderer.material.mainTexture.height, 1);
			
			// For 2048
			PosY = SkillLayer.transform.position.y;
			PosYShd = PosY;
			
			// Height picks the offset above the Skill layer: 1024 adds 340 (shadow 110 more), 512
			// adds 440 (shadow 57 more), others add 480 (shadow 8 more). For a Skill y of -500 and
			// a 1024 texture, that gives -160 and -50.
			if (Mr.renderer.material.mainTexture.height == 1024) {
				PosY += 340;
				PosYShd = PosY + 110;
			} else if (Mr.renderer.material.mainTexture.height == 512) {
				PosY += 440;
				PosYShd = PosY + 57;
			} else {
				PosY += 480;
				PosYShd = PosY + 8;
			}
			
			AS_CharPosDefine p;
			if(AS_CharacterFullPosTable.Instance.PosTable.TryGetValue(id, out p)) {
				// A table entry with zero position and an equal shadow position keeps its x and
				// scale but takes the computed heights.
				if (p.Pos == Vector3.zero && p.PosShd == p.Pos) {
					p.Pos.y = PosY;
					p.PosShd.y = PosYShd;
				}
				DummyMonster.transform.localPosition = new Vector3(p.Pos.x, p.Pos.y, OrgMonster.z);
				DummyShadow.transform.localPosition = new Vector3(p.PosShd.x, p.PosShd.y, OrgShadow.z);

				DummyMonster.transform.localScale = p.Scale;
				DummyShadow.transform.localScale = p.ScaleShd;
			} else {
				DummyMonster.transform.localPosition = new Vector3(0, PosY, OrgMonster.z);
				DummyShadow.transform.localPosition = new Vector3(0, PosYShd, OrgShadow.z);
			}
			
		}
	}
	

	/// <summary>
	/// Close the detail popups, or the char status page.
	/// </summary>
	public void BackButton()
	{
		// Each press closes one open detail popup, checked in the order type, terrain, ability.
		// Only when none is open does the page close.
		if (DesType.activeSelf) {
			DesTypeFadeInOut.ScaleHideEffect();
			return ;
		} else if (DesTerrian.activeSelf) {
			DesTerrianFadeInOut.ScaleHideEffect();
			return ;
		} else if (DesAbility.activeSelf) {
			DesAbilityFadeInOut.ScaleHideEffect();
			return ;
		}
			
		if (CharBG != null) {
			Destroy(CharBG);
			CharBG = null;
		}
		
		CharStatusLayer.SetActive(false);
		DestroyUI();

		// Unloads the textures and background no longer referenced after the page is destroyed.
		Resources.UnloadUnusedAssets();

	}

	public void NextButton()
	{
		// Ignored while any page is still sliding, so a turn never starts from a half-moved
		// layout.
		if (!StatusFadeInOut.IsMoveEnd() 
		    || !Story1FadeInOut.IsMoveEnd()
		    || AS_GlobalData.Instance.syncRateUIEnabled && !DesSyncFadeInOut.IsMoveEnd())
			return ;
		
		if (curPage >= MaxPage)
			return;

		curPage = curPage < MaxPage ? curPage+1 : MaxPage;
		
		shareButton.SetActive(false);
		
		// Every page moves 1100 to the left at speed 4000, keeping the spacing set in ShowStatue.
		StatusFadeInOut.MoveEffect(StatusFadeInOut.transform.localPosition.x,StatusFadeInOut.transform.localPosition.x-1100f, 4000);
		if (AS_GlobalData.Instance.syncRateUIEnabled)
			DesSyncFadeInOut.MoveEffect(DesSyncFadeInOut.transform.localPosition.x,DesSyncFadeInOut.transform.localPosition.x-1100f, 4000);
		Story1FadeInOut.MoveEffect(Story1FadeInOut.transform.localPosition.x,Story1FadeInOut.transform.localPosition.x-1100f, 4000);
		
		// Next hides on the last page; Last shows since at least one page is now behind.
		NextButtonLayer.SetActive((curPage < MaxPage));
		LastButtonLayer.SetActive(true);
	}

	public void LastButton()
	{
		if (!StatusFadeInOut.IsMoveEnd() 
		    || !Story1FadeInOut.IsMoveEnd()
		    || AS_GlobalData.Instance.syncRateUIEnabled && !DesSyncFadeInOut.IsMoveEnd())
			return ;
		
		if (curPage <= 0)
			return;

		curPage = curPage > 0 ? curPage-1 : 0;
		
		shareButton.SetActive(false);
		
		StatusFadeInOut.MoveEffect(StatusFadeInOut.transform.localPosition.x,StatusFadeInOut.transform.localPosition.x+1100f, 4000);
		if (AS_GlobalData.Instance.syncRateUIEnabled)
			DesSyncFadeInOut.MoveEffect(DesSyncFadeInOut.transform.localPosition.x,DesSyncFadeInOut.transform.localPosition.x+1100f, 4000);
		Story1FadeInOut.MoveEffect(Story1FadeInOut.transform.localPosition.x,Story1FadeInOut.transform.localPosition.x+1100f, 4000);
		
		NextButtonLayer.SetActive(true);
		LastButtonLayer.SetActive((curPage > 0));
	}
	
	public void DragButtonDown()
	{
		DragDown = true;
	}
	public void DragButtonRelease()
	{
		DragDown = false;
		// Snaps the handle back so the next drag measures from rest.
		DragButton.transform.localPosition = DragOrgPos;
	}
	public void DesTypeButton()
	{
		DesType.SetActive(true);
		DesTypeFadeInOut.ScaleEffect(0.1f, 1.15f, 5.0f);
	}
	public void DesTerrianButton()
	{
		DesTerrian.SetActive(true);
		DesTerrianFadeInOut.ScaleEffect(0.1f, 1.15f, 5.0f);
	}
	public void DesAbilityButton()
	{
		DesAbility.SetActive(true);
		DesAbilityFadeInOut.ScaleEffect(0.1f, 1.15f, 5.0f);
	}
	
	public void LockButton()
	{
		// Toggles the stored lock for curCharUID and swaps the icon to match.
		if (AS_GlobalData.Instance.GetLockChar(curCharUID)) {
			AS_GlobalData.Instance.UnLockChar(curCharUID);
			CharStatusLayer.transform.Find("Status/LockButton/ButtonGraphic").GetComponent<tk2dSprite>().SetSprite("Icon_Unlock");
		} else {
			AS_GlobalData.Instance.LockChar(curCharUID);
			CharStatusLayer.transform.Find("Status/LockButton/ButtonGraphic").GetComponent<tk2dSprite>().SetSprite("Icon_Lock");
		}

		// Lets the caller refresh its own view of the UID.
		if (LockCharCallBack != null) {
			LockCharCallBack(curCharUID);
		}
	}

	public void ShareToFB()
	{
		// ConfirmedShareFB runs only if the player confirms the dialog.
		AS_MessageDialogClass.Show(ST.sys(527), new Vector3(0, 0, - 655), ConfirmedShareFB, null);
	}

	private void ConfirmedShareFB()
	{
		// Posts at once when a session exists; otherwise it logs in with the listed permissions
		// and LoginCallback continues.
		if (FB.IsLoggedIn) {
			postFeed();
		}
		else {
			AS_ConnectingMsgClass.Show();
			FB.Login("email,publish_actions,user_friends,user_likes", LoginCallback);
		}
	}

	private void LoginCallback(FBResult result)
	{
		AS_Log.Log("LoginCallback " + result.Text);

		AS_ConnectingMsgClass.hide();
		
		// A failed or cancelled login just hides the connecting message.
		if (FB.IsLoggedIn)
			postFeed();
	}

	private void postFeed()
	{
		AS_Log.Log("Posting Feed");
		StartCoroutine (screenShotFB());
	}

	private IEnumerator screenShotFB()
	{
		// Hidden first and then one second plus end of frame awaited, so the capture is taken from
		// a finished frame without these buttons.
		shareButton.SetActive(false);
		backButton.SetActive(false);

		yield return new WaitForSeconds(1f);
		yield return new WaitForEndOfFrame();
		Texture2D tex;
		tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect (0,0, Screen.width, Screen.height),0,0);
		tex.Apply();
		byte[] screenshot = tex.EncodeToPNG();
		
		WWWForm wwwForm = new WWWForm();
		// The PNG goes in the "image" field, named from the player UID and the current tick count.
		wwwForm.AddBinaryData("image", screenshot, AS_GlobalData.Instance.playerData.UID.ToString()+ "_" + System.DateTime.Now.ToLocalTime().Ticks.ToString() + ".png");

		FBCaption.SetActive(true);
		CaptionText.text = string.Empty;
		strOutput = string.Empty;
		keyboard = TouchScreenKeyboard.Open(strOutput, TouchScreenKeyboardType.Default, false, true, false, false);
		Input.imeCompositionMode = IMECompositionMode.On;
		
		bool bExit = false;
		int lbCount = 0;
		while (bExit == false) {
			// Polls until OK or Cancel, mirroring the keyboard text into the caption each frame.
			while (bFBOK == false && bFBCancel == false) {
				if (keyboard.active) {
					CaptionText.text = keyboard.text;
					strOutput = keyboard.text;
					
					lbCount = keyboard.text.Length / 18;
					for (int i=1; i<=lbCount; i++) {
						// Inserts a break after every 18 characters, shifting by the breaks
						// already added: 40 characters get breaks at 18 and 37.
						CaptionText.text = CaptionText.text.Insert(i*18+i-1, System.Environment.NewLine);
					}
				}
				yield return null;
			}

			// FBOK
			if (bFBOK == true) {
				// Only the raw keyboard text, without the inserted breaks, goes into the message
				// field.
				wwwForm.AddField("message", strOutput);
				
				// On error the reply is logged and nothing else happens; otherwise the photo id is
				// logged and a success dialog shown.
				FB.API("me/photos", Facebook.HttpMethod.POST, delegate(FBResult result) {
					if (result.Error != null) {
						AS_Log.Error(result.Error);
						return;
					}
					
					var d = (System.Collections.IDictionary) Json.Deserialize(result.Text);
					AS_Log.Log("Photoid: " + d["id"]);
					AS_MessageDialogClass.Show(ST.sys(528), new Vector3(0, 0, -650),null,null,true);
					
				}, wwwForm);
				
				// The share command is sent as soon as the post is issued, not after its callback.
				AS_Client.NewSeqNo();
				ClienFbShareChar();
			}
			// The outer loop runs exactly once.
			bExit = true;
		}

		backButton.SetActive(true);
		FBCaption.SetActive(false);
		// Flags are cleared for the next share; the share button stays hidden afterwards.
		shareButton.SetActive(false);
		bFBOK = false;
		bFBCancel = false;
	}
	
	public void FBOKButton()
	{
		bFBOK = true;
	}
	
	public void FBCancelButton()
	{
		bFBCancel = true;
	}
	
	public void InputButton()
	{
		// Reopens the keyboard on the current caption so editing continues from it.
		keyboard = TouchScreenKeyboard.Open(strOutput, TouchScreenKeyboardType.Default, false, true, false, false);
		Input.imeCompositionMode = IMECompositionMode.On;
	}


	public void ClienFbShareChar()
	{
		StartCoroutine (SendClienFbShareChar());
	}

	private IEnumerator SendClienFbShareChar()
	{
		// Logs a statistics event, then sends charUID and charID and polls each frame for a reply.
		AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "sharesend");

		AS_ClientFbShareChar command = new AS_ClientFbShareChar();
		
		// Send
		command.Execute(charUID, charID);
		
		do {
			
			yield return null;
			
			// On timeout it hands ClienFbShareChar to ReConnecting as the retry action and stops.
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClienFbShareChar);
				yield break ;
			}
		} while (command.CheckReply() == false);
		
		AS_ConnectingMsgClass.hide();
		
		// An unparsable reply shows the connecting message and offers the same retry.
		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			
			AS_ConnectingMsgClass.Show();
			
			AS_ConnectingMsgClass.ReConnecting(ClienFbShareChar);
			
			yield break ;
		}
	}


	/// <summary>
	/// Scrolls the skill and leader-skill descriptions sideways when either is longer than 50
	/// units, as measured by StringCommand.GetLimit; only the long ones move and fade.
	/// </summary>
	private IEnumerator startSkillTextHints()
	{
		Transform tfSkD		= SkillLayer.transform.Find("SkillDes");
		Transform tfLSkD	= SkillLayer.transform.Find("LeaderSkillDes");
		
		TextMesh tmsk	= tfSkD.GetComponent<TextMesh>();
		TextMesh tmlsk	= tfLSkD.GetComponent<TextMesh>();
		
		int skDLen		= StringCommand.GetLimit(tmsk.text);
		int LskDLen		= StringCommand.GetLimit(tmlsk.text);
		
		if (skDLen <= 50 && LskDLen <= 50)
			yield break;
		
		// Starts after a two-second pause, then moves left at 100 units per second from x -480.
		yield return new WaitForSeconds(2.0f);

		int LenMax = skDLen > LskDLen ? skDLen : LskDLen;
		float x = -480f;
		float alp = 1;

		while (true) {
			x -= 100 * Time.deltaTime;
			
			// The stop point grows with the longer text: LenMax 60 stops at -480 - 12*20 = -720,
			// reached after 2.4 s.
			if (x < -480f + (LenMax - 48 ) * -20f) {
				// Rightst stop wait, then we will hide it.
				yield return new WaitForSeconds(2.0f);
				
				// Hide the text
				alp = 1f;
				// Fades out over about a third of a second, then jumps back to -480.
				do {
					alp -= (Time.deltaTime * 3.0f);
					alp = alp < 0 ? 0 : alp;
					
					if (skDLen > 50) {
						Color _c = tmsk.color;
						_c.a = alp;
						tmsk.color = _c;
					}
					
					if (LskDLen > 50) {
						Color _c = tmlsk.color;
						_c.a = alp;
						tmlsk.color = _c;
					}
					
					yield return null;
				}
				while (alp > 0f);
				
				// reset position
				x = -480f;
			}
			
			if (skDLen > 50) {
				Vector3 _v = tfSkD.localPosition;
				_v.x = x;
				tfSkD.localPosition = _v;
			}
			
			if (LskDLen > 50) {
				Vector3 _v = tfLSkD.localPosition;
				_v.x = x;
				tfLSkD.localPosition = _v;
			}
			
			// show hints
			if (x == -480f) {
				// Reached only after a reset, because the loop's first pass has already moved x
				// below -480. The text then waits 0.3 s, fades in over about a third of a second
				// and holds for 2 s before scrolling again.
				yield return new WaitForSeconds(0.3f);
				
				// Show the text
				alp = 0.0f;
				do {
					alp += (Time.deltaTime * 3.0f);
					alp = alp >= 1 ? 1 : alp;
					
					if (skDLen > 50) {
						Color _c = tmsk.color;
						_c.a = alp;
						tmsk.color = _c;
					}
					
					if (LskDLen > 50) {
						Color _c = tmlsk.color;
						_c.a = alp;
						tmlsk.color = _c;
					}
					yield return null;
				}
				while (alp < 1f);
				
				// delay
				yield return new WaitForSeconds(2.0f);
				
			}
			yield return null;
		}
		
	}	
}
