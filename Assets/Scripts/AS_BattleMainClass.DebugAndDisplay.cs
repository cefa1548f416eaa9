/*
 * Handles the battle screen's display and support work: it fills the skill hint panel, runs debug
 * cheats over the character grid, snaps HP bars, plays background music, spends items and shows
 * their info, pulses the money and egg counters, and tallies party elements, races and boss
 * damage. Most methods walk the charObject grid slot by slot, using the first index as the side
 * and skipping empty slots. PlayBGM records the track name so that ResumeBGM can replay it later.
 * BuildMemberElementList and BuildMemberRaceList must run before HaveMemberElement and
 * GetMemberRaceCount read their results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using MalteseDll;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
	#region For skill hint.
	/// <summary>
	/// Fills the hint panel for one character: the terrain skill name and text, the character's
	/// skill name, text and point value, the 3x3 terrain area grid and the action target grid.
	/// </summary>
	public void SetSkillHint(AS_BattleCharacterClass battleChar)
	{
		int skillID = battleChar.charDefine.skill;
		int terrainSkillID = battleChar.terrainSkillID;
		int terrainSkillLevel = battleChar.terrainSkillLevel;
		
		// Everything happens only while the panel is hidden, so calling this again while it is
		// showing does not refresh it for another character.
		if(skillHint.activeSelf == false)
		{
			// Show UI.
			skillHint.SetActive(true);
			skillHint.GetComponent<UIFadeInOut>().ScaleEffect(SHOW_ADD_EFFECT_TIME, 1.1f, 8f, false);
			
			// Terrain skill.
			((TextMesh)skillHint.transform.Find("AreaName").gameObject.GetComponent("TextMesh")).text = ST.s(800000 + terrainSkillID);
			
			if(terrainSkillID != 0)
			{
				string skillDescription = string.Empty;

				// The shown value is the base display value plus the terrain level, e.g.
				// displayValue 5 at level 2 gives "7", which is tinted green because the level is
				// above zero.
				float skillValue = ((AS_SupportDefine)AS_SkillTable.Instance.GetSkillDefine(terrainSkillID)).displayValue + terrainSkillLevel;
				skillDescription = skillValue.ToString();

				if(terrainSkillLevel > 0)
				{
					skillDescription = "<color=#00F000FF>" + skillDescription + "</color>";
				}

				skillDescription = string.Format(ST.s(900000 + terrainSkillID), skillDescription);
				((TextMesh)skillHint.transform.Find("AreaDes").gameObject.GetComponent("TextMesh")).text = StringCommand.LimitMultiLine(skillDescription, 12);
			}
			else
			{
				((TextMesh)skillHint.transform.Find("AreaDes").gameObject.GetComponent("TextMesh")).text = string.Empty;
			}
			
			// SP.
			if(AS_GlobalData.Instance.syncRateUIEnabled)
			{
				// With the sync rate UI on, the second action's skill replaces the character's
				// defined skill for the name and description.
				skillID = battleChar.action2SkillID;
			}
			
			int skillNameStrID = 1000000 + skillID;
			int skillDescStrID = 1100000 + skillID;

			((TextMesh)skillHint.transform.Find("SkillName").gameObject.GetComponent("TextMesh")).text = ST.s(skillNameStrID);
			((TextMesh)skillHint.transform.Find("SkillDes").gameObject.GetComponent("TextMesh")).text = StringCommand.LimitMultiLine(ST.s(skillDescStrID), 12);
			
			tk2dTextMesh tmSkillPt = (tk2dTextMesh)skillHint.transform.Find("SkillPt").gameObject.GetComponent("tk2dTextMesh");
			// Each skill level above 1 lowers the shown SP cost by one, e.g. SP 10 at skill level
			// 3 shows 8.
			tmSkillPt.text = (battleChar.charDefine.SP - (battleChar.baseAttr.skillLevel - 1)).ToString();
			
			// UI
			bool[] blockState	= new bool[9];
			// blockState marks the cells the terrain effect applies from and bgState the cells its
			// target conditions cover; the grid is indexed as column * 3 + row, both counted from
			// zero.
			bool[] bgState		= new bool[9];
			
			AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(terrainSkillID);
			
			// Terrain effect affecting area.
			foreach(AS_SkillCondition condition in skillDefine.sourceCondition)
			{
				if(condition.GetType() == typeof(AS_RowCondition))
				{
					// A row condition lights one cell in each column, e.g. row 2 gives index 1 and
					// sets cells 1, 4 and 7.
					int position = ((AS_RowCondition)condition).row - 1;

					blockState[position + 3 * 0]	= true;
					blockState[position + 3 * 1]	= true;
					blockState[position + 3 * 2]	= true;
				}
				else if(condition.GetType() == typeof(AS_ColCondition))
				{
					// A column condition lights three consecutive cells, e.g. column 2 starts at 3
					// and sets cells 3, 4 and 5.
					int position = (((AS_ColCondition)condition).col - 1) * 3;
					
					blockState[position + 0]	= true;
					blockState[position + 1]	= true;
					blockState[position + 2]	= true;
				}
				else if(condition.GetType() == typeof(AS_PosCondition))
				{
					blockState[((AS_PosCondition)condition).pos - 1]	= true;
				}
			}
			
			// Condition area.
			foreach(AS_SkillCondition condition in skillDefine.targetCondition)
			{
				if(condition.GetType() == typeof(AS_RowCondition))
				{
					int position = ((AS_RowCondition)condition).row - 1;
					
					bgState[position + 3 * 0]	= true;
					bgState[position + 3 * 1]	= true;
					bgState[position + 3 * 2]	= true;
				}
				
				if(condition.GetType() == typeof(AS_ColCondition))
				{
					int position = (((AS_ColCondition)condition).col - 1) * 3;
					
					bgState[position + 0]	= true;
					bgState[position + 1]	= true;
					bgState[position + 2]	= true;
				}
				
				if(condition.GetType() == typeof(AS_PosCondition))
				{
					bgState[((AS_PosCondition)condition).pos - 1]	= true;
				}
				
				// HP-threshold and unit-type conditions are not tied to a position, so they mark
				// the whole grid.
				if(condition.GetType() == typeof(AS_HPUnderCondition) ||
				   condition.GetType() == typeof(AS_HPOverCondition) ||
				   condition.GetType() == typeof(AS_UnitTypeCondition))
				{
					for(int j = 0; j < bgState.Length; j++)
					{
						bgState[j] = true;
					}
				}
			}
			
			for(int i = 0; i < bgState.Length; i++)
			{		
				tk2dSprite bgSpot = (tk2dSprite)skillHint.transform.Find("AreaSlot/Slot" + i).gameObject.GetComponent("tk2dSprite");
				bgSpot.gameObject.SetActive(bgState[i]);
				
				// When the skill has no source conditions, the jewels follow the target area
				// instead of the source area.
				skillHint.transform.Find("AreaSlot/jewel" + i).gameObject.SetActive(skillDefine.sourceCondition.Count == 0 ? bgState[i] : blockState[i]);
			}
			
			// Skill distribution.
			AS_ActionDefine actionDefine	= null;
			// The key is built from the character ID and action number 2, the same second action
			// whose skill is used above.
			int actionKey					= AS_ActionTable.Instance.GetKey(battleChar.charID, 2);

			// All nine target slots are hidden first, so only the slots set below stay visible
			// when the action is found.
			for(int i = 0; i < 9; i++)
			{
				((GameObject)skillHint.transform.Find("SkillSlot/Slot" + i + "").gameObject).SetActive(false);
			}
			
			if(AS_ActionTable.Instance.actionMap.TryGetValue(actionKey, out actionDefine))
			{			
				for(int i = 0; i < AS_AreaTarget.slot[(int)actionDefine.actionArea].Length; i++)
				{
					// warning : BattleButton is using 3X3 so we can assume attack range are based on 1010101.
					int offset = 0;
					if(actionDefine.actionArea == AS_ActionArea.ALL)
					{
						// For ALL, the slot pattern is shifted by the character's position within
						// its group of three, e.g. selfSlotID 5 gives offset 2.
						offset = battleChar.selfSlotID % 3;
					}
					if(actionDefine.actionArea == AS_ActionArea.ENEMY)
					{
						offset = 4;
					}
					
					GameObject bgSpot = ((GameObject)skillHint.transform.Find("SkillSlot/Slot" + (AS_AreaTarget.slot[(int)actionDefine.actionArea][i] + offset) + "").gameObject);
					bgSpot.SetActive(true);
					// Attack actions draw red cells; every other action type draws blue ones.
					bgSpot.GetComponent<tk2dSprite>().SetSprite(actionDefine.actionType == AS_ActionType.ATTACK ? "SkillGrid_Red" : "SkillGrid_Blue");
				}
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Fills SP for each player-row character that still accepts SP; button i is taken to belong to
	/// slot i.
	/// </summary>
	public override void DebugSetSPFull()
	{
		for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if(charObject[0, i] != null)
			{
				AS_BattleCharacterClass charEntity = charObject[0, i].GetComponent<AS_BattleCharacterClass>();
				AS_BattleButtonClass charButton = this.charButton[i].GetComponent<AS_BattleButtonClass>();
				
				if(charButton && charEntity && charEntity.CanAddSP())
				{
					charEntity.FillSP();
					charButton.showSPFull = true;
					charEntity.SpawnParticleEffect(SP_FULL_EFFECT, new Vector3(0f, 0f, 0f));
				}
			}
		}
	}
	
	public override void DebugSetHPFull()
	{
		for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if(this.charObject[0, i] != null)
			{
				// Adding 9999 is used as a heal to full, leaving the SetHP clamping to the
				// character class.
				this.charObject[0, i].GetComponent<AS_BattleCharacterClass>().AddHP(9999);
			}
		}
	}
	
	/// <summary>
	/// Drops each player character above 1 HP to exactly 1, then refreshes the buttons so they show
	/// the new HP.
	/// </summary>
	public override void DebugSetPlayerDying()
	{
		for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if(charObject[0, i] != null && charObject[0, i].GetComponent<AS_BattleCharacterClass>().HP > 1)
			{
				charObject[0, i].GetComponent<AS_BattleCharacterClass>().HP = 1;
			}
		}
		
		RefershBattleButton();
	}
	
	public override void DebugSetPlayerHPPercentage(float percentage)
	{
		for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if(charObject[0, i] != null)
			{
				charObject[0, i].GetComponent<AS_BattleCharacterClass>().SetHPPercentage(percentage);
			}
		}
		
		RefershBattleButton();
	}
	
	/// <summary>
	/// Charges each living player character that is not already in its super skill state and plays
	/// the button's charge effect.
	/// </summary>
	public override void DebugSetPlayerCharge()
	{
		for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if(charObject[0, i] != null)
			{
				AS_BattleCharacterClass charEntity = charObject[0, i].GetComponent<AS_BattleCharacterClass>();
				AS_BattleButtonClass charButton = this.charButton[i].GetComponent<AS_BattleButtonClass>();
				
				if(charButton && charEntity && charEntity.NotDead() && charEntity.state != AS_CharacterState.SUPER_SKILL)
				{
					charEntity.Charge();
					charButton.ShowChargeEffect();
				}
			}
		}
	}
	
	/// <summary>
	/// Unlike the player version, no button refresh follows, since the enemy row has no battle
	/// buttons here.
	/// </summary>
	public override void DebugSetEnemyDying()
	{
		for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if(charObject[1, i] != null && charObject[1, i].GetComponent<AS_BattleCharacterClass>().HP > 1)
			{
				charObject[1, i].GetComponent<AS_BattleCharacterClass>().HP = 1;
			}
		}
	}
	
	public override void DebugSetEnemyHPPercentage(float percentage)
	{
		for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if(charObject[1, i] != null)
			{
				charObject[1, i].GetComponent<AS_BattleCharacterClass>().SetHPPercentage(percentage);
			}
		}
	}
	
	public override void DebugSetEnemyDead()
	{
		for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if(charObject[1, i] != null)
			{
				AS_BattleCharacterClass battleChar = charObject[1, i].GetComponent<AS_BattleCharacterClass>();
				
				// The enemy is set as the source of its own damage, and the amount is far above
				// any HP the other cheats use.
				battleChar.Damage(battleChar, 9999999, false, false, false, battleChar.originalPos);
			}
		}
	}
	
	/// <summary>
	/// Empties the effect and particle pools for the player, enemy and body groups, then the player
	/// and enemy prefab maps and all three audio caches.
	/// </summary>
	public override void EditorClearEffect()
	{
		ClearEffectPool(effectPool);
		ClearParticlePool(particlePool);
		ClearEffectPool(enemyEffectPool);
		ClearParticlePool(enemyParticlePool);
		ClearEffectPool(bodyEffectPool);
		ClearParticlePool(bodyParticlePool);
		
		ClearEffectPrefab(effectPrefabMap);
		ClearParticlePrefab(particlePrefabMap);
		ClearEffectPrefab(enemyEffectPrefabMap);
		ClearParticlePrefab(enemyParticlePrefabMap);
		
		// Clear sound clip.
		ClearAudioClip();
		
		// Clear attack voice clip.
		VoicePlayer.GetComponent<AS_VoicePlayer>().ClearAudioClip();
		
		// Clear skill sound clip.
		SoundPlayer.GetComponent<AS_SoundPlayer>().ClearAudioClip();
	}
	
	public Vector3 GetCoinDummyPos()
	{
		return coinDummyPos.transform.position;		// use transform.position to get WORLD position.
	}

	public override int GetTargetSelected()
	{
		return targetSelected;
	}
	
	public override void ClearTargetSelected()
	{
		// -1 marks that no target is selected.
		targetSelected = -1;
		targetMark.GetComponent<AS_TargetMark>().Hide();

		// The element arrows on the buttons depend on the selected target, so they are redrawn
		// after clearing it.
		UpdateButtonElementArrow();
	}
	
	// This function update the scale of target's hp bar directly. 
	void SetHPBarDirectly(float hpBarScale, float barrierScale)
	{
		targetHPUpdateTime		= 0.5f;		// Make sure target hp bar will not update.
		
		targetHPLastRatio		= hpBarScale;
		targetHPNextRatio		= hpBarScale;
		hpBarColor.transform.localScale = new Vector3(hpBarScale, 1, 1);
		
		targetHPLastRatio_2		= hpBarScale;
		targetHPNextRatio_2		= hpBarScale;
		hpBarColor2.transform.localScale = new Vector3(hpBarScale, 1, 1);
		
		targetBarrierRatio		= barrierScale;
		hpBarBarrier.transform.localScale = new Vector3(targetBarrierRatio, 1, 1);
	}
	
	void SetHPBarDirectly(AS_BattleCharacterClass battleChar)
	{
		// Without a barrier, the bar is plain HP over max HP.
		float hpBarScale 	= (float)battleChar.HP / (float)battleChar.MaxHP;
		float barrierScale 	= 0;
		
		if(battleChar.barrier > 0)
		{
			// With a barrier, HP and barrier share the bar over the larger of HP plus barrier and
			// max HP. E.g. HP 60, barrier 20, max 100 gives 0.6 and 0.2; HP 90, barrier 30, max
			// 100 gives 0.75 and 0.25.
			int total = battleChar.HP + battleChar.barrier;
			
			if(total < battleChar.MaxHP)
			{
				total = battleChar.MaxHP;
			}
			
			// This keeps the division from running on a zero total.
			if(total > 0)
			{
				hpBarScale 	= (float)battleChar.HP / (float)total;
				barrierScale = (float)battleChar.barrier / (float)total;
			}
		}
		
		SetHPBarDirectly(hpBarScale, barrierScale);
	}
	
	/// <summary>
	/// Snaps the overkill bar the same way, by making its last and next ratios equal.
	/// </summary>
	private void SetOverkillBarDirectly(float hpBarScale)
	{
		targetOverkillUpdateTime	= HP_WAIT_TOTAL_TIME_2;		// Make sure target hp bar will not update.
		
		targetOverkillLastRatio		= hpBarScale;
		targetOverkillNextRatio		= hpBarScale;
		overkillBar.transform.localScale = new Vector3(hpBarScale, 1, 1);
	}

	void ResumeBGM()
	{
		// An empty name means no track has been started yet, so there is nothing to resume.
		if(curBGMName != string.Empty)
		{
			PlayBGM(curBGMName);
		}
	}
	
	void PlayBGM(string name)
	{
		// The name is stored before loading so ResumeBGM can replay it even if the load is still
		// pending.
		curBGMName = name;

		bgmClip = Resources.Load(curBGMName) as AudioClip;

		if(bgmClip != null)
		{
			this.audio.volume = AS_GlobalData.Instance.bgmVolume;
			this.audio.clip = bgmClip;
			this.audio.loop = true;
			this.audio.Play();
		}
		else
		{
			// If not found in resource, then we try to find it in the downloaded asset bundle.
			StartCoroutine(PlayBGMAsset(Path.GetFileNameWithoutExtension(curBGMName)));
		}
	}
	
	/// <summary>
	/// Waits frame by frame for the bundle loader on this object, then plays the clip looped at the
	/// global BGM volume.
	/// </summary>
	IEnumerator PlayBGMAsset(string name)
	{
		AS_AssetsBundleBattleBGMClass loader = GetComponent<AS_AssetsBundleBattleBGMClass>();
		
		// Reset comes before Load so a flag left from an earlier load cannot end the wait early.
		loader.Reset();
		loader.Load(name);

		do
		{
			yield return null;
		}
		while(loader.Loaded == false);

		bgmClip = loader.bgmClip;
		this.audio.volume = AS_GlobalData.Instance.bgmVolume;
		this.audio.clip = bgmClip;
		this.audio.loop = true;
		this.audio.Play();
		
		// Resetting after playback leaves the loader ready for the next track.
		loader.Reset();
	}

	/// <summary>
	/// Logs how many entries each object pool and prefab map holds.
	/// </summary>
	public override void DebugLog()
	{
		AS_Log.Log("======================================================");
		AS_Log.Log("### effectPool size: " + effectPool.Count);
		AS_Log.Log("### particlePool size: " + particlePool.Count);
		AS_Log.Log("### enemy effectPool size: " + enemyEffectPool.Count);
		AS_Log.Log("### enemy ParticlePool size: " + enemyParticlePool.Count);
		AS_Log.Log("### body effectPool size: " + bodyEffectPool.Count);
		AS_Log.Log("### body ParticlePool size: " + bodyParticlePool.Count);
		AS_Log.Log("### hitNumPool size: " + hitNumPool.Count);
		AS_Log.Log("### hitTextPool size: " + hitTextPool.Count);
		AS_Log.Log("### dropPool size: " + dropPool.Count);
		AS_Log.Log("### overkillDropPool size: " + overkillDropPool.Count);
		AS_Log.Log("-------------------------------------------------------------------------------------------------");
		AS_Log.Log("### effectPrefabMap size: " + effectPrefabMap.Count);
		AS_Log.Log("### particlePrefabMap size: " + particlePrefabMap.Count);
		AS_Log.Log("### enemyEffectPrefabMap size: " + enemyEffectPrefabMap.Count);
		AS_Log.Log("### enemyParticlePrefabMap size: " + enemyParticlePrefabMap.Count);
	}

	public float GetDyingColorFactor()
	{
		return dyingColorFactor;
	}

	public float GetSPColorFactor()
	{
		return spColorFactor;
	}

	public float GetBarrierColorFactor()
	{
		return barrierColorFactor;
	}

	public float GetElementEffectTime()
	{
		return buttonElementEffectTime;
	}

	#region Item System.
	/// <summary>
	/// Spends one of the item with this ID and returns true only if one was spent.
	/// </summary>
	bool UseItem(int itemID)
	{
		bool result = false;

		for(int i = 0; i < AS_Define.MAX_BATTLE_ITEM_LIST; i++)
		{
			if(itemCarry[i].itemID == itemID)
			{
				// Only the first slot holding this ID is checked; if its count is zero the search
				// stops there and nothing is spent.
				if(itemCarry[i].count > 0)
				{
					itemCarry[i].count--;
					// itemUsed runs in step with itemCarry, e.g. a count of 1 becomes 0 with one
					// use recorded, and the next call returns false.
					itemUsed[i]++;

					// Refresh the button.
					AS_BattleItemClass itemButton = this.itemButton[i].GetComponent<AS_BattleItemClass>();
					itemButton.SetCount(itemCarry[i].count);

					result = true;
				}

				break;
			}
		}


		return result;
	}
	public tk2dSpriteCollectionData GetItemSpriteCollection()
	{
		return itemSpriteCollection;
	}
	public void SetItemOverlay()
	{
		itemOverlay.SetActive(true);
	}
	public void UnsetItemOverlay()
	{
		itemOverlay.SetActive(false);
	}
	/// <summary>
	/// Returns false without touching the panel when the item is unknown or no item button is
	/// selected; the count shown comes from the selected button.
	/// </summary>
	bool UpdateItemInfo(int itemID)
	{
		AS_ItemDefine itemDef = AS_ItemDataDefine.GetInstance().Find(itemID);

		if(itemDef != null && itemButtonSelected != null)
		{
			GameObject itemInfo = InfoLayer.transform.Find("BGFrame").gameObject;
			
			((tk2dTextMesh)itemInfo.transform.Find("Count").gameObject.GetComponent("tk2dTextMesh")).text = itemButtonSelected.itemCount.ToString();
			((TextMesh)itemInfo.transform.Find("Name").gameObject.GetComponent("TextMesh")).text = ST.s(100000 + itemDef.ID);
			((tk2dSprite)itemInfo.transform.Find("Icon").gameObject.GetComponent("tk2dSprite")).SetSprite(string.Format("Icon{0:D4}", itemDef.icon));
			((TextMesh)itemInfo.transform.Find("Dec").gameObject.GetComponent("TextMesh")).text = StringCommand.LimitMultiLine(ST.s(200000 + itemDef.ID), 16);
			
			return true;
		}
		
		return false;
	}

	void ShowItemInfo(int itemID)
	{	
		if(UpdateItemInfo(itemID))
		{
			// On success the panel slides from 320 to -150; on failure it slides the other way,
			// which hides it.
			InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(320, -150, UIFadeInOut.DefSpeed);
		}
		else
		{
			InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-150, 320, UIFadeInOut.DefSpeed);
		}
	}

	void HideItemInfo()
	{
		InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-150, 320, UIFadeInOut.DefSpeed);
	}
	#endregion

	// Add fake shadow.
	GameObject AddShadow(GameObject newObject)
	{
		// Instantiate.
		GameObject shadow = Instantiate(shadowPrefab) as GameObject;
		
		// Set to be child of battle button.
		shadow.transform.parent = newObject.transform;
		// The shadow sits just in front of its parent and is tilted 280 degrees about X.
		shadow.transform.localPosition = new Vector3(0f, 0f, -0.1f);
		shadow.transform.localRotation = Quaternion.Euler(280f, 0f, 0f);

		return shadow;
	}

	#region Money add effect and egg add effect.
	// Money add effect. One the number of money changed.
	void UpdateMoneyAddEffect()
	{
		// Must be called each frame, because it advances by Time.deltaTime.
		if(showMoneyAddEffect == true)
		{
			curMoneyAddEffectTime += Time.deltaTime;

			if(curMoneyAddEffectTime >= SHOW_ADD_EFFECT_TIME)
			{
				// Clamping the time makes the last frame use sin(pi), which is nearly zero, so the
				// scale returns to its original size.
				curMoneyAddEffectTime = SHOW_ADD_EFFECT_TIME;
				showMoneyAddEffect = false;
			}
			
			// The factor goes 0 to 1 to 0 over the effect time; at the halfway point the icon is
			// drawn twice its size and the text 1.5 times.
			float factor = Mathf.Sin(Mathf.PI * curMoneyAddEffectTime / SHOW_ADD_EFFECT_TIME);
			
			iconMoney.transform.localScale = originalIconMoneyScale * (1 + 1 * factor);
			textMoney.transform.localScale = originalTextMoneyScale * (1 + 0.5f * factor);
		}
	}

	/// <summary>
	/// Runs the same sine pulse as the money effect, on the egg icon and text.
	/// </summary>
	void UpdateEggAddEffect()
	{
		if(showEggAddEffect == true)
		{
			curEggAddEffectTime += Time.deltaTime;
			
			if(curEggAddEffectTime >= SHOW_ADD_EFFECT_TIME)
			{
				curEggAddEffectTime = SHOW_ADD_EFFECT_TIME;
				showEggAddEffect = false;
			}
			
			float factor = Mathf.Sin(Mathf.PI * curEggAddEffectTime / SHOW_ADD_EFFECT_TIME);
			
			iconEgg.transform.localScale = originalIconEggScale * (1 + 1 * factor);
			textEgg.transform.localScale = originalTextEggScale * (1 + 0.5f * factor);
		}
	}
	#endregion

	// Call this function when going to a new section.
	void InitNextSection()
	{
		// If not sectionKeepSkillEnabled, then remove all SuperSkillInstance at this place.
		if(AS_GlobalData.Instance.sectionKeepSkillEnabled == false)
		{
			// The shared lists are cleared first, then each character's own instances.
			playerSuperSkillInstanceList.Clear();
			enemySuperSkillInstanceList.Clear();
			
			// Clear all character.
			ClearCharacterSuperSkillInstance(AS_Side.PLAYER);
			ClearCharacterSuperSkillInstance(AS_Side.ENEMY);
		}
		else
		{
			// When skills carry over, only the player side's instances are aged by one section and
			// the expired ones removed.
			SuperSkillInstanceSectionExpired(AS_Side.PLAYER);
			
			SectionRemoveExpiredSkillInstance(AS_Side.PLAYER);
		}
		
		// -1 marks that no enemy slot is remembered for the new section.
		lastValidEnemySlot = -1;
	}

	public void EnableBattleUI(bool isEnable)
	{
		enableBattleUI = isEnable;
	}
	
	public override void UpdateBuffIcon(AS_BattleCharacterClass battleChar)
	{
		if(battleChar.buffIconObject != null)
		{
			battleChar.buffIconObject.GetComponent<AS_ModifierIconClass>().SetState(battleChar.buffState);
		}
	}

	/// <summary>
	/// Stops whichever particle or effect component the object has and moves it under effectGroup
	/// when that group exists.
	/// </summary>
	public override void StopBodyEffectObject(GameObject effectObject)
	{
		AS_BattleEffectParticle particle = effectObject.GetComponent<AS_BattleEffectParticle>();

		if(particle != null)
		{
			particle.Stop();
		}
		
		AS_BattleEffect effect = effectObject.GetComponent<AS_BattleEffect>();
		
		if(effect != null)
		{
			effect.Stop();
		}

		if(effectGroup != null)
		{
			effectObject.transform.parent = effectGroup.transform;
		}
	}

	/// <summary>
	/// Stops the object's particle and effect components without changing its parent.
	/// </summary>
	public override void StopEffectObject(GameObject effectObject)
	{
		AS_BattleEffectParticle particle = effectObject.GetComponent<AS_BattleEffectParticle>();
		
		if(particle != null)
		{
			particle.Stop();
		}

		AS_BattleEffect effect = effectObject.GetComponent<AS_BattleEffect>();
		
		if(effect != null)
		{
			effect.Stop();
		}
	}

	public override void BuildMemberElementList()
	{
		// The array is indexed by the element's enum value, so every element1 value must lie
		// between 0 and 5.
		memberElementExist = new bool[6];

		for(int i = 1; i <= 5; i++)
		{
			// Slot 0 is left alone by this loop and can be set only by a character whose element1
			// is 0.
			memberElementExist[i] = false;
		}
		
		int side = (int)AS_Side.PLAYER;

		for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if(this.charObject[side, i] != null)
			{
				AS_BattleCharacterClass battleChar = this.charObject[side, i].GetComponent<AS_BattleCharacterClass>();

				memberElementExist[(int)battleChar.element1] = true;
			}
		}
	}

	/// <summary>
	/// Valid only after BuildMemberElementList has created the array.
	/// </summary>
	public override bool HaveMemberElement(AS_Element element)
	{
		return memberElementExist[(int)element];
	}

	public override void BuildMemberRaceList()
	{
		// A set counts each race once, e.g. members of races A, A with B, and C give a count of 3.
		memberRaceSet.Clear();
		
		int side = (int)AS_Side.PLAYER;
		
		for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
		{
			if(this.charObject[side, i] != null)
			{
				AS_BattleCharacterClass battleChar = this.charObject[side, i].GetComponent<AS_BattleCharacterClass>();
				
				// Main race.
				memberRaceSet.Add(battleChar.race);
				
				// Sub race.
				if(battleChar.race2 != 0)
				{
					memberRaceSet.Add(battleChar.race2);
				}
			}
		}
	}

	public override int GetMemberRaceCount()
	{
		return memberRaceSet.Count;
	}
	
	void DeleteSnapshot()
	{
		// Delete prediction data.
		string pFile = Application.persistentDataPath + AS_QuestPrediction.PREDICTION_SAVE;
		// File.Delete does nothing when the file is absent, so a missing prediction or snapshot is
		// not an error.
		File.Delete(pFile);

		// Delete snapshot data.
		string sFile = Application.persistentDataPath + SNAPSHOT_FILENAME;
		File.Delete(sFile);
	}
	
	IEnumerator LoadItemSprite()
	{
		WWW www = null;
		
		string url = "file://" + Application.persistentDataPath + "/Other/ItemIconSpriteCollection.unity3d";
		
		if( AS_GlobalData.Instance.LoadFromCache )
		{
			// The cache path waits for Caching.ready before asking for the bundle.
			while( !Caching.ready )
			{
				yield return null;
			}
		}
		
		// The cache path asks for version 1 of the bundle; otherwise the local file is read
		// directly.
		www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload( url, 1 ) : new WWW( url );
		
		yield return www;
		
		if(!String.IsNullOrEmpty(www.error))
		{
			AS_Log.Log("Error or time out : " + www.error);
		}
		else
		{
			// If the bundle has no asset, itemSpriteCollection keeps whatever it held before.
			if(www.assetBundle != null)
			{
				itemSpriteCollection = ((GameObject)(www.assetBundle.mainAsset)).GetComponent<tk2dSpriteCollectionData>();
				// Unload(false) frees the bundle but keeps the sprite collection that was taken
				// from it.
				www.assetBundle.Unload(false);
			}
		}
		
		// The request is disposed on both the error and success paths.
		www.Dispose();
		www = null;
	}

	/// <summary>
	/// Sets bossDamage to the raid boss HP minus the current HP of the first enemy with the boss
	/// ID, e.g. 5000 - 3200 = 1800; it stays 0 when no such enemy is on the field.
	/// </summary>
	void FindBossDamage()
	{
		this.bossDamage = 0;

		for(int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i)
		{
			if(this.charObject[(int)AS_Side.ENEMY, i] != null)
			{
				AS_BattleCharacterClass enemyChar = this.charObject[(int)AS_Side.ENEMY, i].GetComponent<AS_BattleCharacterClass>();
				if(enemyChar && enemyChar.charID == AS_QuestPrediction.Instance.bossCharID)
				{
					this.bossDamage = AS_QuestPrediction.Instance.raidBossHP - enemyChar.HP;
					AS_Log.Warning("Boss found: damage: " + this.bossDamage);

					// A result below zero, meaning the current HP is above the recorded raid HP,
					// is stored as 0.
					if(this.bossDamage < 0)
					{
						AS_Log.Warning("Boss damge < 0, force to 0");
						this.bossDamage = 0;
					}

					break;
				}
			}
		}
	}
}
