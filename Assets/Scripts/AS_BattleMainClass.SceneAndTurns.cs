/*
 * Runs the battle scene's setup and its per-frame turn rules. It finds scene objects, loads the
 * tables and quest data, then builds the player side, the enemy side and their buttons in a fixed
 * coroutine order before play begins. During play, BattleTurnChecking checks section win and then
 * loss, and otherwise advances whichever side holds the turn. The enemy side and the auto mode use
 * the same timed random-slot picker to choose an actor. The tutorial and help popups share one
 * TutorialUI instance that is rebuilt after each hide.
 */
using GooglePlayGames;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
	private void InitObjectReference()
	{
		// An exception at any step is only logged and skips every lookup after it, so a missing
		// object leaves the later references unset.
		try
		{
			charCameraObj = GameObject.Find("CharCamera");
			if (charCameraObj != null)
			{
				charCamera = charCameraObj.GetComponent<Camera>();
			}
			bgCameraObj = GameObject.Find("3DBGCamera");
			bgCameraFrontObj = GameObject.Find("3DBGCameraFront");
			GameObject overkillEffectObj;
			GameObject uiCameraObj = GameObject.Find("tk2dCamera");
			if (uiCameraObj != null)
			{
				uiCamera = uiCameraObj.GetComponent<Camera>();
			}
			uiAnchorMiddleCenter = uiCameraObj.transform.Find("Anchor (MiddleCenter)");
			uiAnchorTopCenter = uiCameraObj.transform.Find("Anchor (TopCenter)");
			TopBarRoot = uiAnchorMiddleCenter.Find("TopBarRoot").gameObject;
			charButtonPanel = GameObject.Find("CharButtonPanel");
			charButtonPanel.transform.position = new Vector3(charButtonPanel.transform.position.x, 0f, charButtonPanel.transform.position.z);
			InfoLayer = battleMainUI.transform.Find("ItemInfo").gameObject;
			InfoLayer.transform.localPosition = new Vector3(0f, 320f, InfoLayer.transform.localPosition.z);
			warningUI = uiAnchorMiddleCenter.Find("Warning").gameObject;
			// Button bases are found by 1-based name, so slot 0 maps to "CharButtonBase1".
			for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
			{
				charButtonBase[i] = GameObject.Find("CharButtonBase" + (i + 1));
			}
			for (int side = 0; side < 2; side++)
			{
				for (int slot = 0; slot < AS_BattleDefine.MAX_BATTLE_SLOT; slot++)
				{
					// The name is side * 10 + slot + 1 as two digits: side 0 slot 0 gives
					// "BattleCharBase01", and side 1 slot 2 gives "BattleCharBase13".
					string baseName = "BattleCharBase" + $"{side * 10 + slot + 1:D2}";
					GameObject basePoint = GameObject.Find(baseName);
					if (basePoint != null)
					{
						charBasePos[side, slot] = basePoint.transform.position;
						// Only the position is kept. In editing mode the marker stays in the scene
						// but is hidden and no longer takes hits; otherwise it is destroyed.
						if (IsEditing)
						{
							basePoint.renderer.enabled = false;
							if (basePoint.collider)
							{
								basePoint.collider.enabled = false;
							}
						}
						else
						{
							UnityEngine.Object.Destroy(basePoint);
						}
					}
				}
			}
			if (ConfirmLayer != null)
			{
				ConfirmFadeInOut = ConfirmLayer.GetComponent<UIFadeInOut>();
			}
			autoButton = GameObject.Find("Auto");
			overkillEffectObj = GameObject.Find("OverkillEffect");
			if (overkillEffectObj != null)
			{
				overkillEffectPS = overkillEffectObj.GetComponent<ParticleSystem>();
			}
			effectGroup = GameObject.Find("EffectGroup");
			effectHitGroup = GameObject.Find("EffectHitGroup");
			enemyEffectGroup = GameObject.Find("EnemyEffectGroup");
			bundleLoader = base.gameObject.GetComponent<AS_AssetsBundleBattleCharLoaderClass>();
		}
		catch (Exception ex)
		{
			AS_Log.Error("AS_BattleMainClass::InitObjectReference() : " + ex.ToString());
		}
	}

	public void ShowTutorial(int step)
	{
		// The popup is built only when no instance exists. Both hide methods clear TutorialUI, so
		// this block, including the achievement report, runs again on each show after a hide.
		if (TutorialUI == null)
		{
			TutorialUIPrefab = (GameObject)Resources.Load("BattleTutorial/BattleTutorialUI", typeof(GameObject));
			TutorialUI = (UnityEngine.Object.Instantiate(TutorialUIPrefab) as GameObject);
			TutorialUI.transform.parent = uiAnchorMiddleCenter;
			TutorialUI.transform.localPosition = new Vector3(0f, 0f, -100f);
			Transform pageBar = TutorialUI.transform.Find("TutorialPageBar");
			TutorialPageClass = pageBar.gameObject.GetComponent<ScrollAreaPage>();
			TutorialPageClass.ScrollCallBack = TutorialPageScroll;
			TutorialOkButton = pageBar.Find("OKButton").gameObject;
			TutorialOkButton.GetComponent<tk2dUIItem>().sendMessageTarget = base.gameObject;
			TutorialOkButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "HideTutorial";
			PlayGamesPlatform.Instance.ReportProgress("ACHIEVEMENT_ID_PLACEHOLDER", 100.0, delegate(bool success)
			{
				if (success)
				{
					AS_Log.Log("Success achievement: Descend to the Hagami World");
				}
			});
		}
		// Page counts are indexed by step, so step must be 0 to 4; any other value throws before
		// the popup is shown.
		int[] pageCounts = new int[5]
		{
			4,
			3,
			1,
			1,
			1
		};
		// Battle input stays off until HideTutorial turns it back on.
		enableBattleUI = false;
		TutorialUI.GetComponent<AS_BattlePopup>().Reset();
		TutorialPageClass.ClearObject();
		TutorialPageClass.SetObjectSize(pageCounts[step]);
		for (int i = 0; i < pageCounts[step]; i++)
		{
			GameObject page = new GameObject();
			page.SetActive(true);
			// The page name is (step + 1) * 10 + i + 1 as two digits, so step 1 with i = 2 loads
			// "23". The bundle fills the empty page object later, when its coroutine finishes.
			StartCoroutine(LoadHelp(page, $"{(step + 1) * 10 + i + 1:D2}"));
			// Page ids start at 1, which TutorialPageScroll depends on to detect the last page.
			TutorialPageClass.SetObject(i, i + 1, page);
		}
		TutorialPageClass.ValiLoop();
		// Called once by hand so the OK button's visibility matches the first page before any
		// scroll happens.
		TutorialPageScroll();
		TutorialUI.GetComponent<AS_BattlePopup>().Show();
		// Only step 1 calls DebugSetSPFull.
		if (step == 1)
		{
			DebugSetSPFull();
		}
	}

	/// <summary>
	/// Loads a page bundle from local storage under persistentDataPath/Other. It adds the bundle's
	/// main asset to the page object at zero position and unit scale.
	/// </summary>
	private IEnumerator LoadHelp(GameObject go, string name)
	{
		string url = "file://" + Application.persistentDataPath + "/Other/BattleTutorial" + name + ".unity3d";
		WWW www = new WWW(url);
		// Yields until the WWW request finishes. A request error is logged and leaves the page
		// object empty.
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			AS_Log.Error("Error or time out : " + www.error);
		}
		else if (www.assetBundle != null)
		{
			if (www.assetBundle.mainAsset != null)
			{
				GameObject page = (GameObject)UnityEngine.Object.Instantiate(www.assetBundle.mainAsset);
				page.transform.parent = go.transform;
				page.transform.localPosition = new Vector3(0f, 0f, 0f);
				page.transform.localScale = new Vector3(1f, 1f, 1f);
				page.SetActive(true);
			}
			// Unloading with false frees the bundle's data but keeps the object that was just
			// instantiated.
			www.assetBundle.Unload(unloadAllLoadedObjects: false);
		}
	}

	public void ShowHelp()
	{
		// The help popup sits at z -300, while ShowTutorial uses -100. This value applies only
		// when the popup is created here.
		int depth = -300;
		if (TutorialUI == null)
		{
			TutorialUIPrefab = (GameObject)Resources.Load("BattleTutorial/BattleTutorialUI", typeof(GameObject));
			TutorialUI = (UnityEngine.Object.Instantiate(TutorialUIPrefab) as GameObject);
			TutorialUI.transform.parent = uiAnchorMiddleCenter;
			TutorialUI.transform.localPosition = new Vector3(0f, 0f, depth);
			Transform pageBar = TutorialUI.transform.Find("TutorialPageBar");
			TutorialPageClass = pageBar.gameObject.GetComponent<ScrollAreaPage>();
			TutorialPageClass.ScrollCallBack = TutorialPageScroll;
			TutorialOkButton = pageBar.Find("OKButton").gameObject;
			TutorialOkButton.GetComponent<tk2dUIItem>().sendMessageTarget = base.gameObject;
			// The OK button goes back through the battle menu instead of calling HideTutorial. If
			// the popup already exists, its button keeps the handler it was created with.
			TutorialOkButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "MenuCloseHelp";
		}
		int[] pageNames;
		// The page list grows with quest progress: ten pages when quest 10113 is not new, nine
		// when only 10112 is not new, and eight otherwise.
		if (!AS_GlobalData.Instance.CheckQuestNew(10113))
		{
			pageNames = new int[10]
			{
				11,
				12,
				13,
				14,
				21,
				22,
				23,
				31,
				41,
				51
			};
		}
		else if (!AS_GlobalData.Instance.CheckQuestNew(10112))
		{
			pageNames = new int[9]
			{
				11,
				12,
				13,
				14,
				21,
				22,
				23,
				31,
				41
			};
		}
		else
		{
			pageNames = new int[8]
			{
				11,
				12,
				13,
				14,
				21,
				22,
				23,
				31
			};
		}
		enableBattleUI = false;
		TutorialUI.GetComponent<AS_BattlePopup>().Reset();
		TutorialPageClass.ClearObject();
		TutorialPageClass.SetObjectSize(pageNames.Length);
		for (int i = 0; i < pageNames.Length; i++)
		{
			GameObject page = new GameObject();
			page.SetActive(true);
			StartCoroutine(LoadHelp(page, pageNames[i].ToString()));
			TutorialPageClass.SetObject(i, i + 1, page);
			page.SetActive(true);
		}
		TutorialPageClass.ValiLoop();
		TutorialPageScroll();
		TutorialUI.GetComponent<AS_BattlePopup>().Show();
	}

	/// <summary>
	/// Same teardown as HideTutorial. It turns battle input back on, clears the pages, frees unused
	/// assets and drops the popup reference so the next show builds a new one.
	/// </summary>
	public void HideHelp()
	{
		enableBattleUI = true;
		if (TutorialUI != null)
		{
			TutorialUI.GetComponent<AS_BattlePopup>().Hide();
			TutorialPageClass.ClearObject();
			Resources.UnloadUnusedAssets();
			GC.Collect();
			TutorialUI = null;
		}
	}

	/// <summary>
	/// The OK button in help mode routes here, so closing goes through the menu's back handling.
	/// </summary>
	public void MenuCloseHelp()
	{
		AS_BattleMenuClass.instance.BackButton();
	}

	public void HideTutorial()
	{
		enableBattleUI = true;
		if (TutorialUI != null)
		{
			TutorialUI.GetComponent<AS_BattlePopup>().Hide();
			TutorialPageClass.ClearObject();
			Resources.UnloadUnusedAssets();
			GC.Collect();
			TutorialUI = null;
		}
	}

	/// <summary>
	/// The OK button shows only on the last page. With four pages, the current id must equal 4,
	/// because SetObject assigned ids 1 to 4.
	/// </summary>
	public void TutorialPageScroll()
	{
		if (TutorialPageClass.GetCurPageID() == TutorialPageClass.GetObjectSize())
		{
			TutorialOkButton.SetActive(value: true);
		}
		else
		{
			TutorialOkButton.SetActive(value: false);
		}
	}

	/// <summary>
	/// Hides the base class method of the same name. It resets targeting, loads the button and
	/// shadow prefabs, and sets the BATTLE_INIT state.
	/// </summary>
	private new void InitBattleScene()
	{
		CalculateBattleMoveRefDist();
		targetSelected = -1;
		targetMark.SetActive(value: false);
		lastValidEnemySlot = -1;
		basicButtonPrefab = (GameObject)Resources.Load("BattleButton/BattleBasicButton", typeof(GameObject));
		// Element frames fill indexes 1 to 5; index 0 is not assigned here.
		battleButtonPrefab[1] = (GameObject)Resources.Load("BattleButton/FrameFire", typeof(GameObject));
		battleButtonPrefab[2] = (GameObject)Resources.Load("BattleButton/FrameWater", typeof(GameObject));
		battleButtonPrefab[3] = (GameObject)Resources.Load("BattleButton/FrameWind", typeof(GameObject));
		battleButtonPrefab[4] = (GameObject)Resources.Load("BattleButton/FrameLight", typeof(GameObject));
		battleButtonPrefab[5] = (GameObject)Resources.Load("BattleButton/FrameDark", typeof(GameObject));
		shadowPrefab = (GameObject)Resources.Load("Prefabs/ShadowPrefab", typeof(GameObject));
		itemButtonPrefab = (GameObject)Resources.Load("BattleButton/BattleItemButton", typeof(GameObject));
		actionHint.SetActive(value: false);
		StartCoroutine(LoadItemSprite());
		battleState = AS_BattleState.BATTLE_INIT;
		stateTime = 0f;
	}

	/// <summary>
	/// Starts loading the tables that are not yet loaded, waits one frame at a time until all of
	/// them report loaded, then loads the quest prediction. It starts no load for the character,
	/// hit-drop, level, player-rank, string or sync-rate tables and only waits for their flags.
	/// </summary>
	private IEnumerator WaitDataAndStart()
	{
		if (!AS_AbilityTable.Instance.loaded)
		{
			AS_AbilityTable.Instance.LoadData();
		}
		if (!IsEditing)
		{
			if (!AS_ActionTable.Instance.loaded)
			{
				AS_ActionTable.Instance.LoadData();
			}
			if (!AS_BattleBodyEffectTable.Instance.loaded)
			{
				AS_BattleBodyEffectTable.Instance.LoadData();
			}
		}
		else
		{
			// In editing mode these two tables are marked loaded without loading, so the wait loop
			// below does not block on them.
			AS_ActionTable.Instance.loaded = true;
			AS_BattleBodyEffectTable.Instance.loaded = true;
		}
		if (!AS_EnemyTable.Instance.loaded)
		{
			AS_EnemyTable.Instance.LoadData();
		}
		if (!AS_SkillTable.Instance.loaded)
		{
			AS_SkillTable.Instance.LoadData();
		}
		if (!IsEditing)
		{
			// Clears the battle display so nothing stale shows while loading.
			if (battleBG != null)
			{
				battleBG.SetActive(value: false);
			}
			enemyNameText.text = string.Empty;
			iconElement.renderer.enabled = false;
			iconTreasure.SetActive(value: false);
			treasureEffect.SetActive(value: false);
			textMoney.text = "0";
			textMoney.Commit();
			textSoul.text = "0";
			textSoul.Commit();
			textEgg.text = "0";
			textEgg.Commit();
			textExp.text = "0";
			textExp.Commit();
		}
		AS_Log.Log(">> WaitDataAndStart");
		while (true)
		{
			if (AS_CharacterTable.Instance.loaded && AS_HitDropTable.Instance.loaded && AS_LevelTable.Instance.loaded && AS_PlayerRankTable.Instance.loaded && AS_StringTable.Instance.loaded && AS_SkillTable.Instance.loaded && AS_SyncRateTable.instance.loaded && AS_AbilityTable.Instance.loaded && AS_ActionTable.Instance.loaded && AS_BattleBodyEffectTable.Instance.loaded && AS_EnemyTable.Instance.loaded && AS_SkillTable.Instance.loaded)
			{
				break;
			}
			yield return null;
		}
		// The quest prediction loads only after every table above, and this coroutine waits for it
		// too.
		if (!AS_QuestPrediction.Instance.loaded)
		{
			AS_QuestPrediction.Instance.LoadData();
		}
		while (!AS_QuestPrediction.Instance.loaded)
		{
			yield return null;
		}
		if (!IsEditing)
		{
			StartBattle();
			yield break;
		}
		// Editing mode stops here without calling StartBattle.
		battleState = AS_BattleState.BATTLE_EDITING;
		isInit = true;
	}

	/// <summary>
	/// Resets the rewards, drop lists, event points and section index for a fresh battle. It checks
	/// the quest prediction, starts the background load, and hands off to StartBattlePart2.
	/// </summary>
	public override void StartBattle()
	{
		AS_Log.Log(">> StartBattle");
		battleState = AS_BattleState.BATTLE_INIT;
		stateTime = 0f;
		curBattleSectionIndex = 0;
		cutInEndTime = 0f;
		isCutIn = false;
		chainSuperFactor = 1f;
		battleReward[AS_RewardType.MONEY] = 0;
		battleReward[AS_RewardType.SOUL] = 0;
		battleReward[AS_RewardType.EXP] = 0;
		eggGet = 0;
		coinGet = 0;
		exTicketGet = 0;
		typeEggGet.Clear();
		eggDropList.Clear();
		itemDropList.Clear();
		AS_GlobalData.Instance.newItemList.Clear();
		overkillSuccessList.Clear();
		AS_GlobalData.Instance.PointEventGet = 0;
		AS_GlobalData.Instance.PointEventOverKill = 0;
		// Player characters start off-screen at x -18; StartBattlePart2 places the enemy group at
		// +18.
		charGroup.transform.position = new Vector3(-18f, 0f, 0f);
		ValidateParty();
		// An invalid quest prediction sends the player home before any background, snapshot or
		// character loading starts.
		if (!AS_QuestPrediction.Instance.IsValid())
		{
			ErrorBackHome();
			return;
		}
		// A BGID of 0 or less keeps the current background and starts no load.
		if (AS_QuestPrediction.Instance.BGID > 0)
		{
			StartCoroutine(LoadBG(AS_QuestPrediction.Instance.BGID));
		}
		SetScrollSpeed(12f);
		StopScrollBG();
		LoadSnapshot();
		// Started by name, so it can also be stopped with StopCoroutine using the same string.
		StartCoroutine("StartBattlePart2");
	}

	/// <summary>
	/// Reuses the loader component or adds one, then polls each frame until it reports Loaded.
	/// </summary>
	private IEnumerator LoadBG(int BGId)
	{
		AS_AssetsBundleBattleBGLoaderClass bgLoader = base.gameObject.GetComponent<AS_AssetsBundleBattleBGLoaderClass>();
		if (bgLoader == null)
		{
			bgLoader = base.gameObject.AddComponent<AS_AssetsBundleBattleBGLoaderClass>();
		}
		bgLoader.Reset();
		bgLoader.Load(BGId);
		while (!bgLoader.Loaded)
		{
			yield return null;
		}
		if (bgLoader.newBG != null)
		{
			// The old background is destroyed only when a new one arrived. Otherwise the current
			// one is just reactivated, since WaitDataAndStart had hidden it.
			UnityEngine.Object.Destroy(battleBG);
			battleBG = bgLoader.newBG;
			Transform[] componentsInChildren = battleBG.GetComponentsInChildren<Transform>();
			foreach (Transform child in componentsInChildren)
			{
				if (child.gameObject.renderer != null)
				{
					// Each renderer's shader is looked up again by name, so the material uses the
					// shader instance that Shader.Find returns.
					child.gameObject.renderer.material.shader = Shader.Find(child.gameObject.renderer.material.shader.name);
				}
			}
		}
		battleBG.SetActive(value: true);
		bgLoader.Reset();
		SetScrollSpeed(12f);
		StopScrollBG();
	}

	/// <summary>
	/// Runs the setup steps one after another, each waiting for a flag set elsewhere. The order is
	/// snapshot, then player characters, then enemies, then player buttons. Each do-while yields at
	/// least one frame before checking its flag.
	/// </summary>
	private IEnumerator StartBattlePart2()
	{
		// The reward texts show the zeros that StartBattle just set.
		textMoney.text = battleReward[AS_RewardType.MONEY].ToString();
		textMoney.Commit();
		textSoul.text = battleReward[AS_RewardType.SOUL].ToString();
		textSoul.Commit();
		textEgg.text = eggGet.ToString();
		textEgg.Commit();
		textExp.text = battleReward[AS_RewardType.EXP].ToString();
		textExp.Commit();
		do
		{
			yield return null;
		}
		while (snapshotWait);
		StartCoroutine("InitPlayerCharacter");
		do
		{
			yield return null;
		}
		while (!playerInitOk);
		enemyGroup.transform.position = new Vector3(18f, 0f, 0f);
		StartCoroutine("InitEnemyCharacter");
		do
		{
			yield return null;
		}
		while (!enemyInitOk);
		// Skill snapshots are restored only after both sides' characters exist, and before the
		// target HP is synced.
		RestorePlayerSkillSnapshot();
		RestoreEnemySkillSnapshot();
		SyncTargetHP();
		StartCoroutine("InitPlayerButton");
		do
		{
			yield return null;
		}
		while (!playerButtonOk);
		ShowAllPlayerButton();
		InitItemButton();
		SwitchBattleSide(AS_Side.PLAYER);
		// Play begins on the player side. The auto button appears only when the quest has already
		// been cleared.
		battleState = AS_BattleState.BATTLE_FIRST_FIGHTING_INIT;
		stateTime = 0f;
		isOverlay = false;
		overlayTime = 0.3f;
		overlayAlpha = 0f;
		overlayCount = 0;
		loadingUI.SetActive(value: false);
		enableBattleUI = true;
		if (AS_GlobalData.Instance.CheckQuestClear(AS_QuestPrediction.Instance.ID))
		{
			autoButton.SetActive(value: true);
		}
		isInit = true;
	}

	/// <summary>
	/// Counts the continue and gives the turn back to the player side. It clears the player's
	/// super-skill instances, regenerates the player characters, and saves a snapshot of the
	/// restored state.
	/// </summary>
	private void ContinueBattle()
	{
		AS_GlobalData.Instance.continueCount++;
		battleState = AS_BattleState.BATTLE_FIGHTING;
		stateTime = 0f;
		playerSuperSkillInstanceList.Clear();
		ClearCharacterSuperSkillInstance(AS_Side.PLAYER);
		ContinueRegenPlayerCharacter();
		SwitchBattleSide(AS_Side.PLAYER);
		SaveSnapshot(AS_GlobalData.Instance.snapshotDecoded);
		failPanel.GetComponent<AS_FailPanel>().Hide();
		ResumeBGM();
	}

	/// <summary>
	/// Returns false during a cut-in or while any player character is MOVING, so results are not
	/// decided mid-action.
	/// </summary>
	private bool IsNoPlayerAction()
	{
		if (isCutIn)
		{
			return false;
		}
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if (charObject[0, i] != null && charObject[0, i].GetComponent<AS_BattleCharacterClass>().state == AS_CharacterState.MOVING)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Empty slots count as dead, so an all-empty enemy side returns true.
	/// </summary>
	private bool CheckAllEnemyDied()
	{
		bool result = true;
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if (charObject[1, i] != null && charObject[1, i].GetComponent<AS_BattleCharacterClass>().NotDead())
			{
				result = false;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Win needs every enemy to have disappeared, not just died, so the section ends only after the
	/// death visuals finish.
	/// </summary>
	private bool CheckSectionWin()
	{
		if (!IsNoPlayerAction())
		{
			return false;
		}
		bool allEnemiesGone = true;
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if (charObject[1, i] != null && !charObject[1, i].GetComponent<AS_BattleCharacterClass>().IsDisappear())
			{
				allEnemiesGone = false;
				break;
			}
		}
		if (allEnemiesGone)
		{
			CheckCloseItemPanel();
			EnablePlayerInput(false);
			curBattleSectionIndex++;
			// Moves to the next section only while the index is below both maxSection and the list
			// size. With maxSection 3, going from index 2 to 3 takes the win branch instead.
			if (curBattleSectionIndex < AS_QuestPrediction.Instance.maxSection && curBattleSectionIndex < AS_QuestPrediction.Instance.sectionList.Count)
			{
				battleState = AS_BattleState.BATTLE_NEXT_SECTION_WAIT_GET;
				stateTime = 0f;
				curBattleSection = AS_QuestPrediction.Instance.sectionList[curBattleSectionIndex];
			}
			else
			{
				battleState = AS_BattleState.BATTLE_PLAYER_WIN_WAIT_GET;
				stateTime = 0f;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Unlike the win check, loss does not wait for player movement, and empty slots count as dead.
	/// </summary>
	private bool CheckSectionLose()
	{
		bool allPlayersDead = true;
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if (charObject[0, i] != null && charObject[0, i].GetComponent<AS_BattleCharacterClass>().NotDead())
			{
				allPlayersDead = false;
				break;
			}
		}
		if (allPlayersDead)
		{
			CheckCloseItemPanel();
			EnablePlayerInput(false);
			battleState = AS_BattleState.BATTLE_PLAYER_SHOW_LOSE;
			stateTime = 0f;
			return true;
		}
		return false;
	}

	/// <summary>
	/// The player turn ends when every present character is finished, dead or in a no-action state;
	/// slots with no component are skipped.
	/// </summary>
	private bool IsPlayerTurnEnd()
	{
		bool result = true;
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if (charObject[0, i] != null)
			{
				AS_BattleCharacterClass battleChar = charObject[0, i].GetComponent<AS_BattleCharacterClass>();
				if (!(battleChar == null) && battleChar.state != AS_CharacterState.CHAR_FINISH && battleChar.state != AS_CharacterState.CHAR_DEAD && !battleChar.IsNoActionState())
				{
					result = false;
					break;
				}
			}
		}
		return result;
	}

	private void CheckPlayerTurn()
	{
		// In auto mode an action may start before the turn-end check below.
		if (isAuto)
		{
			AutoPlayerAction();
		}
		if (IsPlayerTurnEnd())
		{
			// The state changes only after dead enemies have also disappeared, so the turn passes
			// after the death visuals end.
			bool deadEnemiesGone = true;
			for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
			{
				if (charObject[1, i] != null)
				{
					AS_BattleCharacterClass battleChar = charObject[1, i].GetComponent<AS_BattleCharacterClass>();
					if (!(battleChar == null) && !battleChar.NotDead() && !battleChar.IsDisappear())
					{
						deadEnemiesGone = false;
						break;
					}
				}
			}
			if (deadEnemiesGone)
			{
				battleState = AS_BattleState.BATTLE_WAIT_TURN_GET;
				stateTime = 0f;
				ClearSelectedButton();
			}
		}
	}

	/// <summary>
	/// Accumulates time and lets one enemy act each time AI_TIME is passed. Otherwise it checks
	/// whether every enemy is done and, if so, hands the turn back to the player.
	/// </summary>
	private void CheckEnemyTurn()
	{
		enemyAITime += Time.deltaTime;
		if (enemyAITime > AS_Define.AI_TIME)
		{
			int actor = -1;
			// The random slot is used if it can act. Otherwise the second loop overrides the
			// first, so the lowest usable slot below the start wins, and the highest above it is
			// used only when none is below. Example with five slots: start 2 unusable and slots 1,
			// 3 and 4 usable gives actor 1.
			int startSlot = UnityEngine.Random.Range(0, AS_BattleDefine.MAX_BATTLE_SLOT);
			if (charObject[1, startSlot] != null && charObject[1, startSlot].GetComponent<AS_BattleCharacterClass>().CanInputAction())
			{
				actor = startSlot;
			}
			else
			{
				for (int i = startSlot + 1; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
				{
					if (charObject[1, i] != null && charObject[1, i].GetComponent<AS_BattleCharacterClass>().CanInputAction())
					{
						actor = i;
					}
				}
				for (int slot = startSlot - 1; slot >= 0; slot--)
				{
					if (charObject[1, slot] != null && charObject[1, slot].GetComponent<AS_BattleCharacterClass>().CanInputAction())
					{
						actor = slot;
					}
				}
			}
			if (actor > -1)
			{
				AS_BattleCharacterClass battleChar = charObject[1, actor].GetComponent<AS_BattleCharacterClass>();
				if (battleChar != null && battleChar.CanInputAction())
				{
					GameObject target = GetValidPlayerCharObjectByUnitType(battleChar.type1);
					// With no valid player target, the method returns without resetting the timer,
					// so the enemy tries again on the next call.
					if (target == null)
					{
						return;
					}
					AS_ActionRate actionRate = battleChar.EnemyChooseAction();
					// A charge value of 1 makes the enemy charge instead of attacking.
					if (actionRate.charge == 1)
					{
						AS_Log.Log("Enemy: " + actor + " choose charge");
						battleChar.Charge();
					}
					else
					{
						AS_Log.Log("Enemy: " + actor + " choose ActionID:" + actionRate.actionID);
						EnemyAttack(actor, actionRate.actionID, actionRate.skillID, actionRate.terrainStateID, actionRate.spawn, target);
					}
					// After acting, the timer resets and the turn-end check waits until a later
					// call.
					enemyAITime = 0f;
					return;
				}
			}
		}
		bool enemyTurnEnd = true;
		for (int j = 0; j < AS_BattleDefine.MAX_BATTLE_SLOT; j++)
		{
			if (charObject[1, j] != null)
			{
				AS_BattleCharacterClass enemyChar = charObject[1, j].GetComponent<AS_BattleCharacterClass>();
				// Dead enemies do not hold the turn open; only living enemies that are not
				// finished or idle do.
				if (!(enemyChar == null) && enemyChar.state != AS_CharacterState.CHAR_FINISH && enemyChar.NotDead() && !enemyChar.IsNoActionState())
				{
					enemyTurnEnd = false;
					break;
				}
			}
		}
		if (enemyTurnEnd)
		{
			battleState = AS_BattleState.BATTLE_WAIT_SWITCH_PLAYER_SIDE;
			stateTime = 0f;
		}
	}

	/// <summary>
	/// Win is checked before loss, so if both sides fall at once the section counts as won. Turn
	/// logic runs only when neither check ends the section.
	/// </summary>
	private void BattleTurnChecking()
	{
		if (!CheckSectionWin() && !CheckSectionLose())
		{
			if (curSide == AS_Side.PLAYER)
			{
				CheckPlayerTurn();
			}
			else
			{
				CheckEnemyTurn();
			}
		}
	}

	/// <summary>
	/// Uses the same timing and slot choice as CheckEnemyTurn and always presses the chosen
	/// character's normal attack. actionID is used only in the log line.
	/// </summary>
	private void AutoPlayerAction()
	{
		charAITime += Time.deltaTime;
		if (charAITime > AS_Define.AI_TIME)
		{
			int actor = -1;
			int startSlot = UnityEngine.Random.Range(0, AS_BattleDefine.MAX_BATTLE_SLOT);
			if (charObject[0, startSlot] != null && charObject[0, startSlot].GetComponent<AS_BattleCharacterClass>().CanInputAction())
			{
				actor = startSlot;
			}
			else
			{
				for (int i = startSlot + 1; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
				{
					if (charObject[0, i] != null && charObject[0, i].GetComponent<AS_BattleCharacterClass>().CanInputAction())
					{
						actor = i;
					}
				}
				for (int slot = startSlot - 1; slot >= 0; slot--)
				{
					if (charObject[0, slot] != null && charObject[0, slot].GetComponent<AS_BattleCharacterClass>().CanInputAction())
					{
						actor = slot;
					}
				}
			}
			if (actor > -1)
			{
				AS_BattleCharacterClass battleChar = charObject[0, actor].GetComponent<AS_BattleCharacterClass>();
				if (battleChar != null && battleChar.CanInputAction())
				{
					GameObject validEnemyObject = GetValidEnemyObject();
					// With no valid enemy, the method returns without resetting charAITime, so it
					// tries again on the next frame.
					if (validEnemyObject == null)
					{
						return;
					}
					int actionID = 1;
					AS_Log.Log("Enemy: " + actor + " choose ActionID:" + actionID);
					charButtonSelected = charButton[actor].GetComponent<AS_BattleButtonClass>();
					charButtonSelected.NormalActtack();
					charAITime = 0f;
				}
			}
		}
	}

	/// <summary>
	/// Draws the touch ray 100 units from the character camera, both on the press frame and while
	/// the button is held. Debug.DrawLine is visible only in the editor views.
	/// </summary>
	private void ShowRayCast()
	{
		if (Input.GetMouseButtonDown(0))
		{
			Ray ray = charCamera.ScreenPointToRay(Input.mousePosition);
			Debug.DrawLine(ray.origin, ray.origin + ray.direction * 100f, Color.cyan);
		}
		else if (Input.GetMouseButton(0))
		{
			Ray ray2 = charCamera.ScreenPointToRay(Input.mousePosition);
			Debug.DrawLine(ray2.origin, ray2.origin + ray2.direction * 100f, Color.cyan);
		}
	}
}
