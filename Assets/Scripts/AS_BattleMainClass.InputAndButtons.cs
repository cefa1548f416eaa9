/*
 * Runs the battle scene's per-frame loop, its touch input and its player button setup. Update
 * advances a timed state machine keyed on battleState and stateTime, and each frame also eases the
 * overlay, HP, barrier and overkill bars and the pulsing colour factors. FixedUpdate handles the
 * states that start fighting, check turns and open a new section, so a battle moves between the
 * two loops through the shared battleState field. During BATTLE_FIGHTING, Update reads taps to
 * pick an enemy target, drag a character button or use an item. InitPlayerButton builds the
 * buttons one slot at a time and sets playerButtonOk when they are all ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
    // Update is called once per frame
    void Update() {
        // Nothing runs until initialisation has finished, and nothing runs while the debug hold
        // flag is set; stateTime is not advanced in either case.
        if (!isInit) {
            return;
        }

        if (isDebugNotStart) {
            return;
        }

        // stateTime counts seconds since the last state change; every transition below sets it
        // back to zero.
        stateTime += Time.deltaTime;

        // A static clock shared by all modifier icons. It is set to zero rather than reduced by
        // the period, so any overshoot past STATE_TIME is dropped.
        AS_ModifierIconClass.curTime += Time.deltaTime;
        if (AS_ModifierIconClass.curTime >= AS_ModifierIconClass.STATE_TIME) {
            AS_ModifierIconClass.curTime = 0.0f;
        }

        //
        if (overlayTime < 0.3f) {
            // The fade runs only while overlayTime is under 0.3 seconds and is skipped once that
            // is reached. Alpha moves by 0.5 * dt / 0.3 each frame, so with dt = 0.1 it goes 0,
            // 0.167, 0.333, 0.5 in three frames and is clamped to the 0 to 0.5 range.
            overlayTime += Time.deltaTime;
            if (overlayTime > 0.3f) {
                overlayTime = 0.3f;
            }

            if (isOverlay) {
                fullOverlay.SetActive(true);

                overlayAlpha += 0.5f * (Time.deltaTime / 0.3f);
                if (overlayAlpha > 0.5f) {
                    overlayAlpha = 0.5f;
                }
            }
            else {
                overlayAlpha -= 0.5f * (Time.deltaTime / 0.3f);
                if (overlayAlpha < 0.0f) {
                    overlayAlpha = 0.0f;
                    // The overlay object is turned off only once the fade-out has fully reached
                    // zero, so it stays visible while it fades.
                    fullOverlay.SetActive(false);
                }
            }

            fullOverlay.renderer.material.color = new Color(0.0f, 0.0f, 0.0f, overlayAlpha);
        }

        //
        switch (battleState) {
            case AS_BattleState.BATTLE_FIRST_MEET:
                {
                    // The groups slide toward each other at 36 units per second for 0.5 seconds,
                    // which is about 18 units each, and are then snapped to the origin so frame
                    // timing cannot leave them off position.
                    float _0_3Sec = Time.deltaTime * 36.0f;
                    charGroup.transform.Translate(_0_3Sec, 0.0f, 0.0f, Space.World);
                    enemyGroup.transform.Translate(-_0_3Sec, 0.0f, 0.0f, Space.World);

                    if (stateTime >= 0.5f) {
                        // The opening voice line comes from the leader if there is one, otherwise
                        // from the assist character, and no voice plays when neither exists.
                        if (leaderBattleChar != null) {
                            PlayVoice(leaderBattleChar.charID, AS_VoiceType.VOICE_TYPE_0);
                        }
                        else if (assistBattleChar != null) {
                            PlayVoice(assistBattleChar.charID, AS_VoiceType.VOICE_TYPE_0);
                        }

                        charGroup.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
                        enemyGroup.transform.position = new Vector3(0.0f, 0.0f, 0.0f);

                        SetAllCharRun((int)AS_Side.ENEMY_SIDE, false);
                        SetAllCharRun((int)AS_Side.PLAYER_SIDE, false);

                        battleState = AS_BattleState.BATTLE_NEW_SECTION;

                        stateTime = 0.0f;
                    }
                }
                break;

            case AS_BattleState.BATTLE_FIGHTING:
                // The enemy pick is checked before the button input on each frame of the fighting
                // state.
                CheckPickEnemy();

                UpdateCharButton();
                break;

            case AS_BattleState.BATTLE_NEXT_SECTION_WAIT_GET:
                // Between sections the drops are collected after 0.75 seconds. The player side's
                // attributes and skill instances then get a turn update: turn counts are advanced
                // first and expired instances are removed after, and target HP is synced last.
                if (stateTime >= 0.75f) {
                    BuildGetDropList();
                    GetAllDrop();

                    battleState = AS_BattleState.BATTLE_NEXT_SECTION_WAIT_MOVE;
                    stateTime = 0.0f;

                    TurnRecalculateAttribute(AS_Side.PLAYER_SIDE);

                    SuperSkillInstanceAddTurn(AS_Side.PLAYER_SIDE);
                    TurnRemoveExpiredSkillInstance(AS_Side.PLAYER_SIDE);

                    SyncTargetHP();
                }
                break;

            case AS_BattleState.BATTLE_NEXT_SECTION_WAIT_MOVE:
                if (!isInit) {
                    break;
                }

                if (stateTime >= 1.0f) {
                    battleState = AS_BattleState.BATTLE_NEXT_SECTION_WAIT_INIT_EMENY;
                    stateTime = 0.0f;

                    // The new enemy group starts 18 units to the right. At 36 units per second
                    // during BATTLE_MEET it covers that distance in the 0.5 seconds before it is
                    // snapped to zero.
                    enemyGroup.transform.position = new Vector3(18.0f, 0.0f, 0.0f);

                    // The enemy setup coroutine is started by name. The next state waits on
                    // enemyInitOk before going on.
                    StartCoroutine("InitEnemyCharacter");
                }
                break;

            case AS_BattleState.BATTLE_NEXT_SECTION_WAIT_INIT_EMENY:
                if (!enemyInitOk) {
                    break;
                }

                battleState = AS_BattleState.BATTLE_NEXT_SECTION_MOVE;
                stateTime = 0.0f;

                StartScrollBG();

                // A worked case: with maxSection 3, leaving section 1 gives index 2 and shows the
                // section panel "2 of 3". Leaving section 2 gives index 3, which takes the boss
                // path with its warning, boss BGM and a longer 2.17 second walk.
                int nextSectionIndex = curBattleSectionIndex + 1;
                if (nextSectionIndex >= AS_QuestPrediction.Instance.maxSection) {
                    bossPanel.GetComponent<AS_BossPanel>().Show();

                    warningUI.SetActive(true);

                    if (bgmClip != null) {
                        // The current BGM clip is unloaded before PlayBGM loads the next one. The
                        // same step is done before the victory music.
                        Resources.UnloadAsset(bgmClip);
                    }

                    string bossBGM = "BGM/BigBoss";
                    // A non-zero exBossBGM switches the boss track to the extra BGM.
                    if (AS_QuestPrediction.Instance.exBossBGM != 0) {
                        bossBGM = "BGM/ExtraBGM";
                    }

                    PlayBGM(bossBGM);

                    nextSectionMoveTime = 2.17f;
                }
                else {
                    sectionPanel.GetComponent<AS_SectionPanel>().ShowSection(nextSectionIndex,
                        AS_QuestPrediction.Instance.maxSection);

                    nextSectionMoveTime = 0.5f;
                }

                InitNextSection();

                // Player characters run in place while the background scrolls, until BATTLE_MEET
                // stops both.
                SetAllCharRun((int)AS_Side.PLAYER_SIDE, true);
                break;

            case AS_BattleState.BATTLE_NEXT_SECTION_MOVE:
                {
                    // Both the walk time and enemyInitOk must hold before the meet begins.
                    if (stateTime >= nextSectionMoveTime && enemyInitOk) {
                        battleState = AS_BattleState.BATTLE_MEET;
                        stateTime = 0.0f;
                    }
                }
                break;

            case AS_BattleState.BATTLE_MEET:
                {
                    float _0_3Sec = Time.deltaTime * 36.0f;
                    enemyGroup.transform.Translate(-_0_3Sec, 0.0f, 0.0f, Space.World);

                    if (stateTime >= 0.5f) {
                        enemyGroup.transform.position = new Vector3(0.0f, 0.0f, 0.0f);

                        StopScrollBG();

                        SetAllCharRun((int)AS_Side.PLAYER_SIDE, false);

                        //
                        SwitchBattleSide(AS_Side.PLAYER_SIDE);

                        battleState = AS_BattleState.BATTLE_NEW_SECTION;
                        stateTime = 0.0f;

                        // The boss warning shown at the section start is hidden here.
                        warningUI.SetActive(false);
                    }
                }
                break;

            case AS_BattleState.BATTLE_PLAYER_WIN_WAIT_GET:
                if (stateTime >= 0.75f) {
                    BuildGetDropList();
                    GetAllDrop();

                    battleState = AS_BattleState.BATTLE_PLAYER_WIN_WAIT_SHOW;
                    stateTime = 0.0f;
                }
                break;

            case AS_BattleState.BATTLE_PLAYER_WIN_WAIT_SHOW:
                {
                    if (stateTime >= 1.0f) {
                        // Random.Range with ints excludes the upper bound, so playIndex is 0, 1 or
                        // 2. 0 picks a random character from the current party, 1 picks the leader
                        // and 2 picks the assist. If the chosen character is missing, no victory
                        // voice plays.
                        if (AS_GlobalData.Instance.CharVoiceEnabled) {
                            int playIndex = Random.Range(0, 3);
                            if (playIndex == 0) {
                                // play current party members voice.
                                int partyNO = AS_GlobalData.Instance.curParty;
                                List<int> charIds = new List<int>();
                                // Empty party slots hold UID 0 and are skipped, as are UIDs with
                                // no matching character data.
                                for (int i = 0; i < AS_Define.MAX_PARTY_SLOT; ++i) {
                                    int charUID = AS_GlobalData.Instance.partyData[partyNO].charUID[i];
                                    if (charUID != 0) {
                                        AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(charUID);
                                        if (charData != null) {
                                            charIds.Add(charData.ID);
                                        }
                                    }
                                }
                                if (charIds.Count > 0) {
                                    PlayVoice(charIds[Random.Range(0, charIds.Count)], AS_VoiceType.VOICE_TYPE_3);
                                }
                            }
                            else if (playIndex == 1 && leaderBattleChar != null) {
                                PlayVoice(leaderBattleChar.charID, AS_VoiceType.VOICE_TYPE_3);
                            }
                            else if (playIndex == 2 && assistBattleChar != null) {
                                PlayVoice(assistBattleChar.charID, AS_VoiceType.VOICE_TYPE_3);
                            }
                        }
                        
                        battleState = AS_BattleState.BATTLE_PLAYER_WIN;
                        stateTime = 0.0f;

                        FindBossDamage();
                        clearPanel.GetComponent<AS_ClearPanel>().Show();

                        if (bgmClip != null) {
                            Resources.UnloadAsset(bgmClip);
                        }

                        PlayBGM("BGM/Victory");

                        SetAllCharAnimation((int)AS_Side.PLAYER_SIDE, "Win");
                    }
                }
                break;
                
            case AS_BattleState.BATTLE_PLAYER_WIN:
                // Once CLEAR_PANEL_TIME has passed, a click moves stateTime forward to
                // WIN_CLEAR_PANEL_TIME, so the check below completes the quest in the same frame.
                if (stateTime >= CLEAR_PANEL_TIME && Input.GetMouseButtonDown(0)) {
                    stateTime = WIN_CLEAR_PANEL_TIME;
                }

                if (stateTime >= WIN_CLEAR_PANEL_TIME) {
                    // BATTLE_IDLE does nothing in either loop, so ClientCompleteQuest is called
                    // once.
                    battleState = AS_BattleState.BATTLE_IDLE;
                    stateTime = 0.0f;

                    AS_ConnectingMsgClass.Show(new Vector3(0.0f, 0.0f, -590));

                    // Time.timeScale is put back to normal speed before the quest is completed.
                    Time.timeScale = 1.0f;

                    //
                    ClientCompleteQuest();
                }
                break;

            case AS_BattleState.BATTLE_PLAYER_SHOW_LOSE:
                {
                    // The loss is shown for 3 seconds before the fail panel opens and the audio
                    // source is stopped.
                    if (stateTime >= 3.0f) {
                        failPanel.GetComponent<AS_FailPanel>().Show();

                        audio.Stop();

                        battleState = AS_BattleState.BATTLE_PLAYER_LOSE;

                        stateTime = 0.0f;
                    }
                }
                break;

            case AS_BattleState.BATTLE_PLAYER_LOSE:
                {
                    if (stateTime >= CLEAR_PANEL_TIME) {
                        battleState = AS_BattleState.BATTLE_WAIT_REVIVE;
                        stateTime = 0.0f;

                        // When the quest forbids continues (noCont), the revive prompt is skipped
                        // and the player is sent home.
                        if (!AS_QuestPrediction.Instance.noCont) {
                            ShowRevive();
                        }
                        else {
                            DoBackHome();
                        }
                    }
                }
                break;

            case AS_BattleState.BATTLE_IDLE:
                break;

            case AS_BattleState.BATTLE_WAIT_TURN_GET:
                // After an action the drops are collected at 0.5 seconds, and the turn moves to
                // the enemy 0.5 seconds after that.
                if (stateTime >= 0.5f) {
                    BuildGetDropList();
                    GetAllDrop();

                    battleState = AS_BattleState.BATTLE_WAIT_SWITCH_ENEMY_SIDE;
                    stateTime = 0.0f;
                }
                break;

            case AS_BattleState.BATTLE_WAIT_SWITCH_ENEMY_SIDE:
                if (stateTime >= 0.5f) {
                    battleState = AS_BattleState.BATTLE_FIGHTING;
                    stateTime = 0.0f;

                    // The enemy side gets the same turn update as the player side. Here the side
                    // switch happens before the HP sync and before paralysed characters are
                    // shaken.
                    TurnRecalculateAttribute(AS_Side.ENEMY_SIDE);

                    SuperSkillInstanceAddTurn(AS_Side.ENEMY_SIDE);
                    TurnRemoveExpiredSkillInstance(AS_Side.ENEMY_SIDE);

                    SwitchBattleSide(AS_Side.ENEMY_SIDE);

                    //
                    SyncTargetHP();

                    ShakeParalysisCharacter(AS_Side.ENEMY_SIDE);
                }
                break;

            case AS_BattleState.BATTLE_WAIT_SWITCH_PLAYER_SIDE:
                // The player side waits 0.8 seconds, a little longer than the enemy side, before
                // its turn starts.
                if (stateTime >= 0.8f) {
                    battleState = AS_BattleState.BATTLE_FIGHTING;
                    stateTime = 0.0f;

                    TurnRecalculateAttribute(AS_Side.PLAYER_SIDE);

                    SuperSkillInstanceAddTurn(AS_Side.PLAYER_SIDE);
                    TurnRemoveExpiredSkillInstance(AS_Side.PLAYER_SIDE);

                    SwitchBattleSide(AS_Side.PLAYER_SIDE);

                    //
                    SyncTargetHP();

                    ShakeParalysisCharacter(AS_Side.PLAYER_SIDE);

                    // A snapshot is saved at the start of each player turn, and also when each
                    // section opens in FixedUpdate.
                    SaveSnapshot(AS_GlobalData.Instance.snapshotDecoded);
                }
                break;

            case AS_BattleState.BATTLE_WAIT_REVIVE:
                break;

            default:
                break;
        }

        //--
            if (targetBarrierRatio > 0.0f) {
                // While a barrier is up, both HP bars jump straight to their targets with no
                // easing. The barrier bar is placed 1 unit past the right end of the main bar: its
                // x position is the bar's start plus HP_BAR_SIZE times the current width ratio.
                hpBarColor.transform.localScale = new Vector3(targetHPNextRatio, 1.0f, 1.0f);
                hpBarColor2.transform.localScale = new Vector3(targetHPNextRatio_2, 1.0f, 1.0f);
                hpBarBarrier.transform.position = new Vector3(hpBarColor.transform.position.x + HP_BAR_SIZE * hpBarColor.transform.localScale.x + 1.0f,
                    hpBarBarrier.transform.position.y, hpBarBarrier.transform.position.z);
            }
            else {
                //--
                float targetHPWaitTime = 0.5f;
                // The main bar eases from the last ratio to the next over 0.5 seconds, or 0.3
                // seconds while the overkill bar is showing. For example, from 0.8 to 0.4 it shows
                // 0.6 halfway through the 0.5 seconds. When time runs out, the last ratio takes
                // the target value so the next change starts from there.
                if (showOverkill) {
                    targetHPWaitTime = 0.3f;
                }

                if (targetHPUpdateTime < targetHPWaitTime) {
                    targetHPUpdateTime += Time.deltaTime;
                    if (targetHPUpdateTime > targetHPWaitTime) {
                        targetHPUpdateTime = targetHPWaitTime;
                        targetHPLastRatio = targetHPNextRatio;
                    }

                    float ratio = Mathf.Lerp(targetHPLastRatio, targetHPNextRatio, targetHPUpdateTime / targetHPWaitTime);
                    hpBarColor.transform.localScale = new Vector3(ratio, 1.0f, 1.0f);
                }

                //--
                float targetHPWaitTime_2 = 0.3f;
                float ratio_2 = targetHPLastRatio_2;
                // The trailing bar waits HP_WAIT_TOTAL_TIME_2 and then shrinks at one full bar per
                // 0.3 seconds, stopping at its target. If the target is above the current width,
                // the first subtraction already lands below the target, so the bar snaps up to it
                // at once.
                if (hpBarColor2.transform.localScale.x != targetHPNextRatio_2) {
                    waitHPUpdateTime_2 += Time.deltaTime;
                    if (waitHPUpdateTime_2 >= HP_WAIT_TOTAL_TIME_2) {
                        ratio_2 = hpBarColor2.transform.localScale.x - Time.deltaTime / targetHPWaitTime_2;
                        if (ratio_2 < targetHPNextRatio_2) {
                            ratio_2 = targetHPNextRatio_2;
                        }
                        targetHPLastRatio_2 = ratio_2;
                    }
                }
                // The trailing bar's scale is written every frame, from targetHPLastRatio_2 unless
                // it moved above.
                hpBarColor2.transform.localScale = new Vector3(ratio_2, 1.0f, 1.0f);
            }
        
        hpBarBarrier.transform.localScale = new Vector3(targetBarrierRatio, 1.0f, 1.0f);

        //--
        if (showOverkill) {
            // For the first 0.5 seconds the overkill bar eases toward its target, but only once
            // the main HP bar is empty; until then it stays at zero.
            if (targetOverkillUpdateTime < 0.5f) {
                targetOverkillUpdateTime += Time.deltaTime;
                if (targetOverkillUpdateTime > 0.5f) {
                    targetOverkillUpdateTime = 0.5f;
                    targetOverkillLastRatio = targetOverkillNextRatio;
                }

                if (hpBarColor.transform.localScale.x <= 0.0f) {
                    float ratio = Mathf.Lerp(targetOverkillLastRatio, targetOverkillNextRatio, targetOverkillUpdateTime / 0.5f);
                    overkillBar.transform.localScale = new Vector3(ratio, 1.0f, 1.0f);
                }
                else {
                    overkillBar.transform.localScale = new Vector3(0.0f, 1.0f, 1.0f);
                }
            }
            else {
                // After the easing the overkill bar is held for up to 1.5 seconds in total, with
                // both HP bars kept at zero. It is then cleared, and the HP bar is unbound from
                // its target and emptied.
                targetOverkillUpdateTime += Time.deltaTime;
                if (targetOverkillUpdateTime >= 1.5f) {
                    SetOverkillBarDirectly(0.0f);
                    showOverkill = false;
                    UpdateHPBarTarget(null);
                    SetHPBarDirectly(0.0f, 0.0f);
                }
                else {
                    hpBarColor.transform.localScale = new Vector3(0.0f, 1.0f, 1.0f);
                    hpBarColor2.transform.localScale = new Vector3(0.0f, 1.0f, 1.0f);
                }
            }
        }

        //--
        if (targetSelected != -1) {
            // The target mark follows the selected enemy each frame, but stops moving once that
            // enemy is gone or disappearing.
            GameObject targetObj = charObject[(int)AS_Side.ENEMY_SIDE, targetSelected];
            if ((targetObj != null) && (!targetObj.GetComponent<AS_BattleCharacterClass>().IsDisappear())) {
                targetMark.GetComponent<AS_TargetMark>().Move(targetObj.transform.position + targetMarkOffset);
            }
        }

        //
        dyingColorTime += Time.deltaTime;
        // Subtracting the period rather than resetting to zero keeps the overshoot, so the pulse
        // does not drift.
        if (dyingColorTime > DYING_COLOR_TIME) {
            dyingColorTime -= DYING_COLOR_TIME;
        }

        // sin(PI * t / T) rises from 0 to 1 at the half period and back to 0. For example, t = T /
        // 4 gives about 0.707. The SP and barrier factors below use the same pattern with their
        // own periods.
        dyingColorFactor = Mathf.Sin(Mathf.PI * dyingColorTime / DYING_COLOR_TIME);

        //
        spColorTime += Time.deltaTime;
        if (spColorTime > FLASH_COLOR_TIME) {
            spColorTime -= FLASH_COLOR_TIME;
        }

        spColorFactor = Mathf.Sin(Mathf.PI * spColorTime / FLASH_COLOR_TIME);

        barrierColorTime += Time.deltaTime;
        if (barrierColorTime > BARRIER_COLOR_TIME) {
            barrierColorTime -= BARRIER_COLOR_TIME;
        }

        barrierColorFactor = Mathf.Sin(Mathf.PI * barrierColorTime / BARRIER_COLOR_TIME);
		
        //----------------------------
        buttonElementEffectTime += Time.deltaTime;
		// Only the timer is wrapped here; no factor is computed from buttonElementEffectTime in
		// this method.
		if(buttonElementEffectTime > ELEMENT_EFFECT_TIME) {
			buttonElementEffectTime -= ELEMENT_EFFECT_TIME;
		}

        //--
        UpdateMoneyAddEffect();

        //--
        UpdateEggAddEffect();
    }

    void FixedUpdate()
    {
        if (!isInit)
        {
            return;
        }

        if (isDebugNotStart)
        {
            return;
        }

        switch (battleState)
        {
            // Fighting starts once the enemies are ready. A fresh battle plays the running
            // entrance through BATTLE_FIRST_MEET. A battle restored from a snapshot
            // (snapshotLoaded) snaps both groups into place and opens the section directly.
            case AS_BattleState.BATTLE_FIRST_FIGHTING_INIT:
                if (enemyInitOk)
                {
                    if (!snapshotLoaded)
                    {
                        SetAllCharRun((int)AS_Side.PLAYER_SIDE, true);
                        SetAllCharRun((int)AS_Side.ENEMY_SIDE, true);

                        battleState = AS_BattleState.BATTLE_FIRST_MEET;
                        stateTime = 0.0f;

                        startPanel.GetComponent<AS_BossPanel>().Show();
                    }
                    else
                    {
                        charGroup.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
                        enemyGroup.transform.position = new Vector3(0.0f, 0.0f, 0.0f);

                        SetAllCharRun((int)AS_Side.ENEMY_SIDE, false);
                        SetAllCharRun((int)AS_Side.PLAYER_SIDE, false);

                        battleState = AS_BattleState.BATTLE_NEW_SECTION;
                        stateTime = 0.0f;
                    }
                }
                break;

            case AS_BattleState.BATTLE_FIGHTING:
                // Turn resolution runs on the fixed step, while input handling for the same state
                // runs in Update.
                BattleTurnChecking();
                break;

            case AS_BattleState.BATTLE_NEW_SECTION:
                // BATTLE_NEW_SECTION turns into BATTLE_FIGHTING within this same step, so this
                // block runs once per section, and each section's turn count starts again at 1.
                AS_GlobalData.Instance.sectionTurnCount = 1;

                // snapshotSkipSectionSkill is a one-shot flag. When it is set, the section and
                // turn recalculation is skipped once and the flag is cleared.
                if (!snapshotSkipSectionSkill) {
                    SectionRecalculateAttribute(AS_Side.PLAYER_SIDE);
                    TurnRecalculateAttribute(AS_Side.PLAYER_SIDE);
                }
                else {
                    snapshotSkipSectionSkill = false;
                }

                battleState = AS_BattleState.BATTLE_FIGHTING;
                stateTime = 0.0f;

                // In tutorial state 1 the tutorial shown matches the section index, and statistics
                // events are sent on sections 1 and 2. States 2 and 3 show tutorials 3 and 4, on
                // the first section only.
                if (AS_GlobalData.Instance.tutorialState == 1) {
                    if (curBattleSectionIndex == 0) {
                    }
                    else if (curBattleSectionIndex == 1) {
                        AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase16");
                    }
                    else if (curBattleSectionIndex == 2) {
                        AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase17");
                    }
                    
                    ShowTutorial(curBattleSectionIndex);
                }
                else if (AS_GlobalData.Instance.tutorialState == 2) {
                    if (curBattleSectionIndex == 0) {
                        ShowTutorial(3);
                    }
                }
                else if (AS_GlobalData.Instance.tutorialState == 3) {
                    if (curBattleSectionIndex == 0) {
                        ShowTutorial(4);
                    }
                }

                SaveSnapshot(AS_GlobalData.Instance.snapshotDecoded);
                break;
        }
    }

    private void UpdateCharButton()
    {
        // Button input is ignored in auto mode, while the buttons are moving, and while the battle
        // UI is disabled.
        if (this.isAuto)
        {
            return;
        }

        if (charButtonMoving)
        {
            return;
        }

        if (!enableBattleUI) {
            return;
        }

        //
        if (Input.GetMouseButtonDown(0))
        {
            // A press starts a selection only on the player's turn, and charButtonSelected is left
            // as it was when the press is ignored here.
            if (this.curSide != AS_Side.PLAYER_SIDE) 
            {
                return;
            }

            Ray charRay = uiCamera.ScreenPointToRay(Input.mousePosition);

            //
            this.charButtonSelected = null;

            RaycastHit hit;
            if (Physics.Raycast(charRay, out hit, uiCamera.farClipPlane)) 
            {
                for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; ++iSlot)
                {
                    // A character button counts as hit only if it has a live character object in
                    // its slot and its action is enabled.
                    if ((this.charButton[iSlot] != null) &&
                        (this.charObject[(int)AS_Side.PLAYER_SIDE, iSlot] != null) &&
                        (this.charButton[iSlot].GetComponent<AS_BattleButtonClass>().actionEnabled) &&
                        (hit.collider == this.charButton[iSlot].collider))
                    {
                        if (this.itemButtonSelected != null) 
                        {
                            // When an item is chosen, the tapped character is the item's target. A
                            // TARGET_ALL item is applied to the whole team no matter which button
                            // was tapped.
                            if (itemButtonSelected.itemDefine.targetType == AS_SkillTargetType.TARGET_ALL) {
                                UseTeamItemCallback();
                            }
                            else {
                                int itemID = itemButtonSelected.itemID;

                                // A failed UseItem leaves the selection and the buttons as they
                                // were.
                                if (UseItem(itemID)) {
                                    AS_ItemInstance itemInstance = new AS_ItemInstance(itemID);

                                    AS_BattleCharacterClass battleChar =
                                        charObject[(int)AS_Side.PLAYER_SIDE, iSlot].GetComponent<AS_BattleCharacterClass>();

                                    // Items that are not applied instantly are also recorded as
                                    // side-wide skill instances for the player. The healing effect
                                    // and the buff icon update appear only if the character
                                    // accepts the instance.
                                    if (itemInstance.GetApplyType() != AS_SkillApplyType.APPLY_TYPE_INSTANT) {
                                        AddSuperSkillInstance(AS_Side.PLAYER_SIDE, itemInstance);
                                    }

                                    if (battleChar.AddAndApplySupportInstance(itemInstance)) {
                                        battleChar.SpawnParticleEffect(AS_BattleMainBaseClass.HEALING_EFFECT, new Vector3(0.0f, SCROLL_SPEED, 0.0f));
                                        UpdateBuffIcon(battleChar);
                                    }

                                    // Once the stack is used up, the item button is reset and its
                                    // info panel is hidden.
                                    if (itemButtonSelected.itemCount <= 0) {
                                        itemButtonSelected.Reset();
                                        itemButtonSelected = null;

                                        HideItemInfo();
                                    }

                                    EnableItemTargetButton();
                                    UpdateItemInfo(itemID);
                                }
                            }
                        }
                        else
                        //
                        {
                            // With no item chosen, the press starts a drag on this character's
                            // button from the ray's origin point. The action hint appears only if
                            // the character can act.
                            charButtonSelected = charButton[iSlot].GetComponent<AS_BattleButtonClass>();
                            charButtonSelected.TouchDown(charRay.origin);

                            if (charButtonSelected.CanAction()) {
                                actionHint.GetComponent<AS_ActionHint>().Show(
                                    charButtonSelected.transform.position,
                                    charButtonSelected.IsSPFull());
                            }
                        }

                        // Only the first button hit is handled.
                        return;
                    }
                }

                //--
                if (this.isItemPanelOpened)
                {
                    for (int iIndex = 0; iIndex < AS_Define.MAX_BATTLE_ITEM_LIST; ++iIndex)
                    {
                        // Items with a count of zero cannot be selected.
                        if ((this.itemButton[iIndex] != null) &&
                            (this.itemButton[iIndex].GetComponent<AS_BattleItemClass>().itemCount > 0) &&
                            (hit.collider == this.itemButton[iIndex].collider))
                        {
                            // Tapping the item that is already selected does nothing. Choosing a
                            // different one resets the old selection before the new one is marked
                            // and its targets are enabled.
                            if (this.itemButtonSelected != this.itemButton[iIndex].GetComponent<AS_BattleItemClass>())
                            {
                                if (this.itemButtonSelected) {
                                    this.itemButtonSelected.Reset();
                                    this.itemButtonSelected = null;
                                }

                                this.itemButtonSelected = this.itemButton[iIndex].GetComponent<AS_BattleItemClass>();
                                this.itemButtonSelected.Select();

                                ShowItemInfo(itemButtonSelected.itemID);

                                EnableItemTargetButton();
                            }

                            return;
                        }
                    }
                }
            }
        }
        else if (Input.GetMouseButton(0)) 
        {
            if (charButtonSelected != null) 
            {
                Ray charRay = uiCamera.ScreenPointToRay(Input.mousePosition);
                charButtonSelected.TouchMove(charRay.origin);
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (charButtonSelected != null) 
            {
                Ray charRay = uiCamera.ScreenPointToRay(Input.mousePosition);
                // The drag ends at the release point and every button selection is cleared
                // afterwards.
                charButtonSelected.TouchUp(charRay.origin);

                //
                this.ClearSelectedButton();
            }
        }
    }

    public void ClearSelectedButton()
    {
        //
        charButtonSelected = null;
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; ++iSlot)
        {
            if (charButton[iSlot] != null)
            {
                charButton[iSlot].GetComponent<AS_BattleButtonClass>().ClearSelected();
            }
        }

        // The action hint shown on press is hidden along with the button selections.
        actionHint.GetComponent<AS_ActionHint>().Hide();
    }

    private void ClearSelectedItemButton()
    {
        // Unity's bool conversion on the component is false when it is null or destroyed. Player
        // input is turned off only when an item was actually selected.
        if (itemButtonSelected) {
            itemButtonSelected = null;
            HideItemInfo();

            EnablePlayerInput(false);
        }

        for (int iIndex = 0; iIndex < AS_Define.MAX_BATTLE_ITEM_LIST; ++iIndex)
        {
            if (itemButton[iIndex] != null) {
                itemButton[iIndex].GetComponent<AS_BattleItemClass>().Reset();
            }
        }
    }

    public void UseTeamItemCallback() {
        if (itemButtonSelected != null) {
            // On failure the error is logged and the method returns before the item target buttons
            // are refreshed.
            if (!UseItem(itemButtonSelected.itemID)) {
                AS_Log.Error("Fail to use item: " + itemButtonSelected.itemID);
                return;
            }

            int itemID = itemButtonSelected.itemID;

            UpdateItemInfo(itemID);

            // One item instance is built and applied to every occupied player slot. Each character
            // that accepts it gets the healing effect and a buff icon update.
            AS_ItemInstance itemInstance = new AS_ItemInstance(itemID);
            if (itemInstance.GetApplyType() != AS_SkillApplyType.APPLY_TYPE_INSTANT) {
                AddSuperSkillInstance(AS_Side.PLAYER_SIDE, itemInstance);
            }

            if (itemButtonSelected.itemDefine.targetType == AS_SkillTargetType.TARGET_ALL) {
                for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; ++iSlot) {
                    if (charObject[(int)AS_Side.PLAYER_SIDE, iSlot] != null) {
                        AS_BattleCharacterClass battleChar =
                            charObject[(int)AS_Side.PLAYER_SIDE, iSlot].GetComponent<AS_BattleCharacterClass>();

                        if (battleChar.AddAndApplySupportInstance(itemInstance)) {
                            battleChar.SpawnParticleEffect(AS_BattleMainBaseClass.HEALING_EFFECT, new Vector3(0.0f, SCROLL_SPEED, 0.0f));
                            UpdateBuffIcon(battleChar);
                        }
                    }
                }
            }
            else if (itemButtonSelected.itemDefine.targetType == AS_SkillTargetType.TARGET_ALIVE) {
            }
        }

        EnableItemTargetButton();
    }

    public void CancelTeamItemCallback() {
        if (itemButtonSelected != null) {
            itemButtonSelected.Reset();
            itemButtonSelected = null;
            HideItemInfo();
        }

        // The item target buttons are refreshed even when no item was selected.
        EnableItemTargetButton();
    }

    private void CheckPickEnemy()
    {
        if (charButtonMoving)
        {
            return;
        }

        if (!enableBattleUI) {
            return;
        }

        if (Input.GetMouseButtonDown(0)) {
            // The old target is kept so that tapping the same enemy again can clear the selection.
            int oldTargetSelected = targetSelected;

            Ray charRay = charCamera.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;
            // The ray only tests colliders on the battle sprite layer. For example, layer 8 would
            // give the mask 1 << 8 = 256.
            int layerMask = 1 << AS_Define.BATTLE_SPRITE_LAYER;

            if (Physics.Raycast(charRay, out hit, Mathf.Infinity, layerMask))
            {
                for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; ++iSlot)
                {
                    // Only living enemies can be picked. This check does not look at whose turn it
                    // is.
                    if ((charObject[(int)AS_Side.ENEMY_SIDE, iSlot] != null) &&
                        (charObject[(int)AS_Side.ENEMY_SIDE, iSlot].GetComponent<AS_BattleCharacterClass>().NotDead()) &&
                        (hit.collider == charObject[(int)AS_Side.ENEMY_SIDE, iSlot].collider))
                    {
                        AS_BattleCharacterClass battleChar = charObject[(int)AS_Side.ENEMY_SIDE, iSlot].GetComponent<AS_BattleCharacterClass>();

                        // Tapping the current target again clears the selection and empties the HP
                        // bar. Tapping another enemy moves the mark there, binds the HP bar to
                        // that enemy and updates the element arrows on the buttons.
                        if (oldTargetSelected == iSlot) {
                            ClearTargetSelected();
                            this.UpdateHPBarTarget(null);
                            SetHPBarDirectly(0.0f, 0.0f);
                        }
                        else {
                            targetSelected = iSlot;
                            targetMark.GetComponent<AS_TargetMark>().Show(charObject[(int)AS_Side.ENEMY_SIDE, targetSelected].transform.position + targetMarkOffset);
                            this.UpdateHPBarTarget(battleChar);
                            SetHPBarDirectly(battleChar);

                            //
                            UpdateButtonElementArrow();
                        }

                        break;
                    }
                }
            }
        }
    }

    public IEnumerator InitPlayerButton()
    {
        // Callers can poll playerButtonOk, which stays false until every button has loaded its
        // face.
        playerButtonOk = false;

        // The coroutine waits one frame before it destroys the old buttons.
        yield return null;

        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; ++iSlot)
        {
            if (charButton[iSlot] != null) {
                Destroy(charButton[iSlot]);
                charButton[iSlot] = null;
            }
        }

        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; ++iSlot)
        {
            if (charObject[(int)AS_Side.PLAYER_SIDE, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[(int)AS_Side.PLAYER_SIDE, iSlot].GetComponent<AS_BattleCharacterClass>();

                // The leader icon is shown for both the leader and the assist character.
                AS_BattleButtonClass button = NewPlayerButton(iSlot, battleChar.charID, battleChar.isLeader || battleChar.isAssist);
                if (button) {
                    button.StartLoadFace(battleChar.charID);

                    // Buttons are built one slot at a time: the coroutine waits each frame until
                    // this face has loaded before moving to the next slot.
                    do {
                        yield return null;
                    }
                    while (!button.faceLoaded);

                    if (battleChar.isCharge) {
                        button.ShowChargeIcon();
                    }
                }
            }
        }

        playerButtonOk = true;
    }

    private void ShowAllPlayerButton()
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; ++iSlot)
        {
            if (charButton[iSlot] != null) {
                // Buttons are created 10000 units to the right of their base positions. This moves
                // each one onto its base position, with the same -50 depth offset.
                charButton[iSlot].GetComponent<AS_BattleButtonClass>().SetLocalPos(
                    charButtonBase[iSlot].transform.localPosition + new Vector3(0.0f, 0.0f, -50.0f));
            }
        }
    }

    //
    public AS_BattleButtonClass NewPlayerButton(int iSlot, int charID, bool isLeader) {
        // An empty slot is logged as an error and returns null. InitPlayerButton skips null
        // buttons.
        if (charObject[(int)AS_Side.PLAYER_SIDE, iSlot] == null) {
            AS_Log.Error("Char object : " + (int)AS_Side.PLAYER_SIDE + ", " + iSlot + " is not exist");
            return null;
        }

        // The character's first element picks which battle button prefab is added as a child of
        // the basic button.
        AS_CharacterDefine charInfo = AS_CharacterTable.Instance.characterTable[charID];

        charButton[iSlot] = (GameObject)Instantiate(basicButtonPrefab);
        charButton[iSlot].transform.position = Vector3.zero;

        GameObject ownerSelectPrefab = (GameObject)Instantiate(battleButtonPrefab[(int)charInfo.element1]);
        ownerSelectPrefab.transform.position = Vector3.zero;

        ownerSelectPrefab.transform.parent = charButton[iSlot].transform;

        charButton[iSlot].name = "CharButton_" + iSlot;
        charButton[iSlot].transform.parent = charButtonPanel.transform;

        AS_BattleButtonClass button = charButton[iSlot].GetComponent<AS_BattleButtonClass>();
        button.Init(this, charObject[(int)AS_Side.PLAYER_SIDE, iSlot], iSlot, charID, charInfo.element1);

        // The button starts off-screen until ShowAllPlayerButton moves it into place.
        button.SetLocalPos(charButtonBase[iSlot].transform.localPosition + new Vector3(10000.0f, 0.0f, -50.0f));

        //--
        AS_BattleCharacterClass battleChar = charObject[(int)AS_Side.PLAYER_SIDE, iSlot].GetComponent<AS_BattleCharacterClass>();

        // The button starts with the character's current HP, barrier and SP.
        button.SetHP(battleChar.HP, battleChar.MaxHP, battleChar.barrier);
        button.SetSP(battleChar.SP, battleChar.MaxSP);

        button.SetLeaderIcon(isLeader);

        return button;
    }
}
