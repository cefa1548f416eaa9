/*
 * Drives screen navigation for the main menu bar: each public To* entry or button handler tears
 * down the visible screen and builds the requested one. A navigation call stores a creator in
 * NextCreate and a shower in NextShow, then calls CurrentHide. CurrentHide either runs the current
 * screen's hide action or goes straight to HideComplete, which destroys the old screen, frees
 * assets, creates the new screen and shows it. Each Show method then stores the new screen's Hide
 * and DestroyUI as CurHide and CurDestory, so the next navigation can undo it. The file also
 * slides three second-level button bars in and out, runs server requests for event lists and
 * inheritance codes, and polls a shared flag to refresh hint markers.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

//
// MainButtonBar クラスです.
//
public class AS_MainButtonBarClass : MonoBehaviour
{
    /// <summary>
    /// Fade and slide controllers of the three second-level button bars, found by child name in
    /// Awake. TeamButtonClick drives bar 1, OtherButtonClick bar 2 and CommunicationButtonClick bar
    /// 3.
    /// </summary>
    private UIFadeInOut SubBar1FadeInOut;
    private UIFadeInOut SubBar2FadeInOut;
    private UIFadeInOut SubBar3FadeInOut;
    /// <summary>
    /// Hide action of the screen now shown, set by each Show method. CurrentHide calls it when
    /// non-null. HideComplete does not clear it, so it keeps pointing at the last shown screen
    /// until the next Show replaces it.
    /// </summary>
    private Action CurHide;
    /// <summary>
    /// Destroy action of the screen now shown. HideComplete runs it once and then nulls it, so a
    /// second HideComplete without a new Show destroys nothing.
    /// </summary>
    private Action CurDestory;
    private Action IsHideCallBack;
    /// <summary>
    /// Pending show step for the screen being opened. HideComplete runs it after NextCreate because
    /// each Show method reads the static instance that the matching CreateUI sets up.
    /// </summary>
    private Action NextShow = null;
    /// <summary>
    /// Pending create step. HideComplete runs it after the old screen is destroyed and before
    /// NextShow.
    /// </summary>
    private Action NextCreate = null;

    public GameObject mainUIObject;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy. The public To* wrappers route through it, so they do
    /// nothing while no bar exists.
    /// </summary>
    public static AS_MainButtonBarClass instance;

    /// <summary>
    /// When true, HideComplete clears the asset bundle cache. Character screens set it false just
    /// before their transition so that one transition keeps the cache, and HideComplete sets it
    /// back to true afterwards.
    /// </summary>
    private bool ClearIcon = true;

    /// <summary>
    /// Hint marker objects found under fixed child paths in Awake. Update toggles the party and
    /// character list markers; Start sets the gacha marker once.
    /// </summary>
    private GameObject UiHimtsParty;
    private GameObject UiHimtsCharList;
    private GameObject UiHimtsGacha;

    /// <summary>
    /// Destination kept between a To* call and its Show method, which runs later from HideComplete.
    /// ToBattleStage() with no arguments reuses whatever these fields still hold from the last call
    /// that set them.
    /// </summary>
    private int World;
    private int Chapter;
    private int Zone;

    //
    // Allocation destruction of this time
    //
    void Awake()
    {
        // The static instance is assigned before the lookups. Each Find below is dereferenced at
        // once, so a renamed or missing child throws here.
        instance = this;

        SubBar1FadeInOut = transform.Find("SecondButtonBar1").GetComponent<UIFadeInOut>();
        SubBar2FadeInOut = transform.Find("SecondButtonBar2").GetComponent<UIFadeInOut>();
        SubBar3FadeInOut = transform.Find("SecondButtonBar3").GetComponent<UIFadeInOut>();

        // The party and character list markers share one state: Update copies the party marker's
        // active flag onto the character list marker.
        this.UiHimtsParty = transform.Find("02 BasicButton/Himts").gameObject;
        this.UiHimtsCharList = transform.Find("SecondButtonBar1/04 BasicButton/Himts").gameObject;
        this.UiHimtsGacha = transform.Find("04 BasicButton/Himts").gameObject;
    }

    //
    // The first frame of execution is updated only once
    //
    void Start()
    {
        // Bars start hidden. These null checks only guard against a missing UIFadeInOut component,
        // since a missing child would already have thrown in Awake.
        if (SubBar1FadeInOut != null)
        {
            SubBar1FadeInOut.gameObject.SetActive(false);
        }
        if (SubBar2FadeInOut != null)
        {
            SubBar2FadeInOut.gameObject.SetActive(false);
        }
        if (SubBar3FadeInOut != null)
        {
            SubBar3FadeInOut.gameObject.SetActive(false);
        }

        // The gacha marker reflects GachaProbabilityUp only as it stands at start; Update never
        // refreshes it.
        this.UiHimtsGacha.SetActive(AS_GlobalData.Instance.GachaProbabilityUp);
    }

    //
    // Being terminated this time
    //
    void OnDestroy()
    {
        // Clearing the static makes every public wrapper that goes through instance a no-op once
        // the bar is destroyed.
        instance = null;
    }

    //
    // Update Each frame to be called
    //
    void Update()
    {
		// Polled each frame. When isDirtyUIHimts has been set, both character markers are
		// recomputed from FindHimts with UI_HIMTS_CHAR and the flag is cleared, so the lookup runs
		// once per change rather than every frame.
		if(AS_GlobalData.Instance.isDirtyUIHimts) {
            this.UiHimtsParty.SetActive(AS_GlobalData.Instance.FindHimts( AS_Define.UI_HIMTS_CHAR ));
            this.UiHimtsCharList.SetActive(this.UiHimtsParty.activeSelf);
			AS_GlobalData.Instance.isDirtyUIHimts = false;
		}
    }

    //
    // Hide to be called at the end
    // 
    public void HideComplete()
    {
        // Final step of every transition, reached directly from CurrentHide when no hide action is
        // set. The order matters: destroy the old screen, free assets, then create and show the
        // new one, so the new screen's Show finds its freshly created instance.
        if (CurDestory != null)
        {
            CurDestory();
            CurDestory = null;
        }

        // The cache clear is skipped only for the one transition that set ClearIcon false.
        // Resetting the flag right after makes the next transition clear again by default.
        if (ClearIcon) AS_AssetsBundleManageClass.instance.Clear();
        ClearIcon = true; ;
        Resources.UnloadUnusedAssets();

        // Each pending step is nulled after it runs, so a repeated HideComplete does not rebuild
        // the same screen.
        if (NextCreate != null)
        {
            NextCreate();
            NextCreate = null;
        }

        if (NextShow != null)
        {
            NextShow();
            NextShow = null;
        }
    }

    // ======================================================================
    // Hide
    // ======================================================================
    //
    // Hide moving
    //
    public void CurrentHide()
    {
        // With a hide action registered, this returns without calling HideComplete, and the
        // transition goes on only if HideComplete is called later. With none, the swap finishes
        // inside this call.
        if (CurHide != null)
        {
            // Moving if you can hide
            CurHide();
        }
        else
        {
            // Direct Hide
            HideComplete();
        }
    }

    //
    // Hide and register in the callback of the destination
    //
    public void SetCurrentHide(Action callback)
    {
        // Replaces the current hide action outright; whatever was registered before is dropped
        // without being called.
        CurHide = callback;
    }

    //
    // In all the sub-menu Hide at the bottom of the slide up menu categories
    //
    public void HideAllSubBar()
    {
        // Starts one slide-out coroutine per visible bar. They run in parallel with each other and
        // with any screen transition the caller starts right afterwards.
        if (SubBar1FadeInOut != null)
        {
            if (SubBar1FadeInOut.gameObject.activeSelf)
            {
                StartCoroutine(HideSubBar(SubBar1FadeInOut));
            }
        }
        if (SubBar2FadeInOut != null)
        {
            if (SubBar2FadeInOut.gameObject.activeSelf)
            {
                StartCoroutine(HideSubBar(SubBar2FadeInOut));
            }
        }
        if (SubBar3FadeInOut != null)
        {
            if (SubBar3FadeInOut.gameObject.activeSelf)
            {
                StartCoroutine(HideSubBar(SubBar3FadeInOut));
            }
        }
    }

    public void Hide()
    {
        // Moves the whole bar to local (0, -800, 3000) instead of deactivating it, so Update and
        // running coroutines on this object keep going.
        gameObject.transform.localPosition = new Vector3(0.0f, -800.0f, 3000.0f);
    }

    public void FullScreenBlackBG()
    {
        // Fades in the full-screen black layer under FullScreenOverLay. FullScreenBlackBGHide
        // fades it out and then deactivates it.
        StartCoroutine(BlackScreen("FullScreen"));
    }

    public void FullScreenBlackBGHide()
    {
        StartCoroutine(BlackScreenHide("FullScreen"));
    }

    private IEnumerator HideSubBar( UIFadeInOut bar )
    {
        // Slides the bar from its current y to -800 and polls IsMoveEnd once per frame. The bar is
        // deactivated only after the move ends, so it stays visible for the whole slide.
        if ( bar.gameObject.activeSelf == true )
        {
            // Sends the screen out
            bar.MoveEffectV( bar.transform.localPosition.y, -800.0f, 3000.0f, false );

            // Synchronization
            do yield return null; while ( bar.IsMoveEnd() == false );

            bar.gameObject.SetActive( false );
        }
    }

    //
    // When pressing the button on the background of the sub-menu group
    //
    public void BGButtonClick()
    {
        // Hide all subbar
        HideAllSubBar();
    }

    private IEnumerator BlackScreen(string layer)
    {
        // Looks up the "FullScreenOverLay" object, the child named by layer and its
        // "ButtonGraphic" UIEffectColor on every call, so any missing piece throws. It fades in
        // over 0.2, waits LifeTime and leaves the layer active.
        GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find(layer).gameObject;
        UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
        FullScreenLayer.SetActive(true);
        UIeff.FadeIn(0.2f);
        yield return new WaitForSeconds(UIeff.LifeTime);
    }

    private IEnumerator BlackScreenHide(string layer)
    {
        GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find(layer).gameObject;
        UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
        // The layer is activated first so the fade-out is visible even if it was off. It fades
        // over 0.5, waits LifeTime, then turns off. This file calls it with "TopBarArea",
        // "ContentArea" and "FullScreen".
        FullScreenLayer.SetActive(true);
        UIeff.FadeOut(0.5f);
        yield return new WaitForSeconds(UIeff.LifeTime);
        FullScreenLayer.SetActive(false);

    }

    private void SetUI(Action show, Action create)
    {
        // Generic form of the pattern that the navigation methods below write out inline: record
        // the create and show steps, then start the hide.
        NextShow = show;
        NextCreate = create;
        CurrentHide();
    }

    public void ToHome()
    {
        // Tutorial step 0 is reported before navigating. The switch itself goes through the static
        // instance, so it is skipped while no bar exists.
        AS_TutorialClass.Home(0);
        AS_Log.Log("*** MainButtonBat: to home");
        if (instance != null) {
            AS_Log.Log("*** MainButtonBat: click home");
            instance.HomeButtonClick();
        }
    }

    public void QuestButtonClick()
    {
        // Shows the connecting indicator and takes a new request sequence number before the event
        // list request. The coroutine hides the indicator once a reply arrives.
        AS_ConnectingMsgClass.Show();

        AS_Client.NewSeqNo();
        StartCoroutine(SendGetEventQuest());
    }

    private IEnumerator SendGetEventQuest() {
        // The patch timestamp is captured before the request, so a change written by the reply can
        // be detected afterwards.
        uint lastPatchTS = AS_GlobalData.Instance.patchTS;

        AS_ClientGetAllEventInfo command = new AS_ClientGetAllEventInfo();
        command.Execute(0);
        // Polls once per frame, with the first check one frame after Execute. Timeout is tested
        // before the reply, so a timeout wins on the same frame. The retry hook handed to
        // ReConnecting is QuestButtonClick, which starts the request over with a new sequence
        // number.
        while (true) {
            yield return null;

            if (command.IsTimeout()) {
                AS_ConnectingMsgClass.ReConnecting(QuestButtonClick, null);
                yield break;
            }

            if (command.CheckReply())
                break;
        }
        
        AS_ConnectingMsgClass.hide();

        // A reply that fails to parse is treated like a lost connection: the indicator is shown
        // again with the same retry hook.
        if (command.ParseError()) {
            AS_Log.Error("Parse Reply Fail");

            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(QuestButtonClick, null);
            yield break;
        }

        // Only a successful reply with a changed patch timestamp triggers the patch file check. A
        // failed reply shows the server's message and back title in a dialog. In both cases
        // reloadEventList is cleared and navigation to the battle list continues.
        if (command.result) {
            if (lastPatchTS != AS_GlobalData.Instance.patchTS) {
                AS_HomeMainClass.instance.CheckPatchFileUpdate();
            }
        } else {
            AS_Log.Error("AS_ClientGetAllEventInfo Fail");

            AS_MessageDialogClass.ShowServerError(command.promptMsg, command.backTitle);
        }
        AS_GlobalData.Instance.reloadEventList = false;

        // If the battle list is already open, the sub-bars are closed but no transition starts.
        HideAllSubBar();
        if (AS_BattleListClass.instance != null) {
            yield break;
        }
        // CreateUI runs before ShowQuest in HideComplete; ShowQuest then registers the battle
        // list's hide and destroy for the next transition.
        NextShow = ShowQuest;
        NextCreate = AS_BattleListClass.CreateUI;
        CurrentHide();
    }

    //
    // Moves to quest
    //
    private void ShowQuest()
    {
        // Shows the battle list, fades out the top bar overlay, then registers the list's hide and
        // destroy for the next transition.
        AS_BattleListClass.instance.Show();

        StartCoroutine(BlackScreenHide("TopBarArea"));

        CurHide = AS_BattleListClass.instance.Hide;
        CurDestory = AS_BattleListClass.DestroyUI;
    }

    //
    // Moves to the battle main
    //
    public void ToBattleMain(int world)
    {
        // Only the world is stored; Chapter and Zone keep their earlier values.
        HideAllSubBar();
        if (AS_BattleListClass.instance != null)
        {
            return;
        }
        World = world;
        NextShow = ShowBackToBattleMain;
        NextCreate = AS_BattleListClass.CreateUI;
        CurrentHide();
    }

    //
    // Show Battle main from title
    //
    private void ShowBackToBattleMain()
    {
        // Passes the World stored by ToBattleMain to the battle list.
        AS_BattleListClass.instance.Show(World);

        StartCoroutine(BlackScreenHide("TopBarArea"));

        CurHide = AS_BattleListClass.instance.Hide;
        CurDestory = AS_BattleListClass.DestroyUI;
    }

    //
    // Moves to the specified quest.
    //
    public void ToQuest(int questID, bool toZone=false)
    {
        // While AS_TutorialClass.Gacha() is true, every quest jump goes home instead.
        if (AS_TutorialClass.Gacha()) {
            ToHome();
            return;
        }

        // A pending event list reload runs first. ToEventQuest re-enters ToQuest with the same
        // arguments once the list has arrived.
        if (AS_GlobalData.Instance.reloadEventList) {
            AS_ConnectingMsgClass.Show();
            StartCoroutine(ToEventQuest(questID, toZone));
            return;
        }

        // Quests found in questMap are story quests and use world 1; other IDs are looked up as
        // event quests in world 2. toZone opens the chapter map; otherwise the stage list of the
        // quest's chapter and zone opens.
        if (questID > 0) {
            AS_QuestInfo quest;
            if (AS_QuestInfoTable.Instance.questMap.TryGetValue(questID, out quest)) {
                // story quest.
                if (toZone) {
                    ToBattleMap(1, quest.chapter);
                } else {
                    ToBattleStage(1, quest.chapter, quest.zone);
                }
                return;
            } else {
                // event quest.
                if (AS_GlobalData.Instance.eventList.Count > 0) {
                    for (int i=0; i<AS_GlobalData.Instance.eventList.Count; ++i) {
                        if (AS_GlobalData.Instance.eventList[i].ID == questID) {
                            int chapter = AS_GlobalData.Instance.eventList[i].chapter;
                            if (toZone) {
                                // With the new quest list off, every event chapter below 50 opens
                                // chapter 1 of world 2. For example, chapter 12 gives
                                // ToBattleMap(2, 1) and chapter 55 gives ToBattleMap(2, 55).
                                if (!AS_GlobalData.Instance.newQuestListEnabled) {
                                    // only after secondquest but not secondquest event.
                                    ToBattleMap(2, chapter>=50? chapter: 1);
                                } else {
                                    ToBattleMap(2, chapter);
                                }
                            } else {
                                ToBattleStage(2, chapter, AS_GlobalData.Instance.eventList[i].zone);
                            }
                            return;
                        }
                    }
                } else {
                    AS_ConnectingMsgClass.Show();
                    StartCoroutine(ToEventQuest(questID, toZone));
                    return;
                }
            }
        }
        // Reached when questID is 0 or less, or when an event ID is absent from a non-empty list.
        // Clearing CurHide on the static instance makes the home switch skip the current screen's
        // hide step and go straight to HideComplete.
        instance.CurHide = null;
        ToHome();
    }

    private IEnumerator ToEventQuest(int questID, bool toZone) {
        // Runs the same request and polling as SendGetEventQuest, but on success it re-enters
        // ToQuest. The reload flag is cleared and the list is non-empty by then, so that second
        // ToQuest call cannot start another fetch.
        AS_ClientGetAllEventInfo command = new AS_ClientGetAllEventInfo();
        command.Execute(0);
        while (true) {
            yield return null;

            if (command.IsTimeout()) {
                AS_ConnectingMsgClass.ReConnecting(QuestButtonClick, null);
                yield break;
            }

            if (command.CheckReply())
                break;
        }
        
        AS_ConnectingMsgClass.hide();

        if (command.ParseError()) {
            AS_Log.Error("Parse Reply Fail");

            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(QuestButtonClick, null);
            yield break;
        }

        // Success needs both a good result and at least one event in the list.
        if (command.result && AS_GlobalData.Instance.eventList.Count > 0) {
            AS_GlobalData.Instance.reloadEventList = false;
            ToQuest(questID, toZone);
        } else {
            // On failure or an empty list, the reload flag stays set and the battle list opens
            // instead of the requested quest.
            AS_Log.Error("ToEventQuest Fail");

            AS_ConnectingMsgClass.hide();

            HideAllSubBar();
            if (AS_BattleListClass.instance != null) {
                yield break;
            }
            NextShow = new System.Action(ShowQuest);
            NextCreate = new System.Action(AS_BattleListClass.CreateUI);
            CurrentHide();
        }
    }

    //
    // Moves to the last battle stage
    //
    public void ToLastQuest()
    {
        if (AS_TutorialClass.Gacha()) {
            ToHome();
            return;
        }

        // Unlike ToQuest, a pending reload does not start a fetch here; it simply goes home.
        if (AS_GlobalData.Instance.reloadEventList) {
            ToHome();
            return;
        }

        if (AS_GlobalData.Instance.LastQuest > 0) {
            AS_QuestInfo quest;
            if (AS_QuestInfoTable.Instance.questMap.TryGetValue(AS_GlobalData.Instance.LastQuest, out quest)) {
                // story quest.
                if (!AS_GlobalData.Instance.CheckQuestClear(quest.ID)) {
                    ToBattleStage(1, quest.chapter, quest.zone);
                } else if (!AS_GlobalData.Instance.CheckQuestZoneClear(quest.chapter, quest.zone)) {
                    ToBattleStage(1, quest.chapter, quest.zone);
                } else if (!AS_GlobalData.Instance.CheckQuestChapterClear(quest.chapter)) {
                    ToBattleMap(1, quest.chapter);
                } else {
                    ToBattleMain(1);
                }
                return;
            } else {
                // event quest.
                for (int i=0; i<AS_GlobalData.Instance.eventList.Count; ++i) {
                    if (AS_GlobalData.Instance.eventList[i].ID == AS_GlobalData.Instance.LastQuest) {
                        ToBattleStage(2, AS_GlobalData.Instance.eventList[i].chapter, AS_GlobalData.Instance.eventList[i].zone);
                        return;
                    }
                }
            }
        }
        instance.CurHide = null;
        ToHome();
    }

    //
    // Moves to the first stage map
    //
    public void ToBattleMap(int world, int chapter)
    {
        HideAllSubBar();
        // Either map screen being open stops the call, whichever map type would have been chosen.
        if (AS_BattleListMapClass.instance != null)
        {
            return;
        }
        if (AS_BattleListMap2Class.instance != null)
        {
            return;
        }

        World = world;
        Chapter = chapter;
        // The newer map screen is used only when newQuestListEnabled is on and the target is world
        // 2 chapter 1; every other case uses the classic map.
        if (!AS_GlobalData.Instance.newQuestListEnabled) {
            NextShow = ShowBattleMap;
            NextCreate = AS_BattleListMapClass.CreateUI;
        } else {
            if (world == 2 && chapter == 1) {
                NextShow = ShowBattleMap2;
                NextCreate = AS_BattleListMap2Class.CreateUI;
            } else {
                NextShow = ShowBattleMap;
                NextCreate = AS_BattleListMapClass.CreateUI;
            }
        }
        CurrentHide();
    }

    //
    // Show first stage map
    //
    private void ShowBattleMap()
    {
        AS_BattleListMapClass.instance.Show(World, Chapter);

        CurHide = AS_BattleListMapClass.instance.Hide;
        CurDestory = AS_BattleListMapClass.DestroyUI;
    }

    //
    // Show first stage map(new type)
    //
    private void ShowBattleMap2()
    {
        // The new map screen registers its own hide and destroy, so the next transition tears down
        // whichever map type was opened.
        AS_BattleListMap2Class.instance.Show(World, Chapter);

        CurHide = AS_BattleListMap2Class.instance.Hide;
        CurDestory = AS_BattleListMap2Class.DestroyUI;
    }

    //
    // Move to the "selected battle stages of chapter"
    //
    public void ToBattleStage()
    {
        // Reopens the stage list for the stored World, Chapter and Zone. ToBattleMap and
        // ToBattleMain update only some of these, so Zone can come from an earlier stage call.
        ToBattleStage(World, Chapter, Zone);
    }
    public void ToBattleStage(int world, int chapter, int zone)
    {
        // Unlike ToBattleMain and ToBattleMap, this overload stores all three coordinates before
        // the show step reads them.
        HideAllSubBar();
        if (AS_BattleListStageClass.instance != null)
        {
            return;
        }

        World = world;
        Chapter = chapter;
        Zone = zone;
        NextShow = ShowBattleStage;
        NextCreate = AS_BattleListStageClass.CreateUI;
        CurrentHide();
    }

    //
    // Show "selected battle stages of chapter"
    //
    private void ShowBattleStage()
    {
        AS_BattleListStageClass.instance.Show(World, Chapter, Zone);

        CurHide = AS_BattleListStageClass.instance.Hide;
        CurDestory = AS_BattleListStageClass.DestroyUI;
    }

    //
    // Move to the Support screen
    //
    public void ToAssist()
    {
        // Pattern shared by most screens below: close the sub-bars, stop if the target screen's
        // instance already exists, record its Show method and CreateUI, then start the hide of the
        // current screen.
        HideAllSubBar();
        if (AS_AssistsClass.instance != null)
        {
            return;
        }
        NextShow = ShowAssist;
        NextCreate = AS_AssistsClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to the Support screen destination
    //
    private void ShowAssist()
    {
        AS_AssistsClass.instance.Show();

        CurHide = AS_AssistsClass.instance.Hide;
        CurDestory = AS_AssistsClass.DestroyUI;
    }

    //
    // Move to the formation screen
    //
    public void ToBattleParty()
    {
        HideAllSubBar();
        if (AS_BattleListPartyClass.instance != null)
        {
            return;
        }
        NextShow = ShowBattleParty;
        NextCreate = AS_BattleListPartyClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to formation screen destination
    //
    private void ShowBattleParty()
    {
        AS_BattleListPartyClass.instance.Show();

        CurHide = AS_BattleListPartyClass.instance.Hide;
        CurDestory = AS_BattleListPartyClass.DestroyUI;
    }

    //
    // Move to the event screen
    //
    public void ToEvent()
    {
        // Public wrappers like this route through the static instance, so calls that arrive while
        // the bar is destroyed are ignored.
        if (instance != null) {
            instance.EventButtonClick();
        }
    }
    private void EventButtonClick()
    {
        HideAllSubBar();
        if (AS_PointEventMainClass.instance != null)
        {
            return;
        }
        NextShow = ShowEvent;
        NextCreate = AS_PointEventMainClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to the event screen destination
    //
    private void ShowEvent()
    {
        AS_PointEventMainClass.instance.Show();

        CurHide = AS_PointEventMainClass.instance.Hide;
        CurDestory = AS_PointEventMainClass.DestroyUI;
    }

    //
    // Move to the home screen
    //
    public void HomeButtonClick()
    {
        // Logged as a warning on every call, including calls that return early because the home
        // screen already exists.
        AS_Log.Warning(">>> HomeButtonClick()");
        HideAllSubBar();
        if (AS_MainInfoClass.instance != null)
        {
            return;
        }
        NextShow = ShowHome;
        NextCreate = AS_MainInfoClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to the home screen destination
    //
    private void ShowHome()
    {
        // The top bar is re-activated if it was turned off, then the content overlay fades out.
        if (AS_TopBarClass.instance != null && !AS_TopBarClass.instance.gameObject.activeSelf)
        {
            AS_TopBarClass.instance.gameObject.SetActive(true);
        }
        AS_MainInfoClass.instance.Show();
        StartCoroutine(BlackScreenHide("ContentArea"));

        CurHide = AS_MainInfoClass.instance.Hide;
        CurDestory = AS_MainInfoClass.DestroyUI;
    }

    //
    // Move to the formation screen
    //
    private void PartyEditButtonClick()
    {
        HideAllSubBar();
        if (AS_PartyEditClass.instance != null)
        {
            return;
        }
        NextShow = ShowPartyEdit;
        NextCreate = AS_PartyEditClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to formation screen destination
    //
    private void ShowPartyEdit()
    {
        AS_PartyEditClass.instance.Show();

        CurHide = AS_PartyEditClass.instance.Hide;
        CurDestory = AS_PartyEditClass.DestroyUI;
    }

    //
    // Press the training button
    //
    private void CharUpgradeButtonClick()
    {
        HideAllSubBar();
        if (AS_CharUpgradeMainClass.Instance != null)
        {
            return;
        }
        // Set only after the guard, so a call that returns early because the screen already exists
        // leaves ClearIcon untouched.
        ClearIcon = false;
        NextShow = ShowCharUpgrade;
        NextCreate = AS_CharUpgradeMainClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to the training screen destination
    //
    private void ShowCharUpgrade()
    {
        AS_CharUpgradeMainClass.Instance.Show();

        CurHide = AS_CharUpgradeMainClass.Instance.Hide;
        CurDestory = AS_CharUpgradeMainClass.DestroyUI;
    }

    //
    // Jump to the training screen
    //
    public void ToUpgrade()
    {
        if (instance != null) {
            instance.CharUpgradeButtonClick();
        }
    }

    //
    // Press the Evolution button
    //
    private void CharEvolveButtonClick()
    {
        HideAllSubBar();
        if (AS_CharEvolveClass.Instance != null)
        {
            return;
        }
        // Like the other character screens, evolution keeps the asset bundle cache for this one
        // transition.
        ClearIcon = false;
        NextShow = ShowCharEvolve;
        NextCreate = AS_CharEvolveClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to the evolution screen destination
    //
    private void ShowCharEvolve()
    {
        AS_CharEvolveClass.Instance.Show();

        CurHide = AS_CharEvolveClass.Instance.Hide;
        CurDestory = AS_CharEvolveClass.DestroyUI;
    }

    //
    // Jump to the evolution screen
    //
    public void ToEvolve()
    {
        if (instance != null) {
            instance.CharEvolveButtonClick();
        }
    }

    //
    // Press the Character list button
    //
    private void CharListButtonClick()
    {
        HideAllSubBar();
        if (AS_CharacterListMainClass.instance != null)
        {
            return;
        }
        // The character list also keeps the asset bundle cache for its transition.
        ClearIcon = false;
        NextShow = ShowCharList;
        NextCreate = AS_CharacterListMainClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to the character list screen
    //
    private void ShowCharList()
    {
        AS_CharacterListMainClass.instance.Show();

        CurHide = AS_CharacterListMainClass.instance.Hide;
        CurDestory = AS_CharacterListMainClass.DestroyUI;
    }

    //
    // Press the Sell button
    //
    private void CharSellButtonClick()
    {
        HideAllSubBar();
        if (AS_CharacterListSellClass.instance != null)
        {
            return;
        }
        // The sell screen keeps the asset bundle cache as well.
        ClearIcon = false;
        NextShow = ShowSellChar;
        NextCreate = AS_CharacterListSellClass.CreateUI;
        CurrentHide();
    }

    //
    // Press the sale screen destination
    //
    private void ShowSellChar()
    {
        AS_CharacterListSellClass.instance.Show();

        CurHide = AS_CharacterListSellClass.instance.Hide;
        CurDestory = AS_CharacterListSellClass.DestroyUI;
    }

    //
    // Jump to the sales screen
    //
    public void ToSell()
    {
        if (instance != null) {
            instance.CharSellButtonClick();
        }
    }

    //
    // Press the prominence training button
    //
    private void CharTerrainSkillButtonClick()
    {
        HideAllSubBar();
        if (AS_CharTerrainSkillClass.instance != null)
        {
            return;
        }
        // The terrain skill screen keeps the asset bundle cache as well.
        ClearIcon = false;
        NextShow = ShowCharTerrainSkill;
        NextCreate = AS_CharTerrainSkillClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to the trained terrain skills screen destination
    //
    private void ShowCharTerrainSkill()
    {
        AS_CharTerrainSkillClass.instance.Show();

        CurHide = AS_CharTerrainSkillClass.instance.Hide;
        CurDestory = AS_CharTerrainSkillClass.DestroyUI;
    }

    //
    // Press the Alchemy button
    //
    public void ToAlchemy()
    {
        AlchemyButtonClick();
    }
    private void AlchemyButtonClick()
    {
        HideAllSubBar();
        if (AS_AlchemyClass.instance != null)
        {
            return;
        }
        NextShow = ShowAlchemy;
        NextCreate = AS_AlchemyClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to Alchemy screen destination
    //
    private void ShowAlchemy()
    {
        AS_AlchemyClass.instance.Show();

        CurHide = AS_AlchemyClass.instance.Hide;
        CurDestory = AS_AlchemyClass.DestroyUI;
    }

    //
    // Jump directly to Weapons edit screen
    //
    public void ToItemEditFromBattle()
    {
        // Uses the same guard and CreateUI as ItemEditButtonClick; only the show entry differs,
        // ShowFromBattle here and Show there.
        HideAllSubBar();
        if (AS_ItemEditClass.instance != null)
        {
            return;
        }
        NextShow = ShowItemEditFromBattle;
        NextCreate = AS_ItemEditClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to Weapons edit screen destination
    //
    private void ShowItemEditFromBattle()
    {
        // Opening through ShowFromBattle is the only difference from ShowItemEdit; hide and
        // destroy registration are the same.
        AS_ItemEditClass.instance.ShowFromBattle();

        CurHide = AS_ItemEditClass.instance.Hide;
        CurDestory = AS_ItemEditClass.DestroyUI;
    }

    //
    // Press the weapons edit button
    //
    public void ToItemEdit()
    {
        ItemEditButtonClick();
    }
    private void ItemEditButtonClick()
    {
        HideAllSubBar();
        if (AS_ItemEditClass.instance != null)
        {
            return;
        }
        NextShow = ShowItemEdit;
        NextCreate = AS_ItemEditClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to Weapons edit screen destination
    //
    private void ShowItemEdit()
    {
        AS_ItemEditClass.instance.Show();

        CurHide = AS_ItemEditClass.instance.Hide;
        CurDestory = AS_ItemEditClass.DestroyUI;
    }

    //
    // Press the weapon list button
    //
    public void ToItemList()
    {
        ItemListButtonClick();
    }
    private void ItemListButtonClick()
    {
        HideAllSubBar();
        if (AS_ItemListClass.instance != null)
        {
            return;
        }
        NextShow = ShowItemList;
        NextCreate = AS_ItemListClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to the item list screen
    //
    private void ShowItemList()
    {
        AS_ItemListClass.instance.Show();

        CurHide = AS_ItemListClass.instance.Hide;
        CurDestory = AS_ItemListClass.DestroyUI;
    }

    //
    // Press the consumable merchant button
    //
    private void ShopClick()
    {
        HideAllSubBar();
        if (AS_ShopClass.instance != null)
        {
            return;
        }
        NextShow = ShowShop;
        NextCreate = AS_ShopClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to consumable merchant screen
    //
    private void ShowShop()
    {
        AS_ShopClass.instance.Show();

        CurHide = AS_ShopClass.instance.Hide;
        CurDestory = AS_ShopClass.DestroyUI;
    }

    //
    // Remote consumable merchant screen
    //
    public void ToShop()
    {
        if (instance != null) {
            instance.ShopClick();
        }
    }

    //
    // Press the consumable merchant button
    //
    private void ShopGoogleClick()
    {
        // Same pattern as ShopClick but for AS_ShopGoogleClass, which is guarded and registered
        // separately from the plain shop.
        HideAllSubBar();
        if (AS_ShopGoogleClass.instance != null)
        {
            return;
        }
        NextShow = ShowShopGoogle;
        NextCreate = AS_ShopGoogleClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to consumable merchant screen
    //
    private void ShowShopGoogle()
    {
        AS_ShopGoogleClass.instance.Show();

        CurHide = AS_ShopGoogleClass.instance.Hide;
        CurDestory = AS_ShopGoogleClass.DestroyUI;
    }

    //
    // Remote consumable merchant screen
    //
    public void ToShopGoogle()
    {
        if (instance != null) {
            instance.ShopGoogleClick();
        }
    }
    //
    // Press the consumable merchant button
    //
    private void ShopQuestClick()
    {
        HideAllSubBar();
        if (AS_ShopQuestListClass.instance != null)
        {
            return;
        }
        // Quest shop list screen, guarded by its own instance so it can replace the other shop
        // screens.
        NextShow = ShowShopQuest;
        NextCreate = AS_ShopQuestListClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to consumable merchant screen
    //
    private void ShowShopQuest()
    {
        AS_ShopQuestListClass.instance.Show();

        CurHide = AS_ShopQuestListClass.instance.Hide;
        CurDestory = AS_ShopQuestListClass.DestroyUI;
    }

    //
    // Remote consumable merchant screen
    //
    public void ToShopQuest()
    {
        if (instance != null) {
            instance.ShopQuestClick();
        }
    }

    //
    // Jump to summon screen
    //
    public void ToGacha()
    {
        if (instance != null) {
            instance.GachaButtonClick();
        }
    }

    //
    // Press the summon button
    //
    private void GachaButtonClick()
    {
        HideAllSubBar();
        // newGachaEnabled picks between the two gacha screen classes for both the guard and the
        // creation.
        if (AS_GlobalData.Instance.newGachaEnabled) {
            if (AS_GachaMainExClass.instance != null)
            {
                return;
            }
        } else {
            if (AS_GachaMainClass.instance != null)
            {
                return;
            }
        }
        NextShow = ShowGacha;
        if (AS_GlobalData.Instance.newGachaEnabled) {
            NextCreate = AS_GachaMainExClass.CreateUI;
        } else {
            NextCreate = AS_GachaMainClass.CreateUI;
        }
        CurrentHide();
    }

    //
    // Press the summon button
    //
    private void ShowGacha()
    {
        // The flag is read again at show time, so it must stay unchanged until HideComplete
        // reaches this step; otherwise the class shown would not match the class created.
        if (AS_GlobalData.Instance.newGachaEnabled) {
            AS_GachaMainExClass.instance.Show();

            CurHide = AS_GachaMainExClass.instance.Hide;
            CurDestory = AS_GachaMainExClass.DestroyUI;
        } else {
            AS_GachaMainClass.instance.Show();

            CurHide = AS_GachaMainClass.instance.Hide;
            CurDestory = AS_GachaMainClass.DestroyUI;
        }
    }

    //
    // Press the Friends button
    //
    public void ToFriend()
    {
       if (instance != null) {
           instance.FriendButtonClick();
       }
    }
    private void FriendButtonClick()
    {
        HideAllSubBar();
        if (AS_FriendsClass.Instance != null)
        {
            return;
        }
        NextShow = ShowFriend;
        NextCreate = AS_FriendsClass.CreateUI;
        CurrentHide();
    }

    //
    // Moves to search screen companion screen
    //
    private void ShowFriend()
    {
        AS_FriendsClass.Instance.Show();

        CurHide = AS_FriendsClass.Instance.Hide;
        CurDestory = AS_FriendsClass.DestroyUI;
    }

    //
    // Press the search button
    //
    public void ToFriendFind()
    {
        FriendFindButtonClick();
    }
    /// <summary>
    /// Public, unlike most click handlers, so it can be called directly as well as through
    /// ToFriendFind.
    /// </summary>
    public void FriendFindButtonClick()
    {
        HideAllSubBar();
        if (AS_FriendFindClass.Instance != null)
        {
            return;
        }
        NextShow = ShowFindPlayer;
        NextCreate = AS_FriendFindClass.CreateUI;
        CurrentHide();
    }

    //
    // Moves to the player search on the screen transfer
    //
    private void ShowFindPlayer()
    {
        AS_FriendFindClass.Instance.Show();

        CurHide = AS_FriendFindClass.Instance.Hide;
        CurDestory = AS_FriendFindClass.DestroyUI;
    }

    public void ToFriendRequest()
    {   
        if (instance != null) {
           instance.FriendInviteButtonClick();
        }
    }
    //
    // Invitation button press the friends
    //
    public void FriendInviteButtonClick()
    {
        // Also public; ToFriendRequest reaches it through the static instance, while direct
        // callers use this object.
        HideAllSubBar();
        if (AS_FriendRequestClass.Instance != null)
        {
            return;
        }
        NextShow = ShowFriendInvite;
        NextCreate = AS_FriendRequestClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to the screen invitation friend destination
    //
    private void ShowFriendInvite()
    {
        AS_FriendRequestClass.Instance.Show();

        CurHide = AS_FriendRequestClass.Instance.Hide;
        CurDestory = AS_FriendRequestClass.DestroyUI;
    }

    //
    // Press the achievement
    //
    private void AchievementButtonClick()
    {
        HideAllSubBar();

        // Uses Unity's Social API instead of a screen transition. If the user is not signed in,
        // authentication starts and the achievements UI opens only when it succeeds; nothing
        // happens on failure.
        if (Social.localUser.authenticated) {
            Social.ShowAchievementsUI();
        } else {
            Social.localUser.Authenticate((bool success) => {
                if (success) {
                    AS_Log.Log("Logged in game center");
                    Social.ShowAchievementsUI();
                }
            });
        }
    }

    //
    // Press the communication button
    //
    private void InternetButtonClick()
    {
        HideAllSubBar();
        if (AS_CommunicationClass.instance != null)
        {
            return;
        }
        NextShow = ShowInternet;
        NextCreate = AS_CommunicationClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to the communication screen
    //
    private void ShowInternet()
    {
        AS_CommunicationClass.instance.Show();

        // Registers the communication screen's hide and destroy for the next transition.
        CurHide = AS_CommunicationClass.instance.Hide;
        CurDestory = AS_CommunicationClass.DestroyUI;
    }

    //
    // Press the vote button
    //
    private void EntertainButtonClick()
    {
    }

    //
    // Move to the communication screen
    //
    private void ShowEntertain()
    {

    }

    //
    // Jump to the mail screen
    //
    public void ToMail()
    {
        if (instance != null) {
            instance.MailButtonClick();
        }
    }

    //
    // Press the Mail button
    //
    private void MailButtonClick()
    {
        HideAllSubBar();
        if (AS_MailClass.Instance != null)
        {
            return;
        }
        NextShow = ShowMail;
        NextCreate = AS_MailClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to Mail screen destination
    //
    private void ShowMail()
    {
        AS_MailClass.Instance.Show();

        CurHide = AS_MailClass.Instance.Hide;
        CurDestory = AS_MailClass.DestroyUI;
    }

    //
    // Jump to the Present screen
    //
    public void ToPresent()
    {
        if (instance != null) {
            instance.PresentButtonClick();
        }
    }

    //
    // Press the Present button
    //
    private void PresentButtonClick()
    {
        HideAllSubBar();
        if (AS_PresentClass.Instance != null)
        {
            return;
        }
        NextShow = ShowPresent;
        NextCreate = AS_PresentClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to Present screen destination
    //
    private void ShowPresent()
    {
        AS_PresentClass.Instance.Show();

        CurHide = AS_PresentClass.Instance.Hide;
        CurDestory = AS_PresentClass.DestroyUI;
    }

    //
    // Jump directly to the local Achievement screen
    //
    public void ToAchievementLocal()
    {
        AchievementLocalButtonClick();
    }
    private void AchievementLocalButtonClick()
    {
        // Closes the sub-bars before the guard, so a call while the screen is already open still
        // closes any open bar.
        HideAllSubBar();

        if (AS_AchievementsClass.instance != null)
        {
            return;
        }
        NextShow = ShowAchievement;
        NextCreate = AS_AchievementsClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to the Achievements screen destination
    //
    private void ShowAchievement()
    {
        AS_AchievementsClass.instance.Show();

        CurHide = AS_AchievementsClass.instance.Hide;
        CurDestory = AS_AchievementsClass.DestroyUI;
    }

    //
    // Press the player information . Acquisition of money and stones
    //
    private void PlayerInfoButtonClick()
    {
        HideAllSubBar();
        if (AS_PlayerInfoClass.instance != null)
        {
            return;
        }
        NextShow = ShowPlayerInfo;
        NextCreate = AS_PlayerInfoClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to the player information screen
    //
    private void ShowPlayerInfo()
    {
        AS_PlayerInfoClass.instance.Show();

        CurHide = AS_PlayerInfoClass.instance.Hide;
        CurDestory = AS_PlayerInfoClass.DestroyUI;
    }

    //
    // You will enter the incentive code button
    //
    private void ItemCodeButtonClick()
    {
        HideAllSubBar();
        if (AS_ItemCodeClass.instance != null)
        {
            return;
        }
        NextShow = ShowItemCode;
        NextCreate = AS_ItemCodeClass.CreateUI;
        CurrentHide();
    }

    //
    // Move the incentive code has been entered on the screen
    //
    private void ShowItemCode()
    {
        AS_ItemCodeClass.instance.Show();

        CurHide = AS_ItemCodeClass.instance.Hide;
        CurDestory = AS_ItemCodeClass.DestroyUI;
    }

    //
    // News . Notices of the button
    //
    private void NoticeButtonClick()
    {
        // Unlike the other screens, the notice menu is created and shown at once on top of the
        // current screen. CurHide, CurDestory and the pending steps are left untouched.
        HideAllSubBar();
        if (AS_NoticeMenuClass.instance != null)
        {
            return;
        }

        // Null - to generate screen
        AS_NoticeMenuClass.CreateUI();

        // After generating .UI Display drawing module
        AS_NoticeMenuClass.instance.Show();
    }

    //
    // Options - Button on the sound of the press screen
    //
    private void VolumeButtonClick()
    {
        HideAllSubBar();
        if (AS_AudioOptionLayer.instance != null)
        {
            return;
        }
        NextShow = ShowVolume;
        NextCreate = AS_AudioOptionLayer.CreateUI;
        CurrentHide();
    }

    //
    // Options - Move to the sound screen destination
    //
    private void ShowVolume()
    {
        AS_AudioOptionLayer.instance.Show();

        CurHide = AS_AudioOptionLayer.instance.Hide;
        CurDestory = AS_AudioOptionLayer.DestroyUI;
    }

    //
    // Character - Press the button trim list screen
    //
    private void CharOmakeButtonClick()
    {
        HideAllSubBar();
        if (AS_CharacterListOmakeClass.instance != null)
        {
            return;
        }
        // The second character list screen also keeps the asset bundle cache for its transition.
        ClearIcon = false;
        NextShow = ShowCharOmake;
        NextCreate = AS_CharacterListOmakeClass.CreateUI;
        CurrentHide();
    }

    //
    // Character - Move to the trim list on the screen
    //
    private void ShowCharOmake()
    {
        AS_CharacterListOmakeClass.instance.Show();

        CurHide = AS_CharacterListOmakeClass.instance.Hide;
        CurDestory = AS_CharacterListOmakeClass.DestroyUI;
    }

    //
    // Inherit the start button
    //
    private void InheritnaceStartButtonClick()
    {
        // Opens the inheritance screen with the standard hide, create and show sequence.
        HideAllSubBar();
        if (AS_InheritanceUIClass.instance != null)
        {
            return;
        }
        NextShow = ShowInheritance;
        NextCreate = AS_InheritanceUIClass.CreateUI;
        CurrentHide();
    }

    //
    // Move to Inherit screen
    //
    private void ShowInheritance()
    {
        AS_InheritanceUIClass.instance.Show();

        CurHide = AS_InheritanceUIClass.instance.Hide;
        CurDestory = AS_InheritanceUIClass.DestroyUI;
    }

    //
    // Press the Home Page button
    //
    private void HomePageButtonClick()
    {

    }

    //
    // Other press the menu button
    //
    private void OtherSubButtonClick()
    {
        // Opens the other-info screen with the standard sequence; its hide and destroy are
        // registered in ShowOtherSub.
        HideAllSubBar();
        if (AS_OtherInfoClas.instance != null)
        {
            return;
        }
        NextShow = ShowOtherSub;
        NextCreate = AS_OtherInfoClas.CreateUI;
        CurrentHide();
    }

    //
    // Move to the Other submenu screen
    //
    private void ShowOtherSub()
    {
        AS_OtherInfoClas.instance.Show();

        CurHide = AS_OtherInfoClas.instance.Hide;
        CurDestory = AS_OtherInfoClas.DestroyUI;
    }

    // ======================================================================
    // Each call
    // ======================================================================
    //
    // Team - Press the button menu group
    //
    private void TeamButtonClick()
    {
        // Toggle: a visible team bar is switched off at once, without the slide that HideSubBar
        // uses.
        if (SubBar1FadeInOut.gameObject.activeSelf)
        {
            SubBar1FadeInOut.gameObject.SetActive(false);
        }
        else
        {
            HideAllSubBar();

            // Teams - Turn off before by displaying menu button shows the display state of the newly
            bool[] Active = { true, true, true, true, true, true, AS_GlobalData.Instance.exchangeTerrainSkillUIEnabled };

            // Seven button slots, "01 BasicButton" to "07 BasicButton"; only the seventh depends
            // on exchangeTerrainSkillUIEnabled. Missing slots are skipped and take no grid cell.
            Transform Button = null;
            int ActiveButtonCount = 0;
            for (int i = 0; i < Active.Length; i++)
            {
                Button = transform.Find("SecondButtonBar1/" + string.Format("{0:D2} BasicButton", (i + 1)));
                if (Button != null)
                {
                    Button.gameObject.SetActive(Active[i]);
                    if (Active[i])
                    {
                        // Active buttons fill a three-column grid in order. x = (n % 3 - 1) * 300
                        // gives -300, 0 or 300, and y = 620 - 170 * (n / 3) drops one 170 row
                        // every three buttons. For example, the fifth active button (n = 4) sits
                        // at (0, 450).
                        Button.localPosition = new Vector3((ActiveButtonCount % 3 - 1) * 300, 620 - 170 * (ActiveButtonCount / 3), 0);
                        ActiveButtonCount++;
                    }
                }
            }

            // Teams - Group menu display
            SubBar1FadeInOut.gameObject.SetActive(true);

            // Teams - The display position of the slide effect seat menu
            ActiveButtonCount = ActiveButtonCount / 3 + (ActiveButtonCount % 3 > 0 ? 1 : 0);
            // Used rows are rounded up, then turned into unused rows out of three. Seven buttons
            // give 3 rows and 0 unused, so the slide goes from -530 to 0. Six buttons give 2 rows
            // and 1 unused, so it goes from -700 to -170.
            ActiveButtonCount = 3 - ActiveButtonCount;
            SubBar1FadeInOut.MoveEffectV(-530 - 170 * ActiveButtonCount, -170 * ActiveButtonCount, 3000.0f, false);

            // Teams - Bring into the field screen
            AS_TutorialClass.Home(1);
        }
    }

    //
    // Press the Communication tab
    //
    private void CommunicationButtonClick()
    {
        // Bar 3 has no per-button layout; it is only toggled and slid from -530 to 0.
        if (SubBar3FadeInOut.gameObject.activeSelf == true)
        {
            SubBar3FadeInOut.gameObject.SetActive(false);
        }
        else
        {
            HideAllSubBar();

            // Action group menu display
            SubBar3FadeInOut.gameObject.SetActive(true);

            // Action group menu display position of the slide effect
            SubBar3FadeInOut.MoveEffectV(-530, 0, 3000.0f, false);
        }
    }

    //
    // Press the Other tab
    //
    private void OtherButtonClick()
    {
        if (SubBar2FadeInOut.gameObject.activeSelf == true)
        {
            SubBar2FadeInOut.gameObject.SetActive(false);
        }
        else
        {
            HideAllSubBar();

            // Other - After the need to display the due to 4 by rows, only to leave if you killed it
            SubBar2FadeInOut.gameObject.SetActive(true);
            SubBar2FadeInOut.MoveEffectV(-530, 0, 3000.0f, false);

            // Teams - Turn off before by displaying menu button shows the display state of the newly
            bool[] Active = { true, Application.platform != RuntimePlatform.IPhonePlayer, true, true, false, true, true, true, true, true };
            // Ten slots, laid out on the same grid as the team bar. Slot 05 is always off and slot
            // 02 is off on iPhone builds, leaving 9 or 8 visible buttons. Both counts fill three
            // rows, so the slide is fixed at -530 to 0.
            Transform Button = null;
            int ActiveButtonCount = 0;
            for (int i = 0; i < Active.Length; i++)
            {
                Button = transform.Find("SecondButtonBar2/" + string.Format("{0:D2} BasicButton", (i + 1)));
                if (Button != null)
                {
                    Button.gameObject.SetActive(Active[i]);
                    if (Active[i])
                    {
                        Button.localPosition = new Vector3((ActiveButtonCount % 3 - 1) * 300, 620 - 170 * (ActiveButtonCount / 3), 0);
                        ActiveButtonCount++;
                    }
                }
            }

            // Teams - Group menu display
            SubBar2FadeInOut.gameObject.SetActive(true);

            // Action group menu display position of the slide effect
            SubBar2FadeInOut.MoveEffectV(-530, 0, 3000.0f, false);
        }
    }

    // ======================================================================
    // Cloud Save
    // ======================================================================
    //
    // Cloud save information
    //
    public void SaveToGoogleClick() //功能暂时改为继承码发行
    {
        // Routes to DoCreateInheritnace, which requests a new code from the server.
        DoCreateInheritnace();
    }

    //
    // Information retrieval of the cloud
    //
    public void LoadFromGoogleClick()
    {
        // Calls InheritnaceButtonClick, which only writes a log line.
        InheritnaceButtonClick();
    }

    //
    // State check (ver.Static button on the home screen only)
    //
    public void TestLoadState()
    {

    }

    public void DebugButtonClick()
    {
        // Opens the battle party screen through the normal navigation path.
        ToBattleParty();
    }


    public void DoCreateInheritnace()
    {
        // Shows the connecting indicator and takes a new sequence number before starting the
        // request. Retries re-enter at ClientCreateInheritanceCode, so they keep the current
        // sequence number.
        AS_ConnectingMsgClass.Show();

        AS_Client.NewSeqNo();

        ClientCreateInheritanceCode();
    }

    //
    // Console figure .Cloud save
    //
    public void ClientCreateInheritanceCode()
    {
        StartCoroutine(SendClientCreateInheritanceCode());
    }

    private IEnumerator SendClientCreateInheritanceCode()
    {
        // Each run of the coroutine, including each retry, generates a new password.
        AS_ClientCreateInheritanceCode command = new AS_ClientCreateInheritanceCode();

        //暗証番号のランダム取得
        byte[] randomBytes = new byte[4];
        new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(randomBytes);
        // Four random bytes from RNGCryptoServiceProvider are read as a uint, reduced modulo
        // 89999999 to 0..89999998 and offset by 10000000. The password is therefore always eight
        // digits, from 10000000 to 99999998; for example, a raw value of 90000000 gives 10000001.
        // The result stays below int.MaxValue, so the cast cannot overflow.
        int password = 10000000 + (int)(BitConverter.ToUInt32(randomBytes, 0) % 89999999u);
        command.Execute(password);

        // Waiting SendRecv .Synchronization until it receives a response
        while (true)
        {
            // Same frame-by-frame polling as the event request: timeout is checked before the
            // reply, and the retry hook restarts this coroutine.
            yield return null;

            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientCreateInheritanceCode, null);
                yield break;
            }

            if (command.CheckReply())
            {
                break;
            }
        }

        // Closing the closet hours mark display administrator
        AS_ConnectingMsgClass.hide();

        //
        // Concern . riel parse
        //
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");

            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientCreateInheritanceCode, null);
            yield break;
        }

        if (command.result)
        {
            // The issued code and the locally generated password go to
            // AS_GoogleCloudSave.SaveState. On failure, the server's message is shown instead.
            AS_GoogleCloudSave.Instance.SaveState(command.code, password);
        }
        else
        {
            AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
        }
    }

    //
    // Information retrieval of the cloud
    //
    public void InheritnaceButtonClick()
    {
        // Only writes a log line.
        AS_Log.Log( "###: InheritnaceButtonClick" );
    }

    //
    // After accepting data of inheritance code from google cloud
    //
    public void ProcUseInheritanceCode()
    {
        AS_Log.Log( "###: ProcUseInheritanceCode" );

        // Entry point once inheritance data is available: shows the indicator, takes a new
        // sequence number and starts the request.
        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();
        ClientUseInheritanceCode();
    }

    //
    // Console figure . Load
    //
    public void ClientUseInheritanceCode()
    {
        AS_Log.Log( "###: ClientUseInheritanceCode" );

        StartCoroutine(SendClientUseInheritanceCode());
    }

    private IEnumerator SendClientUseInheritanceCode()
    {
        AS_ClientUseInheritanceCode command = new AS_ClientUseInheritanceCode();

        // The UID, code and password come from AS_GoogleCloudSave.Instance when the coroutine
        // starts; a retry through ClientUseInheritanceCode reads them again.
        int newUID = AS_GoogleCloudSave.Instance.UID;
        int inheritanceCode = AS_GoogleCloudSave.Instance.code;
        int password = AS_GoogleCloudSave.Instance.password;

        command.Execute(newUID, inheritanceCode, password);

        // Waiting SendRecv .Synchronization until it receives a response
        while (true)
        {
            yield return null;

            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientUseInheritanceCode, null);
                yield break;
            }

            if (command.CheckReply())
            {
                break;
            }
        }

        // Closing the closet hours mark display administrator
        AS_ConnectingMsgClass.hide();

        //
        // Concern . riel parse
        //
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");

            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientUseInheritanceCode, null);
            yield break;
        }

        if (command.result)
        {
            // On success, a dialog with text ST.s(1302000) is shown with BackTitle as its
            // callback, so closing it reloads the title scene.
            AS_MessageDialogClass.Show(ST.s(1302000), null, BackTitle, false);
        }
        else
        {
            AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
        }
    }

    public void BackTitle()
    {
        // Loads "AS_TitleScene" by name with Application.LoadLevel, replacing the current scene
        // and this bar with it.
        Application.LoadLevel("AS_TitleScene");
    }
}
