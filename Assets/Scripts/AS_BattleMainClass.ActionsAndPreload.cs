using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
	// Turn in which the current chain of skills started; a skill in a later turn starts a new chain.
	private int chainTurn = -1;

	#region characters

	/// <summary>
	/// Puts the character just loaded by bundleLoader (or its Resources prefab) in the slot.
	/// </summary>
	GameObject ReplaceChar(int side, int slot, int charID)
	{
		GameObject newObject = bundleLoader.newChar;
		bundleLoader.newChar = null;
		if (newObject == null)
		{
			GameObject prefab = (GameObject)Resources.Load("BattleChar/BattleChar" + string.Format("{0:D4}", charID) + "Prefab", typeof(GameObject));
			if (prefab != null)
			{
				newObject = Instantiate(prefab) as GameObject;
			}
		}
		InitNewCharObject(side, slot, charID, newObject);
		return newObject;
	}

	void RemoveChar(int side, int slot)
	{
		if (charObject[side, slot] != null)
		{
			Destroy(charObject[side, slot]);
			charObject[side, slot] = null;
		}
	}

	/// <summary>
	/// Puts the enemies of the current section in their slots: the n-th enemy of the section takes
	/// enemySpawnSlot[n]. A loaded snapshot then restores their HP and state.
	/// </summary>
	public IEnumerator InitEnemyCharacter()
	{
		enemyInitOk = false;
		yield return null;

		for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
		{
			RemoveChar(1, iSlot);
		}

		List<int> actionIDList = new List<int>();
		curBattleSection = AS_QuestPrediction.Instance.sectionList[curBattleSectionIndex];
		List<AS_EnemyConfig> enemyList = curBattleSection.enemyList;
		for (int i = 0; i < enemyList.Count && i < enemySpawnSlot.Length; i++)
		{
			AS_EnemyConfig enemyConfig = enemyList[i];
			AS_EnemyDefine enemyDefine = AS_EnemyTable.Instance.GetEnemyDefine(enemyConfig.ID, enemyConfig.level);
			if (enemyDefine == null)
			{
				AS_Log.Error("Error: enemy not exist: " + enemyConfig.ID + " level: " + enemyConfig.level);
				continue;
			}

			bundleLoader.Reset();
			bundleLoader.Load(enemyConfig.ID);
			do
			{
				yield return null;
			} while (!bundleLoader.Loaded);

			NewEnemyCharacter(enemySpawnSlot[i], enemyDefine, enemyConfig);
			if (enemyDefine.actionArray != null)
			{
				foreach (AS_ActionRate actionRate in enemyDefine.actionArray)
				{
					if (actionRate.actionID > 0 && !actionIDList.Contains(actionRate.actionID))
					{
						actionIDList.Add(actionRate.actionID);
					}
				}
			}
			yield return null;
		}

		foreach (int actionID in actionIDList)
		{
			PreloadAllSkillEffect((int)AS_Side.ENEMY, actionID);
		}

		InitAllAbility(AS_Side.ENEMY);
		RecalculateAttribute(AS_Side.ENEMY);
		ResetEnemyHPSP();

		enemyInitOk = true;
	}

	GameObject NewEnemyCharacter(int iSlot, AS_EnemyDefine enemyDefine, AS_EnemyConfig enemyConfig)
	{
		int charID = enemyConfig.ID;
		AS_CharacterDefine charDef = AS_CharacterTable.Instance.characterTable[charID];

		GameObject newObject = ReplaceChar((int)AS_Side.ENEMY, iSlot, charID);
		if (newObject == null)
		{
			AS_Log.Error("Error: fail to load enemy:" + charID);
			return null;
		}
		// The enemy group starts 18 units to the right and slides back to 0 when the sides meet.
		newObject.transform.localPosition += new Vector3(18, 0, 0);

		AS_BattleCharacterClass battleChar = newObject.GetComponent<AS_BattleCharacterClass>();
		battleChar.UID = 0;
		battleChar.charID = charID;
		battleChar.level = enemyConfig.level;
		battleChar.type1 = charDef.type1;
		battleChar.element1 = charDef.element1;
		battleChar.race = charDef.race;
		battleChar.race2 = charDef.race2;
		battleChar.SetEnemyDefine(enemyDefine, enemyConfig);
		int raidLevel = (AS_GlobalData.Instance.raidUID > 0) ? AS_GlobalData.Instance.raidLevel : 0;
		battleChar.InitAttribute(enemyDefine, raidLevel, enemyDefine.statGrowth);
		if (enemyDefine.scale > 0)
		{
			battleChar.scale = enemyDefine.scale;
			battleChar.UpdateScale();
		}

		float buffIconScale = 0.80f;
		GameObject buffObj = Instantiate(modifierIconPrefab) as GameObject;
		buffObj.transform.parent = newObject.transform;
		buffObj.transform.localPosition = new Vector3(0, 4.5f, 1);
		buffObj.transform.localScale = new Vector3(buffIconScale, buffIconScale, buffIconScale);
		AS_ModifierIconClass buffIconClass = buffObj.GetComponent<AS_ModifierIconClass>();
		buffIconClass.Reset();
		battleChar.buffIconObject = buffObj;

		return newObject;
	}

	#endregion

	#region targets

	/// <summary>
	/// The enemy the player attacks: the selected one while it lives, else the first living enemy.
	/// </summary>
	public GameObject GetValidEnemyObject()
	{
		if (targetSelected != -1 && IsLivingChar(1, targetSelected))
		{
			return charObject[1, targetSelected];
		}
		for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
		{
			if (IsLivingChar(1, iSlot))
			{
				lastValidEnemySlot = iSlot;
				return charObject[1, iSlot];
			}
		}
		return null;
	}

	/// <summary>
	/// The player character an enemy attacks: any living one, at random.
	/// </summary>
	GameObject GetValidPlayerCharObjectByUnitType(AS_UnitType unitType)
	{
		List<int> slotList = new List<int>();
		for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
		{
			if (IsLivingChar(0, iSlot))
			{
				slotList.Add(iSlot);
			}
		}
		if (slotList.Count == 0)
		{
			return null;
		}
		return charObject[0, slotList[Random.Range(0, slotList.Count)]];
	}

	bool IsLivingChar(int side, int slot)
	{
		return charObject[side, slot] != null && charObject[side, slot].GetComponent<AS_BattleCharacterClass>().NotDead();
	}

	/// <summary>
	/// The character an SP or HP drop goes to: one that can take it, at random (from the lists
	/// BuildGetDropList makes), else any living character.
	/// </summary>
	public GameObject GetPlayerCharObjectToAddSP()
	{
		return PickDropChar(canGetSPSlotList);
	}

	public GameObject GetPlayerCharObjectToAddHP()
	{
		return PickDropChar(canGetHPSlotList);
	}

	GameObject PickDropChar(List<int> slotList)
	{
		if (slotList.Count == 0)
		{
			slotList = allCharSlotList;
		}
		if (slotList.Count == 0)
		{
			return null;
		}
		return charObject[0, slotList[Random.Range(0, slotList.Count)]];
	}

	#endregion

	#region attack

	/// <summary>
	/// A player character's normal attack (actionType 1): its normal action with its normal skill.
	/// </summary>
	public void CharAttack(int slot, int actionType, GameObject target)
	{
		if (charObject[0, slot] == null || target == null)
		{
			return;
		}
		AS_BattleCharacterClass battleChar = charObject[0, slot].GetComponent<AS_BattleCharacterClass>();
		int actionID = (actionType == 1) ? battleChar.normalAction : actionType;
		StartCharAction(battleChar, actionID, battleChar.normalSkill, 0, null, target);
	}

	/// <summary>
	/// A player character's skill: the cut-in shows for CUT_IN_TIME, then the character does action
	/// actionType with its skill. Skills in one turn form a chain.
	/// </summary>
	public void CharCutInAttack(int charID, AS_Element element1, int slot, int actionType, GameObject target)
	{
		if (charObject[0, slot] == null)
		{
			return;
		}
		if (chainTurn != AS_GlobalData.Instance.turnCount)
		{
			chainTurn = AS_GlobalData.Instance.turnCount;
			chainSkillCharIDList.Clear();
		}
		chainSkillCharIDList.Add(charID);

		isCutIn = true;
		cutInEndTime = Time.time + CUT_IN_TIME;
		if (cutInBG != null)
		{
			cutInBG.SetActive(true);
		}
		GameObject cutIn = Instantiate(cutInPrefab) as GameObject;
		if (cutIn != null)
		{
			cutIn.transform.parent = uiAnchorMiddleCenter;
			cutIn.transform.localPosition = Vector3.zero;
			AS_CutIn cutInClass = cutIn.GetComponent<AS_CutIn>();
			if (cutInClass != null)
			{
				cutInClass.Show(charID, element1);
			}
			cutInList.Add(cutIn);
		}
		PlayVoice(charID, AS_VoiceType.VOICE_SKILL);
		StartCoroutine(CutInAttack(cutIn, slot, actionType, target));
	}

	IEnumerator CutInAttack(GameObject cutIn, int slot, int actionType, GameObject target)
	{
		yield return new WaitForSeconds(CUT_IN_TIME);

		cutInList.Remove(cutIn);
		if (cutIn != null)
		{
			Destroy(cutIn);
		}
		if (cutInList.Count == 0)
		{
			isCutIn = false;
			if (cutInBG != null)
			{
				cutInBG.SetActive(false);
			}
		}

		if (charObject[0, slot] == null)
		{
			yield break;
		}
		AS_BattleCharacterClass battleChar = charObject[0, slot].GetComponent<AS_BattleCharacterClass>();
		if (target == null || !target.GetComponent<AS_BattleCharacterClass>().NotDead())
		{
			target = GetValidEnemyObject();
		}
		if (target != null && battleChar.NotDead())
		{
			StartCharAction(battleChar, actionType, battleChar.action2SkillID, 0, null, target);
		}
	}

	void EnemyAttack(int slot, int actionID, int skillID, int terrainStateID, AS_EnemySpawn spawn, GameObject target)
	{
		if (charObject[1, slot] == null)
		{
			return;
		}
		StartCharAction(charObject[1, slot].GetComponent<AS_BattleCharacterClass>(), actionID, skillID, terrainStateID, spawn, target);
	}

	void StartCharAction(AS_BattleCharacterClass battleChar, int actionID, int skillID, int terrainStateID, AS_EnemySpawn spawn, GameObject target)
	{
		AS_ActionDefine actionDefine = null;
		if (!AS_ActionTable.Instance.actionMap.TryGetValue(AS_ActionTable.Instance.GetKey(battleChar.charID, actionID), out actionDefine))
		{
			AS_Log.Error("Error: action not exist: char: " + battleChar.charID + " action: " + actionID);
			return;
		}
		battleChar.Attack(actionDefine, skillID, terrainStateID, spawn, target);
	}

	#endregion

	#region item panel

	/// <summary>
	/// The item button: opens the item panel when the menu could open (the character buttons slide
	/// up to show the carried items under them); pressed again, it closes the panel.
	/// </summary>
	public void ItemButton()
	{
		if (isItemPanelOpened)
		{
			CheckCloseItemPanel();
			RestorePlayerInput();
			return;
		}
		if (!CanOpenMenu())
		{
			return;
		}
		isItemPanelOpened = true;
		SetItemOverlay();
		Vector3 pos = charButtonPanel.transform.position;
		charButtonPanel.transform.position = new Vector3(pos.x, PANEL_OPEN_Y, pos.z);
	}

	/// <summary>
	/// Closes the item panel if it is open: the selection is dropped and the buttons slide back.
	/// </summary>
	void CheckCloseItemPanel()
	{
		if (!isItemPanelOpened)
		{
			return;
		}
		isItemPanelOpened = false;
		if (itemButtonSelected != null)
		{
			itemButtonSelected.Reset();
			itemButtonSelected = null;
			HideItemInfo();
		}
		UnsetItemOverlay();
		Vector3 pos = charButtonPanel.transform.position;
		charButtonPanel.transform.position = new Vector3(pos.x, PANEL_CLOSE_Y, pos.z);
		isCharButtonPanelMoving = false;
	}

	#endregion

	#region preload

	/// <summary>
	/// Counts the effect files and particles the hits of a character's action show, and its hits.
	/// </summary>
	void CountSkillEffectObject(int charID, int actionID, AS_CharacterDefine charDefine)
	{
		AS_ActionDefine actionDefine = null;
		if (charDefine == null || !AS_ActionTable.Instance.actionMap.TryGetValue(AS_ActionTable.Instance.GetKey(charID, actionID), out actionDefine))
		{
			return;
		}
		foreach (AS_ActionHit hit in actionDefine.hit)
		{
			hitDropTotal++;
			if (hit.effectType == EFFECT_TYPE.ANIME_EFFECT)
			{
				if (hit.effect >= 0)
				{
					AddPreloadCount(toPreloadEffectCount, AS_BattleBodyEffectTable.Instance.effectTable[charID].GetEffectFile(hit.effectFileID));
				}
			}
			else if (hit.particleName != "")
			{
				AddPreloadCount(toPreloadParticleCount, hit.particleName);
			}
		}
	}

	void AddPreloadCount(Dictionary<string, int> countMap, string fileName)
	{
		if (string.IsNullOrEmpty(fileName))
		{
			return;
		}
		int count = 0;
		countMap.TryGetValue(fileName, out count);
		countMap[fileName] = count + 1;
	}

	void BatchPreloadSMEffect(Dictionary<string, GameObject> map, List<GameObject> pool, GameObject group)
	{
		foreach (KeyValuePair<string, int> kvPair in toPreloadEffectCount)
		{
			BatchPreload(LoadEffectPrefab(kvPair.Key, map), kvPair.Key, kvPair.Value, pool, group);
		}
	}

	void BatchPreloadParticle(Dictionary<string, GameObject> map, List<GameObject> pool, GameObject group)
	{
		foreach (KeyValuePair<string, int> kvPair in toPreloadParticleCount)
		{
			BatchPreload(LoadParticlePrefab(kvPair.Key, map), kvPair.Key, kvPair.Value, pool, group);
		}
	}

	/// <summary>
	/// Fills the pool up to count objects of the prefab, placed as SpawnEffect places new ones.
	/// </summary>
	void BatchPreload(GameObject prefab, string fileName, int count, List<GameObject> pool, GameObject group)
	{
		if (prefab == null)
		{
			return;
		}
		foreach (GameObject pooled in pool)
		{
			if (pooled != null && pooled.name == fileName)
			{
				count--;
			}
		}
		for (; count > 0; count--)
		{
			GameObject effect = Instantiate(prefab) as GameObject;
			effect.transform.position = new Vector3(18f, 0f, 0f);
			effect.name = fileName;
			effect.layer = AS_Define.BATTLE_SPRITE_LAYER;
			effect.transform.parent = group.transform;
			pool.Add(effect);
		}
	}

	/// <summary>
	/// One hit number and one drop for every hit counted.
	/// </summary>
	void BatchPreloadHitNumDrop()
	{
		if (hitNumPool.Count < hitDropTotal)
		{
			PreloadHitNum(hitDropTotal - hitNumPool.Count);
		}
		if (dropPool.Count < hitDropTotal)
		{
			PreloadDrop(hitDropTotal - dropPool.Count);
		}
	}

	#endregion
}
