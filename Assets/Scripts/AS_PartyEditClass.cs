/*
 * Runs the party-edit screen: a 3x3 grid of slots for one of five teams, a card panel for the
 * selected slot's character, a leader-skill bar and a total-cost bar. Awake caches the prefab's
 * child objects by path. Show slides the team and cost bars in and starts the LoadTeam coroutine,
 * which rebuilds every slot, loads character models one at a time through the shared bundle
 * loader, and then slides the grid and card panels in. Update polls flags set by handlers:
 * WaitTeam reloads after a team switch slides out, WaitFadeOut finishes a hide, InfoButton tracks
 * a long press, and BGScrDragDown turns a sideways drag into a team change. Edits are written
 * straight into globalData.partyData[m_CurTeam], and member changes go through the CharListMain
 * popup, which returns through UIDSelectCallBack.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The most recent component to run Awake is published through the static instance field, and
/// OnDestroy clears it, so other screens reach the layer through AS_PartyEditClass.instance.
/// </summary>
public class AS_PartyEditClass : MonoBehaviour {
  private AS_GlobalData globalData;

  public GameObject PartyEditLayer;
  private AS_CharacterListPartyClass CharListMain;
  private GameObject TitleLayer;

  /// <summary>
  /// Holds one entry per team: the select button that is shown for teams not selected, and the
  /// check mark that is shown only for the current team.
  /// </summary>
  private GameObject[] TeamButton = new GameObject[5];
  private GameObject[] TeamCheck = new GameObject[5];
  /// <summary>
  /// Holds the root object of each slot; their local positions place the leader mark and serve as
  /// drop targets in SlotBtnDrop.
  /// </summary>
  private GameObject[] Slot = new GameObject[AS_Define.MAX_PARTY_SLOT];

  private GameObject PlayerCost;
  private UIFadeInOut PlayerCostFadeInOut;
  private tk2dTextMesh TextCostTotal;

  private TextMesh textLeaderSkill;
  private TextMesh textLeaderSkillDec;

  private UIFadeInOut TeamFadeInOut;
  private GameObject LeaderSlotMark;
  private GameObject FriendSprite;

  /// <summary>
  /// Holds the draggable button of each slot; its local offset from the slot root is the drag
  /// distance that SlotBtnDrop measures.
  /// </summary>
  private tk2dUIUpDownButton[] buttonChar = new tk2dUIUpDownButton[AS_Define.MAX_PARTY_SLOT];
  /// <summary>
  /// Each holder's AniIcon references the model or friend-sprite clone shown in the slot; this
  /// class creates and destroys those clones.
  /// </summary>
  private PartyAnimationIcon[] IconChar = new PartyAnimationIcon[AS_Define.MAX_PARTY_SLOT];
  private GameObject[] buttonUpCharSprite = new GameObject[AS_Define.MAX_PARTY_SLOT];
  private GameObject[] buttonDownCharSprite = new GameObject[AS_Define.MAX_PARTY_SLOT];
  private GameObject[] buttonSlot = new GameObject[AS_Define.MAX_PARTY_SLOT];
  private tk2dTextMesh[] textSlotLevel = new tk2dTextMesh[AS_Define.MAX_PARTY_SLOT];
  private tk2dTextMesh[] textSlotCost = new tk2dTextMesh[AS_Define.MAX_PARTY_SLOT];
  private tk2dSprite[] iconSlotEle = new tk2dSprite[AS_Define.MAX_PARTY_SLOT];

  /// <summary>
  /// Holds the slot frame sprite, the Buf overlay that is shown on empty non-friend slots, and the
  /// IconAdd marker that LoadSlotBG shows for frame indexes 1 and 2.
  /// </summary>
  private tk2dSlicedSprite[] SlotBGScript = new tk2dSlicedSprite[AS_Define.MAX_PARTY_SLOT];
  private GameObject[] SlotBuf = new GameObject[AS_Define.MAX_PARTY_SLOT];
  private GameObject[] SlotAddScript = new GameObject[AS_Define.MAX_PARTY_SLOT];

	private UIFadeInOut SlotFadeInOut;
	private Transform BGDragButton;
	
	private tk2dTextMesh textCost;
	private tk2dTextMesh textValue;

  /// <summary>
  /// Rows are ordered HP, ATK, DEF, HEL, matching the lines of textValue and the
  /// addHp/addAtk/addDef/addHel fields.
  /// </summary>
  private tk2dTextMesh[] TextMeshSync = new tk2dTextMesh[4];
  private tk2dTextMesh TextMeshBreak;

  private tk2dTextMesh textLevel;

  private GameObject IconFd;
	private TextMesh textName;
  private TextMesh textNameShd;
	private GameObject LeaderMark;

	private GameObject CharIconButton;
  private tk2dSprite CharElementScript;
  private MeshRenderer MeshIcon;

  /// <summary>
  /// Rarity stars; LoadCardInfo shows the first def.rare of them.
  /// </summary>
  private GameObject[] Star = new GameObject[8];

  private UIFadeInOut InfoFadeInOut;
  private GameObject SlotSkill;
  private GameObject textSlotSkillIcon;
  private TextMesh textSlotSkillName;
  private TextMesh textSlotSkillDec;
  private GameObject SkillActiveOn;
  private GameObject SkillActiveOff;
  private GameObject CharChangeButton;

  private GameObject LeaderChangeButton;

  /// <summary>
  /// Index into globalData.partyData for the team being edited, from 0 to 4.
  /// </summary>
  private int m_CurTeam = 0;
  /// <summary>
  /// Selected slot in the grid; it gets the highlighted frame (LoadSlotBG index 4) and drives the
  /// card panel.
  /// </summary>
  private int m_CurSlot = 0;

  /// <summary>
  /// Character table ID of the model in each slot, 0 for empty or friend slots; Exchange swaps it
  /// together with the models, and Update clears it when the layer closes.
  /// </summary>
  private int[] SlotCharID = new int[AS_Define.MAX_PARTY_SLOT];

  /// <summary>
  /// Written by LeaderChange and passed to LoadCardInfo.
  /// </summary>
  private int leaderUID = 0;
  private int curPartyToSend;
  /// <summary>
  /// Long-press state: InfoButtonDown sets InfoButton, Update adds frame time to HoldTime, and
  /// InfoButtonUp resets both.
  /// </summary>
  private bool InfoButton = false;
  private float HoldTime = 0.0f;
  /// <summary>
  /// Set by DoHide; while set, Update waits for the three panels to finish sliding out, and team
  /// clicks and drags are ignored.
  /// </summary>
  private bool WaitFadeOut = false;
  /// <summary>
  /// Set by TeamButtonClick; Update starts LoadTeam once the slot grid has finished sliding out.
  /// </summary>
  private bool WaitTeam = false;
  /// <summary>
  /// False while LoadTeam is rebuilding slots, so team clicks are ignored until models have loaded.
  /// </summary>
  private bool Loaded = true;

  /// <summary>
  /// Drag state for the background scroll button; BGScrOrgPos is its rest position, used both for
  /// the ±175 threshold and for snapping back.
  /// </summary>
  private bool BGScrDragDown = false;
  private Vector3 BGScrOrgPos;
  public static AS_PartyEditClass instance;

  /// <summary>
  /// Shared loader for battle-character models; it holds one pending load, so the callers Reset it,
  /// load, wait and Reset again one character at a time.
  /// </summary>
  private AS_AssetsBundleBattleCharLoaderClass bundleLoader = null;

	/// <summary>
	/// Every lookup below relies on fixed child names in the prefab; Find returns null for a
	/// missing child, and the chained .gameObject or GetComponent then throws.
	/// </summary>
	void Awake() {
		instance = this;
    CharListMain = AS_CharacterListPartyClass.instance;
		// Fetched by scene search; other methods here use AS_GlobalData.Instance, and both are
		// read as the same party data.
		globalData = (AS_GlobalData)UnityEngine.Object.FindObjectOfType(typeof(AS_GlobalData));
    TitleLayer = PartyEditLayer.transform.Find("Title").gameObject;
    PlayerCost = PartyEditLayer.transform.Find("Cost_BG").gameObject;
    PlayerCostFadeInOut = PlayerCost.GetComponent<UIFadeInOut>();
    TextCostTotal = PlayerCost.transform.Find("TextPartyCost").GetComponent<tk2dTextMesh>();
    Transform Member3x3 = PartyEditLayer.transform.Find("Member3x3").transform;
    FriendSprite = Member3x3.FindChild("FriendSprite").gameObject;
    // Hidden template; LoadSlot clones it into whichever slot is the friend slot.
    FriendSprite.SetActive(false);
    for (int i=0; i< AS_Define.MAX_PARTY_SLOT; i++) {
      // Slot children are named from Slot_1, so array index i maps to "Slot_" + (i+1).
      Transform Slot_x = Member3x3.FindChild("Slot_"+(i+1)).transform;
      Slot[i] = Slot_x.gameObject;
      buttonSlot[i] = Slot_x.FindChild("SlotButton").gameObject;
      buttonChar[i] = Slot_x.FindChild("CharDraggableButton").GetComponent<tk2dUIUpDownButton>();
      IconChar[i] = buttonChar[i].transform.Find("AnimationIcon").GetComponent<PartyAnimationIcon>();

      textSlotLevel[i] = Slot_x.FindChild("TextLevel").GetComponent<tk2dTextMesh>();
      textSlotCost[i] = Slot_x.FindChild("TextCost").GetComponent<tk2dTextMesh>();
      iconSlotEle[i] = Slot_x.FindChild("Element").GetComponent<tk2dSprite>();

      SlotBGScript[i] = Slot_x.FindChild("BG").GetComponent<tk2dSlicedSprite>();
      SlotBuf[i] = SlotBGScript[i].transform.Find("Buf").gameObject;
      SlotAddScript[i] = SlotBGScript[i].transform.Find("IconAdd").gameObject;
    }
    LeaderSlotMark = Member3x3.FindChild("LeaderMark").gameObject;
		SlotFadeInOut = Member3x3.GetComponent<UIFadeInOut>();
		BGDragButton = Member3x3.Find("BGScrollButton");
		// Recorded once so that Update can measure how far the button has been dragged and
		// DragButtonRelease can put it back.
		BGScrOrgPos = BGDragButton.localPosition;

    Transform PartyCardInfo = PartyEditLayer.transform.Find("PartyCardInfo").transform;
		textCost = PartyCardInfo.FindChild("TextCost").GetComponent<tk2dTextMesh>();
		textValue = PartyCardInfo.FindChild("TextValue").GetComponent<tk2dTextMesh>();
    TextMeshSync[0] = PartyCardInfo.Find("SyncRateHp").GetComponent<tk2dTextMesh>();
    TextMeshSync[1] = PartyCardInfo.Find("SyncRateAtk").GetComponent<tk2dTextMesh>();
    TextMeshSync[2] = PartyCardInfo.Find("SyncRateDef").GetComponent<tk2dTextMesh>();
    TextMeshSync[3] = PartyCardInfo.Find("SyncRateHel").GetComponent<tk2dTextMesh>();
    TextMeshBreak = PartyCardInfo.Find("SyncRateBreak").GetComponent<tk2dTextMesh>();
		textLevel = PartyCardInfo.FindChild("TextLevel").GetComponent<tk2dTextMesh>();
		textName = PartyCardInfo.FindChild("TextName").GetComponent<TextMesh>();
		textNameShd = PartyCardInfo.FindChild("TextNameShd").GetComponent<TextMesh>();
		IconFd = PartyCardInfo.FindChild("IconFriend").gameObject;
    Transform Stars = PartyCardInfo.FindChild("Star").transform;
    for (int i=0; i<8; i++) {
      Star[i] = Stars.Find("Star_"+(i+1)).gameObject;
    }

		CharChangeButton = PartyCardInfo.FindChild("ButtonChange").gameObject;
		LeaderChangeButton = PartyCardInfo.FindChild("ButtonLeader").gameObject;
		LeaderMark = PartyCardInfo.FindChild("Leader").gameObject;
		CharIconButton = PartyCardInfo.FindChild("CharIconButton").gameObject;
    CharElementScript = CharIconButton.transform.Find("ButtonGraphic/ElementCover").GetComponent<tk2dSprite>();
		MeshIcon = CharIconButton.transform.Find("ButtonGraphic/Icon").GetComponent<MeshRenderer>();
    // Switches the icon material to Unlit/Transparent so that the texture LoadCardInfo assigns
    // draws with its alpha and without lighting.
    MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");
    InfoFadeInOut = PartyCardInfo.GetComponent<UIFadeInOut>();
    SlotSkill = PartyCardInfo.FindChild("SlotSkill").gameObject;
    textSlotSkillIcon = SlotSkill.transform.FindChild("SkillIcon").gameObject;
    textSlotSkillName = SlotSkill.transform.FindChild("SkillName").GetComponent<TextMesh>();
    textSlotSkillDec = SlotSkill.transform.FindChild("SkillDes").GetComponent<TextMesh>();
    SkillActiveOn = SlotSkill.transform.FindChild("ActiveOn").gameObject;
    SkillActiveOff = SlotSkill.transform.FindChild("ActiveOff").gameObject;

    Transform Team = PartyEditLayer.transform.Find("TeamButtonBar").transform;
    textLeaderSkill = Team.Find("LeaderSkillName").GetComponent<TextMesh>();
    textLeaderSkillDec = Team.Find("LeaderSkillDes").GetComponent<TextMesh>();
    // Team bar children are named Team1 to Team5, each holding a SelectButton and a Check.
    for (int i=0; i<5; i++) {
      TeamButton[i] = Team.Find("Team" + (i+1) + "/SelectButton").gameObject;
      TeamCheck[i] = Team.Find("Team" + (i+1) + "/Check").gameObject;
    }
    TeamFadeInOut = Team.GetComponent<UIFadeInOut>();

    bundleLoader = gameObject.GetComponent<AS_AssetsBundleBattleCharLoaderClass>();
    m_CurTeam = 0;
    m_CurSlot = 0;
	}

	void Start () {
    Init();
	}

	void OnDestroy () {
    instance = null;
	}

  void Init() {
    // Places the cost bar at half the UI height minus 426; for example, a UI height of 960 gives y
    // = 54. Show changes only its x, so this y stays.
    float hui = ScreenCmd.HightUI();
    Vector3 PCostpos = PlayerCost.transform.localPosition;
    PCostpos.y = (hui*0.5f)-426.0f;
    PlayerCost.transform.localPosition = PCostpos;
  }

  /// <summary>
  /// Runs each time this component is disabled: it drops any half-finished model load and saves the
  /// global data.
  /// </summary>
  void OnDisable() {
    if(bundleLoader)
      bundleLoader.Reset();
    AS_GlobalData.Instance.Save();
  }

	void Update () {
    // A press held for more than 0.5 s opens the status view for the character in the current slot
    // once; the flag is cleared so it does not fire again until the next press.
    if (InfoButton) {
      HoldTime+=Time.deltaTime;
      if (HoldTime>0.5f) {
        InfoButton = false;
        HoldTime = 0.0f;
        AS_PartyData ptyData = globalData.partyData[m_CurTeam];
        AS_CharStatusClass.Show(ptyData.charUID[m_CurSlot], null);
      }
    }

    // Finishes a hide only after the slot, card and team panels have all stopped moving; the cost
    // bar is not waited on.
    if (WaitFadeOut && SlotFadeInOut.IsMoveEnd() 
      && InfoFadeInOut.IsMoveEnd() && TeamFadeInOut.IsMoveEnd()) {
      WaitFadeOut = false;
			PartyEditLayer.SetActive(false);
      // Destroys every model clone and zeroes SlotCharID so that the next Show starts from empty
      // slots.
      for (int i=0; i< AS_Define.MAX_PARTY_SLOT; i++) {
        if (IconChar[i].AniIcon != null) {
          DestroyObject(IconChar[i].AniIcon);
          IconChar[i].AniIcon = null;
        }
        SlotCharID[i] = 0;
      }
      // Returns TitleLayer under PartyEditLayer before telling the main button bar that the hide
      // is complete.
      TitleLayer.transform.parent = PartyEditLayer.transform;
      AS_MainButtonBarClass.instance.HideComplete();
    }

    // A team switch waits only for the slot grid to finish sliding out before the new team is
    // loaded.
    if (WaitTeam && SlotFadeInOut.IsMoveEnd()) {
      WaitTeam = false;
      StartCoroutine("LoadTeam");
    }

    // A drag of more than 175 units to the right moves to the next team, wrapping from 4 to 0; to
    // the left it moves to the previous team, wrapping from 0 to 4. DragButtonRelease then ends
    // the drag, so one drag switches at most once.
    if (BGScrDragDown) {
      if (BGDragButton.localPosition.x>BGScrOrgPos.x+175) {
        if (m_CurTeam+1>=5) {
          TeamButtonClick(0);
        }
        else {
          TeamButtonClick(m_CurTeam+1);
        }
        DragButtonRelease();
      }
      else if (BGDragButton.localPosition.x<BGScrOrgPos.x-175) {
        if (m_CurTeam-1<0) {
          TeamButtonClick(4);
        }
        else {
          TeamButtonClick(m_CurTeam-1);
        }
        DragButtonRelease();
      }
    }
	}

	/// <summary>
	/// Builds the character list UI first, then instantiates the layer prefab under the MainUI
	/// anchor and leaves it inactive. The layer is built only while instance is null, and instance
	/// itself is assigned in Awake.
	/// </summary>
	public static void CreateUI()
	{
    AS_CharacterListPartyClass.CreateUI();

    if (instance == null) {
      System.DateTime t0 = System.DateTime.Now;
			GameObject prefab = Resources.Load("UIPrefabs/PartyEditLayer", typeof(GameObject)) as GameObject;
			GameObject g = UnityEngine.Object.Instantiate(prefab) as GameObject;
			g.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			// Re-applies the prefab's own local position after re-parenting under the anchor.
			g.transform.localPosition = prefab.transform.localPosition;
      g.SetActive(false);
      TimeSpan t1 = System.DateTime.Now - t0;
      AS_Log.Log("CreateUI PartyEditLayer time : " + t1.TotalSeconds);
    }
	}

	/// <summary>
	/// Destroys the PartyEditLayer object and clears instance, then tears down the character list
	/// UI.
	/// </summary>
	public static void DestroyUI()
	{
		if (instance != null) {
			UnityEngine.Object.Destroy(instance.PartyEditLayer);
			instance = null;
		}
    AS_CharacterListPartyClass.DestroyUI();
	}

	/// <summary>
	/// Does nothing if the layer is already open. Each panel is first placed off screen (grid x
	/// -800, card x 800, team bar y -700, cost x 800); the team and cost bars slide in here, while
	/// the grid and card wait until LoadTeam finishes.
	/// </summary>
	public void Show () {
    if (PartyEditLayer.activeSelf)
      return;
    AS_BackBarClass.Show(TitleLayer);
		PartyEditLayer.SetActive(true);

		//Set Pos and Lerp
		Vector3 pos;
		pos = SlotFadeInOut.transform.localPosition;
		pos.x = -800;
		SlotFadeInOut.transform.localPosition = pos;
    pos = InfoFadeInOut.transform.localPosition;
    pos.x = 800;
    InfoFadeInOut.transform.localPosition = pos;
    pos = TeamFadeInOut.transform.localPosition;
    pos.y = -700;
    TeamFadeInOut.transform.localPosition = pos;
    pos = PlayerCost.transform.localPosition;
    pos.x = 800;
    PlayerCost.transform.localPosition = pos;

    TeamFadeInOut.MoveEffectV(-700, 0.0f, 1500, true);
    PlayerCostFadeInOut.MoveEffect(800, 0.0f, UIFadeInOut.DefSpeed, true);

    WaitFadeOut = false;
    WaitTeam = false;

    // Runs the global party validation before curParty is read as the team to open.
    AS_GlobalData.Instance.PartyVali();

    m_CurTeam = AS_GlobalData.Instance.curParty;

    for (int i=0; i< AS_Define.MAX_PARTY; i++) {
      TeamButton[i].SetActive (i != m_CurTeam);
      TeamCheck[i].SetActive (i == m_CurTeam);
    }

    ValiTeamElement();

    // Started by name, so it runs as a coroutine on this component.
    StartCoroutine("LoadTeam");
	}

	public void Hide () {
    // The prefab's SendSetParty is called before the hide starts.
    curPartyToSend = 0;
    ClientSetParty();
    DoHide();
  }

  public void ClientSetParty() {
    GameObject prefab = Resources.Load("UIPrefabs/ClientSendPartyChange", typeof(GameObject)) as GameObject;
    GameObject g = UnityEngine.Object.Instantiate(prefab) as GameObject;
    g.GetComponent<AS_PartyChangeClass>().SendSetParty();
  }

  /// <summary>
  /// If the layer is visible, its panels slide out and Update completes the hide through
  /// WaitFadeOut. If it is inactive because the member list is open, the title is returned and
  /// either the list is hidden or the main bar is told directly.
  /// </summary>
  void DoHide() {
    AS_BackBarClass.Hide();
    WaitFadeOut = true;
    WaitTeam = false;
    if (PartyEditLayer.activeSelf) {
			SlotFadeInOut.MoveEffect(0.0f, -800, UIFadeInOut.DefSpeed, false);
      InfoFadeInOut.MoveEffect(0.0f, 800, UIFadeInOut.DefSpeed, false);
      TeamFadeInOut.MoveEffectV(0.0f, -600, 3000, false);
      PlayerCostFadeInOut.MoveEffect(0.0f, 700, 3000, false);
    }
    else {
      TitleLayer.transform.parent = PartyEditLayer.transform;
      if (CharListMain != null) {
        CharListMain.Hide();
      }
      else {
        AS_MainButtonBarClass.instance.HideComplete();
      }
    }
    // curParty is updated only when the edited team has at least one member, so an empty team
    // never becomes the current party.
    if (AS_GlobalData.Instance.PartySize(m_CurTeam)>0) {
      AS_GlobalData.Instance.curParty = m_CurTeam;
    }
  }

	public void BackButtonClick() {
    AS_MainButtonBarClass.instance.ToHome();
	}

  /// <summary>
  /// Fills the card panel for a character UID. A found character takes the first branch and ends
  /// with yield break after its icon loads; UID 0 or an unknown UID falls through to the tail,
  /// which blanks the panel.
  /// </summary>
  IEnumerator LoadCardInfo(int UID) {
    if (UID>0) {
      AS_CharData data = globalData.FindCharByUID(UID);
      if (data!=null) {
        AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[data.ID];
        textCost.text = def.cost.ToString();
        // The name string is ST.s at 600000 plus the character ID, and the shadow text gets the
        // same string.
        textNameShd.text = textName.text = ST.s(600000 + data.ID);
        IconFd.SetActive(false);
        // Stats come from the level table row of this character, indexed by its current level.
        AS_LevelStat stat = AS_LevelTable.Instance.levelTable[data.ID].stat[data.level];
        // Produces four lines, HP, ATK, DEF and HEL, which line up with the TextMeshSync rows
        // beside them.
        textValue.text = stat.HP+"\n"+stat.ATK + "\n" + stat.DEF + "\n" + stat.HEL;
        if (AS_GlobalData.Instance.syncRateUIEnabled) {
          // Bonus colours: white for a bonus of 0 or less (with empty text), yellow when the bonus
          // equals the table maximum, green for anything between. For example, addAtk equal to
          // maxAddAtk shows "+n" in yellow.
          Color cFull = new Color(0.989f, 0.848f, 0, 1.0f);
          Color cAdd = new Color(0.598f, 0.989f, 0.410f, 1.0f);
          Color cw = new Color(1, 1, 1, 1.0f);
          AS_SyncRateDefine syncRate = AS_SyncRateTable.instance.Find(data.ID);
          TextMeshSync[0].text = data.addHp > 0 ? "+" + data.addHp : string.Empty;
          TextMeshSync[0].color = data.addHp <= 0 ? cw : data.addHp == syncRate.maxAddHp ? cFull : cAdd;
          TextMeshSync[1].text = data.addAtk > 0 ? "+" + data.addAtk : string.Empty;
          TextMeshSync[1].color = data.addAtk <= 0 ? cw : data.addAtk == syncRate.maxAddAtk ? cFull : cAdd;
          TextMeshSync[2].text = data.addDef > 0 ? "+" + data.addDef : string.Empty;
          TextMeshSync[2].color = data.addDef <= 0 ? cw : data.addDef == syncRate.maxAddDef ? cFull : cAdd;
          TextMeshSync[3].text = data.addHel > 0 ? "+" + data.addHel : string.Empty;
          TextMeshSync[3].color = data.addHel <= 0 ? cw : data.addHel == syncRate.maxAddHel ? cFull : cAdd;
          // Each break line is breakMaxSync times the per-stat break value; for example,
          // breakMaxSync 2 and breakHp 50 give "+100". The four lines are joined with newlines.
          TextMeshBreak.text = data.breakMaxSync > 0 ? "+" + data.breakMaxSync * syncRate.breakHp : string.Empty;
          TextMeshBreak.text += "\n" + (data.breakMaxSync > 0 ? "+" + data.breakMaxSync * syncRate.breakAtk : string.Empty);
          TextMeshBreak.text += "\n" + (data.breakMaxSync > 0 ? "+" + data.breakMaxSync * syncRate.breakDef : string.Empty);
          TextMeshBreak.text += "\n" + (data.breakMaxSync > 0 ? "+" + data.breakMaxSync * syncRate.breakHel : string.Empty);
          // The four bonus rows are shown or hidden together, depending on whether any bonus is
          // positive.
          int totalAdd = data.addHp + data.addAtk + data.addDef + data.addHel;
          for (int i = 0; i < 4; i++)
            TextMeshSync[i].gameObject.SetActive(totalAdd > 0);
          TextMeshBreak.gameObject.SetActive(data.breakMaxSync > 0);
          // The cycling animation is stopped before it is restarted, so only one loop runs. With
          // nothing to cycle, the base values are simply made fully opaque.
          if (data.breakMaxSync > 0 || totalAdd > 0) {
            StopCoroutine("SyncRateEffect");
            StartCoroutine("SyncRateEffect");
          }
          else {
            Color c = textValue.color;
            c.a = 1;
            textValue.color = c;
          }
        }
        else {
          for (int i = 0; i < 4; i++)
            TextMeshSync[i].gameObject.SetActive(false);
          TextMeshBreak.gameObject.SetActive(false);
          Color c = textValue.color;
          c.a = 1;
          textValue.color = c;
        }

        textLevel.gameObject.SetActive(true);
        // A character at its max level shows a red "MAX" instead of the number.
        if (data.level == def.maxLevel) {
          textLevel.text = "MAX";
          textLevel.color = new Color(1, 0.25f, 0.25f, 1);
        }
        else {
          textLevel.text = data.level.ToString ();
          textLevel.color = new Color(1, 1, 1, 1);
        }
        // For example, rare 5 shows Star_1 to Star_5 and hides the other three.
        for (int i=0; i<8; i++)
          Star[i].SetActive(i < def.rare);

        SlotSkill.SetActive(true);
        textSlotSkillIcon.SetActive(true);
        // Level suffix: 5 gives " Lv.Max", 1 to 4 give " Lv.n", and 0 adds nothing.
        string skLevel = string.Empty;
        if (data.terrainSkillLevel == 5)
          skLevel = " Lv.Max";
        else if (data.terrainSkillLevel > 0)
          skLevel = " Lv." + data.terrainSkillLevel;
        textSlotSkillName.text = ST.s(data.terrainSkillID + 800000) +skLevel;
        // The built value is inserted into the format string at 900000 plus the skill ID; it is
        // coloured green only when the skill level is above 0, and the result is wrapped by
        // LimitMultiLine with 11.
        string dec = ((AS_SupportDefine)AS_SkillTable.Instance.GetSkillDefine(data.terrainSkillID)).displayValue + data.terrainSkillLevel+"";
        if (data.terrainSkillLevel > 0)
          dec = "<color=#00F000FF>"+ dec +"</color>";
        dec = string.Format(ST.s(data.terrainSkillID + 900000), dec);
        textSlotSkillDec.text = StringCommand.LimitMultiLine(dec, 11);

        // Shows whether the terrain skill is active at the current slot's grid position.
        ValiTerrainSkill(data.terrainSkillID);

        CharChangeButton.SetActive(true);
        LeaderChangeButton.SetActive(true);

        // The leader mark shows only when the leader slot holds a character and that slot is the
        // one selected.
        AS_PartyData ptyData = globalData.partyData[m_CurTeam];
        LeaderMark.SetActive((ptyData.charUID[ptyData.charLeader] > 0
          && ptyData.charLeader == m_CurSlot));

        CharIconButton.SetActive(true);
        CharElementScript.SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
        // Polls the icon bundle once per frame until it has loaded, then puts its texture on the
        // icon mesh.
        AssetsBundleObj bundle = AS_AssetsBundleManageClass.instance.LoadIcon (data.ID, true);
        while(!bundle.Loaded){
          yield return null;
        }
        MeshIcon.renderer.material.mainTexture = bundle.texture;
        MeshIcon.enabled = true;
        yield break;
      }
    }
    // Empty-slot path. The friend slot shows the friend icon and hides the change button; other
    // empty slots keep the change button so a member can be picked.
    StopCoroutine("SyncRateEffect");
    if (m_CurSlot == globalData.partyData[m_CurTeam].friendSlot) {
      textNameShd.text = textName.text = "";
      IconFd.SetActive(true);

      CharChangeButton.SetActive(false);

      textCost.text = textValue.text = TextMeshBreak.text = TextMeshSync[3].text = TextMeshSync[2].text = TextMeshSync[1].text = TextMeshSync[0].text = "";
    }
    else {
      textNameShd.text = textName.text = "";
      IconFd.SetActive(false);

      CharChangeButton.SetActive(true);
    }

    // These clears apply to both the friend and the plain empty case.
    textCost.text = "";
    textValue.text = "";

    textLevel.text = "";
    textLevel.gameObject.SetActive(false);

    for (int i=0; i<8; i++)
      Star[i].SetActive(false);

    SlotSkill.SetActive(false);

    LeaderChangeButton.SetActive(false);
    LeaderMark.SetActive(false);

    CharIconButton.SetActive(false);

    // Makes the break, value and bonus texts transparent so that no leftover stat text stays
    // visible for an empty slot.
    Color color = TextMeshBreak.color;
    color.a = 0;
    TextMeshBreak.color = color;
    color.a = 0;
    textValue.color = color;
    for (int i = 0; i < 4; i++) {
      color = TextMeshSync[i].color;
      color.a = 0;
      TextMeshSync[i].color = color;
    }
  }

  /// <summary>
  /// Loops until it is stopped by name, cycling three groups: base values (swh 0), bonus rows (1)
  /// and break rows (2). t grows by 0.75 per second, so each phase lasts 2/0.75 ≈ 2.67 s. Alpha is
  /// 2(2t − t²) clamped to 1, so it fades in until t ≈ 0.29, holds at 1, and fades back out after t
  /// ≈ 1.71.
  /// </summary>
  IEnumerator SyncRateEffect() {
    float t = 0;
    int swh = 0;
    tk2dTextMesh[] tm;
    tk2dTextMesh[] Break = new tk2dTextMesh[] { TextMeshBreak };
    tk2dTextMesh[] def = new tk2dTextMesh[] { textValue };

    Color color;
    // All three groups start transparent, so the first phase fades the base values in from
    // nothing.
    for (int i = 0; i < 4; i++) {
      color = TextMeshSync[i].color;
      color.a = 0;
      TextMeshSync[i].color = color;
    }
    color = TextMeshBreak.color;
    color.a = 0;
    TextMeshBreak.color = color;

    color = textValue.color;
    color.a = 0;
    textValue.color = color;

    tm = def;
    while (true) {
      t += Time.deltaTime * 0.75f;
      // At the end of a phase, the group just shown is made transparent and the next group is
      // picked. Groups whose objects are inactive are skipped, and anything past 2 wraps back to
      // the base values.
      if (t > 2.0f) {
        t -= 2.0f;
        if (tm != null) {
          for (int i = 0; i < tm.Length; i++) {
            color = tm[i].color;
            color.a = 0;
            tm[i].color = color;
          }
        }
        swh++;
        if (swh == 1 && !TextMeshSync[0].gameObject.activeSelf)
          swh++;
        if (swh == 2 && !TextMeshBreak.gameObject.activeSelf)
          swh++;
        if (swh > 2)
          swh = 0;
      }

      // Sample values: t = 0 gives 0, t = 0.25 gives 0.875, and t = 1 gives 2, which is clamped to
      // 1.
      float color_a = (-1 * t * t + 2 * t) * 2.0f;
      if (color_a > 1)
          color_a = 1;
      if (swh == 0)
        tm = def;
      else if (swh == 1)
        tm = TextMeshSync;
      else
        tm = Break;
      for (int i=0; i<tm.Length; i++) {
        color = tm[i].color;
        color.a = color_a;
        tm[i].color = color;
      }

      yield return null;
    }
  }

	/// <summary>
	/// Sets a slot to one of three states: a found character, the friend slot, or an empty slot.
	/// LoadTeam first calls it with UID 0 for every slot to clear the grid, then again with each
	/// loaded model.
	/// </summary>
	void LoadSlot(int slot, int UID, GameObject charPrefab) {
		if (UID>0) {
			AS_CharData data = globalData.FindCharByUID(UID);
			if (data!=null) {
				AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[data.ID];

				iconSlotEle[slot].gameObject.SetActive(true);
        // The element sprite is picked by using def.element1 as an index into spTag.
        string[] spTag = { "ele_light","ele_fire","ele_water","ele_wind","ele_light","ele_dark"};
        iconSlotEle[slot].SetSprite(spTag[(int)def.element1]);

				textSlotLevel[slot].gameObject.SetActive(true);
				textSlotCost[slot].gameObject.SetActive(true);

				// A filled slot hides its add button, shows its draggable button, and gets the
				// filled frame (index 3).
				buttonSlot[slot].SetActive(false);
        buttonChar[slot].gameObject.SetActive(true);

        textSlotLevel[slot].text = data.level.ToString();
				textSlotCost[slot].text = def.cost.ToString();

        SlotBuf[slot].SetActive(false);
        LoadSlotBG(slot, 3);

        if (IconChar[slot].AniIcon!=null)
          DestroyObject(IconChar[slot].AniIcon);

        // With no prefab, the slot's text and frame are set but no model is attached.
        if (charPrefab == null)
          return;
        IconChar[slot].AniIcon = charPrefab;
        SlotCharID[slot] = data.ID;
        // The model is parented to the slot's icon holder at its origin, with its collider and
        // billboard turned off so it stays a static icon playing "Stand".
        IconChar[slot].AniIcon.transform.parent = IconChar[slot].transform;
        IconChar[slot].AniIcon.transform.localRotation = new Quaternion(0, 180, 0 ,0);
        IconChar[slot].AniIcon.transform.localPosition = new Vector3(0, 0, 0);
        IconChar[slot].AniIcon.GetComponent<SphereCollider>().enabled = false;
        IconChar[slot].AniIcon.animation.Play("Stand");
        IconChar[slot].AniIcon.GetComponent<CharacterBillboard>().Enable(false);
        return;
			}
		}
		// The friend slot holds no character UID; it shows a clone of FriendSprite and keeps
		// SlotCharID at 0.
		if (slot == globalData.partyData[m_CurTeam].friendSlot) {
      buttonSlot[slot].SetActive(false);
      buttonChar[slot].gameObject.SetActive(true);

      if (IconChar[slot].AniIcon!=null)
        DestroyObject(IconChar[slot].AniIcon);

      SlotCharID[slot] = 0;
      IconChar[slot].AniIcon = UnityEngine.Object.Instantiate(FriendSprite) as GameObject;
      IconChar[slot].AniIcon.transform.parent = IconChar[slot].transform;
      IconChar[slot].AniIcon.transform.localRotation = new Quaternion(0, 0, 0 ,0);
      IconChar[slot].AniIcon.transform.localPosition = new Vector3(0, 0, 0);

      SlotBuf[slot].SetActive(false);
      LoadSlotBG(slot, 3);
		}
    else {
      // In an empty slot, the add button shows only while the team is below MAX_PARTY_MEMBER; the
      // frame is 1 when there is room and 2 (greyed) when the team is full.
      buttonSlot[slot].SetActive(globalData.PartySize(m_CurTeam)<AS_Define.MAX_PARTY_MEMBER);
      buttonChar[slot].gameObject.SetActive(false);

      SlotBuf[slot].SetActive(true);
      if (globalData.PartySize(m_CurTeam)<AS_Define.MAX_PARTY_MEMBER)
        LoadSlotBG(slot, 1);
      else
        LoadSlotBG(slot, 2);
    }

		// Both non-character outcomes hide the element, level and cost labels.
		iconSlotEle[slot].gameObject.SetActive(false);
		textSlotLevel[slot].gameObject.SetActive(false);
		textSlotCost[slot].gameObject.SetActive(false);
	}

  /// <summary>
  /// Swaps every visual state of two slots without reloading anything: labels, buttons, frame
  /// sprite and colour, overlays, SlotCharID and the model references. SlotBtnDrop calls it after
  /// swapping the party data, so the display matches the data.
  /// </summary>
  void Exchange(int slot, int slot2) {
    bool btmp = iconSlotEle[slot].gameObject.activeSelf;
    iconSlotEle[slot].gameObject.SetActive(iconSlotEle[slot2].gameObject.activeSelf);
    iconSlotEle[slot2].gameObject.SetActive(btmp);
    int tmpRef = iconSlotEle[slot].spriteId;
    iconSlotEle[slot].SetSprite(iconSlotEle[slot2].spriteId);
    iconSlotEle[slot2].SetSprite(tmpRef);

    btmp = textSlotLevel[slot].gameObject.activeSelf;
    textSlotLevel[slot].gameObject.SetActive(textSlotLevel[slot2].gameObject.activeSelf);
    textSlotLevel[slot2].gameObject.SetActive(btmp);

    btmp = textSlotCost[slot].gameObject.activeSelf;
    textSlotCost[slot].gameObject.SetActive(textSlotCost[slot2].gameObject.activeSelf);
    textSlotCost[slot2].gameObject.SetActive(btmp);

    btmp = buttonChar[slot].gameObject.activeSelf;
    buttonChar[slot].gameObject.SetActive(buttonChar[slot2].gameObject.activeSelf);
    buttonChar[slot2].gameObject.SetActive(btmp);

    btmp = buttonSlot[slot].activeSelf;
    buttonSlot[slot].SetActive(buttonSlot[slot2].activeSelf);
    buttonSlot[slot2].SetActive(btmp);

    string tmpString = textSlotLevel[slot].text;
    textSlotLevel[slot].text = textSlotLevel[slot2].text;
    textSlotLevel[slot2].text = tmpString;

    tmpString = textSlotCost[slot].text;
    textSlotCost[slot].text = textSlotCost[slot2].text;
    textSlotCost[slot2].text = tmpString;

    btmp = SlotBuf[slot].gameObject.activeSelf;
    SlotBuf[slot].gameObject.SetActive(SlotBuf[slot2].gameObject.activeSelf);
    SlotBuf[slot2].gameObject.SetActive(btmp);

    tmpRef = SlotBGScript[slot].spriteId;
    SlotBGScript[slot].SetSprite(SlotBGScript[slot2].spriteId);
    SlotBGScript[slot2].SetSprite(tmpRef);

    Color tmpColor = SlotBGScript[slot].color;
    SlotBGScript[slot].color = SlotBGScript[slot2].color;
    SlotBGScript[slot2].color = tmpColor;

    btmp = SlotAddScript[slot].activeSelf;
    SlotAddScript[slot].SetActive(SlotAddScript[slot2].activeSelf);
    SlotAddScript[slot2].SetActive(btmp);

    tmpRef = SlotCharID[slot];
    SlotCharID[slot] = SlotCharID[slot2];
    SlotCharID[slot2] = tmpRef;

    GameObject tmpObj = IconChar[slot].AniIcon;
    IconChar[slot].AniIcon = IconChar[slot2].AniIcon;
    IconChar[slot2].AniIcon = tmpObj;
    // The swapped models are re-parented so that each sits under the icon holder of its new slot.
    if (IconChar[slot].AniIcon != null)
      IconChar[slot].AniIcon.transform.parent = IconChar[slot].transform;
    if (IconChar[slot2].AniIcon != null)
      IconChar[slot2].AniIcon.transform.parent = IconChar[slot2].transform;
  }

  /// <summary>
  /// Frame index meanings: 1 is empty with room (white frame 1), 2 is empty and team full (frame 1
  /// tinted grey), 3 is filled (white frame 3), and 4 is selected (frame 4 tinted yellow). Only
  /// indexes 1 and 2 show the add icon.
  /// </summary>
  void LoadSlotBG(int slot, int index) {
    SlotAddScript[slot].SetActive(index <= 2);
    if (index == 2) {
      SlotBGScript[slot].SetSprite("UnitFrame-" + 1);
      SlotBGScript[slot].color = new Color(0.4f, 0.4f, 0.4f, 1);
    }
    else {
      SlotBGScript[slot].SetSprite("UnitFrame-" + index);
      if (index == 4) {
        SlotBGScript[slot].color = new Color(1, 1, 0.5f, 1);
      }
      else {
        SlotBGScript[slot].color = new Color(1, 1, 1, 1);
      }
    }
  }

	/// <summary>
	/// Moves the leader mark to the leader slot's position, 20 units lower, keeping the mark's own
	/// z; the mark is hidden when the leader slot is empty.
	/// </summary>
	void LoadLeaderMark() {
		AS_PartyData ptyData = globalData.partyData[m_CurTeam];
		if (ptyData.charUID[ptyData.charLeader] > 0 
      && ptyData.charLeader>=0) {
			Vector3 pos = Slot[ptyData.charLeader].transform.localPosition;
			pos.z = LeaderSlotMark.transform.localPosition.z;
      pos.y -= 20.0f;
			LeaderSlotMark.transform.localPosition = pos;
			LeaderSlotMark.SetActive(true);
		}
		else {
			LeaderSlotMark.SetActive(false);
		}
	}

  /// <summary>
  /// Adds up the cost of every character in the current team and compares the sum with the player
  /// rank's maximum. For example, costs 12 + 15 + 20 = 47 against 45 show "47 / 45" in red, and
  /// with warning set, system message 302 is shown.
  /// </summary>
  void RefreshTotalCost(bool warning=false) {
    AS_PartyData ptyData = globalData.partyData[m_CurTeam];
    int totalCost = 0;
    for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++) {
      if (ptyData.charUID[i] > 0) {
        AS_CharData data = globalData.FindCharByUID(ptyData.charUID[i]);
        if (data!=null)
          totalCost += AS_CharacterTable.Instance.characterTable[data.ID].cost;
      }
    }

    int totalMaxCost = AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].cost;
    TextCostTotal.text = totalCost + " / " + totalMaxCost;
    if (totalMaxCost < totalCost) {
      TextCostTotal.color = new Color(1, 0, 0, 1);
      if (warning)
        AS_MessageClass.ShowSys(302);
    }
    else
      TextCostTotal.color = new Color(1, 1, 1, 1);
  }

  /// <summary>
  /// Loads the model for one slot, for the single-member change in UIDSelectCallBack. An unknown
  /// UID skips loading, and LoadSlot gets a null prefab.
  /// </summary>
  IEnumerator ProcLoadSlot(int i, int UID) {
    GameObject charPrefab = null;
    AS_CharData data = globalData.FindCharByUID(UID);
    if (data!=null) {
      bundleLoader.Reset();
      bundleLoader.Load (data.ID);
      do {
        yield return null;
      } while(!bundleLoader.Loaded);
      charPrefab = bundleLoader.newChar;
      bundleLoader.Reset();
    }
    LoadSlot(i, UID, charPrefab);
  }

  /// <summary>
  /// Waits one frame first, then keeps Loaded false for the whole rebuild. The order is: leader
  /// mark, cost, clear every slot, select the leader slot (or slot 0) and start its card, then load
  /// models one by one, and finally highlight the selection and slide the grid and card in.
  /// </summary>
  IEnumerator LoadTeam() {
    yield return null;
    Loaded = false;

    LoadLeaderMark();
    RefreshTotalCost();

    textLeaderSkill.text = string.Empty;
    textLeaderSkillDec.text = string.Empty;
    for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++) {
      LoadSlot(i, 0, null);
    }

    AS_PartyData ptyData = globalData.partyData[m_CurTeam];
    if (ptyData.charUID[ptyData.charLeader] > 0 && ptyData.charLeader >= 0) {
      m_CurSlot = ptyData.charLeader;
      StartCoroutine("LoadCardInfo", ptyData.charUID[ptyData.charLeader]);
      AS_CharData data = globalData.FindCharByUID(ptyData.charUID[ptyData.charLeader]);
      if (data != null) {
        AS_CharacterDefine CharDef = AS_CharacterTable.Instance.characterTable[data.ID];
        string s;
        // The leader skill name and description are looked up at 300000 and 400000 plus
        // leaderSkill; TryGetValue leaves s null when a key is missing.
        AS_StringTable.Instance.stringMap.TryGetValue(CharDef.leaderSkill + 300000, out s);
        textLeaderSkill.text = s;
        AS_StringTable.Instance.stringMap.TryGetValue(CharDef.leaderSkill + 400000, out s);
        textLeaderSkillDec.text = s;
      } else {
        textLeaderSkill.text = string.Empty;
        textLeaderSkillDec.text = string.Empty;
      }
    }
    else {
      m_CurSlot = 0;
      StartCoroutine("LoadCardInfo", 0);
      textLeaderSkill.text = string.Empty;
      textLeaderSkillDec.text = string.Empty;
    }

    // Models load one after another because every slot shares the single bundle loader.
    for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++) {
      if (ptyData.charUID[i] > 0) {
        int UID = ptyData.charUID[i];
        GameObject charPrefab = null;
        AS_CharData data = globalData.FindCharByUID(UID);
        if (data!=null) {
          bundleLoader.Reset();
          bundleLoader.Load (data.ID);
          do {
            yield return null;
          } while(!bundleLoader.Loaded);
          charPrefab = bundleLoader.newChar;
          bundleLoader.Reset();
        }
        LoadSlot(i, UID, charPrefab);
      }
      else {
        LoadSlot(i, 0, null);
      }
    }

    Loaded = true;
    // Highlighting is done after all slots are loaded, since LoadSlot resets filled slots to frame
    // 3.
    LoadSlotBG (m_CurSlot, 4);
    // Frees assets that are no longer referenced now that the old models have been replaced.
    Resources.UnloadUnusedAssets();
    SlotFadeInOut.MoveEffect (-800, 0, UIFadeInOut.DefSpeed, true);
    InfoFadeInOut.MoveEffect (800, 0, UIFadeInOut.DefSpeed, true);
  }

	/// <summary>
	/// The fixed button handlers map Team1 to Team5 onto team indexes 0 to 4.
	/// </summary>
	public void TeamButton1() {
    TeamButtonClick(0);
	}
	public void TeamButton2() {
    TeamButtonClick(1);
	}
	public void TeamButton3() {
    TeamButtonClick(2);
	}
	public void TeamButton4() {
    TeamButtonClick(3);
	}
	public void TeamButton5() {
    TeamButtonClick(4);
	}

	/// <summary>
	/// Ignored while hiding, switching or loading. The check marks are updated even for the current
	/// team, and only a different team slides the grid and card out; WaitTeam then makes Update
	/// start LoadTeam.
	/// </summary>
	void TeamButtonClick(int index) {
    if (WaitFadeOut)
      return;
    if (WaitTeam)
      return;
    if (!Loaded)
      return;
		for (int i=0; i<AS_Define.MAX_PARTY; i++) {
			TeamButton[i].SetActive (i != index);
			TeamCheck[i].SetActive (i == index);
		}
		if (index == m_CurTeam)
			return;
		m_CurTeam = index;

    Vector3 pos = SlotFadeInOut.transform.localPosition;
    SlotFadeInOut.MoveEffect(pos.x, -800, UIFadeInOut.DefSpeed, false);
    pos = InfoFadeInOut.transform.localPosition;
    InfoFadeInOut.MoveEffect(pos.x, 800, UIFadeInOut.DefSpeed, false);

    WaitTeam = true;
	}

  // Slot
  public void SlotBtnDown1() {
    SlotBtnDown(0);
  }
  public void SlotBtnDown2() {
    SlotBtnDown(1);
  }
  public void SlotBtnDown3() {
    SlotBtnDown(2);
  }
  public void SlotBtnDown4() {
    SlotBtnDown(3);
  }
  public void SlotBtnDown5() {
    SlotBtnDown(4);
  }
  public void SlotBtnDown6() {
    SlotBtnDown(5);
  }
  public void SlotBtnDown7() {
    SlotBtnDown(6);
  }
  public void SlotBtnDown8() {
    SlotBtnDown(7);
  }
  public void SlotBtnDown9() {
    SlotBtnDown(8);
  }

  /// <summary>
  /// Restores the old selection's frame (3 if filled or friend, otherwise 1 or 2 depending on
  /// whether the team has fewer than 5 members) and highlights the new one. The card reloads only
  /// when the slot changes, and tapping an empty non-friend slot opens the member list.
  /// </summary>
  void SlotBtnDown(int index) {
    AS_PartyData ptyData = globalData.partyData[m_CurTeam];
    if (ptyData.charUID[m_CurSlot] > 0 || ptyData.friendSlot == m_CurSlot)
      LoadSlotBG(m_CurSlot, 3);
    else
      LoadSlotBG(m_CurSlot, globalData.PartySize(m_CurTeam) < 5 ? 1 : 2);
    LoadSlotBG(index, 4);

    if (m_CurSlot != index) {
      m_CurSlot = index;
      StartCoroutine("LoadCardInfo", ptyData.charUID[index]);
    }

    if (ptyData.charUID[m_CurSlot] == 0 && ptyData.friendSlot != m_CurSlot)
      MemberChange();
  }

  public void SlotBtnDrop1() {
    SlotBtnDrop(0);
  }
  public void SlotBtnDrop2() {
    SlotBtnDrop(1);
  }
  public void SlotBtnDrop3() {
    SlotBtnDrop(2);
  }
  public void SlotBtnDrop4() {
    SlotBtnDrop(3);
  }
  public void SlotBtnDrop5() {
    SlotBtnDrop(4);
  }
  public void SlotBtnDrop6() {
    SlotBtnDrop(5);
  }
  public void SlotBtnDrop7() {
    SlotBtnDrop(6);
  }
  public void SlotBtnDrop8() {
    SlotBtnDrop(7);
  }
  public void SlotBtnDrop9() {
    SlotBtnDrop(8);
  }

  /// <summary>
  /// The drop point is the dragged button's offset plus its slot position, and the target is the
  /// first other slot within 115 units, compared in squared form. For example, slot 0 at (0,0)
  /// dragged by (200,10) onto slot 1 at (210,0) gives delta (−10,10), and 200 &lt; 13225 swaps
  /// them.
  /// </summary>
  void SlotBtnDrop(int index) {
    for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++) {
      if (index != i) {
        Vector3 delta = buttonChar[index].transform.localPosition + Slot[index].transform.localPosition - Slot[i].transform.localPosition;
        if ((delta.x*delta.x)+(delta.y*delta.y) < 115*115) {
          AS_PartyData ptyData = globalData.partyData[m_CurTeam];
          // The friend slot and the leader index follow the characters they belong to, so swapping
          // slots keeps the same friend and the same leader.
          if (ptyData.friendSlot == index)
            ptyData.friendSlot = i;
					else if (ptyData.friendSlot == i)
            ptyData.friendSlot = index;
          if (ptyData.charLeader == index)
            ptyData.charLeader = i;
          else if (ptyData.charLeader == i)
            ptyData.charLeader = index;

          int tmpRef = ptyData.charUID[index];
          ptyData.charUID[index] = ptyData.charUID[i];
          ptyData.charUID[i] = tmpRef;
          Exchange(index, i);
          
          // The selection moves to the drop target, and its terrain-skill markers are re-evaluated
          // because the skill's effect depends on grid position.
          m_CurSlot = i;
          LoadSlotBG(m_CurSlot, 4);

          if (ptyData.charUID[i] > 0) {
            AS_CharData data = globalData.FindCharByUID(ptyData.charUID[i]);
            ValiTerrainSkill(data.terrainSkillID);
          }
          // Stops after the first match, so one drop makes at most one swap.
          break;
        }
      }
    }

    LoadLeaderMark();
    // Whether a swap happened or not, the dragged button snaps back to its slot origin, keeping
    // its z.
    Vector3 pos = buttonChar[index].transform.localPosition;
    pos.x = pos.y = 0;
    buttonChar[index].transform.localPosition = pos;
  }

  /// <summary>
  /// Hides the layer and opens the member list for the current team and slot; the list's back
  /// button takes over the back bar, and UIDSelectCallBack runs when the list closes.
  /// </summary>
  void MemberChange () {
    PartyEditLayer.SetActive(false);
    AS_BackBarClass.Hide();
    AS_BackBarClass.Show(CharListMain.ButtonBack, TitleLayer);
    CharListMain.PopUp(UIDSelectCallBack);
    CharListMain.Mode(m_CurTeam, m_CurSlot);
  }

	/// <summary>
	/// Runs when the member list closes. Picking the character already in the slot removes it,
	/// picking another one places it, and cancelling only restores the display and slides the
	/// panels back in.
	/// </summary>
	public void UIDSelectCallBack() {
    PartyEditLayer.SetActive(true);
    bool LoadInfo = true;
    if (!CharListMain.CancelSelect) {
      if (CharListMain.charUIDSelected > 0) {
        if (CharListMain.charUIDSelected == globalData.partyData[m_CurTeam].charUID[m_CurSlot]) {
          // Removal is refused with message 203 when the member count is not above 1, and with 204
          // when team 0 would lose its last member.
          if (AS_GlobalData.Instance.PartyMemberCount() > 1) {
            if (m_CurTeam != 0 || AS_GlobalData.Instance.PartySize(m_CurTeam) > 1) {
              // Removing the leader passes leadership to the first other filled slot.
              if (globalData.partyData[m_CurTeam].charLeader == m_CurSlot) {
                for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++) {
                  if (globalData.partyData[m_CurTeam].charUID[i] > 0 && i != m_CurSlot) {
                    globalData.partyData[m_CurTeam].charLeader = i;
                    break;
                  }
                }
              }
              if (globalData.partyData[m_CurTeam].charUID[m_CurSlot] != 0) {
                globalData.partyData[m_CurTeam].charUID[m_CurSlot] = 0;
                globalData.PartySize(m_CurTeam);
                LoadSlot(m_CurSlot, 0, null);
                StartCoroutine("LoadCardInfo", 0);
                // The card is blanked here, so LoadInfo stops the sync animation from being
                // restarted below.
                LoadInfo = false;
              }
              AS_GlobalData.Instance.PartyValiTeam();
            } else {
              AS_MessageClass.ShowSys(204);
            }
          } else {
            AS_MessageClass.ShowSys(203);
          }
        } else {
          //ChangeMember
          globalData.partyData[m_CurTeam].charUID[m_CurSlot] = CharListMain.charUIDSelected;

          // A character placed into an otherwise empty team becomes its leader.
          if (globalData.PartySize(m_CurTeam)==1) {
            globalData.partyData[m_CurTeam].charLeader = m_CurSlot;
          }

          StartCoroutine(ProcLoadSlot(m_CurSlot, CharListMain.charUIDSelected));
          StartCoroutine("LoadCardInfo", CharListMain.charUIDSelected);
        }
        RefreshTotalCost(true);
      }

      // After any confirmed choice, the leader mark and skill are refreshed, and every empty
      // non-friend slot switches between add and full states because the team size may have
      // crossed MAX_PARTY_MEMBER.
      LoadLeaderMark();
      ValiLeaderSkill();
      ValiTeamElement(m_CurTeam);
      bool full = globalData.PartySize(m_CurTeam) >= AS_Define.MAX_PARTY_MEMBER;
      for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++) {
        if (i != globalData.partyData[m_CurTeam].friendSlot && globalData.partyData[m_CurTeam].charUID[i] == 0) {
          buttonSlot[i].gameObject.SetActive(!full);
          LoadSlotBG (i, full ? 2 : 1);
        }
      }
      LoadSlotBG(m_CurSlot, 4);
    }

    // Restarts the bonus animation when the selected slot holds a character with bonuses, and
    // blanks the stat texts when the slot is empty.
    if (AS_GlobalData.Instance.syncRateUIEnabled) {
      if (globalData.partyData[m_CurTeam].charUID[m_CurSlot] != 0) {
        AS_CharData cdata = globalData.FindCharByUID(globalData.partyData[m_CurTeam].charUID[m_CurSlot]);
        if (cdata != null) {
          if (LoadInfo) {
            AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[cdata.ID];
            int totalAdd = cdata.addHp + cdata.addAtk + cdata.addDef + cdata.addHel;
            if (cdata.breakMaxSync > 0 || totalAdd > 0) {
              StopCoroutine("SyncRateEffect");
              StartCoroutine("SyncRateEffect");
            }
          }
        }
        else {
          TextMeshSync[0].text = textValue.text = TextMeshBreak.text = TextMeshSync[3].text = TextMeshSync[2].text = TextMeshSync[1].text = "";
        }
      }
      else
        TextMeshSync[0].text = textValue.text = TextMeshBreak.text = TextMeshSync[3].text = TextMeshSync[2].text = TextMeshSync[1].text = "";
    }

    // Slides all four panels back in from the same off-screen offsets that DoHide uses.
    SlotFadeInOut.MoveEffect (-800, 0, UIFadeInOut.DefSpeed, true);
    InfoFadeInOut.MoveEffect (800, 0, UIFadeInOut.DefSpeed, true);
    TeamFadeInOut.MoveEffectV(-600, 0.0f, 1500, true);
    PlayerCostFadeInOut.MoveEffect(700, 0.0f, UIFadeInOut.DefSpeed, true);

    AS_BackBarClass.Show(TitleLayer);
	}

	/// <summary>
	/// Does nothing if the current slot is already the leader; otherwise it moves the leader mark
	/// and refreshes the card and leader skill.
	/// </summary>
	void LeaderChange () {
		if (globalData.partyData[m_CurTeam].charLeader == m_CurSlot)
			return;
		globalData.partyData[m_CurTeam].charLeader = m_CurSlot;
    LoadLeaderMark();

    leaderUID = globalData.partyData[m_CurTeam].charUID[m_CurSlot];
    StartCoroutine("LoadCardInfo", leaderUID);

    ValiLeaderSkill();

    ValiTeamElement();
	}

  /// <summary>
  /// Reads the leader skill of the character in the leader slot, and blanks both texts when that
  /// slot holds no known character.
  /// </summary>
  void ValiLeaderSkill() {
    AS_CharData cdata = globalData.FindCharByUID(
      globalData.partyData[m_CurTeam].charUID[
          globalData.partyData[m_CurTeam].charLeader]);
    if (cdata != null) {
      AS_CharacterDefine CharDef = AS_CharacterTable.Instance.characterTable[cdata.ID];
      string s;
      AS_StringTable.Instance.stringMap.TryGetValue(CharDef.leaderSkill + 300000, out s);
      textLeaderSkill.text = s;
      AS_StringTable.Instance.stringMap.TryGetValue(CharDef.leaderSkill + 400000, out s);
      textLeaderSkillDec.text = s;
    }
    else {
      textLeaderSkill.text = string.Empty;
      textLeaderSkillDec.text = string.Empty;
    }
  }

  /// <summary>
  /// Builds two 9-cell masks of the 3x3 grid, with cell = (col−1)*3 + (row−1): a row condition
  /// marks three cells 3 apart, a column marks three consecutive cells, and a position marks one.
  /// HP and unit-type target conditions mark every cell. For example, source row 2 marks cells 1, 4
  /// and 7, so slot 4 shows ActiveOn.
  /// </summary>
  void ValiTerrainSkill(int skill) {
    bool[] sourceEffectCondition = new bool[9];
    bool[] targetEffectCondition = new bool[9];
    AS_SkillDefine skillDef = AS_SkillTable.Instance.GetSkillDefine(skill);

    foreach (AS_SkillCondition con in skillDef.sourceCondition) {
      if (typeof(AS_RowCondition) == con.GetType()) {
        int row = ((AS_RowCondition)con).row - 1;
        sourceEffectCondition[row] = sourceEffectCondition[row + 3] = sourceEffectCondition[row + 6] = true;
      }
      else if (typeof(AS_ColCondition) == con.GetType()) {
        int col = (((AS_ColCondition)con).col - 1) * 3;
        sourceEffectCondition[col] = sourceEffectCondition[col + 1] = sourceEffectCondition[col + 2] = true;
      }
      else if (typeof(AS_PosCondition) == con.GetType()) {
        int pos = ((AS_PosCondition)con).pos -1;
        sourceEffectCondition[pos] = true;
      }
    }
    foreach (AS_SkillCondition con in skillDef.targetCondition) {
      if (typeof(AS_RowCondition) == con.GetType()) {
        int row = ((AS_RowCondition)con).row - 1;
        targetEffectCondition[row] = targetEffectCondition[row + 3] = targetEffectCondition[row + 6] = true;
      } else if (typeof(AS_ColCondition) == con.GetType()) {
        int col = (((AS_ColCondition)con).col - 1) * 3;
        targetEffectCondition[col] = targetEffectCondition[col + 1] = targetEffectCondition[col + 2] = true;
      } else if (typeof(AS_PosCondition) == con.GetType()) {
        int pos = ((AS_PosCondition)con).pos - 1;
        targetEffectCondition[pos] = true;
      }
      else if (typeof(AS_HPUnderCondition) == con.GetType() || typeof(AS_HPOverCondition) == con.GetType() ||
        typeof(AS_UnitTypeCondition) == con.GetType()) {
        for (int i = 0; i < targetEffectCondition.Length; i++) {
          targetEffectCondition[i] = true;
        }
      }
    }
    // The source mask decides unless the skill has no source conditions, in which case the target
    // mask is used.
    SkillActiveOn.SetActive(skillDef.sourceCondition.Count == 0 ? targetEffectCondition[m_CurSlot] : sourceEffectCondition[m_CurSlot]);
    SkillActiveOff.SetActive(!(skillDef.sourceCondition.Count == 0 ? targetEffectCondition[m_CurSlot] : sourceEffectCondition[m_CurSlot]));
  }

  void ValiTeamElement(int team=-1) {
  }

  /// <summary>
  /// Starts the hold timer; if the press is still held after 0.5 s, Update opens the character
  /// status.
  /// </summary>
  void InfoButtonDown() {
    InfoButton = true;
    HoldTime = 0.0f;
  }
  void InfoButtonUp() {
    InfoButton = false;
    HoldTime = 0.0f;
  }

  /// <summary>
  /// Drags are ignored during a long press, a hide or a team switch.
  /// </summary>
  public void DragButtonDown() {
    if (InfoButton 
      || WaitFadeOut
      || WaitTeam)
      return;
    BGScrDragDown = true;
  }

  /// <summary>
  /// Ends the drag and puts the scroll button back at its rest position, so the next drag measures
  /// from zero.
  /// </summary>
  public void DragButtonRelease() {
    BGScrDragDown = false;
    BGDragButton.localPosition = BGScrOrgPos;
  }
}
