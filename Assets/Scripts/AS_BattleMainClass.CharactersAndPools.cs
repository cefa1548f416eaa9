/*
 * Places battle characters into a side-by-slot grid (charObject, row 0 for the player and row 1
 * for the enemy) and runs the start of each side's turn. It pushes HP, barrier and overkill values
 * to the target bar and SP values to the ally buttons. It swaps player slots by tweening a button
 * and a body, then swapping the array entries in the tween's completion callback. It also keeps
 * reusable pools of effects, particles, hit numbers, hit texts and drops. Each pool reuses an
 * inactive object whose name matches the request, and otherwise instantiates one from a prefab
 * cached in a name-keyed dictionary loaded from Resources under "BattleEffect/". ChangeCharPos
 * must store moveCharFromSlot and moveCharToSlot before its tweens start, because
 * ChangeCharPosComplete reads them later.
 */
using Holoville.HOTween;
using System.Collections.Generic;
using StringUtils;
using UnityEngine;
 
using MalteseDll;


public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
    //--------------------------------------------------------------------------------------
    // Init
    //--------------------------------------------------------------------------------------
    

    void InitNewCharObject(int side, int slot, int charID, GameObject newObject)
    {
        // A null object only logs the character ID, so the slot keeps its previous occupant and
        // nothing is stored.
        if (newObject != null)
        {
            // Side and slot are packed into a two-digit name number: side 0 slot 0 gives 1
            // ("BattleChar01"), and side 1 slot 2 gives 13 ("BattleChar13").
            // FinalUpdateMoveCharacter rebuilds player names as slot + 1, which matches this
            // scheme for side 0.
            int type = side * 10 + slot + 1;
            // RemoveChar is called on this side and slot first, and the new object is stored in
            // that same cell at the end of this method.
            RemoveChar(side, slot);

            AS_CharacterDefine charDef = AS_CharacterTable.Instance.characterTable[charID];

            string objName = "BattleChar" + string.Format("{0:D2}", type);
            AS_BattleCharacterClass charSrc = newObject.GetComponent<AS_BattleCharacterClass>();

            if (charSrc == null)
            {
                // Uses the string overload of AddComponent, which returns a Component, so the
                // result is cast to the character class with "as".
                charSrc = newObject.AddComponent("AS_BattleCharacterClass") as AS_BattleCharacterClass;
            }

            // ※BattleCharacterClassにあるstateをinitの前に設定しておかないと初期化できない
            charSrc.isEditing = IsEditing;
            charSrc.Init(charDef, this, side, slot);
            
            newObject.name = objName;
            newObject.layer = AS_Define.BATTLE_SPRITE_LAYER;
            // The position comes from charBasePos for this side and slot. This is the same table
            // GetCharBasePos exposes and DoMoveChar uses as its tween target, and
            // UpdateOriginalPos is called only after this assignment.
            newObject.transform.position = charBasePos[side, slot];
            charSrc.UpdateOriginalPos();

            // Side 0 goes under charGroup, and any other side value goes under enemyGroup. The
            // same split decides the charObject row below.
            if (side == 0)
            {
                newObject.transform.parent = charGroup.transform;
            }
            else
            {
                newObject.transform.parent = enemyGroup.transform;
            }

            // The prefab is expected to carry a CharacterBillboard component, since the result of
            // GetComponent is used without a null check.
            newObject.GetComponent<CharacterBillboard>().Enable(true);
            GameObject shadowRef = AddShadow(newObject);
            // The shadow scale grows linearly with the character size: size 0 gives 0.7, size 1
            // gives 1.0 and size 2 gives 1.3, applied the same on all three axes.
            float s = 0.7f + charDef.size * 0.3f;
            shadowRef.transform.localScale = new Vector3(s, s, s);
            charSrc.shadowObject = shadowRef;

            // Side 0 writes row 0 and every other side writes row 1, which matches the parent
            // group chosen above.
            if (side == 0)
            {
                charObject[0, slot] = newObject;
            }
            else
            {
                charObject[1, slot] = newObject;
            }
        }
        else
        {
            AS_Log.Log("Char Prefab not exist. charID:" + charID);
        }
    }
    
    /// <summary>
    /// Plain array access, so a side outside 0..1 or a slot at or above MAX_BATTLE_SLOT throws
    /// IndexOutOfRangeException.
    /// </summary>
    public override GameObject GetCharObject(int side, int slot)
    {
        return charObject[side, slot];
    }

    public override Vector3 GetCharBasePos(int side, int slot)
    {
        return charBasePos[side, slot];
    }
    
    //--------------------------------------------------------------------------------------
    // Battle Logic
    //--------------------------------------------------------------------------------------
    void UpdateHPBarTarget(AS_BattleCharacterClass battleChar)
    {
        // A null character clears the name text and hides the element icon, the treasure icon and
        // the treasure effect. Any other value fills them from that character.
        if (battleChar != null)
        {
            enemyNameText.text = ST.s(600000 + battleChar.charID);
            // The first element is cast to int and used as an index into ElementSpriteName, so
            // that table must cover every element value.
            iconElement.SetSprite(ElementSpriteName[(int)battleChar.element1]);
            iconElement.renderer.enabled = true;

            // check treasure
            bool nOverkillTreasure = battleChar.HaveOverkillDrop();
            // One flag from HaveOverkillDrop drives both the treasure icon and the treasure
            // effect, so the two are always shown or hidden together.
            iconTreasure.SetActive(nOverkillTreasure);

            //有掉寶顯示效果
            treasureEffect.SetActive(nOverkillTreasure);
        }
        else
        {
            enemyNameText.text = string.Empty;
            iconElement.renderer.enabled = false;

            iconTreasure.SetActive(false);
            treasureEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Zeroes refCount on every occupied slot of both sides. SwitchBattleSide runs this first, so
    /// counts never carry over from one turn into the next.
    /// </summary>
    void ClearAllRefCount()
    {
        for (int sideID = 0; sideID < 2; sideID++)
        {
            for (int slotID = 0; slotID < AS_BattleDefine.MAX_BATTLE_SLOT; slotID++)
            {
                if (charObject[sideID, slotID] != null)
                {
                    AS_BattleCharacterClass charSc = charObject[sideID, slotID].GetComponent<AS_BattleCharacterClass>();
                    charSc.refCount = 0;
                }
            }
        }
    }

    public override void SetButtonSPFull(int iSlot)
    {
        // Only raises showSPFull on the button. Unlike the player branch of SwitchBattleSide, it
        // spawns no SP-full particle.
        if (charButton[iSlot] != null)
        {
            AS_BattleButtonClass buttonSc = charButton[iSlot].GetComponent<AS_BattleButtonClass>();
            if (buttonSc && buttonSc.IsSPFull() && !buttonSc.showSPFull)
            {
                buttonSc.showSPFull = true;
            }
        }
    }
    
    public void SwitchBattleSide(AS_Side side)
    {
        // Ref counts are cleared before curSide changes, so both sides start the new turn with
        // zero counts.
        ClearAllRefCount();

        curSide = side;
        if (curSide == AS_Side.PLAYER_SIDE)
        {
            // Both counters go up only when control passes to the player, so one player-plus-enemy
            // round adds 1 to each.
            AS_GlobalData.Instance.turnCount ++;
            AS_GlobalData.Instance.sectionTurnCount ++;
            
            for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
            {
                if (charObject[0, i] != null)
                {
                    AS_BattleCharacterClass charSc = charObject[0, i].GetComponent<AS_BattleCharacterClass>();
                    // A player button is assumed to exist wherever a player character exists,
                    // because charButton[i] is used here without a null check.
                    AS_BattleButtonClass buttonSc = charButton[i].GetComponent<AS_BattleButtonClass>();

                    bool isEnable = false;
                    // Dead characters skip ResetWaitState and always get a disabled button. Living
                    // characters get an enabled button only when IsNoActionState is false.
                    if (charSc && charSc.state != AS_CharacterState.DEAD)
                    {
                        charSc.ResetWaitState();
                        if (!charSc.IsNoActionState())
                            isEnable = true;
                    }
                    if (buttonSc)
                    {
                        if (isEnable)
                        {
                            buttonSc.Enable(true);
                            // The showSPFull flag makes the SP-full particle spawn once per full
                            // bar. Later turns with a still-full bar skip it while the flag stays
                            // set.
                            if (buttonSc.IsSPFull() && !buttonSc.showSPFull)
                            {
                                buttonSc.showSPFull = true;
                                
                                charSc.SpawnParticleEffect(SP_FULL_EFFECT, Vector3.zero);
                            }

                        }
                        else
                            buttonSc.Enable(false);
                    }
                }
            }
        }
        else
        {
            // Enemy turn: the AI timer restarts from zero. Each living enemy resets its wait state
            // and refreshes its action count if it can act. Cooldowns are updated even for enemies
            // in a no-action state.
            enemyAITime = 0f;
            for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
            {
                if (charObject[1, i] != null)
                {
                    AS_BattleCharacterClass charSc = charObject[1, i].GetComponent<AS_BattleCharacterClass>();
                    if (charSc && charSc.state != AS_CharacterState.DEAD)
                    {
                        charSc.ResetWaitState();
                        if (!charSc.IsNoActionState())
                            charSc.EnemyUpdateTurnMaxAction();

                        charSc.EnemyUpdateTurnCooldown();
                    }
                }
            }

            // On an enemy turn the item panel is checked for closing and player input is turned
            // off. The player branch above does not turn input back on.
            CheckCloseItemPanel();
            EnablePlayerInput(false);
        }
    }
    
    /// <summary>
    /// Forwards SyncTargetHP to every occupied slot on both sides, skipping slots whose object
    /// lacks the character component.
    /// </summary>
    public void SyncTargetHP()
    {
        for (int sideID = 0; sideID < 2; sideID++)
        {
            for (int slotID = 0; slotID < AS_BattleDefine.MAX_BATTLE_SLOT; slotID++)
            {
                if (charObject[sideID, slotID] != null)
                {
                    AS_BattleCharacterClass charSc = charObject[sideID, slotID].GetComponent<AS_BattleCharacterClass>();
                    if (charSc)
                    {
                        charSc.SyncTargetHP();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Run or Stop is applied only to living characters on the given side, and empty or dead slots
    /// are skipped.
    /// </summary>
    void SetAllCharRun(int side, bool isRun)
    {
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (charObject[side, i] != null &&
                charObject[side, i].GetComponent<AS_BattleCharacterClass>().NotDead())
            {
                if (isRun)
                    charObject[side, i].GetComponent<AS_BattleCharacterClass>().Run();
                else
                    charObject[side, i].GetComponent<AS_BattleCharacterClass>().Stop();
            }
        }
    }

    /// <summary>
    /// Plays the named animation on every living character of one side. As in SetAllCharRun, the
    /// GetComponent result is assumed non-null once the slot is occupied.
    /// </summary>
    void SetAllCharAnimation(int side, string ani)
    {
        for (int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; i++)
        {
            if (charObject[side, i] != null &&
                charObject[side, i].GetComponent<AS_BattleCharacterClass>().NotDead())
            {
                charObject[side, i].GetComponent<AS_BattleCharacterClass>().PlayAnime(ani);
            }
        }
    }
    
    //--------------------------------------------------------------------------------------
    // HP/SP UI
    //--------------------------------------------------------------------------------------
    public override void SetTargetHPBar(AS_BattleCharacterClass battleChar, int targetSlot, int lastHP, int HP, int maxHP, int barrier, AS_Element element, int lastOverkill, int curOverkill, int maxOverkill)
    {
        // The ratios are computed in float, so integer HP values give fractions such as 300 / 1000
        // = 0.3 instead of truncating to 0.
        float lastHPRatio = (float)lastHP / (float)maxHP;
        float HPRatio = (float)HP / (float)maxHP;
        float barrierRatio = 0f;

        // With a barrier, the bar is measured against HP + barrier, except that a total below
        // maxHP falls back to the character's MaxHP. For HP 600, barrier 200 and MaxHP 1000 the
        // total stays 1000, giving HP 0.6 and barrier 0.2. For HP 900 and barrier 300 the total is
        // 1200, giving 0.75 and 0.25, so both parts still fit the bar.
        if (barrier > 0)
        {
            int HPMax = HP + barrier;
            if (HPMax < maxHP)
                HPMax = battleChar.MaxHP;
            // Guards the two divisions below when the chosen total is zero.
            if (HPMax > 0)
            {
                HPRatio = (float)HP / (float)HPMax;
                barrierRatio = (float)barrier / (float)HPMax;
            }
        }

        // Overkill uses the same previous-versus-current pair as HP, measured against maxOverkill.
        float lastOverkillRatio = (float)lastOverkill / (float)maxOverkill;
        float overkillRatio = (float)curOverkill / (float)maxOverkill;

        // Only the selected target, or any target while nothing is selected (-1), drives the
        // shared bar. Other slots' updates are ignored here.
        if (targetSelected == -1 || targetSlot == targetSelected)
        {
            // Starts a new animation segment from the current target to the new HP ratio. If the
            // current target is below the previous HP ratio, the segment starts from the previous
            // HP ratio instead. For example, with next 0.4, last HP 0.5 and new HP 0.3, the
            // segment runs from 0.5 to 0.3.
            if (targetHPNextRatio != HPRatio)
            {
                if (targetHPNextRatio < lastHPRatio)
                {
                    targetHPNextRatio = lastHPRatio;
                }
                targetHPUpdateTime = 0f;

                targetHPLastRatio = targetHPNextRatio;
                targetHPNextRatio = HPRatio;

                // The second bar gets the same end ratio, and its wait timer restarts from zero.
                targetHPNextRatio_2 = HPRatio;
                waitHPUpdateTime_2 = 0f;

                UpdateHPBarTarget(battleChar);
            }
            // The barrier ratio is applied on every call, even when the HP ratio did not change.
            targetBarrierRatio = barrierRatio;

            // Once the target ratio reaches zero, the overkill bar takes over. The second bar's
            // wait timer is set to its full total, and the overkill ratios move through the same
            // last-and-next scheme as HP.
            if (targetHPNextRatio <= 0f)
            {
                showOverkill = true;
                waitHPUpdateTime_2 = HP_WAIT_TOTAL_TIME_2;

                if (targetOverkillNextRatio < lastOverkillRatio)
                {
                    targetOverkillNextRatio = lastOverkillRatio;
                }
                targetOverkillUpdateTime = 0f;

                targetOverkillLastRatio = targetOverkillNextRatio;
                targetOverkillNextRatio = overkillRatio;

                UpdateHPBarTarget(battleChar);
            }
        }
    }

    /// <summary>
    /// Forwards HP, max HP and barrier to the slot's button. Empty slots are ignored.
    /// </summary>
    public override void SetAllyHP(int slot, int HP, int MaxHP, int barrier)
    {
        if (charButton[slot] != null)
        {
            AS_BattleButtonClass buttonSc = charButton[slot].GetComponent<AS_BattleButtonClass>();
            
            buttonSc.SetHP(HP, MaxHP, barrier);
        }
    }

    public override void SetAllySP(int slot, int SP, int MaxSP)
    {
        if (charButton[slot] != null)
        {
            AS_BattleButtonClass buttonSc = charButton[slot].GetComponent<AS_BattleButtonClass>();
            buttonSc.SetSP(SP, MaxSP);
        }
    }

    public override void EnablePlayerButton(int iSlot, bool isEnable)
    {
        if (charButton[iSlot] != null)
        {
            charButton[iSlot].GetComponent<AS_BattleButtonClass>().Enable(isEnable);
        }
    }

    public override void ShakeButton(int iSlot)
    {
        if (charButton[iSlot] != null)
        {
            charButton[iSlot].GetComponent<AS_BattleButtonClass>().Shake();
        }
    }

    //--------------------------------------------------------------------------------------
    // Change Character
    //--------------------------------------------------------------------------------------

    public int FindCloestButtonSlot(Vector3 buttonLocalPos)
    {
        // The search tracks squared distance, which avoids a square root but ranks slots the same
        // way. Because the comparison is strict, a tie keeps the lower slot, and slot 0 is
        // returned if nothing is closer than the starting value.
        float minDistance = 999999.0f;
        float distance = 0.0f;
        int nearSlot = 0;

        for (int ii = 0; ii < AS_BattleDefine.MAX_BATTLE_SLOT; ii++)
        {
            // The given position must be in the same local space as the charButtonBase objects'
            // localPosition.
            distance = (buttonLocalPos - charButtonBase[ii].transform.localPosition).sqrMagnitude;
            
            if (distance < minDistance)
            {
                minDistance = distance;
                nearSlot = ii;
            }
        }

        return nearSlot;
    }
    
    public bool ChangeCharPos(int slotID, int nextSlot)
    {
        // The source and destination slots are stored before the check, so ChangeCharPosComplete
        // can read them. They are overwritten even when this method returns false.
        moveCharFromSlot = slotID;
        moveCharToSlot = nextSlot;
        
        // For an empty destination only the moving button and body tween, and that tween carries
        // the completion callback.
        if (charButton[nextSlot] == null)
        {
            charButtonMoving = true;
            DoMoveChar(slotID, nextSlot, true);
        }
        else if (charButton[nextSlot].GetComponent<AS_BattleButtonClass>().CanBeMoveTarget())
        {
            // For an occupied destination the occupant is tweened back to the source slot without
            // a callback, and the mover tweens with one, so DoUpdateChar runs once after the swap.
            charButtonMoving = true;
            DoMoveChar(nextSlot, slotID, false);
            DoMoveChar(slotID, nextSlot, true);
        }
        else
            return false;
        return true;
    }
    
    public bool DoMoveChar(int slotID, int nextSlot, bool checkComplete)
    {   
        // The button tweens to the world position of the destination's base button, pushed 50
        // units along negative z.
        Vector3 buttonPos = charButtonBase[nextSlot].transform.position + new Vector3(0f, 0f, -50f);
        TweenParms hotParams = new TweenParms ();
        hotParams.Prop ("position", buttonPos);
        hotParams.Ease (EaseType.EaseOutSine);
        HOTween.To(charButton[slotID].transform, SHOW_ADD_EFFECT_TIME, hotParams);

        // The body tweens to the player-row base position of the destination slot. Only the player
        // side (row 0) is handled here.
        Vector3 bodyPos = charBasePos[0, nextSlot];
        // Only a body tween started with checkComplete calls ChangeCharPosComplete. The button
        // tween and the other body tween have no callback.
        if (checkComplete)
        {
            TweenParms hotParams2 = new TweenParms ();
            hotParams2.Prop ("position", bodyPos);
            hotParams2.Ease (EaseType.EaseOutSine);
            hotParams2.OnComplete(ChangeCharPosComplete);
            HOTween.To(charObject[0, slotID].transform, SHOW_ADD_EFFECT_TIME, hotParams2);
        }
        else
        {
            TweenParms hotParams2 = new TweenParms ();
            hotParams2.Prop ("position", bodyPos);
            hotParams2.Ease (EaseType.EaseOutSine);
            HOTween.To(charObject[0, slotID].transform, SHOW_ADD_EFFECT_TIME, hotParams2);
        }
        
        return true;
    }

    public void DoUpdateChar(int slotID, int nextSlot)
    {
        // The entries are swapped before the refreshes, so each FinalUpdate call sees the new
        // occupant of its slot. Swapping with an empty slot moves the object there and leaves null
        // behind, which the refreshes skip.
        GameObject ButtonObject = charButton[nextSlot];
        charButton[nextSlot] = charButton[slotID];
        charButton[slotID] = ButtonObject;
        FinalUpdateMoveButton(slotID);
        FinalUpdateMoveButton(nextSlot);
        
        GameObject CharObject = charObject[0, nextSlot];
        charObject[0, nextSlot] = charObject[0, slotID];
        charObject[0, slotID] = CharObject;
        FinalUpdateMoveCharacter(slotID);
        FinalUpdateMoveCharacter(nextSlot);

        // Player attributes are recalculated after both swaps, since the terrain modifiers were
        // just reassigned by slot.
        RecalculateAttribute(AS_Side.PLAYER_SIDE);
    }

    void FinalUpdateMoveButton(int slotID)
    {
        if (charButton[slotID] != null)
        {
            AS_BattleButtonClass buttonSc = charButton[slotID].GetComponent<AS_BattleButtonClass>();
            buttonSc.slotID = slotID;
            
            // Button names use the 0-based slot, for example "CharButton_2", while character names
            // use slot + 1.
            buttonSc.name = "CharButton_" + slotID;
            
            buttonSc.UpdateOriginalPos();
        }
    }

    void FinalUpdateMoveCharacter(int slotID)
    {
        if (charObject[0, slotID] != null)
        {
            AS_BattleCharacterClass charSc = charObject[0, slotID].GetComponent<AS_BattleCharacterClass>();
            // The character takes on its new slot number and name. Its terrain modifier comes from
            // terrainModifier for that slot, so modifiers stay with the slot and do not follow the
            // character.
            charSc.selfSlotID = slotID;
            charSc.name = "BattleChar" + string.Format("{0:D2}", slotID + 1);
            
            charSc.UpdateOriginalPos();
            // add terrain modifier
            charSc.SetTerrainModifier(terrainModifier[slotID]);
        }
        if (charButton[slotID] != null)
        {
            // Runs even when the character cell is empty, so a button left in a slot still shows
            // that slot's terrain effect.
            charButton[slotID].GetComponent<AS_BattleButtonClass>().ShowTerrainEffect(terrainModifier[slotID]);
        }
    }

    void ChangeCharPosComplete()
    {
        // This is the tween callback. It applies the array swap for the slots stored by
        // ChangeCharPos, then clears charButtonMoving.
        DoUpdateChar(moveCharFromSlot, moveCharToSlot);
        charButtonMoving = false;
    }

    //--------------------------------------------------------------------------
    // Audio Part
    //--------------------------------------------------------------------------
    public void ClearAudioClip()
    {
        // Each clip is unloaded through Resources.UnloadAsset before the map is emptied, so no
        // entry refers to an unloaded clip afterwards.
        foreach (KeyValuePair<string, AudioClip> audioClipRef in audioClipMap)
        {
            Resources.UnloadAsset(audioClipRef.Value);
        }
        audioClipMap.Clear();
    }


     
    //--------------------------------------------------------------------------------------
    // Effect , judge whether to spawn or not and when
    //--------------------------------------------------------------------------------------

    public void ClearEffectPrefab(Dictionary<string, GameObject> map)
    {
        // Only the name-to-prefab cache is emptied. Instances already in the pools are left in
        // place.
        map.Clear();
    }

    GameObject AddEffectPrefab(string effectName, Dictionary<string, GameObject> map)
    {
        // The prefab path is "BattleEffect/" plus the name. A failed load adds nothing and returns
        // null, so the same name is loaded again on the next request.
        GameObject prefab = Resources.Load("BattleEffect/" + effectName, typeof(GameObject)) as GameObject;
        if (prefab != null)
        {
            // Dictionary.Add throws on a duplicate key, so this is reached only through
            // LoadEffectPrefab after its TryGetValue misses.
            map.Add(effectName, prefab);
        }
        return prefab;
    }
    
    // Preload prefabs associated with effectMap, call before battle starts
    public override GameObject LoadEffectPrefab(string effectName, Dictionary<string, GameObject> map)
    {
        // An empty name returns null with no load. A null name is not caught here, and
        // Dictionary.TryGetValue throws ArgumentNullException for a null key.
        if (effectName == string.Empty)
        {
            return null;
        }

        GameObject prefab;
        if (map.TryGetValue(effectName, out prefab))
        {
            return prefab;
        }

        // else (not found in the map), then add the effect prefab
        return AddEffectPrefab(effectName, map);
    }

    public override GameObject SpawnEffect(AS_Side side, string fileName, int effectID, bool isLoop)
    {
        GameObject effect = null;

        // A missing name or a negative ID is logged, and the call then falls back to
        // "Effect01Prefab" with ID 0, so the spawn still goes ahead.
        if (string.IsNullOrEmpty(fileName) || effectID < 0)
        {
            AS_Log.Error("Effect file or ID not found! Fall back to default: fileName:" + fileName + ", effectID:" + effectID);
            fileName = "Effect01Prefab";
            effectID = 0;
        }
        // check if any available effect object exists in the pool
        foreach (GameObject effectObject in effectPool)
        {
            // A pooled object is free when its name equals the file name and its AS_BattleEffect
            // is inactive. The name is set to the file name when the object is created, which is
            // what makes this match work.
            if (effectObject.name == fileName)
            {
                if (!effectObject.GetComponent<AS_BattleEffect>().isActive)
                {

                    effect = effectObject;
                    break;
                }
            }
        }

        // The enemy pool is searched only when the first pool had no free match.
        if (effect == null)
        {
            // check the enemy pool
            foreach (GameObject effectObject in enemyEffectPool)
            {
                if (effectObject.name == fileName)
                {
                    if (!effectObject.GetComponent<AS_BattleEffect>().isActive)
                    {
                        effect = effectObject;
                        break;
                    }
                }
            }
        }

        // With no free match in either pool, a new instance is created from the
        // enemyEffectPrefabMap cache at (18, 0, 0) under enemyEffectGroup. It is added to
        // enemyEffectPool, so that pool grows by one on each miss.
        if (effect == null)
        {
            // cannot find available effect prefab in the pool, create a new one
            GameObject effectPrefab = LoadEffectPrefab(fileName, enemyEffectPrefabMap);
            if (effectPrefab != null)
            {
                effect = Instantiate(effectPrefab) as GameObject;
                if (effect != null)
                {
                    effect.transform.position = new Vector3(18f, 0f, 0f);
                    effect.name = fileName;
                    effect.layer = AS_Define.BATTLE_SPRITE_LAYER;
                    effect.transform.parent = enemyEffectGroup.transform;
                    enemyEffectPool.Add(effect);    // Add to the end of list
                }
            }
        }

        // spawn the new effect
        if (effect != null)
        {
            // The scale is reset on every spawn, reused or new, before StartEffect runs. A null
            // result is returned when the prefab cannot be loaded.
            effect.transform.localScale = new Vector3(1, 1, 1);
            effect.GetComponent<AS_BattleEffect>().StartEffect(side, effectID, isLoop);
        }
        
        return effect;
    }

    public override GameObject SpawnBodyEffect(AS_Side side, string fileName, int effectID)
    {
        // Body effects are always started looping.
        bool isLoop = true;
        GameObject effect = null;

        if (string.IsNullOrEmpty(fileName) || effectID < 0)
        {
            AS_Log.Error("Effect file or ID not found! Fall back to default: fileName:" + fileName + ", effectID:" + effectID);
            fileName = "Effect01Prefab";
            effectID = 0;
        }
        // check if any available effect object exists in the pool
        foreach (GameObject effectObject in bodyEffectPool)
        {
            if (effectObject.name == fileName)
            {
                if (!effectObject.GetComponent<AS_BattleEffect>().isActive)
                {

                    effect = effectObject;
                    break;
                }
            }
        }

        if (effect == null)
        {
            // cannot find available effect prefab in the pool, create a new one
            GameObject effectPrefab = LoadEffectPrefab(fileName, enemyEffectPrefabMap);
            if (effectPrefab != null)
            {
                effect = Instantiate(effectPrefab) as GameObject;
                if (effect != null)
                {
                    effect.transform.position = new Vector3(18f, 0f, 0f);
                    effect.name = fileName;
                    effect.layer = AS_Define.BATTLE_SPRITE_LAYER;
                    bodyEffectPool.Add(effect);    // Add to the end of list
                }
            }
        }

        // spawn the new effect
        if (effect != null)
        {
            effect.transform.localScale = new Vector3(1, 1, 1);
            effect.GetComponent<AS_BattleEffect>().StartEffect(side, effectID, isLoop);
        }

        return effect;
    }
    
    // Check spawned effect number, for controlling purpose
    int GetTotalEffectInPool(string fileName, List<GameObject> pool)
    {
        // Counts every pooled object with the given name, whether active or not.
        int spawnedCount = 0;

        foreach (GameObject effectObject in pool)
        {
            if (effectObject.name == fileName)
            {
                spawnedCount++;
            }
        }
        return spawnedCount;
    }

    public void ClearEffectPool(List<GameObject> pool)
    {
        // Destroys every pooled object and then empties the list. Destroy in Unity takes effect at
        // the end of the frame.
        foreach (GameObject effectObject in pool)
        {
            Destroy(effectObject);
        }
        pool.Clear();
    }

    //--------------------------------------------------------------------------------------
    // Particle, judge whether to spawn or not and when
    //--------------------------------------------------------------------------------------

    public void ClearParticlePrefab(Dictionary<string, GameObject> map)
    {
        map.Clear();
    }

    public GameObject AddParticlePrefab(string effectName, Dictionary<string, GameObject> map)
    {
        // Loads from the same "BattleEffect/" folder as effect prefabs. A failed load returns null
        // and leaves the map unchanged.
        GameObject prefab = Resources.Load("BattleEffect/" + effectName, typeof(GameObject)) as GameObject;
        if (prefab != null)
        {
            map.Add(effectName, prefab);
        }
        return prefab;
    }
    
    // Preload prefabs associated with effectMap, call before battle starts
    public override GameObject LoadParticlePrefab(string effectName, Dictionary<string, GameObject> map)
    {
        // Same lookup as LoadEffectPrefab: an empty name gives null, a cached name returns the
        // stored prefab, and any other name is loaded and cached.
        if (effectName == string.Empty)
        {
            return null;
        }

        GameObject prefab;
        if (map.TryGetValue(effectName, out prefab))
        {
            return prefab;
        }
        else
            return AddParticlePrefab(effectName, map);
    }

    // Spawn an new available effect subject to your requested type in its root position
    public override GameObject SpawnParticle(string fileName, bool isLoop)
    {
        // Does not start the particle. The caller passes the result to StartParticle, which reads
        // the loop flag there.
        GameObject particle = null;

        
        // check if any available effect object exists in the pool
        foreach (GameObject particleObject in particlePool)
        {
            if (particleObject.name == fileName)
            {
                if (!particleObject.GetComponent<AS_BattleEffectParticle>().isActive)
                {
                    particle = particleObject;
                    break;
                }
            }
        }

        // check the enemy pool
        foreach (GameObject particleObject in enemyParticlePool)
        {
            if (particleObject.name == fileName)
            {
                if (!particleObject.GetComponent<AS_BattleEffectParticle>().isActive)
                {
                    particle = particleObject;
                    break;
                }
            }
        }
       
        if (particle == null)
        {
            // cannot find available effect prefab in the pool, create a new one
            GameObject effectPrefab = LoadParticlePrefab(fileName, enemyParticlePrefabMap);
            if (effectPrefab != null)
            {
                particle = Instantiate(effectPrefab) as GameObject;
                if (particle != null)
                {
                    particle.transform.position = new Vector3(18f, 0f, 0f);
                    particle.name = fileName;
                    particle.layer = AS_Define.BATTLE_SPRITE_LAYER;
                    particle.transform.parent = enemyEffectGroup.transform;
                    enemyParticlePool.Add(particle);    // Add to the end of list
                }
            }
        }
        
        if (particle != null)
        {
            particle.transform.localScale = new Vector3(1, 1, 1);
        }

        return particle;
    }
    
    public override GameObject SpawnBodyParticle(string fileName)
    {
        GameObject particle = null;
        
        // check if any available effect object exists in the pool
        foreach (GameObject particleObject in bodyParticlePool)
        {
            if (particleObject.name == fileName)
            {
                if (!particleObject.GetComponent<AS_BattleEffectParticle>().isActive)
                {
                    particle = particleObject;
                    break;
                }
            }
        }

        if (particle == null)
        {
            // cannot find available effect prefab in the pool, create a new one
            GameObject particlePrefab = LoadParticlePrefab(fileName, enemyParticlePrefabMap);
            if (particlePrefab != null)
            {
                particle = Instantiate(particlePrefab) as GameObject;
                if (particle != null)
                {
                    particle.transform.position = new Vector3(18f, 0f, 0f);
                    particle.name = fileName;
                    particle.layer = AS_Define.BATTLE_SPRITE_LAYER;
                    bodyParticlePool.Add(particle);    // Add to the end of list
                }
            }
        }

        if (particle != null)
        {
            particle.transform.localScale = new Vector3(1, 1, 1);
        }

        return particle;
    }
    
    public override void StartParticle(GameObject newObject, bool isLoop)
    {
        // This overload starts without the scale-up.
        bool isScaleUpStart = false;
        StartParticle(newObject, isLoop, isScaleUpStart);
    }
    // start effect that spawned
    public override void StartParticle(GameObject newObject, bool isLoop, bool isScaleUpStart)
    {
        // A null object is ignored. A non-null object must carry AS_BattleEffectParticle.
        if (newObject != null)
        {
            // start loop or play once base on "isLoop"
            if (isLoop)
            {
                newObject.GetComponent<AS_BattleEffectParticle>().StartLoop(isScaleUpStart);
            }
            else
            {
                newObject.GetComponent<AS_BattleEffectParticle>().StartEffect(isScaleUpStart);
            }
        }
    }
    
    // Check spawned effect number, for controlling purpose
    int GetTotalParticleInPool(string fileName, List<GameObject> pool)
    {
        // Counts every pooled particle with the given name, active or inactive.
        int spawnedCount = 0;

        foreach (GameObject particleObject in pool)
        {
            if (particleObject.name == fileName)
            {
                spawnedCount++;
            }
        }
        return spawnedCount;
    }
    public void ClearParticlePool(List<GameObject> pool)
    {
        foreach (GameObject particleObject in pool)
        {
            Destroy(particleObject);
        }
        pool.Clear();
    }

    //--------------------------------------------------------------------------------------
    // HitNumber
    //--------------------------------------------------------------------------------------
    public void PreloadHitNum(int count)
    {
        // Instantiates count hit numbers ahead of time into the same hitNumPool that
        // CommonSpawnHPNum uses. A count of zero or less adds nothing.
        GameObject effect = null;
        
        for (int i = 0; i < count; i++)
        {
            effect = Instantiate(hitNumberPrefab) as GameObject;
            effect.transform.parent = effectHitGroup.transform;
            effect.name = "HitNumber";
            effect.layer = AS_Define.BATTLE_SPRITE_LAYER;
            hitNumPool.Add(effect);
        }
    }

    public override GameObject SpawnHitNum(int number, float x, float y, float z, bool isCritical)
    {
        // The offset is not centered: x moves between -2.5 and 2 and y between -1.5 and 2.5, while
        // z is kept as given.
        float nx = x + Random.Range(-2.5f, 2f);
        float ny = y + Random.Range(-1.5f, 2.5f);
        float nz = z;

        GameObject effect = CommonSpawnHPNum();
        effect.GetComponent<AS_HitNumber>().Show(number, nx, ny, nz, isCritical);

        // calculate the particle position in advance
        effect.GetComponent<AS_TK2DBillboard>().Calculate();
        return effect;
    }

    public override GameObject SpawnReflectHitNum(int number, float x, float y, float z)
    {
        float nx = x + Random.Range(-2.5f, 2f);
        float ny = y + Random.Range(-1.5f, 2.5f);
        float nz = z;
        
        GameObject effect = CommonSpawnHPNum();
        effect.GetComponent<AS_HitNumber>().ShowReflectHit(number, nx, ny, nz);

        // calculate the particle position in advance
        effect.GetComponent<AS_TK2DBillboard>().Calculate();
        return effect;
    }

    /// <summary>
    /// Heal numbers appear exactly at the given point with no random offset and play "se098". The
    /// poison and bleed variants below follow the same pattern, each with its own sound.
    /// </summary>
    public override GameObject SpawnHealNum(int number, float x, float y, float z)
    {
        GameObject effect = CommonSpawnHPNum();
        effect.GetComponent<AS_HitNumber>().ShowHeal(number, x, y, z);

        // calculate the particle position in advance
        effect.GetComponent<AS_TK2DBillboard>().Calculate();
        
        PlaySound("se098");
        return effect;
    }

    public override GameObject SpawnPoisonNum(int number, float x, float y, float z)
    {
        GameObject effect = CommonSpawnHPNum();
        effect.GetComponent<AS_HitNumber>().ShowPoison(number, x, y, z);

        // calculate the particle position in advance
        effect.GetComponent<AS_TK2DBillboard>().Calculate();
        PlaySound("se_poison_dam");
        return effect;
    }

    public override GameObject SpawnBleedNum(int number, float x, float y, float z)
    {
        GameObject effect = CommonSpawnHPNum();
        effect.GetComponent<AS_HitNumber>().ShowBleed(number, x, y, z);

        // calculate the particle position in advance
        effect.GetComponent<AS_TK2DBillboard>().Calculate();
        PlaySound("SFX_010_bleed");
        return effect;
    }

    /// <summary>
    /// Takes the first inactive hit number. The pool holds only hit numbers, so no name check is
    /// needed. When all are active it instantiates and appends one more, so the pool grows under
    /// load and the result is non-null as long as instantiation works.
    /// </summary>
    GameObject CommonSpawnHPNum()
    {
        GameObject effect = null;
        
        // check if any available object exists in the pool
        foreach (GameObject effectObject in hitNumPool)
        {
            if (!effectObject.GetComponent<AS_HitNumber>().isActive)
            {

                effect = effectObject;
                break;
            }
        }

        if (effect == null)
        {
            // cannot find available effect prefab in the pool, create a new one
            effect = Instantiate(hitNumberPrefab) as GameObject;
            effect.transform.parent = effectHitGroup.transform;
            effect.name = "HitNumber";
            effect.layer = AS_Define.BATTLE_SPRITE_LAYER;
            hitNumPool.Add(effect);
        }
        
        return effect;
    }
    
    public void ClearHitNumPool()
    {
        // Destroys every hit number object and empties the list, so the next spawn creates new
        // ones.
        foreach (GameObject effect in hitNumPool)
        {
            Destroy(effect);
        }
        hitNumPool.Clear();
    }

    //--------------------------------------------------------------------------------------
    // HitText
    //--------------------------------------------------------------------------------------
    public void PreloadHitText(int count)
    {
        GameObject effect = null;
        
        for (int i = 0; i < count; i++)
        {
            effect = Instantiate(hitTextPrefab) as GameObject;
            effect.transform.parent = effectHitGroup.transform;
            effect.name = "HitText";
            effect.layer = AS_Define.BATTLE_SPRITE_LAYER;
            hitTextPool.Add(effect);
        }
    }

    public override GameObject SpawnHitText(AS_HitTextType _type, float x, float y, float z, bool isRandomPos)
    {
        float nx = x;
        float ny = y;
        float nz = z;
        // The random offset is optional. When used, y moves only upward, by 0 to 1, and x moves
        // between -1.5 and 2.
        if (isRandomPos)
        {
            nx += Random.Range(-1.5f, 2f);
            ny += Random.Range(0f, 1f);
        }

        GameObject effect = null;
        
        // check if any available object exists in the pool
        foreach (GameObject effectObject in hitTextPool)
        {
            // Reuses the first inactive hit text. When every pooled hit text is active, a new one
            // is created and appended below.
            if (!effectObject.GetComponent<AS_HitText>().isActive)
            {
                effect = effectObject;
                break;
            }
        }

        if (effect == null)
        {
            // cannot find available effect prefab in the pool, create a new one
            effect = Instantiate(hitTextPrefab) as GameObject;
            effect.transform.parent = effectHitGroup.transform;
            effect.name = "HitText";
            effect.layer = AS_Define.BATTLE_SPRITE_LAYER;
            hitTextPool.Add(effect);
        }

        effect.GetComponent<AS_HitText>().Show(_type, nx, ny, nz);

        // calculate the particle position in advance
        effect.GetComponent<AS_TK2DBillboard>().Calculate();
        
        return effect;
    }
    
    public void ClearHitTextPool()
    {
        foreach (GameObject effect in hitTextPool)
        {
            Destroy(effect);
        }
        hitTextPool.Clear();
    }   
    //--------------------------------------------------------------------------------------
    // AS_BattleDrop
    //--------------------------------------------------------------------------------------
    
    public void PreloadDrop(int count)
    {
        GameObject effect = null;
        
        for (int i = 0; i < count; i++)
        {
            effect = Instantiate(dropPrefab) as GameObject;
            // Each drop gets a reference back to this battle object and its own shadow at
            // creation, so reused drops keep both.
            effect.GetComponent<AS_BattleDrop>().battleMain = this;
            effect.transform.parent = effectHitGroup.transform;
            effect.name = "drop";
            effect.layer = AS_Define.BATTLE_SPRITE_LAYER;
            
            GameObject shadowRef = AddShadow(effect);
            effect.GetComponent<AS_BattleDrop>().shadowObject = shadowRef;
    
            dropPool.Add(effect);
        }
    }

    public void PreloadOverkillDrop(int count)
    {
        GameObject effect = null;
        
        for (int i = 0; i < count; i++)
        {
            // Overkill drops go under TopBarRoot on layer 0, Unity's Default layer, rather than
            // the battle sprite layer, and get no shadow.
            effect = Instantiate(overkillDropPrefab) as GameObject;
            effect.GetComponent<AS_BattleDrop>().battleMain = this;
            effect.name = "dropOverkill";
            effect.layer = 0;

            effect.transform.parent = TopBarRoot.transform;
            overkillDropPool.Add(effect);
        }
    }

    public override void PlayOverkillEffect()
    {
        // The sound starts first, then overkillEffectPS plays.
        PlaySound("Mic_Ice01");

        overkillEffectPS.Play();
    }
}
