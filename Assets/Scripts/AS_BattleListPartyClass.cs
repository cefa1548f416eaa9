/*
 * Drives the party screen shown before a quest: an assist panel, a team panel with five selectable
 * parties, the carried-item slots and a stamina/experience strip. Show() fills every panel from
 * AS_GlobalData and slides them in. Team choice (buttons or a horizontal drag) writes curTeam back
 * to AS_GlobalData.curParty and redraws the members through LoadTeam. BattleButtonClick checks the
 * party's cost against the rank limit and sends an enter-quest request. On success it fades the UI
 * out, plays a story first when one applies, then loads the loading scene bound for battle. Long
 * presses on member or assist icons open the character status view; both use a click flag that a
 * coroutine polls until the hold time passes.
 */
using UnityEngine;
using System;
using System.Collections;

public class AS_BattleListPartyClass : MonoBehaviour
{
    //子系統
    public GameObject BattlePartyLayer;
    public System.Action AssistCallback;
    private GameObject AssistLayer, PartyLayer, ItemLayer;
    private UIFadeInOut AssistFadeInOut, PartyFadeInOut, ItemFadeInOut;

    //小隊 區 System
    private GameObject[] TeamButton = new GameObject[5];
    private GameObject[] TeamCheck = new GameObject[5];
    private tk2dSprite[] TeamElemnt = new tk2dSprite[5];
    private Transform BGDragButton;
    /// <summary>
    /// curTeam starts at -1 so the first TeamButtonClick never hits its early return for an
    /// unchanged team and always runs LoadTeam.
    /// </summary>
    private int SelChar, curTeam = -1;   //playerCharacterData[] 的位置
    /// <summary>
    /// One flag per party, set by ValiTeam from PartySize; inactive teams are greyed out and
    /// refused by TeamButtonClick, BattleButtonClick and the drag-to-switch logic.
    /// </summary>
    private bool[] TeamAcitve = new bool[5];

    private GameObject StartBattleButton;
    private tk2dSlicedSprite SlicedStartBattle;
    private tk2dSprite SpriteStartText;

    /// <summary>
    /// True between DragButtonDown and DragButtonRelease; Update only checks the drag distance
    /// while it is set.
    /// </summary>
    private bool BGScrDragDown = false;
    private Vector3 BGScrOrgPos;

    //先 隊長 區 System
    private bool AssistIconClick;

    //內 隊員 區 System
    private bool CharIconClick;
    /// <summary>
    /// Seconds a character or assist icon must stay pressed before its status view opens.
    /// </summary>
    private float HoldTimeMAX = 0.5f;

    private GameObject PlayerStatus;
    private UIFadeInOut PlayerFadeInOut;
    private tk2dTextMesh textStamina, textStaminaTime, textExp;
    private GameObject BarStamniaCover, BarStamniaOverCover, BarExpCover;

    // Use this for initialization
    public static AS_BattleListPartyClass instance;
    /// <summary>
    /// Sets the static instance and caches every child object and component by hierarchy path, so
    /// the prefab must contain each named child. CreateUI relies on this running during
    /// Instantiate, because it reads instance right afterwards.
    /// </summary>
    void Awake()
    {
        instance = this;

        AssistLayer = BattlePartyLayer.transform.Find("Assist").gameObject;
        AssistFadeInOut = AssistLayer.GetComponent<UIFadeInOut>();

        PartyLayer = BattlePartyLayer.transform.Find("Team").gameObject;
        PartyFadeInOut = PartyLayer.GetComponent<UIFadeInOut>();

        Transform TempTrans = PartyLayer.transform.Find("TeamButtonBar").transform;
        for (int i = 0; i < 5; i++)
        {
            TeamButton[i] = TempTrans.Find("Team" + i + "/SelectButton").gameObject;
            TeamCheck[i] = TempTrans.Find("Team" + i + "/Check").gameObject;
            TeamElemnt[i] = TeamButton[i].transform.Find("ButtonGraphic/Element").GetComponent<tk2dSprite>();
        }
        BGDragButton = PartyLayer.transform.Find("BGScrollButton");
        BGScrOrgPos = BGDragButton.localPosition;

        ItemLayer = BattlePartyLayer.transform.Find("Item").gameObject;
        ItemFadeInOut = ItemLayer.GetComponent<UIFadeInOut>();

        StartBattleButton = ItemLayer.transform.Find("OKButton").gameObject;
        SlicedStartBattle = StartBattleButton.transform.Find("ButtonGraphic").GetComponent<tk2dSlicedSprite>();
        SpriteStartText = StartBattleButton.transform.Find("ButtonGraphic/Sprite").GetComponent<tk2dSprite>();

        PlayerStatus = BattlePartyLayer.transform.Find("PlayerStatus").gameObject;
        PlayerFadeInOut = PlayerStatus.GetComponent<UIFadeInOut>();

        textStamina = PlayerStatus.transform.Find("TextStamina").GetComponent<tk2dTextMesh>();
        textStaminaTime = PlayerStatus.transform.Find("TextStaminaTime").GetComponent<tk2dTextMesh>();
        BarStamniaCover = PlayerStatus.transform.Find("BarStaminaCover").gameObject;
        BarStamniaOverCover = PlayerStatus.transform.Find("BarStaminaOverCover").gameObject;

        textExp = PlayerStatus.transform.Find("TextExp").GetComponent<tk2dTextMesh>();
        BarExpCover = PlayerStatus.transform.Find("BarExpCover").gameObject;
    }
    /// <summary>
    /// Puts the status strip at half the UI height plus 10 units; with a UI height of 960 it lands
    /// at y = 490.
    /// </summary>
    private void calcSize()
    {
        int screenHight = ScreenCmd.HightUI();
        var pos = PlayerStatus.transform.localPosition;
        pos.y = screenHight / 2f + 10f;
        PlayerStatus.transform.localPosition = pos;
    }
    /// <summary>
    /// A drag that moves the background button more than 175 units from its rest position switches
    /// team once and resets the button. Right moves to the next active team, left to the previous
    /// one, wrapping between 4 and 0. Example: curTeam 3, only teams 0 and 3 active, drag right: 4
    /// is skipped as inactive and team 0 is chosen. If no other team is active the search stops
    /// back at curTeam, and TeamButtonClick only refreshes the button states.
    /// </summary>
    void Update()
    {
        if (BGScrDragDown)
        {
            if (BGDragButton.localPosition.x > BGScrOrgPos.x + 175)
            {
                int checkTeam = curTeam + 1;
                if (checkTeam >= 5)
                    checkTeam = 0;
                while (!TeamAcitve[checkTeam] && checkTeam != curTeam)
                {
                    checkTeam++;
                    if (checkTeam >= 5)
                        checkTeam = 0;
                }

                TeamButtonClick(checkTeam);
                DragButtonRelease();
            }
            else if (BGDragButton.localPosition.x < BGScrOrgPos.x - 175)
            {
                int checkTeam = curTeam - 1;
                if (checkTeam < 0)
                    checkTeam = 4;
                while (!TeamAcitve[checkTeam] && checkTeam != curTeam)
                {
                    checkTeam--;
                    if (checkTeam < 0)
                        checkTeam = 4;
                }

                TeamButtonClick(checkTeam);
                DragButtonRelease();
            }
        }
    }

    /// <summary>
    /// Clears the static reference so CreateUI builds a new screen next time.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Creates the screen only once. Instantiating the prefab runs Awake, which sets instance, so
    /// calcSize can be called through it. The object is deactivated straight away and stays hidden
    /// until Show.
    /// </summary>
    public static void CreateUI()
    {
        if (instance == null)
        {
            GameObject BPrefab = Resources.Load("UIPrefabs/BattleListParty", typeof(GameObject)) as GameObject;
            GameObject BListLayer_ = Instantiate(BPrefab) as GameObject;
            BListLayer_.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            BListLayer_.transform.localPosition = BPrefab.transform.localPosition;
            instance.calcSize();
            BListLayer_.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys the root layer and clears instance at once, since OnDestroy only runs later.
    /// </summary>
    public static void DestroyUI()
    {
        if (instance != null)
        {
            Destroy(instance.BattlePartyLayer);
            instance = null;
        }
    }

    /// <summary>
    /// Shifts the assist, team and item panels 1100 units along their own axes before ShowEffect
    /// starts their moves half a second later. Then it loads the assist, teams and item slots and
    /// starts the stamina refresh loop. ValiTeam must run before HaveTeam, because it fills
    /// TeamAcitve.
    /// </summary>
    public void Show()
    {
        AS_TutorialClass.Quest(TutorialID.PartyUI);
        AS_GlobalData.Instance.PartyVali();
        AS_TopBarClass.instance.gameObject.SetActive(false);
        AS_BackBarClass.ShowBattle(BackButton, null);
        BattlePartyLayer.SetActive(true);

        AssistFadeInOut.transform.localPosition += new Vector3(-1100f, 0, 0);
        PartyFadeInOut.transform.localPosition += new Vector3(1100f, 0, 0);
        ItemFadeInOut.transform.localPosition += new Vector3(0, -1100f, 0);
        StartCoroutine(ShowEffect());


        LoadAssist();
        ValiTeam();
        ValiTeamElement();
        for (int i = 0; i < AS_Define.MAX_BATTLE_ITEM_LIST; i++)
            LoadItemSlot(i);
        if (!instance.HaveTeam())
            AS_MessageClass.ShowSys(AS_MessageType.MSG_ERR_NO_TEAM);

        PlayerFadeInOut.MoveEffect(1000f, 0f, UIFadeInOut.DefSpeed, false);
        StartCoroutine(CheckRefreshStamina());
    }
    IEnumerator ShowEffect()
    {
        yield return new WaitForSeconds(0.5f);
        AssistFadeInOut.MoveEffect(-1100, 0, UIFadeInOut.DefSpeed, false);
        PartyFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, false);
        ItemFadeInOut.MoveEffectV(-1000, -305f, UIFadeInOut.DefSpeed, false);
    }

    /// <summary>
    /// WaitFade blocks a second HideEffect while the first is still moving the panels, and
    /// DragButtonDown reads it too.
    /// </summary>
    public void Hide()
    {
        if (WaitFade)
            return;
        WaitFade = true;
        StartCoroutine(HideEffect());
    }
    bool WaitFade = false;
    /// <summary>
    /// Only the assist panel's move is polled for its end; the other panels are started with the
    /// same speed. Once it ends, the top bar comes back, the layer is hidden and the main button
    /// bar is told the hide is complete.
    /// </summary>
    IEnumerator HideEffect()
    {
        AS_BackBarClass.Hide();

        AssistFadeInOut.MoveEffect(0, 1100, UIFadeInOut.DefSpeed, false);
        PartyFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, false);
        ItemFadeInOut.MoveEffectV(-305f, -1000, UIFadeInOut.DefSpeed, false);
        PlayerFadeInOut.MoveEffect(0f, 1000f, UIFadeInOut.DefSpeed, false);

        do
        {
            yield return null;
        } while (!AssistFadeInOut.IsMoveEnd());
        WaitFade = false;

        AS_TopBarClass.instance.gameObject.SetActive(true);
        BattlePartyLayer.SetActive(false);

        //資訊回刷
        AS_MainButtonBarClass.instance.HideComplete();
    }

    /// <summary>
    /// Clears AS_AssistsClass.FromParty before going to the assist screen, while AssistClick sets
    /// it, so that screen can tell which route led to it.
    /// </summary>
    public void BackButton()
    {
        AS_AssistsClass.FromParty = false;
        AS_MainButtonBarClass.instance.ToAssist();
    }

    public void EditButton()
    {
        // While a tutorial step is in progress, AS_TutorialClass.Quest() returns true and editing
        // is blocked.
        if (AS_TutorialClass.Quest()) return;

        AS_MainButtonBarClass.instance.ToItemEditFromBattle();
    }
    /// <summary>
    /// Keeps the renderer hidden until a texture is set, so no stale icon shows while loading. Ids
    /// above zero wait on the asset bundle loader and give up, leaving the icon hidden, if its www
    /// becomes null before loading ends. Zero or lower shows the empty box texture from Resources.
    /// </summary>
    IEnumerator LoadIcon(int charId, MeshRenderer MeshIcon, bool Force = false)
    {
        MeshIcon.renderer.enabled = false;
        MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");

        if (charId > 0)
        {
            AssetsBundleObj AssetObj = AS_AssetsBundleManageClass.instance.LoadIcon(charId, Force);
            while (!AssetObj.Loaded)
            {
                if (AssetObj.www == null)
                    yield break;
                yield return null;
            }
            MeshIcon.renderer.material.mainTexture = AssetObj.texture;
            MeshIcon.renderer.enabled = true;
        }
        else
        {
            MeshIcon.renderer.material.mainTexture = Resources.Load("CharBox/Box_0002", typeof(Texture)) as Texture;
            MeshIcon.renderer.enabled = true;
        }
    }
    /// <summary>
    /// Walks the teams from 4 down to 0, so index ends on the lowest active team. The saved
    /// curParty overrides it when that party has members. Example: teams 1 and 3 active and
    /// curParty 3 selects 3; with curParty 2 empty it selects 1. With no active team, curTeam is
    /// forced to 0 and LoadTeam is called directly, because TeamButtonClick would refuse an
    /// inactive index.
    /// </summary>
    private void ValiTeam()
    {
        int index = -1;
        int total = 0;
        for (int i = 4; i >= 0; i--)
        {
            TeamAcitve[i] = AS_GlobalData.Instance.PartySize(i) > 0;

            //檢查小隊是否為活隊 Hide
            if (TeamAcitve[i])
            {
                index = i;

                TeamAcitve[i] = true;
                Transform TempTrans = TeamButton[i].transform.Find("ButtonGraphic");
                TempTrans.GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, 1);
                TempTrans.Find("Text").GetComponent<tk2dTextMesh>().color = new Color(1, 1, 1, 1);
            }
            else
            {
                TeamAcitve[i] = false;
                Transform TempTrans = TeamButton[i].transform.Find("ButtonGraphic");
                TempTrans.GetComponent<tk2dSlicedSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1);
                TempTrans.Find("Text").GetComponent<tk2dTextMesh>().color = new Color(0.5f, 0.5f, 0.5f, 1);
            }
        }

        if (AS_GlobalData.Instance.PartySize(AS_GlobalData.Instance.curParty) > 0)
        {
            index = AS_GlobalData.Instance.curParty;
        }

        if (index >= 0)
        {
            TeamButtonClick(index);
        }
        else
        {
            curTeam = 0;
            LoadTeam();
        }
    }

    /// <summary>
    /// Redraws the member slots and the cost total for curTeam. The leader always goes to Slot0,
    /// and the other members fill Slot1 upward in party order. Example: charUID {a, b, 0, c} with
    /// charLeader 1 puts b in Slot0, a in Slot1 and c in Slot2. passiveSlot then ends at 3, and the
    /// loop after it blanks Slot3 and beyond.
    /// </summary>
    private void LoadTeam()
    {
        Transform TempTrans = PartyLayer.transform.Find("TeamButtonBar").transform;
        TextMesh SkillName = TempTrans.Find("LeaderSkillName").GetComponent<TextMesh>();
        TextMesh SkillDes = TempTrans.Find("LeaderSkillDes").GetComponent<TextMesh>();
        SkillName.text = string.Empty;
        SkillDes.text = string.Empty;

        // total cost sums the cost column of the character table for each member found; UIDs not
        // found by FindCharByUID are logged and add nothing.
        AS_PartyData partyData = AS_GlobalData.Instance.partyData[curTeam];
        int totalCost = 0;
        int passiveSlot = 1;
        for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++)
        {
            if (partyData.charUID[i] > 0)
            {
                AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(partyData.charUID[i]);
                if (charData != null)
                {
                    totalCost += AS_CharacterTable.Instance.characterTable[charData.ID].cost;
                    int slotIndex = 0;
                    if (i != partyData.charLeader)
                    {
                        slotIndex = passiveSlot;
                        passiveSlot++;
                    }
                    else
                    {
                        AS_CharacterDefine cd = AS_CharacterTable.Instance.characterTable[charData.ID];
                        // The leader skill id is shifted into two ranges of the ST.s text table,
                        // one for the name field and one for the description.
                        SkillName.text = ST.s(cd.leaderSkill + 300000);
                        SkillDes.text = ST.s(cd.leaderSkill + 400000);
                    }

                    TempTrans = PartyLayer.transform.Find("Slot" + slotIndex + "/ButtonGraphic");
                    tk2dSprite Element = TempTrans.Find("Element").GetComponent<tk2dSprite>();
                    tk2dTextMesh lvText = TempTrans.Find("Level").GetComponent<tk2dTextMesh>();

                    Element.gameObject.SetActive(true);
                    lvText.gameObject.SetActive(true);

                    AS_CharacterDefine charDef = AS_CharacterTable.Instance.characterTable[charData.ID];
                    Element.SetSprite(AS_Define.ParseElement(charDef.element1, charDef.spCard));

                    lvText.text = charData.level.ToString();
                    // Only the first request for a character id is sent with Force. A member whose
                    // id matches the current assist leader, or an earlier member of this party,
                    // loads without it.
                    bool forceLoad = true;

                    if (AS_GlobalData.Instance.curAssist != null && charData.ID == AS_GlobalData.Instance.curAssist.data.leaderChar.ID)
                    {
                        forceLoad = false;
                    }

                    for (int k = 0; k < i; k++)
                    {
                        if (partyData.charUID[k] > 0)
                        {
                            AS_CharData preCharData = AS_GlobalData.Instance.FindCharByUID(partyData.charUID[k]);
                            if (preCharData != null)
                            {
                                if (preCharData.ID == charData.ID)
                                {
                                    forceLoad = false;
                                    break;
                                }
                            }
                        }
                    }

                    StartCoroutine(LoadIcon(charData.ID, TempTrans.Find("Icon").GetComponent<MeshRenderer>(), forceLoad));
                }
                else
                {
                    AS_Log.Log("error load char id : " + partyData.charUID[i]);
                }
            }
        }

        for (int i = passiveSlot; i < AS_Define.MAX_PARTY_MEMBER; i++)
        {
            TempTrans = PartyLayer.transform.Find("Slot" + i + "/ButtonGraphic");
            StartCoroutine(LoadIcon(0, TempTrans.Find("Icon").GetComponent<MeshRenderer>(), false));
            TempTrans.Find("Element").gameObject.SetActive(false);
            TempTrans.Find("Level").gameObject.SetActive(false);
        }



        PartyLayer.transform.Find("CostMax").GetComponent<tk2dTextMesh>().text = AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].cost.ToString();
        tk2dTextMesh text = PartyLayer.transform.Find("CostTotal").GetComponent<tk2dTextMesh>();
        text.text = totalCost.ToString();
        // Compares the total with the cost allowed by the player's rank. Example: total 45 against
        // a limit of 40 greys the start button and turns the total red. This tint is only visual;
        // BattleButtonClick repeats the check.
        if (totalCost <= AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].cost)
        {
            SlicedStartBattle.color = new Color(1, 1, 1, 1);
            SpriteStartText.color = new Color(1, 1, 1, 1);
            text.color = new Color(1, 1, 1, 1);
        }
        else
        {
            SlicedStartBattle.color = new Color(0.5f, 0.5f, 0.5f, 1);
            SpriteStartText.color = new Color(0.5f, 0.5f, 0.5f, 1);
            text.color = new Color(1, 0, 0, 1);
        }
    }

    public void TeamButton1()
    {
        TeamButtonClick(0);
    }

    public void TeamButton2()
    {
        TeamButtonClick(1);
    }

    public void TeamButton3()
    {
        TeamButtonClick(2);
    }

    public void TeamButton4()
    {
        TeamButtonClick(3);
    }

    public void TeamButton5()
    {
        TeamButtonClick(4);
    }

    /// <summary>
    /// Always updates the highlight (the button hidden and its check mark shown for the chosen
    /// team), even when the team is unchanged. Switching also stores the choice in
    /// AS_GlobalData.curParty before LoadTeam reads it.
    /// </summary>
    private void TeamButtonClick(int index)
    {
        if (!TeamAcitve[index])
            return;

        for (int i = 0; i < AS_Define.MAX_PARTY; i++)
        {
            TeamButton[i].SetActive(i != index);
            TeamCheck[i].SetActive(i == index);
        }

        if (index == curTeam)
            return;

        curTeam = index;
        AS_GlobalData.Instance.curParty = curTeam;
        LoadTeam();
    }

    private void ValiTeamElement(int team = -1)
    {
    }

    public void CharIconDown0()
    {
        CharIconDown(0);
    }

    public void CharIconDown1()
    {
        CharIconDown(1);
    }

    public void CharIconDown2()
    {
        CharIconDown(2);
    }

    public void CharIconDown3()
    {
        CharIconDown(3);
    }

    public void CharIconDown4()
    {
        CharIconDown(4);
    }

    /// <summary>
    /// Maps the pressed slot back to a party member with the same leader-to-Slot0 rule as LoadTeam,
    /// then starts the hold timer. CharIconClick is set before the search, so pressing an empty
    /// slot leaves it set until a CharIconUp clears it.
    /// </summary>
    void CharIconDown(int index)
    {
        AS_PartyData partyData = AS_GlobalData.Instance.partyData[curTeam];
        if (CharIconClick) return;
        CharIconClick = true;
        int passiveSlot = 1;
        for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++)
        {
            if (partyData.charUID[i] > 0)
            {
                AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(partyData.charUID[i]);
                if (charData != null)
                {
                    int slotIndex = 0;
                    if (i != partyData.charLeader)
                    {
                        slotIndex = passiveSlot;
                        passiveSlot++;
                    }

                    if (index == slotIndex)
                    {
                        StartCoroutine(CharInfo(partyData.charUID[i]));
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Skips one frame, then adds up frame times while the press lasts. Once the total passes
    /// HoldTimeMAX it clears the flag and opens the status view. A release before then clears
    /// CharIconClick and ends the loop with no view shown. At 60 fps this takes about 31 frames.
    /// </summary>
    IEnumerator CharInfo(int charUID)
    {
        yield return null;
        float tc = 0;
        while (CharIconClick)
        {
            tc += Time.deltaTime;
            if (tc > HoldTimeMAX)
            {
                CharIconClick = false;
                AS_CharStatusClass.Show(charUID);
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Every CharIconUp handler clears the same shared flag, so releasing any icon cancels the
    /// pending hold.
    /// </summary>
    public void CharIconUp0()
    {
        CharIconClick = false;
    }

    public void CharIconUp1()
    {
        CharIconUp0();
    }

    public void CharIconUp2()
    {
        CharIconUp0();
    }

    public void CharIconUp3()
    {
        CharIconUp0();
    }

    public void CharIconUp4()
    {
        CharIconUp0();
    }


    /// <summary>
    /// Ignored while a hide fade is running, so no team switch can start during it.
    /// </summary>
    public void DragButtonDown()
    {
        if (WaitFade)
            return;
        BGScrDragDown = true;
    }
    /// <summary>
    /// Called both on release and by Update after a switch, so the button snaps back to the
    /// position stored in Awake.
    /// </summary>
    public void DragButtonRelease()
    {
        BGScrDragDown = false;
        BGDragButton.localPosition = BGScrOrgPos;
    }

    //補助區
    void LoadAssist()
    {
        // Level, element, rank and skill texts show only when an assist is chosen. Without one,
        // the name field shows the select-assist prompt, both state markers are hidden and the
        // empty box icon is used.
        AS_AssistData AssistData = AS_GlobalData.Instance.curAssist;

        Transform TempTrans = AssistLayer.transform.Find("ButtonGraphic/BasicButton/ButtonGraphic/");//name
        MeshRenderer MeshIcon = TempTrans.Find("Icon").GetComponent<MeshRenderer>();
        tk2dSprite SpIcon = TempTrans.Find("Element").GetComponent<tk2dSprite>(); ;
        tk2dTextMesh Level = TempTrans.Find("Level").GetComponent<tk2dTextMesh>();
        GameObject LvText = TempTrans.Find("Lv.").gameObject;

        TempTrans = AssistLayer.transform.Find("ButtonGraphic");
        tk2dTextMesh Rank = TempTrans.Find("Rank").GetComponent<tk2dTextMesh>();
        TextMesh Name = TempTrans.Find("Name").GetComponent<TextMesh>();

        TextMesh LeaderSkillName = TempTrans.Find("LeaderSkillName").GetComponent<TextMesh>();
        TextMesh LeaderSkillDes = TempTrans.Find("LeaderSkillDes").GetComponent<TextMesh>();

        Level.gameObject.SetActive(AssistData != null);
        LvText.gameObject.SetActive(AssistData != null);
        SpIcon.gameObject.SetActive(AssistData != null);
        Rank.gameObject.SetActive(AssistData != null);
        LeaderSkillName.gameObject.SetActive(AssistData != null);
        LeaderSkillDes.gameObject.SetActive(AssistData != null);

        if (AssistData != null)
        {
            Level.text = AssistData.data.leaderChar.level.ToString();

            AS_CharacterDefine charDef = AS_CharacterTable.Instance.characterTable[AssistData.data.leaderChar.ID];
            SpIcon.SetSprite(AS_Define.ParseElement(charDef.element1, charDef.spCard));

            Name.text = AssistData.data.playerName;
            Rank.text = AssistData.data.playerRank.ToString();

            // StateF is shown for friend assists and StateT for the others, never both.
            TempTrans.Find("StateF").gameObject.SetActive(AssistData.friend);
            TempTrans.Find("StateT").gameObject.SetActive(!AssistData.friend);

            {
                AS_CharacterDefine cd = AS_CharacterTable.Instance.characterTable[AssistData.data.leaderChar.ID];
                LeaderSkillName.text = ST.s(cd.leaderSkill + 300000); ;
                LeaderSkillDes.color = new Color(1f, 1f, 1f);
                LeaderSkillDes.text = ST.s(cd.leaderSkill + 400000);
            }

            StartCoroutine(LoadIcon(AssistData.data.leaderChar.ID, MeshIcon));
        }
        else
        {
            TextMesh text = TempTrans.Find("Name").GetComponent<TextMesh>();
            text.text = ST.sys(AS_MessageType.MSG_SND_SELECT_ASSIST);
            TempTrans.Find("StateF").gameObject.SetActive(false);
            TempTrans.Find("StateT").gameObject.SetActive(false);
            StartCoroutine(LoadIcon(0, MeshIcon));
        }
    }

    public void AssistClick()
    {
        AS_AssistsClass.FromParty = true;
        AS_MainButtonBarClass.instance.ToAssist();
    }

    public void AssistSelect()
    {
    }

    /// <summary>
    /// Does nothing when no assist is chosen, which also ensures AssistCharInfo can read curAssist.
    /// It uses its own flag and the same hold time as the member icons.
    /// </summary>
    public void AssistIconDown()
    {
        if (AS_GlobalData.Instance.curAssist == null) return;
        if (AssistIconClick) return;
        AssistIconClick = true;
        StartCoroutine(AssistCharInfo());
    }

    public void AssistIconUp()
    {
        AssistIconClick = false;
    }

    IEnumerator AssistCharInfo()
    {
        yield return null;
        float tc = 0;
        while (AssistIconClick)
        {
            tc += Time.deltaTime;
            if (tc > HoldTimeMAX)
            {
                AssistIconClick = false;
                AS_CharStatusClass.Show(AS_GlobalData.Instance.curAssist.data.leaderChar);
                break;
            }
            yield return null;
        }
    }

    //道具區
    void LoadItemSlot(int slot)
    {
        Transform TempTrans = BattlePartyLayer.transform.Find("Item/Slot" + slot);
        Transform IconTrans = TempTrans.Find("ButtonGraphic");

        bool emptySlot = true;

        if (AS_GlobalData.Instance.itemCarryID[slot] > 0)
        {
            AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find(AS_GlobalData.Instance.itemCarryID[slot]);
            if (itemDefine != null)
            {
                emptySlot = false;
                IconTrans.gameObject.SetActive(true);
                TempTrans.Find("Empty").gameObject.SetActive(false);

                TextMesh itemName = TempTrans.Find("Name").GetComponent<TextMesh>();
                itemName.text = ST.s(100000 + itemDefine.ID);
                IconTrans.Find("Icon").GetComponent<tk2dSprite>().SetSprite(string.Format("Icon{0:D4}", itemDefine.icon));

                AS_ItemData itemData = AS_GlobalData.Instance.GetItemData(AS_GlobalData.Instance.itemCarryID[slot]);

                //攜帶數量修正
                tk2dTextMesh countText = IconTrans.Find("Count").GetComponent<tk2dTextMesh>();
                //攜帶數量修正的警示相應圖
                if (itemData.count > itemDefine.maxCarry)
                {
                    countText.text = itemDefine.maxCarry.ToString();
                }
                else
                {
                    countText.text = itemData.count.ToString();
                }

                if (itemData.count == 0)
                {
                    countText.color = new Color(1, 0.3f, 0.3f);
                    itemName.color = new Color(1, 0.3f, 0.3f);
                }
                else
                {
                    countText.color = new Color(1, 1, 1);
                    itemName.color = new Color(1, 1, 1);
                }
            }
        }

        if (emptySlot)
        {
            IconTrans.gameObject.SetActive(false);
            TempTrans.Find("Empty").gameObject.SetActive(true);
            TempTrans.Find("Name").GetComponent<TextMesh>().text = string.Empty;
        }
    }

    /// <summary>
    /// Recomputes the party cost here instead of trusting the button tint, and stops with an error
    /// message when it is over the rank limit. It then saves curTeam as curParty, shows the
    /// connecting message and takes a new sequence number before sending.
    /// </summary>
    public void BattleButtonClick()
    {
        if (!TeamAcitve[curTeam])
            return;

        //檢查手牌是否超出
        AS_PartyData partyData = AS_GlobalData.Instance.partyData[curTeam];
        int totalCost = 0;
        for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++)
        {
            if (partyData.charUID[i] > 0)
            {
                AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(partyData.charUID[i]);
                if (charData != null)
                {
                    totalCost += AS_CharacterTable.Instance.characterTable[charData.ID].cost;
                }
            }
        }
        if (totalCost > AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].cost)
        {
            AS_MessageClass.ShowSys(AS_MessageType.MSG_ERR_OVER_MAX_COST);
            return;
        }

        AS_GlobalData.Instance.curParty = curTeam;

        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();
        ClientEnterQuest();
    }

    void ClientEnterQuest()
    {
        StartCoroutine(SendClientEnterQuest(AS_GlobalData.Instance.SelectQuest));
    }

    /// <summary>
    /// Polls the request every frame. On timeout it hands the reconnect dialog a callback that
    /// restarts this whole request. A reply that fails to parse shows the connecting message again
    /// and retries the same way. A result of false shows the server's message instead of entering.
    /// </summary>
    IEnumerator SendClientEnterQuest(int questID)
    {
        var command = new AS_ClientEnterQuest();
        command.Execute(questID, 0, 0, 0, 0);
        //----- time out request workaround -----
        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(() => ClientEnterQuest());
                yield break;
            }
        } while (!command.CheckReply());
        AS_ConnectingMsgClass.hide();
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(() => ClientEnterQuest());
            yield break;
        }
        if (command.result == true)
        {
            // LastQuest must be set here, because StartBattle reads it to add the quest to the
            // repeatable list.
            AS_GlobalData.Instance.LastQuest = questID;
            StartCoroutine(cleanUI());
            //試著去跑劇情
            if (string.Empty != ST.s(questID + 1600000) && AS_GlobalData.Instance.CheckQuestNew(questID))
            {
                GameObject StoryLayer = (GameObject)Instantiate(Resources.Load("UIPrefabs/Story"));
                StoryLayer.name = "Story";
                StoryLayer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
                StoryLayer.transform.localPosition = new Vector3(0, 0, 0);
                StoryLayer.SetActive(true);

                yield return new WaitForSeconds(0.5f);
                AS_MainButtonBarClass.instance.FullScreenBlackBGHide();

                //劇情
                GameObject.Find("DramaMain").GetComponent<AS_Drama>().StartDrama(questID + 100000, dramaCallback);
            }
            else
            {
                StartCoroutine(StartBattle());
            }
        }
        else
        {
            AS_Log.Error("AS_ClientEnterQuest Fail");
            AS_MessageDialogClass.ShowServerError(command.promptMsg, command.backTitle);
        }
    }

    /// <summary>
    /// Called by AS_Drama when the story ends, so the battle starts only after it.
    /// </summary>
    void dramaCallback()
    {
        StartCoroutine(StartBattle());
    }

    /// <summary>
    /// Blacks out the screen and disables UI input for 0.2 seconds. Then it slides every panel out
    /// like HideEffect, except that the item panel goes further, and it hides the main button bar.
    /// Unlike HideEffect, it leaves the top bar and this layer as they are.
    /// </summary>
    IEnumerator cleanUI()
    {
        AS_MainButtonBarClass.instance.FullScreenBlackBG();
        tk2dUIManager.Instance.InputEnabled = false;
        yield return new WaitForSeconds(0.2f);
        tk2dUIManager.Instance.InputEnabled = true;

        //關閉所有的UI
        ClearScene();
        AS_BackBarClass.Hide();
        AssistFadeInOut.MoveEffect(0, 1100, UIFadeInOut.DefSpeed, false);
        PartyFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, false);
        ItemFadeInOut.MoveEffectV(-305f, -1800, UIFadeInOut.DefSpeed, false);
        PlayerFadeInOut.MoveEffect(0f, 1000f, UIFadeInOut.DefSpeed, false);
        AS_MainButtonBarClass.instance.Hide();

        do
        {
            yield return null;
        } while (!AssistFadeInOut.IsMoveEnd());
        WaitFade = false;

        yield break;
    }


    //進入戰鬥
    IEnumerator StartBattle()
    {
        AS_GlobalData.Instance.AddOldQuest(AS_GlobalData.Instance.LastQuest);//加入可重複挑戰任務
        AS_GlobalData.Instance.Save();
        AS_MainButtonBarClass.instance.FullScreenBlackBG();//全螢幕背板
        yield return new WaitForSeconds(0.5f);
        AS_GlobalData.Instance.tipsWait = true;
        AS_GlobalData.Instance.nextScene = AS_NextScene.AS_BATTLE_SCENE;

        Application.LoadLevel("AS_LoadingScene");
    }

    public void ClearScene()
    {
    }

    /// <summary>
    /// Reads TeamAcitve, so it is only accurate after ValiTeam has run.
    /// </summary>
    public bool HaveTeam()
    {
        for (int i = 0; i < 5; i++)
        {
            if (TeamAcitve[i])
                return true;
        }
        return false;
    }

    // 體力状態更新
    IEnumerator CheckRefreshStamina()
    {
        RefreshExp();
        while (true)
        {
            RefreshStamina();
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Stamina is fractional: the integer part is the count shown, and the fraction is progress
    /// toward the next point. Example: 37.25 of 50 with a recover time of 300 s gives ceil(300 ×
    /// 0.75) = 225 s, shown as 03:45. The bar cover is 1 − 37.25/50 = 0.255. At or above maximum
    /// the timer is hidden and the cover is 0. Above maximum the text turns blue and the overflow
    /// cover scales by the excess ratio: 60 of 50 gives 0.2.
    /// </summary>
    void RefreshStamina()
    {
        float stamina = AS_GlobalData.Instance.playerData.stamina;
        float maxStamina = AS_GlobalData.Instance.playerData.maxStamina;
        if (textStamina != null)
        {
            textStamina.text = ((int)stamina).ToString() + " / " + maxStamina;

            if (stamina <= maxStamina)
                textStamina.color = new Color(0.344f, 0.297f, 0.157f);
            else
                textStamina.color = new Color(0.027f, 0.58f, 0.97f);
        }

        if (textStaminaTime != null)
        {
            if (stamina < maxStamina)
            {
                float decimal_ = stamina - (int)stamina;
                int second = (int)System.Math.Ceiling(AS_GlobalData.Instance.staminaRecoverTime * (1 - decimal_));
                int min = second / 60;
                second %= 60;
                textStaminaTime.text = "" + string.Format("{0:D2}", min) + ":" + string.Format("{0:D2}", second);
                textStaminaTime.renderer.enabled = true;
            }
            else
            {
                textStaminaTime.renderer.enabled = false;
            }
        }

        Vector3 TempScale = BarStamniaCover.transform.localScale;
        if (maxStamina > 0)
            TempScale.x = stamina < maxStamina ? 1 - (stamina / maxStamina) : 0;
        else
            TempScale.x = 1;
        BarStamniaCover.transform.localScale = TempScale;
        BarStamniaOverCover.SetActive(stamina > maxStamina);
        if (stamina > maxStamina)
        {
            TempScale = BarStamniaOverCover.transform.localScale;
            TempScale.x = ((stamina - maxStamina) / maxStamina);
            BarStamniaOverCover.transform.localScale = TempScale;
        }
    }

    /// <summary>
    /// Shows progress inside the current rank. Example: rank thresholds 1000 and 1600 with 1300 exp
    /// give 300 / 600 and a cover scale of 0.5. At the last rank, with no next row, it shows 0 / 1
    /// and a full cover. A negative result is raised to 0, a non-positive span to 1, and exp beyond
    /// the span also gives a full cover.
    /// </summary>
    void RefreshExp()
    {
        int newExp = 0, expIndicate = 1;
        if (AS_GlobalData.Instance.playerData.playerRank + 1 < AS_PlayerRankTable.Instance.rankTable.Length)
        {
            expIndicate = AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank + 1].exp
                        - AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank    ].exp;

            newExp = AS_GlobalData.Instance.playerData.playerExp
                   - AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank    ].exp;
        }

        if (newExp < 0)
            newExp = 0;

        if (expIndicate <= 0)
            expIndicate = 1;

        if (textExp != null)
        {
            textExp.text = newExp + " / " + expIndicate;
        }

        Vector3 TempScale = BarExpCover.transform.localScale;
        TempScale.x = 0;
        TempScale.x = newExp <= expIndicate ? 1 - ((float)newExp / expIndicate) : 1;

        BarExpCover.transform.localScale = TempScale;
    }
}
