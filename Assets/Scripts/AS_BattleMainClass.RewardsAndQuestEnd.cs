/*
 * Handles the reward and end-of-quest side of a battle: pooled drop objects, the running money,
 * soul, egg and exp tallies shown in the top bar, the pause menu, the confirm and revive dialogs,
 * and the server requests that complete or continue a quest. Drops reuse inactive objects from two
 * pools, one for normal and one for overkill drops, and the AddDrop methods record what dropped
 * before spawning its visual. Buff handling keeps one super-skill instance list per side and walks
 * that side's charObject slots to reapply attributes and refresh buff icons. Quest completion and
 * continuation are coroutines that poll a command every frame and fall back to reconnect dialogs
 * on timeout or parse error. One confirm dialog holds a single confirm and cancel callback pair,
 * which the back-home, continue and abort flows chain together.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using UnityEngine;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
	/// <summary>
	/// Spawns dropCount copies of one drop at pos, taking each from dropPool when an inactive
	/// object exists and creating a new pooled object otherwise.
	/// </summary>
	public override void SpawnDrop(int dropType, int dropValue, int dropCount, Vector3 pos)
	{
		// The cap is checked once per call, not per copy, so a call with dropCount 5 made while
		// coinGet is one below the cap still spawns all five money drops; AddMoney stops counting
		// pickups at the cap.
		if (dropType == (int)AS_DropType.MONEY
		    && coinGet >= DEFAULT_MAX_COIN_DROP)
		{
			// 金幣掉落超過上限
			AS_Log.Warning("SpawnDrop money over max limit, skip");
			return;
		}
		
		// Normal drops pass false here; SpawnOverkillDrop passes true to the same StartDrop call.
		bool isFromOverkill = false;
		
		for (int i = 0; i < dropCount; i++)
		{
			GameObject dropObj = null;		
			
			// 檢查是否有可用的drop
			foreach (GameObject obj in dropPool)
			{
				// The first object whose isActive flag is false is reused; the pool is searched
				// from the start for every copy.
				if (obj.GetComponent<AS_BattleDrop>().isActive == false)
				{
					dropObj = obj;
					break;
				}
			}

			// 沒有可用的drop，創一個
			if (dropObj == null)
			{
				// A new drop is wired to this battle, placed under effectHitGroup and the battle
				// sprite layer, and added to the pool so later calls can reuse it.
				dropObj = Instantiate(dropPrefab) as GameObject;
				dropObj.GetComponent<AS_BattleDrop>().battleMain = this;
				dropObj.transform.parent = effectHitGroup.transform;
				dropObj.name = "drop";
				dropObj.layer = AS_Define.BATTLE_SPRITE_LAYER;
				
				// 加陰影
				GameObject shadow = AddShadow(dropObj);
				// The shadow is created only when the drop object is first built, so reused drops
				// keep the shadow they already have.
				dropObj.GetComponent<AS_BattleDrop>().shadowObject = shadow;

				dropPool.Add(dropObj);
			}
				
			// StartDrop runs for both reused and newly built objects, so all per-drop state must
			// be set through its arguments.
			dropObj.GetComponent<AS_BattleDrop>().StartDrop(dropType, dropValue, pos, isFromOverkill);
			
			// 強制billboard立刻座標
			AS_BattleDrop tempDrop = dropObj.GetComponent<AS_BattleDrop>();
			tempDrop.dropObject.GetComponent<AS_TK2DBillboard>().Calculate();
		}
	}	

	/// <summary>
	/// Same pooling as SpawnDrop but over overkillDropPool, with no coin cap, no shadow and no
	/// billboard recalculation.
	/// </summary>
	public override void SpawnOverkillDrop(int dropType, int dropValue, int dropCount, Vector3 pos)
	{
		bool isFromOverkill = true;
		
		for (int i = 0; i < dropCount; i++)
		{
			GameObject dropObj = null;	
			
			// 檢查是否有可用的drop
			foreach (GameObject obj in overkillDropPool)
			{
				if (obj.GetComponent<AS_BattleDrop>().isActive == false)
				{
					dropObj = obj;
					break;
				}
			}
			
			// 沒有可用的drop，創一個
			if (dropObj == null)
			{
				dropObj = Instantiate(overkillDropPrefab) as GameObject;
				dropObj.GetComponent<AS_BattleDrop>().battleMain = this;
				dropObj.name = "dropOverkill";
				dropObj.layer = 0;
				// Overkill drops live under TopBarRoot on layer 0 rather than in the battle effect
				// group, so they are drawn with the top bar.
				dropObj.transform.parent = TopBarRoot.transform;

				overkillDropPool.Add(dropObj);
			}
				
			dropObj.GetComponent<AS_BattleDrop>().StartDrop(dropType, dropValue, pos, isFromOverkill);
		}
	}	
	
	/// <summary>
	/// Destroys every pooled drop of both kinds and empties both pools, so the next spawn builds
	/// fresh objects; active drops are destroyed too.
	/// </summary>
	public void ClearDrop()
	{
		foreach (GameObject obj in dropPool)
		{
			Destroy(obj);
		}
		dropPool.Clear();

		foreach (GameObject obj in overkillDropPool)
		{
			Destroy(obj);
		}		
		overkillDropPool.Clear();
	}
	
	// 先找出場上SP/HP未滿的角色
	private void BuildGetDropList()
	{
		// 取得SP/HP掉落角色的slotList
		canGetSPSlotList.Clear();
		canGetHPSlotList.Clear();
		allCharSlotList.Clear();	
		
		// Only the player side is scanned; enemy slots never enter these lists.
		AS_Side side = AS_Side.PLAYER;
		int indexSide = (int)side;
		
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{	
			GameObject charObj = charObject[indexSide, i];	
			
			if (charObj != null)
			{
				AS_BattleCharacterClass battleCharEffect = charObj.GetComponent<AS_BattleCharacterClass>();
				
				if (battleCharEffect.CanAddSP())
				{
					canGetSPSlotList.Add(i);
				}
				
				// A character can appear in all three lists; the HP list also requires HP not to
				// be full, while the SP list relies on CanAddSP alone, and the all-character list
				// keeps only living characters.
				if (battleCharEffect.CanAddHP() && !battleCharEffect.IsHPFull())
				{
					canGetHPSlotList.Add(i);
				}				
				
				if (battleCharEffect.NotDead())
				{
					allCharSlotList.Add(i);
				}
			}			
		}
	}

	/// <summary>
	/// Calls StartGet on every pooled drop of both kinds, whether or not its isActive flag is set.
	/// </summary>
	private void GetAllDrop()
	{
		foreach (GameObject obj in dropPool)
		{
			obj.GetComponent<AS_BattleDrop>().StartGet();
		}
		foreach (GameObject obj in overkillDropPool)
		{
			obj.GetComponent<AS_BattleDrop>().StartGet();
		}
	}
	
	/// <summary>
	/// Every condition must pass: no tutorial in progress, auto play off, character buttons still,
	/// battle in the fighting state, player's turn, no player action pending and at least one enemy
	/// still alive.
	/// </summary>
	private bool CanOpenMenu()
	{		
		if (AS_GlobalData.Instance.tutorialState == AS_TutorialState.PLAYING)
		{	
			return false;
		}
		
		if (isAuto == true)
		{
			return false;
		}
		
		if (charButtonMoving == true)
		{
			return false;
		}

		if (battleState != AS_BattleState.BATTLE_FIGHTING)
		{
			return false;
		}
				
		if (curSide != AS_Side.PLAYER)
		{
			return false;
		}

		if (IsNoPlayerAction() == false)
		{
			return false;
		}

		if (CheckAllEnemyDied() == true)
		{
			return false;	
		}		

		return true;
	}
	
	/// <summary>
	/// Opens the battle menu and fills it with the quest name, stage progress, collected egg types
	/// and dropped items.
	/// </summary>
	public void MenuButton()
	{	
		if (!CanOpenMenu())
		{
			return;
		}
		
		// Battle input is turned off before the menu is created so taps are not handled by both.
		enableBattleUI = false;
		
		// 顯示UI
		AS_BattleMenuClass.CreateUI();
		AS_BattleMenuClass.instance.BattleMain = this;
		AS_BattleMenuClass.instance.Show();
		
		AS_BattleMenuClass.instance.SetName(AS_QuestPrediction.Instance.ID);
		
		// 關卡
		AS_BattleMenuClass.instance.SetStage(curBattleSectionIndex+1, AS_QuestPrediction.Instance.maxSection);
			
		// 公仔
		for (int i = 0; i < 10; i++)
		{
			// Exactly ten slots are written; slots past the end of typeEggGet get 0, so a shorter
			// list still overwrites every slot, and entries beyond the tenth are not shown.
			AS_BattleMenuClass.instance.SetClayDoll(i, i < typeEggGet.Count ? typeEggGet[i] : 0);
		}
					
		// 道具
		for (int i = 0; i < 10; i++)
		{	
			// Items follow the same ten-slot rule: slot 3 of a two-item list is written as item 0
			// with count 0.
			if (i < itemDropList.Count)
			{
				AS_BattleMenuClass.instance.SetItem(i, itemDropList[i].itemID, itemDropList[i].count);
			}
			else
			{
				AS_BattleMenuClass.instance.SetItem(i, 0, 0);
			}
		}
	}
	
	/// <summary>
	/// Asks for confirmation before leaving; ignored while character buttons are moving.
	/// </summary>
	public void BackHome()
	{
		if (charButtonMoving == true)
		{
			return;
		}

		// The cancel callback is null, so cancelling only closes the dialog.
		ShowConfirm(string.Empty, ST.sys(920), ST.sys(921),
		            DoBackHome, null);
	}
	
	/// <summary>
	/// Deletes the battle snapshot, shows the loading overlay and tears the scene down before
	/// switching to the loading scene, which receives its target through nextScene in global data.
	/// </summary>
	public void DoBackHome()
	{
		DeleteSnapshot();
		loadingUI.SetActive(true);
		ClearScene();
		
		// A battle resumed from a saved snapshot returns to HOME; otherwise the next scene is set
		// to GACHA.
		if (snapshotLoaded == true)
		{
			AS_GlobalData.Instance.nextScene = AS_NextScene.HOME;
		}
		else
		{
			AS_GlobalData.Instance.nextScene = AS_NextScene.GACHA;
		}
		
		Application.LoadLevel("AS_LoadingScene");
	}
	
	/// <summary>
	/// Same teardown as DoBackHome, but nextScene is HOME in every case.
	/// </summary>
	public void ErrorBackHome()
	{
		DeleteSnapshot();
		loadingUI.SetActive(true);
		ClearScene();
		AS_GlobalData.Instance.nextScene = AS_NextScene.HOME;
		Application.LoadLevel("AS_LoadingScene");
	}
	
	public void SetScrollSpeed(float speedFactor)
	{
		// Only direct children of battleBG are visited; children without an AS_3DBGLayer are
		// skipped.
		foreach (Transform child in battleBG.transform)
		{
			AS_3DBGLayer bglayer = child.gameObject.GetComponent<AS_3DBGLayer>();
			if (bglayer != null)
			{
				bglayer.speedFactor = speedFactor;
			}
		}
	}

	public void StartScrollBG()
	{
		// A missing background makes start and stop a no-op.
		if (!battleBG)
		{
			return;
		}
		
		foreach (Transform child in battleBG.transform)
		{
			AS_3DBGLayer bglayer = child.gameObject.GetComponent<AS_3DBGLayer>();
			if (bglayer != null)
			{
				bglayer.StartScroll();
			}
		}
	}
	
	public void StopScrollBG()
	{
		if (!battleBG)
		{
			return;
		}
		
		foreach (Transform child in battleBG.transform)
		{
			AS_3DBGLayer bglayer = child.gameObject.GetComponent<AS_3DBGLayer>();
			if (bglayer != null)
			{
				bglayer.StopScroll();
			}
		}
	}
 
	// Custom event callback
	// 		金幣，掉落經驗(reward)
	public void AddMoney(int val)
	{
		// coinGet counts money pickups, not their value: with the cap at N, the Nth pickup still
		// adds val, and every pickup after it adds nothing and plays no sound.
		if (coinGet < DEFAULT_MAX_COIN_DROP)
		{
			coinGet++;
			
			battleReward[AS_RewardType.MONEY] += val;
			textMoney.text = "" + battleReward[AS_RewardType.MONEY];
			textMoney.Commit();
			
			// Resetting the timer restarts the money add effect from zero for each accepted
			// pickup.
			showMoneyAddEffect = true;
			curMoneyAddEffectTime = 0f;
			
			PlaySound("se_cashier");
		}
	}
 
	// 		靈魂(reward)
	public void AddSoul(int val)
	{
		battleReward[AS_RewardType.SOUL] += val;
		textSoul.text = "" + battleReward[AS_RewardType.SOUL];
		textSoul.Commit();
	}

	// 		蛋(最高蛋等級)
	public void AddEgg(int val, int type)
	{
		// eggGet sums val, while typeEggGet gains one entry per call; MenuButton reads the first
		// ten entries of typeEggGet.
		eggGet += val;
		typeEggGet.Add(type);
		textEgg.text = "" + eggGet;
		textEgg.Commit();
		
		showEggAddEffect = true;
		curEggAddEffectTime = 0f;
	}

	// 		掉落經驗
	public void AddExp(int val)
	{
		battleReward[AS_RewardType.EXP] += val;
		textExp.text = "" + battleReward[AS_RewardType.EXP];
		textExp.Commit();
	}	
	
	// 		更新EXTicket
	public void AddExTicketGet(int count)
	{
		// Only accumulates the count; nothing in the top bar is updated.
		exTicketGet += count;
	}
	
	/// <summary>
	/// Only one callback pair is stored, so a second ShowConfirm before a button press replaces the
	/// first pair.
	/// </summary>
	private void ShowConfirm(string msg1,
	                         string msg2,
	                         string msg3,
	                         Action _confirmCallback,
	                         Action _cancelCallback)
	{
		// A null callback means that button just closes the dialog.
		confirmCallback = _confirmCallback;
		cancelCallback = _cancelCallback;
		ConfirmFadeInOut.ScaleEffect(0.1f, false);

		ConfirmLayer.transform.Find("Text_1").GetComponent<TextMesh>().text = msg1;
		ConfirmLayer.transform.Find("Text_2").GetComponent<TextMesh>().text = msg2;
		ConfirmLayer.transform.Find("Text_3").GetComponent<TextMesh>().text = msg3;		
	
		ConfirmLayer.SetActive(true);
	}
	
	public void ConfirmCloseButton()
	{		
		// The layer is hidden before the callback runs, so a callback that opens another confirm,
		// as ShowAbortContinue does, is not hidden right after it opens.
		ConfirmLayer.SetActive(false);
		
		if (cancelCallback != null)
		{
			cancelCallback();
		}
	}
	
	public void ConfirmButton()
	{		
		// Hidden first for the same reason: ShowContinue's confirm callback and DoBackHome run
		// after the dialog is gone.
		ConfirmLayer.SetActive(false);
		
		if (confirmCallback != null)
		{
			confirmCallback();
		}
	}	
	
	public void HideActionHint()
	{
		actionHint.GetComponent<AS_ActionHint>().Hide();
	}
  
	/// <summary>
	/// The debug flag in global data mutes every sound routed through here, not only hit sounds.
	/// </summary>
	public override void PlaySound(string resName)
	{
		if (AS_GlobalData.Instance.isDebugNoHitSound)
		{
			return;	
		}
		
		SoundPlayer.GetComponent<AS_SoundPlayer>().Play(resName);
	}

	/// <summary>
	/// Picks the voice list from the character table entry for CharID and plays one line chosen at
	/// random; nothing plays when voices are disabled.
	/// </summary>
	public override void PlayVoice(int CharID, AS_VoiceType type)
	{
		if (!AS_GlobalData.Instance.CharVoiceEnabled)
		{
			return;
		}
		
		List<string> voicelist;
		switch (type)
		{
		case AS_VoiceType.VOICE_APPEAR:
			voicelist = AS_CharacterTable.Instance.characterTable[CharID].Voice.Appear;
			break;
			
		case AS_VoiceType.VOICE_ATTACK:
			voicelist = AS_CharacterTable.Instance.characterTable[CharID].Voice.Attack;
			break;
			
		case AS_VoiceType.VOICE_SKILL:
			voicelist = AS_CharacterTable.Instance.characterTable[CharID].Voice.Skill;
			break;
			
		case AS_VoiceType.VOICE_WIN:
			voicelist = AS_CharacterTable.Instance.characterTable[CharID].Voice.Win;
			break;

		// Any voice type not listed falls back to the attack lines.
		default:
			voicelist = AS_CharacterTable.Instance.characterTable[CharID].Voice.Attack;
			break;
		}
		
		if (voicelist.Count > 0)
		{
			// Random.Range with integer bounds excludes the upper bound, so the index is always in
			// range; an empty list plays nothing.
			VoicePlayer.GetComponent<AS_VoicePlayer>().Play(voicelist[UnityEngine.Random.Range(0, voicelist.Count)]);
		}
	}

	/// <summary>
	/// Loads a clip from the Sound folder of Resources once per name and caches it in audioClipMap.
	/// </summary>
	public override UnityEngine.Object LoadSound(string resName)
	{
		AudioClip bgm = null;
		
		if (!audioClipMap.TryGetValue(resName, out bgm))
		{
			bgm = Resources.Load("Sound/" + resName) as AudioClip;
			// The load result is cached even when it is null, so a missing clip is looked up only
			// once and later calls return null from the cache.
			audioClipMap.Add(resName, bgm);
		}		
		
		return bgm;
	}
	
	// effect
	public 	void AddSkillInstanceByTargetList(List<int> targetSlotList, AS_Side iSide, AS_SupportInstance skillInstance)
	{
		// Adds the same instance object to each listed slot of the given side; empty slots are
		// skipped.
		if (targetSlotList.Count > 0)
		{
			foreach(int iSlot in targetSlotList)
			{
				if (charObject[(int)iSide, iSlot] != null)
				{
					charObject[(int)iSide, iSlot].GetComponent<AS_BattleCharacterClass>().AddSuperSkillInstance(skillInstance);
				}
			}
		}
	}
	
	/// <summary>
	/// Stores the instance in the side's list, which SuperSkillInstanceAddTurn,
	/// SuperSkillInstanceSectionExpired and RemoveAllSkill work on.
	/// </summary>
	public override void AddSuperSkillInstance(AS_Side side, AS_SupportInstance skillInstance)
	{
			if (side == AS_Side.PLAYER)
			{	
				playerSuperSkillInstanceList.Add(skillInstance);			
			}
			else
			{
				enemySuperSkillInstanceList.Add(skillInstance);			
			}
	}
	
	/// <summary>
	/// Advances every instance of one side by one turn and drops those that report expired.
	/// </summary>
	private void SuperSkillInstanceAddTurn(AS_Side side)
	{
		List<AS_SupportInstance> list = null;
		
		if (side == AS_Side.PLAYER)
		{	
			list = playerSuperSkillInstanceList;
		} else
		{
			list = enemySuperSkillInstanceList;
		}
		
		// Expired instances are gathered first and removed afterwards because removing from a List
		// inside its foreach throws an InvalidOperationException.
		List<AS_SupportInstance> removelist = new List<AS_SupportInstance>();
		foreach(AS_SupportInstance instance in list)
		{						
			instance.AddTurn(1);
			
			if (instance.IsExpired())
			{
				removelist.Add(instance);
			}
		}
		
		foreach(AS_SupportInstance instance in removelist)
		{
			list.Remove(instance);
		}
	}
	
	/// <summary>
	/// Removes instances whose section has ended, using the same collect-then-remove pattern; turn
	/// counters are not touched.
	/// </summary>
	private void SuperSkillInstanceSectionExpired(AS_Side side)
	{
		List<AS_SupportInstance> list = null;
		
		if (side == AS_Side.PLAYER)
		{	
			list = playerSuperSkillInstanceList;
		} else
		{
			list = enemySuperSkillInstanceList;
		}
		
		List<AS_SupportInstance> removelist = new List<AS_SupportInstance>();
		foreach(AS_SupportInstance instance in list)
		{						
			if (instance.IsSectionExpired())
			{
				removelist.Add(instance);
			}
		}
		
		foreach(AS_SupportInstance instance in removelist)
		{
			list.Remove(instance);
		}
	}

	/// <summary>
	/// Clears per-character instances for every occupied slot, but recalculates attributes and buff
	/// icons only for living characters.
	/// </summary>
	public void ClearCharacterSuperSkillInstance(AS_Side _side)
	{
		int indexSide = (int)_side;
		
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{	
			if (charObject[indexSide, i] != null)
			{
				AS_BattleCharacterClass battleCharEffect = charObject[indexSide, i].GetComponent<AS_BattleCharacterClass>();
				battleCharEffect.ClearSuperSkillInstance();
				
				if (battleCharEffect.NotDead())
				{
					battleCharEffect.FinalizeAttribute();
					UpdateBuffIcon(battleCharEffect);
				}
			}			
		}		
	}
		
	/// <summary>
	/// Marks every instance of the side expired instead of removing it from the list, then clears
	/// the instances held by that side's characters.
	/// </summary>
	public override void RemoveAllSkill(AS_Side side)
	{
		List<AS_SupportInstance> list = null;
		
		if (side == AS_Side.PLAYER)
		{	
			list = playerSuperSkillInstanceList;
		} else
		{
			list = enemySuperSkillInstanceList;
		}
		
		foreach(AS_SupportInstance instance in list)
		{						
			instance.SetExpired();			
		}
		
		ClearCharacterSuperSkillInstance(side);
	}	
	
	/// <summary>
	/// Recalculates one slot; empty or dead slots are left as they are.
	/// </summary>
	public void RecalculateAttribute(int iSide, int iSlot)
	{
		if (charObject[iSide, iSlot] != null)
		{
			AS_BattleCharacterClass battleCharEffect = charObject[iSide, iSlot].GetComponent<AS_BattleCharacterClass>();
			
			if (battleCharEffect.NotDead())
			{
				battleCharEffect.FinalizeAttribute();
				UpdateBuffIcon(battleCharEffect);
			}
		}		
	}	
		
	/// <summary>
	/// Same recalculation as the single-slot version, applied to every occupied slot of one side.
	/// </summary>
	public void RecalculateAttribute(AS_Side _side)
	{
		int indexSide = (int)_side;
		
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{	
			if (charObject[indexSide, i] != null)
			{
				AS_BattleCharacterClass battleCharEffect = charObject[indexSide, i].GetComponent<AS_BattleCharacterClass>();
				
				if (battleCharEffect.NotDead())
				{
					battleCharEffect.FinalizeAttribute();
					UpdateBuffIcon(battleCharEffect);
				}
			}			
		}		
	}
	
	/// <summary>
	/// For each living character, ApplyTurnSkill runs before FinalizeAttribute so that turn effects
	/// are part of the final attributes before the buff icons are refreshed.
	/// </summary>
	public 	void TurnRecalculateAttribute(AS_Side _side)
	{
		int indexSide = (int)_side;
		
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{	
			if (charObject[indexSide, i] != null)
			{
				AS_BattleCharacterClass battleCharEffect = charObject[indexSide, i].GetComponent<AS_BattleCharacterClass>();
				
				if (battleCharEffect.NotDead())
				{
					battleCharEffect.ApplyTurnSkill();
					
					battleCharEffect.FinalizeAttribute();
					UpdateBuffIcon(battleCharEffect);
				}
			}			
		}	
	}
	
	/// <summary>
	/// Applies section skills to living characters and refreshes their buff icons.
	/// </summary>
	public 	void SectionRecalculateAttribute(AS_Side _side)
	{
		int indexSide = (int)_side;
		
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{	
			if (charObject[indexSide, i] != null)
			{
				AS_BattleCharacterClass battleCharEffect = charObject[indexSide, i].GetComponent<AS_BattleCharacterClass>();
				
				if (battleCharEffect.NotDead())
				{
					battleCharEffect.ApplySectionSkill();
				
					UpdateBuffIcon(battleCharEffect);
				}
			}			
		}	
	}
	
		public 	void TurnRemoveExpiredSkillInstance(AS_Side _side)
	{
		int indexSide = (int)_side;
		
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{	
			if (charObject[indexSide, i] != null)
			{
				AS_BattleCharacterClass battleCharEffect = charObject[indexSide, i].GetComponent<AS_BattleCharacterClass>();
					// Unlike the recalculation methods, expired instances are removed and icons
					// refreshed for dead characters too.
					battleCharEffect.RemoveExpiredSkillInstance();
					
					UpdateBuffIcon(battleCharEffect);
			}			
		}	
	}
	
	/// <summary>
	/// Section counterpart of TurnRemoveExpiredSkillInstance, also covering dead characters.
	/// </summary>
	public 	void SectionRemoveExpiredSkillInstance(AS_Side _side)
	{
		int indexSide = (int)_side;
		
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{	
			if (charObject[indexSide, i] != null)
			{
				AS_BattleCharacterClass battleCharEffect = charObject[indexSide, i].GetComponent<AS_BattleCharacterClass>();
				battleCharEffect.RemoveSectionExpiredSkillInstance();
				
				UpdateBuffIcon(battleCharEffect);
			}			
		}	
	}
	
	public override void LaunchTerrainState(AS_Side side, int terrainStateID)
	{
		if (terrainStateID <= 0)
		{
			return;	
		}
	}
	
	public override void SpawnChar(AS_Side _side, int motherCharID, AS_EnemySpawn spawnChar)
	{

	}
	
	public override void CheckMotherKillSpawn(AS_Side _side, int motherCharID)
	{
		
	}
	
	// paralysis
	public void ShakeParalysisCharacter(AS_Side _side)
	{
		int indexSide = (int)_side;
		
		for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{	
			if (charObject[indexSide, i] != null)
			{
				// Only living characters in a no-action state are shaken, each for
				// SHOW_ADD_EFFECT_TIME with 0.5 as the second argument.
				AS_BattleCharacterClass battleCharEffect = charObject[indexSide, i].GetComponent<AS_BattleCharacterClass>();
				
				// 死掉不shake
				// 在行動中不shake
				if (battleCharEffect.NotDead()
					&& battleCharEffect.IsNoActionState())
				{
					battleCharEffect.Shake(AS_StageBaseClass.SHOW_ADD_EFFECT_TIME, 0.5f);
				}
			}			
		}
	}
	
	/// <summary>
	/// Records the egg in eggDropList, then spawns one visual drop whose type depends on the
	/// monster's rarity.
	/// </summary>
	public override void AddDropEgg(int eggID, int eggLevel, int eggSync, Vector3 pos, bool isOverkill)
	{
		AS_EggDrop newEgg = new AS_EggDrop();
		newEgg.eggID = eggID;
		newEgg.eggLevel = eggLevel;
		newEgg.eggSync = eggSync;
		
		eggDropList.Add(newEgg);

		AS_CharacterDefine _monsterDefine = AS_CharacterTable.Instance.characterTable[newEgg.eggID];
		
		int dropType = (int)AS_DropType.EGG;
		// Rarity 1 maps to EGG1, rarity 3 to EGG1 plus 2; rarity 5 and above uses the plain EGG
		// type.
		if (_monsterDefine.rare < 5)
		{
			dropType = (int)AS_DropType.EGG1 + _monsterDefine.rare - 1;	
		}
		
		if (isOverkill)
		{
			SpawnOverkillDrop(dropType, 1, 1, pos);
		}
		else
		{
			SpawnDrop(dropType, 1, 1, pos);
		}
	}

	/// <summary>
	/// Item IDs not found in the item data are ignored entirely: nothing is recorded and nothing
	/// spawns.
	/// </summary>
	public override void AddDropItem(int itemID, int itemCount, Vector3 pos, bool isOverkill)
	{
		AS_ItemDefine _item = AS_ItemDataDefine.GetInstance().Find(itemID);
		
		if (_item != null)
		{
			AS_ItemData newItem;
			
			// Two separate records with the same values are built, one for this battle's item list
			// shown in the menu and one for the global new-item list.
			newItem = new AS_ItemData();
			newItem.itemID = itemID;
			newItem.count = itemCount;
			itemDropList.Add(newItem);
			
			newItem = new AS_ItemData();
			newItem.itemID = itemID;
			newItem.count = itemCount;
			AS_GlobalData.Instance.newItemList.Add(newItem);
			
			if (isOverkill)
			{
				SpawnOverkillDrop((int)AS_DropType.ITEM, itemID, itemCount, pos);
			}
			else
			{
				// itemID is passed as the drop value and itemCount as the number of drop objects,
				// so a count of 3 spawns three pickups.
				SpawnDrop((int)AS_DropType.ITEM, itemID, itemCount, pos);
			}
		}
	}
	
	public override void AddDropPoint(int point, Vector3 pos, bool isOverkill)
	{
		// The points are added to PointEventOverKill whether or not the drop is an overkill;
		// SendClientCompleteQuest later resets this total to 0.
		AS_GlobalData.Instance.PointEventOverKill += point;
		
		if (isOverkill)
		{
			SpawnOverkillDrop((int)AS_DropType.POINT, point, 1, pos);
		}
		else
		{
			SpawnDrop((int)AS_DropType.POINT, point, 1, pos);
		}
	}

	/// <summary>
	/// Spawns one ticket drop carrying the ticket ID as its value; no tally is updated here.
	/// </summary>
	public override void AddDropExGachaTicket(int exGachaTicketID, Vector3 pos, bool isOverkill)
	{	
		if (isOverkill)
		{
			SpawnOverkillDrop((int)AS_DropType.EXTICKET, exGachaTicketID, 1, pos);
		}
		else
		{
			SpawnDrop((int)AS_DropType.EXTICKET, exGachaTicketID, 1, pos);
		}
	}		

	/// <summary>
	/// Both success lists only grow during the battle; overkillSuccessList is sent with the quest
	/// completion request.
	/// </summary>
	public override void AddOverkillSuccess(int overkillID)
	{
		overkillSuccessList.Add(overkillID);
	}
	
	public override void AddDeadDropSuccess(int deadDropID)
	{
		deadDropSuccessList.Add(deadDropID);
	}
	
	/// <summary>
	/// First send of the completion request: a new sequence number is taken before the coroutine
	/// starts.
	/// </summary>
	public void ClientCompleteQuest()
	{		
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientCompleteQuest());
	}
	
	/// <summary>
	/// Retries reuse the current sequence number, so the server sees the same request again rather
	/// than a new one.
	/// </summary>
	public void RedoClientCompleteQuest()
	{
		StartCoroutine(SendClientCompleteQuest());
	}	

	/// <summary>
	/// Cancelling the back-home confirm here returns to the reconnect prompt instead of just
	/// closing.
	/// </summary>
	public void CancelReconnectBackHome()
	{
		ShowConfirm(string.Empty, ST.sys(920), ST.sys(921),
		            DoBackHome, ShowReconnect);
	}
	/// <summary>
	/// Shows the connecting message with retry wired to RedoClientCompleteQuest and cancel to
	/// CancelReconnectBackHome, which can lead back here.
	/// </summary>
	public void ShowReconnect()
	{
		AS_ConnectingMsgClass.Show(new Vector3(0, 0, -590));		
		AS_ConnectingMsgClass.ReConnecting(RedoClientCompleteQuest, CancelReconnectBackHome);
	}	

	/// <summary>
	/// Continue-request version of the reconnect prompt; only a retry callback is passed.
	/// </summary>
	public void ShowReconnectContinue()
	{
		AS_ConnectingMsgClass.Show(new Vector3(0, 0, -590));
		AS_ConnectingMsgClass.ReConnecting(RedoClientContinueQuest);
	}
	
	// re-try
	//		abort
	public void ShowContinue()
	{		
		// Confirm sends the continue request; cancel goes to the abort confirm, whose own cancel
		// reopens the revive dialog.
		ShowConfirm(string.Empty, ST.sys(804), ST.sys(805),
		            ClientContinueQuest, ShowAbortContinue);
	}
	

	
	/// <summary>
	/// First continue attempt: shows the connecting message and takes a new sequence number;
	/// retries through RedoClientContinueQuest keep the old one.
	/// </summary>
	public void ClientContinueQuest()
	{
		AS_ConnectingMsgClass.Show(new Vector3(0, 0, -590));
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientContinueQuest());
	}
	
	public void RedoClientContinueQuest()
	{
		StartCoroutine(SendClientContinueQuest());
	}	
	
	/// <summary>
	/// Confirm leaves the battle through DoBackHome; cancel returns to the revive dialog.
	/// </summary>
	public void ShowAbortContinue()
	{
		ShowConfirm(string.Empty, ST.sys(920), ST.sys(921),
		            DoBackHome, ShowRevive);
	}	
	
	/// <summary>
	/// Sends the quest result to the server, waits for the reply frame by frame, and on success
	/// stores the rewards in global data and loads the result scene.
	/// </summary>
	IEnumerator SendClientCompleteQuest()
	{	
		// for tutorial
		if (AS_QuestPrediction.Instance.ID == 1000)
		{
			AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase18");
		}
		
		AS_ClientCompleteQuest command = new AS_ClientCompleteQuest();
		
		int questID = AS_QuestPrediction.Instance.ID;
		int timestamp = AS_QuestPrediction.Instance.timestamp;
		// success is passed as 1 and mode as 0 in this request.
		int success = 1;
		int totalContinue = AS_GlobalData.Instance.continueCount;
		
		int assistPlayerUID = 0;		
		if (AS_GlobalData.Instance.curAssist != null)
		{
			assistPlayerUID = (int)AS_GlobalData.Instance.curAssist.data.UID;
		}
		
		// raidbattle		
		int ownerUID = AS_GlobalData.Instance.ownerUID;
		int raidUID = AS_GlobalData.Instance.raidUID;
		
		{			
			// Result fields in global data are reset before sending, so any path that does not
			// reach the success branch leaves them at zero.
			AS_GlobalData.Instance.firstRewardMagicStone = 0;
			AS_GlobalData.Instance.firstRewardExGachaTicketID = 0;
			AS_GlobalData.Instance.firstRewardExGachaTicketCount = 0;
			AS_GlobalData.Instance.firstRewardCharID = 0;
			
			AS_GlobalData.Instance.rewardItemID = 0;
			AS_GlobalData.Instance.rewardItemCount = 0;
			AS_GlobalData.Instance.rewardExGachaTicketID = 0;
			AS_GlobalData.Instance.rewardExGachaTicketCount = 0;
			AS_GlobalData.Instance.rewardCharID = 0;
			
			// Rank and exp are captured before the server reply so the result scene can compare
			// old and new values.
			AS_GlobalData.Instance.lastPlayerExp = AS_GlobalData.Instance.playerData.playerExp;
			AS_GlobalData.Instance.lastPlayerRank = AS_GlobalData.Instance.playerData.playerRank;
			
			AS_GlobalData.Instance.addMoney = 0;
			AS_GlobalData.Instance.addSoul = 0;
			AS_GlobalData.Instance.addPlayerExp = 0;
			AS_GlobalData.Instance.newCharList.Clear();
			
			AS_GlobalData.Instance.PointEventGet = 0;
			AS_GlobalData.Instance.PointEventOverKill = 0;
			
			AS_GlobalData.Instance.questExGachaTicketID = 0;
			AS_GlobalData.Instance.questExGachaTicketAdded = 0;
		}
		
		int mode = 0;
		
		command.Execute(questID, timestamp, success, totalContinue,
		                assistPlayerUID,
		                battleReward[AS_RewardType.MONEY],
		                battleReward[AS_RewardType.SOUL],
		                itemUsed,
		                overkillSuccessList,
		                ownerUID, raidUID, bossDamage, mode, AS_GlobalData.Instance.timePass, isTimeout);
		
		// wait
		while (true)
		{
			// Yielding null waits one frame between checks, so the game keeps running while the
			// request is pending.
			yield return null;
			
			// On timeout the coroutine ends and the reconnect prompt takes over; a retry starts a
			// new coroutine with the same sequence number.
			if (command.IsTimeout())
			{
				ShowReconnect();
				yield break;
			}
			
			if (command.CheckReply())
			{
				break;	
			}
		}
		
		AS_ConnectingMsgClass.hide();
		
		// A reply that cannot be parsed is treated like a timeout and sends the player to the
		// reconnect prompt.
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			ShowReconnect();
			yield break;
		}
		
		if (command.result)
		{
			AS_Log.Log("AS_ClientCompleteQuest Success");
			
			// The snapshot is deleted only after the server has accepted the result.
			DeleteSnapshot();
			
			AS_GlobalData.Instance.firstRewardMagicStone = command.firstRewardMagicStone;
			AS_GlobalData.Instance.firstRewardExGachaTicketID = command.firstRewardExGachaTicketID;
			AS_GlobalData.Instance.firstRewardExGachaTicketCount = command.firstRewardExGachaTicketCount;
			AS_GlobalData.Instance.firstRewardCharID = command.firstRewardCharID;
			AS_GlobalData.Instance.rewardItemID = command.rewardItemID;
			AS_GlobalData.Instance.rewardItemCount = command.rewardItemCount;
			AS_GlobalData.Instance.rewardExGachaTicketID = command.rewardExGachaTicketID;
			AS_GlobalData.Instance.rewardExGachaTicketCount = command.rewardExGachaTicketCount;
			AS_GlobalData.Instance.rewardCharID = command.rewardCharID;
			
			AS_GlobalData.Instance.addMoney = command.addMoney;
			AS_GlobalData.Instance.addSoul = command.addSoul;
			AS_GlobalData.Instance.addPlayerExp = command.addExp;
			
			// Each new character from the reply becomes an AS_EggDrop entry with sync 0 and the
			// character's UID, the form newCharList holds.
			foreach (AS_CharData newChar in command.charList)
			{
				AS_EggDrop newEgg = new AS_EggDrop();
				
				newEgg.eggID = newChar.ID;
				newEgg.eggLevel = newChar.level;
				newEgg.eggSync = 0;
				newEgg.UID = newChar.UID;
				
				AS_GlobalData.Instance.newCharList.Add(newEgg);
			}
			
			// The quest is marked cleared locally, and the scene is torn down before the result
			// scene is loaded.
			AS_GlobalData.Instance.AddClearQuest(AS_QuestPrediction.Instance.ID);
			
			ClearScene();
			
			Application.LoadLevel("AS_BattleResultScene");
		}
		else
		{
			AS_Log.Error("AS_ClientCompleteQuest Fail");
			// A rejected result shows the server's message and passes ShowReconnect to the dialog,
			// so the same request can be retried.
			AS_MessageDialogClass.Show(command.promptMsg,
			                               new Vector3(0, 0, -100),
			                               null, ShowReconnect, false);
		}		
	}
	
	/// <summary>
	/// Sends the continue request with the chosen revive method, waits the same way as the
	/// completion request, and resumes the battle on success.
	/// </summary>
	IEnumerator SendClientContinueQuest()
	{
		AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "continue");
		// The second statistics event is sent only on the magic stone path, when UseItemRevive is
		// false.
		if (!UseItemRevive)
		{
			AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "cubeuse");	
		}
		
		AS_ClientContinueQuest command = new AS_ClientContinueQuest();
		int questID = AS_QuestPrediction.Instance.ID;
		int timestamp = AS_QuestPrediction.Instance.timestamp;

		// UseItemRevive is set by the revive buttons just before ClientContinueQuest starts this
		// coroutine.
		command.Execute(questID, timestamp, UseItemRevive);
		
		// wait
		while (true)
		{
			yield return null;
			
			if (command.IsTimeout())
			{
				ShowReconnectContinue();
				yield break;
			}
			
			if (command.CheckReply())
			{
				break;	
			}
		}
		
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			ShowReconnectContinue();
			yield break;
		}
		
		// Unlike the completion request, a rejected reply here goes straight to the reconnect
		// prompt without showing a message.
		if (command.result)
		{
			AS_Log.Log("AS_ClientContinueQuest Success");
			
			ContinueBattle();
		}
		else
		{
			AS_Log.Error("AS_ClientContinueQuest Fail");
			
			ShowReconnectContinue();
		}
	}
	
	/// <summary>
	/// Toggles auto play and swaps the button sprite; ignored while the item panel is open.
	/// </summary>
	public override void EnableAuto()
	{
		if (isItemPanelOpened)
		{
			return;	
		}
		
		isAuto = !isAuto;	
		
		if (isAuto)
		{
			// charAITime is reset only when auto play turns on.
			charAITime = 0;
			iconAuto.SetSprite("AUTO button2");
		}
		else
		{
			iconAuto.SetSprite("AUTO button1");
		}
  	}
	
	public override void ShakeCamera(int shakeID)
	{
		// shakeID scales the duration linearly: shakeID 3 gives 0.3, passed to the character, back
		// and front background cameras alike.
		float SHAKE_TIME = (float)shakeID*0.1f;
		
		charCameraObj.GetComponent<AS_3DCameraClass>().Shake(SHAKE_TIME);
		bgCameraObj.GetComponent<AS_3DCameraClass>().Shake(SHAKE_TIME);
		bgCameraFrontObj.GetComponent<AS_3DCameraClass>().Shake(SHAKE_TIME);
	}
	
	/// <summary>
	/// Opens the revive dialog with its texts and shows the player's continue ticket and magic
	/// stone counts.
	/// </summary>
	private void ShowRevive()
	{		
		 ReviveDialog.SetActive(true);		
		
		ReviveDialog.transform.Find("Text1").GetComponent<TextMesh>().text = ST.sys(190);
		
		ReviveDialog.transform.Find("Text2").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(191), 20);
		
		ReviveDialog.transform.Find("Text3").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(192), 20);
		
		ReviveFadeInOut.ScaleEffect(AS_StageBaseClass.SHOW_ADD_EFFECT_TIME, false);
		
		// Counts below 100 are shown as they are, so 42 shows as "(42)"; 100 or more shows as
		// "(99+)".
		textReviveItem.text = "(" +
			(AS_GlobalData.Instance.systemItem.continueTicket < 100 ?
			 AS_GlobalData.Instance.systemItem.continueTicket.ToString() : "99+") + ")";
				
		textMagicStone.text = "(" +
			(AS_GlobalData.Instance.playerData.totalMagicStone < 100 ?
			 AS_GlobalData.Instance.playerData.totalMagicStone.ToString() : "99+") + ")";				
	}

	/// <summary>
	/// Closing the revive dialog leads to the abort confirm instead of ending the battle directly.
	/// </summary>
	public void CancelReviveButtonClick()
	{
		ReviveDialog.SetActive(false);
		
		ShowAbortContinue();	
	}

	/// <summary>
	/// With no continue ticket a system message is shown and nothing is sent.
	/// </summary>
	public void UseReviveItemButtonClick()
	{
		if (AS_GlobalData.Instance.systemItem.continueTicket <= 0)
		{
			AS_MessageClass.ShowSys(919);
			return;
		}	
		
		// The flag must be set before ClientContinueQuest, because the coroutine reads it when
		// building the request.
		UseItemRevive = true;
		
		ReviveDialog.SetActive(false);
		ClientContinueQuest();
	}
	
	/// <summary>
	/// Same flow as the item button, but requires magic stones and sends the request with
	/// UseItemRevive false.
	/// </summary>
	public void  UseMagicStoneButtonClick()
	{
		if (AS_GlobalData.Instance.playerData.totalMagicStone <= 0)
		{
			AS_MessageClass.ShowSys(602);
			return;
		}	
		
		UseItemRevive = false;
		
		ReviveDialog.SetActive(false);
		ClientContinueQuest();
	}
	
	// update money
	public void BuyMagicStoneButtonClick()
	{
		// The age check applies only outside the Taiwan localization.
		if (AS_ProjectSetting.Instance.localization != AS_Localization.Taiwan)
		{			
			// AgeConfirm 0 asks for an age; 1 and 2 block the shop once TotalExpense passes their
			// own limit; any other value goes straight to the shop.
			switch(AS_GlobalData.Instance.AgeConfirm)
			{
			case 0:
				AS_AgeConfirmClass.CreateUI();
				AS_AgeConfirmClass.instance.ShowChooseAge();
				return;
			
			case 1:
				if(AS_GlobalData.Instance.TotalExpense > 5000f)
				{
					AS_AgeConfirmClass.CreateUI();
					AS_AgeConfirmClass.instance.ShowLimit();
					return;
				}
				break;
			
			case 2:
				if(AS_GlobalData.Instance.TotalExpense > 30000f)
				{
					AS_AgeConfirmClass.CreateUI();
					AS_AgeConfirmClass.instance.ShowLimit();
					return;
				}
				break;
			}
		}
		
		// The shop is given ShowRevive as its callback, and the revive dialog is hidden while the
		// shop is shown.
		AS_ShopGoogleClass.ShowOnBattle(ShowRevive);
		ReviveDialog.SetActive(false);
	}

	public void SetSkillHint(string skillname, string skilldes, string leadname, string leaddes, string terrain, int skillpt)
	{
		
	}
}
