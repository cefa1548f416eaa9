/*
 * Builds the player side of a battle and restores battle state from a saved snapshot. The
 * InitPlayerCharacter coroutine clears the player slots and loads each party character's bundle,
 * waiting for it, before NewPlayerCharacter spawns the character. It then preloads effects, fills
 * abilities and leader, assist and terrain skills, recalculates attributes and resets HP/SP, and
 * only then sets playerInitOk. The shared state is charObject (indexed by side, then slot; index 0
 * holds the player side here), the per-slot charButton, leaderSkillInstanceArray and
 * terrainSkillInstanceList. The ApplyGlobalSkill overrides feed those skills into attribute
 * processing, and OnCharDisable/OnCharEnable drop or rebuild leader skills as their source
 * characters leave or return.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
    /// <summary>
    /// Rebuilds the carried item list only for a fresh battle. When snapshotLoaded is set,
    /// itemCarry and itemUsed are left as they already are. In both cases it then creates one
    /// button per item slot, showing whatever count itemCarry holds.
    /// </summary>
    public void InitItemButton()
    {
        // fill up the item instance list

        if (!snapshotLoaded)
        {
            // Each slot is reset to empty first. A slot whose global item ID is zero, negative or
            // not found in the item table therefore ends with ID 0 and count 0.
            for (int iSlot = 0; iSlot < AS_Define.MAX_BATTLE_ITEM_LIST; iSlot++)
            {
                itemUsed[iSlot] = 0;
                itemCarry[iSlot].itemID = 0;
                itemCarry[iSlot].count = 0;

                int itemID = AS_GlobalData.Instance.itemCarryID[iSlot];
                if (itemID > 0)
                {
                    AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find(itemID);
                    if (itemDefine != null)
                    {
                        // valid item?
                        AS_ItemData itemData = AS_GlobalData.Instance.GetItemData(itemID);
                        // The ID and count come from the player's owned item data for that ID, not
                        // from the carry list itself.
                        itemCarry[iSlot].itemID = itemData.itemID;
                        itemCarry[iSlot].count = itemData.count;
                        // The count is clamped only when the owned entry is a real item with a
                        // positive count. For example, owning 15 of an item whose maxCarry is 10
                        // gives a carried count of 10.
                        if (itemData.itemID != 0 && itemData.count > 0)
                        {
                            // clamp to max item carry
                            if (itemCarry[iSlot].count > itemDefine.maxCarry)
                            {
                                itemCarry[iSlot].count = itemDefine.maxCarry;
                            }
                        }
                    }
                }
            }
        }

        // init item button ui
        for (int iSlot = 0; iSlot < AS_Define.MAX_BATTLE_ITEM_LIST; iSlot++)
        {
            // Every slot gets a freshly instantiated button, including slots that carry nothing.
            itemButton[iSlot] = null;

            int itemID = AS_GlobalData.Instance.itemCarryID[iSlot];
            // Slots with no positive item ID get the dummy define instead of a table lookup, so
            // SetInfo is handed that define for empty slots.
            AS_ItemDefine itemDefine = AS_ItemDefine.GetDummy();
            if (itemID > 0) itemDefine = AS_ItemDataDefine.GetInstance().Find(itemID);

            itemButton[iSlot] = UnityEngine.Object.Instantiate(itemButtonPrefab) as UnityEngine.GameObject;
            itemButton[iSlot].transform.parent = itemBG.transform;
            // Buttons sit in a row under itemBG, starting at x = -420 and stepping by PANEL_OPEN_Y
            // per slot. Slot 2, for example, lands at -420 + 2 * PANEL_OPEN_Y.
            itemButton[iSlot].transform.localPosition = new UnityEngine.Vector3(-420 + (PANEL_OPEN_Y * iSlot), 0, 0);

            AS_BattleItemClass itemClass = itemButton[iSlot].GetComponent<AS_BattleItemClass>();
            itemClass.itemSpriteCollection = itemSpriteCollection;
            itemClass.SetInfo(itemID, itemCarry[iSlot].count, itemDefine);
        }
    }

    /// <summary>
    /// Does nothing when abilities are globally disabled, so existing ability lists stay untouched.
    /// Otherwise, for every living character on the given side, it replaces the ability list with
    /// the defines looked up from the character definition's ability IDs. Dead characters keep
    /// whatever list they had.
    /// </summary>
    public void InitAllAbility(AS_Side iSide)
    {
        if (!AS_GlobalData.Instance.abilityEnabled) return;

        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[(int)iSide, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[(int)iSide, iSlot].GetComponent<AS_BattleCharacterClass>();
                if (battleChar.NotDead())
                {
                    // Clearing first keeps a second call from appending duplicate abilities.
                    battleChar.abilityList.Clear();
                    foreach (int abilityID in battleChar.charDefine.abilityList)
                    {
                        AS_AbilityDefine abilityDefine = AS_AbilityTable.Instance.GetAbilityDefine(abilityID);
                        battleChar.abilityList.Add(abilityDefine);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the leader and assist characters and builds their leader skill instances, then splits
    /// each living player character's terrain skill into either a shared ally-wide instance or a
    /// skill kept on the character itself. Both leader entries and both character references start
    /// as null, so a missing leader or assist simply leaves its entry empty.
    /// </summary>
    public void InitPlayerSkill()
    {
        // leaderSkillInstanceArray[0] is leader leaderSkill
        // leaderSkillInstanceArray[1] is assist leaderSkill
        leaderSkillInstanceArray[(int)AS_LeaderSkillType.LEADER] = null;
        leaderSkillInstanceArray[(int)AS_LeaderSkillType.ASSIST] = null;
        leaderBattleChar = null;
        assistBattleChar = null;

        int curParty = AS_GlobalData.Instance.curParty;

        // get leader any assist slot
        int leaderSlot = AS_GlobalData.Instance.partyData[curParty].charLeader;
        // The friend slot recorded in the party data is where the assist character is placed.
        int assistSlot = AS_GlobalData.Instance.partyData[curParty].friendSlot;
        // With a snapshot, the flags stored per character override the party data. If several
        // entries carry a flag, the last one in the list wins.
        if (snapshotLoaded)
        {
            foreach (AS_CharSnapshot charSnapshot in snapshot.charList)
            {
                if (charSnapshot.isLeader) leaderSlot = charSnapshot.Slot;
                if (charSnapshot.isAssist) assistSlot = charSnapshot.Slot;
            }
        }

        // A negative slot means no leader. The leader character is recorded even when it has no
        // leader skill, so OnCharDisable/OnCharEnable can still recognise it.
        if (leaderSlot >= 0 && charObject[0, leaderSlot] != null)
        {
            AS_BattleCharacterClass charClass = charObject[0, leaderSlot].GetComponent<AS_BattleCharacterClass>();

            // leader char leaderSkill
            int leaderSkillID = charClass.charDefine.leaderSkill;
            // A leaderSkill of zero or less means the character has no leader skill, and the
            // LEADER entry stays null.
            if (leaderSkillID > 0)
            {
                AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(leaderSkillID);
                leaderSkillInstanceArray[(int)AS_LeaderSkillType.LEADER] = new AS_SkillInstance(charClass, skillDefine);
            }

            leaderBattleChar = charClass;
        }

        if (assistSlot >= 0 && charObject[0, assistSlot] != null)
        {
            assistBattleChar = charObject[0, assistSlot].GetComponent<AS_BattleCharacterClass>();
        }

        // This is the same rule as for the leader: the assist reference is kept even without a
        // skill, and the ASSIST entry is set only for a positive skill ID.
        if (assistBattleChar != null)
        {
            // assist char leaderSkill
            int leaderSkillID = assistBattleChar.charDefine.leaderSkill;
            if (leaderSkillID > 0)
            {
                AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(leaderSkillID);
                leaderSkillInstanceArray[(int)AS_LeaderSkillType.ASSIST] = new AS_SkillInstance(assistBattleChar, skillDefine);
            }
        }

        // terrainSkill assigned to char
        terrainSkillInstanceList.Clear();
        // Only living player characters get terrain skills. The shared list is cleared beforehand,
        // so repeated calls do not stack instances.
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[(int)(AS_Side.OUR), iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[(int)(AS_Side.OUR), iSlot].GetComponent<AS_BattleCharacterClass>();
                if (battleChar.NotDead())
                {
                    if (battleChar.terrainSkillID <= 0)
                    {
                        // An invalid ID is only logged; the lookup below still runs with it.
                        AS_Log.Error("ERROR: InitPlayerSkill: invalid terrainSkillID: charID:" +
                            battleChar.charID + ", terrainSkillID:" + battleChar.terrainSkillID);
                    }
                    AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(battleChar.terrainSkillID);
                    int skillLevel = battleChar.terrainSkillLevel;
                    // Skills that target allies go into terrainSkillInstanceList, which the
                    // ApplyGlobalSkill methods apply to every character passed in. Any other
                    // target type stays on the character as selfTerrainSkill.
                    if (skillDefine.targetType == AS_SkillTargetType.ALLY)
                    {
                        // This clears a self skill left over from an earlier call, so the
                        // character does not hold both kinds.
                        battleChar.selfTerrainSkill = null;
                        terrainSkillInstanceList.Add(new AS_TerrainSkillInstance(battleChar, skillDefine, skillLevel));
                    }
                    else
                    {
                        battleChar.selfTerrainSkill = new AS_TerrainSkillInstance(battleChar, skillDefine, skillLevel);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called when a character dies or escapes. If that character is the leader or the assist, its
    /// leader skill entry is dropped and attributes are recalculated. Nothing changes when
    /// keepLeaderSkillEnabled is set. A character that is both leader and assist loses both
    /// entries.
    /// </summary>
    public override void OnCharDisable(AS_BattleCharacterClass battleChar)
    {
        if (AS_GlobalData.Instance.keepLeaderSkillEnabled) return;

        // clear leaderSkill
        // 1. OnCharDisable() called when dead or escape
        // 2. only clear leaderSkill source char is dead, if it is in boss stage
        bool skipUpdate = false;
        // Characters are matched by reference against those recorded in InitPlayerSkill.
        if (battleChar == leaderBattleChar)
        {
            leaderSkillInstanceArray[(int)AS_LeaderSkillType.LEADER] = null;
            skipUpdate = true;
        }
        if (battleChar == assistBattleChar)
        {
            leaderSkillInstanceArray[(int)AS_LeaderSkillType.ASSIST] = null;
            skipUpdate = true;
        }

        // update all
        if (skipUpdate)
        {
            // The name stands as written: skipUpdate being true means an update is needed. Both
            // sides are recalculated, then the HP/SP shown on the player buttons is refreshed.
            RecalculateAttribute(AS_Side.OUR);
            RecalculateAttribute(AS_Side.ENEMY);

            RefershBattleButton();
        }
    }

    /// <summary>
    /// Mirrors OnCharDisable for a character that returns. The leader skill entry is rebuilt from
    /// the character definition, then both sides are recalculated. If the character has no positive
    /// leaderSkill, its entry keeps its current value, which is null after a disable.
    /// </summary>
    public override void OnCharEnable(AS_BattleCharacterClass battleChar)
    {
        if (AS_GlobalData.Instance.keepLeaderSkillEnabled) return;

        bool skipUpdate = false;
        // As in InitPlayerSkill, the skill is re-created only when leaderSkill > 0.
        if (battleChar == leaderBattleChar)
        {
            int leaderSkillID = battleChar.charDefine.leaderSkill;
            if (leaderSkillID > 0)
            {
                AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(leaderSkillID);
                leaderSkillInstanceArray[(int)AS_LeaderSkillType.LEADER] = new AS_SkillInstance(battleChar, skillDefine);
            }
            // The recalculation runs even when no skill was rebuilt, because the character itself
            // matched.
            skipUpdate = true;
        }
        if (battleChar == assistBattleChar)
        {
            int leaderSkillID = battleChar.charDefine.leaderSkill;
            if (leaderSkillID > 0)
            {
                AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(leaderSkillID);
                leaderSkillInstanceArray[(int)AS_LeaderSkillType.ASSIST] = new AS_SkillInstance(battleChar, skillDefine);
            }
            skipUpdate = true;
        }

        // update all
        if (skipUpdate)
        {
            RecalculateAttribute(AS_Side.OUR);
            RecalculateAttribute(AS_Side.ENEMY);

            RefershBattleButton();
        }
    }

    /// <summary>
    /// Applies the always-on part of every active global skill to one character, in a fixed order:
    /// the LEADER entry, then the ASSIST entry, then each ally terrain skill in list order. Each
    /// one gets the same processOrder, and null leader entries are skipped.
    /// </summary>
    public override void ApplyGlobalSkillAlwaysModifier(AS_BattleCharacterClass battleChar, AS_ModifierProcessOrder processOrder)
    {
        // apply leaderSkill
        for (int iSide = 0; iSide < 2; iSide++)
        {
            // The loop index walks array positions 0 and 1, the leader and assist entries, not
            // battle sides.
            if (leaderSkillInstanceArray[iSide] != null)
            {
                leaderSkillInstanceArray[iSide].ApplyAlways(battleChar, processOrder);
            }
        }

        // apply terrain skill
        foreach (AS_SupportInstance supportInstance in terrainSkillInstanceList)
        {
            supportInstance.ApplyAlways(battleChar, processOrder);
        }
    }

    /// <summary>
    /// Same order and null rule as ApplyGlobalSkillAlwaysModifier, but runs the per-turn part of
    /// each global skill on the character.
    /// </summary>
    public override void ApplyGlobalSkillTurnModifier(AS_BattleCharacterClass battleChar)
    {
        // apply leaderSkill
        for (int iSide = 0; iSide < 2; iSide++)
        {
            if (leaderSkillInstanceArray[iSide] != null)
            {
                leaderSkillInstanceArray[iSide].ApplyTurn(battleChar);
            }
        }

        // apply terrain skill
        foreach (AS_SupportInstance supportInstance in terrainSkillInstanceList)
        {
            supportInstance.ApplyTurn(battleChar);
        }
    }

    /// <summary>
    /// Same order and null rule again, running the per-section part of each global skill.
    /// </summary>
    public override void ApplyGlobalSkillSectionModifier(AS_BattleCharacterClass battleChar)
    {
        // apply leaderSkill
        for (int iSide = 0; iSide < 2; iSide++)
        {
            if (leaderSkillInstanceArray[iSide] != null)
            {
                leaderSkillInstanceArray[iSide].ApplySection(battleChar);
            }
        }

        // apply terrain skill
        foreach (AS_SupportInstance supportInstance in terrainSkillInstanceList)
        {
            supportInstance.ApplySection(battleChar);
        }
    }

    /// <summary>
    /// Resets HP/SP for every occupied player slot, dead or alive, since there is no NotDead check
    /// here.
    /// </summary>
    private void ResetPlayerHPSP()
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[0, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>();
                battleChar.ResetHPSP();
            }
        }
    }

    /// <summary>
    /// The enemy counterpart of ResetPlayerHPSP, using side index 1.
    /// </summary>
    private void ResetEnemyHPSP()
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[1, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[1, iSlot].GetComponent<AS_BattleCharacterClass>();
                battleChar.ResetHPSP();
            }
        }
    }

    /// <summary>
    /// Revives every occupied player slot first, so the NotDead check in the second pass succeeds
    /// for them. Each surviving character then has its attributes finalized, HP/SP reset, SP filled
    /// and its button display refreshed.
    /// </summary>
    private void ContinueRegenPlayerCharacter()
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[0, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>();
                battleChar.Revive(true);
            }
        }
        int iSide = 0;
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[iSide, iSlot] != null)
            {
                // init char BattleAttribute (level, offset)
                AS_BattleCharacterClass battleChar = charObject[iSide, iSlot].GetComponent<AS_BattleCharacterClass>();
                if (battleChar.NotDead())
                {
                    battleChar.FinalizeAttribute();

                    // The reset comes after FinalizeAttribute, so it works on the finalized
                    // attributes.
                    battleChar.ResetHPSP();
                    battleChar.FillSP(); // check and fill

                    if (charButton[iSlot] != null)
                    {
                        charButton[iSlot].GetComponent<AS_BattleButtonClass>().UpdateHPSP();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets every existing character button to the same enabled state, regardless of character
    /// condition, and hides the action hint.
    /// </summary>
    public void EnablePlayerInput(bool isEnable)
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charButton[iSlot] != null)
            {
                charButton[iSlot].GetComponent<AS_BattleButtonClass>().Enable(isEnable);
            }
        }

        // hide hint
        actionHint.GetComponent<AS_ActionHint>().Hide();
    }

    /// <summary>
    /// Unlike EnablePlayerInput, each button is enabled according to whether its own character can
    /// input an action. Slots without both a button and a character are left alone.
    /// </summary>
    public void RestorePlayerInput()
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charButton[iSlot] != null && charObject[0, iSlot] != null)
            {
                bool enable = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>().CanInputAction();
                charButton[iSlot].GetComponent<AS_BattleButtonClass>().Enable(enable);
            }
        }

        // hide hint
        actionHint.GetComponent<AS_ActionHint>().Hide();
    }

    /// <summary>
    /// Used while an item is selected, to enable only the characters it can be used on. A character
    /// qualifies when both target condition checks pass and it is not already using an item with
    /// the same ID. With no item selected, every button is disabled instead.
    /// </summary>
    public void EnableItemTargetButton()
    {
        if (itemButtonSelected != null)
        {
            AS_ItemDefine itemDefine = itemButtonSelected.itemDefine;
            for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
            {
                if (charButton[iSlot] != null && charObject[0, iSlot] != null)
                {
                    AS_BattleCharacterClass battleChar = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>();

                    // is item usable with target char?
                    bool usable = false;
                    if (itemDefine != null)
                    {
                        // A null define leaves usable false, so every button ends up disabled and
                        // without an arrow.
                        usable = itemDefine.CheckTargetCondition(battleChar) && itemDefine.CheckTargetOrCondition(battleChar);
                    }

                    // is item used before?
                    bool used = itemDefine != null && battleChar.IsUsingItem(itemDefine.ID);

                    // The enabled state and the arrow always follow the same value.
                    charButton[iSlot].GetComponent<AS_BattleButtonClass>().Enable(usable && !used);

                    // reset arrow
                    charButton[iSlot].GetComponent<AS_BattleButtonClass>().SetItemArrow(usable && !used);
                }
            }

            // hide hint
            actionHint.GetComponent<AS_ActionHint>().Hide();
        }
        else
        {
            EnablePlayerInput(false);
        }
    }

    // refresh single type arrow for each char
    public void UpdateButtonElementArrow()
    {
        // A targetSelected of -1 means no enemy is targeted. Otherwise the arrow on each player
        // button shows that character's element power against the selected enemy.
        if (targetSelected != -1 && charObject[1, targetSelected] != null)
        {
            AS_BattleCharacterClass enemy = charObject[1, targetSelected].GetComponent<AS_BattleCharacterClass>();
            for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
            {
                if (charButton[iSlot] != null && charObject[0, iSlot] != null)
                {
                    float elementPower = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>().GetElementPower(enemy);
                    charButton[iSlot].GetComponent<AS_BattleButtonClass>().SetElementArrow(elementPower);
                }
            }
        }
        else
        {
            for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
            {
                if (charButton[iSlot] != null && charObject[0, iSlot] != null)
                {
                    // With no valid target, every arrow is set to the neutral value 1.0.
                    charButton[iSlot].GetComponent<AS_BattleButtonClass>().SetElementArrow(1.0f);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes only the HP/SP display on each existing button; it changes no enabled state.
    /// </summary>
    public void RefershBattleButton()
    {
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charButton[iSlot] != null)
            {
                charButton[iSlot].GetComponent<AS_BattleButtonClass>().UpdateHPSP();
            }
        }
    }

    // cut party member over MAX_PARTY_MEMBER if any
    public void ValidateParty()
    {
        // Works directly on the current party in global data, so any removal persists beyond this
        // battle.
        int curParty = AS_GlobalData.Instance.curParty;
        int charLeader = AS_GlobalData.Instance.partyData[curParty].charLeader;

        int memberCount = 0;
        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            int charUID = AS_GlobalData.Instance.partyData[curParty].charUID[iSlot];
            if (charUID > 0)
            {
                memberCount++;
            }
        }

        // Trims from the highest slot downward, never the leader slot, until the count fits. Say
        // the slots are 0 to 5, all filled, the limit is five and the leader is in slot 5. Slot 5
        // is skipped, slot 4 is cleared, the count drops to five and the loop stops.
        if (memberCount > AS_Define.MAX_PARTY_MEMBER)
        {
            AS_Log.Warning("party member over MAX_PARTY_MEMBER");

            for (int iSlot = AS_BattleDefine.MAX_BATTLE_SLOT - 1; iSlot >= 0; iSlot--)
            {
                if (AS_GlobalData.Instance.partyData[curParty].charUID[iSlot] > 0 && iSlot != charLeader)
                {
                    AS_GlobalData.Instance.partyData[curParty].charUID[iSlot] = 0;
                    memberCount--;
                    if (memberCount <= AS_Define.MAX_PARTY_MEMBER)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Coroutine that spreads setup over several frames. playerInitOk stays false until the very
    /// end, so other code can poll it. All player slots are cleared first. Characters then come
    /// either from the current party plus the assist, or from the snapshot list, and each one waits
    /// for its bundle before it is created.
    /// </summary>
    public IEnumerator InitPlayerCharacter()
    {
        playerInitOk = false;

        yield return null;

        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            // Removes each player slot one at a time, yielding a frame after each removal.
            RemoveChar(0, iSlot);
            yield return null;
        }

        // 3.init party player char
        if (!snapshotLoaded)
        {
            int curParty = AS_GlobalData.Instance.curParty;
            int leaderSlot = AS_GlobalData.Instance.partyData[curParty].charLeader;
            for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
            {
                int charUID = AS_GlobalData.Instance.partyData[curParty].charUID[iSlot];
                // A UID of zero or less marks an empty party slot. A UID with no matching
                // character data is skipped silently.
                if (charUID > 0)
                {
                    AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(charUID);
                    if (charData != null)
                    {
                        // preload bundle
                        int charID = charData.ID;
                        bundleLoader.Reset();
                        bundleLoader.Load(charID);
                        // The do-while always yields at least one frame, even if the bundle is
                        // already loaded.
                        do
                        {
                            yield return null;
                        } while (!bundleLoader.Loaded);

                        // create
                        GameObject newObject = NewPlayerCharacter(iSlot, charData, charUID);
                        AS_BattleCharacterClass battleChar = newObject.GetComponent<AS_BattleCharacterClass>();
                        // In this path the leader flag comes from matching the party's leader
                        // slot.
                        battleChar.isLeader = (leaderSlot == iSlot);
                        yield return null;
                    }
                }
            }

            // assist char
            if (AS_GlobalData.Instance.curAssist != null && AS_GlobalData.Instance.curAssist.data.leaderChar.ID > 0)
            {
                // The assist character is placed at the party's friend slot. It gets UID 0 because
                // it is not one of the player's own characters.
                int iSlot = AS_GlobalData.Instance.partyData[curParty].friendSlot;

                // preload bundle
                int charID = AS_GlobalData.Instance.curAssist.data.leaderChar.ID;
                bundleLoader.Reset();
                bundleLoader.Load(charID);
                do
                {
                    yield return null;
                } while (!bundleLoader.Loaded);

                // create
                GameObject newObject = NewPlayerCharacter(iSlot, AS_GlobalData.Instance.curAssist.data.leaderChar, 0);
                AS_BattleCharacterClass battleChar = newObject.GetComponent<AS_BattleCharacterClass>();
                battleChar.isAssist = true;
                yield return null;
            }
        }
        else
        {
            // load from snapshot
            foreach (AS_CharSnapshot charSnapshot in snapshot.charList)
            {
                // player char
                if (charSnapshot.UID > 0)
                {
                    int charUID = charSnapshot.UID;
                    int iSlot = charSnapshot.Slot;
                    AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(charUID);
                    if (charData != null)
                    {
                        int charID = charData.ID;
                        bundleLoader.Reset();
                        bundleLoader.Load(charID);
                        do
                        {
                            yield return null;
                        } while (!bundleLoader.Loaded);

                        // create
                        GameObject newObject = NewPlayerCharacter(iSlot, charData, charUID);
                        AS_BattleCharacterClass battleChar = newObject.GetComponent<AS_BattleCharacterClass>();
                        battleChar.isLeader = charSnapshot.isLeader;
                        yield return null;
                    }
                }
                // assist char
                else if (charSnapshot.isAssist && AS_GlobalData.Instance.curAssist != null && AS_GlobalData.Instance.curAssist.data.leaderChar.ID > 0)
                {
                    int iSlot = charSnapshot.Slot;

                    // preload bundle
                    int charID = AS_GlobalData.Instance.curAssist.data.leaderChar.ID;
                    bundleLoader.Reset();
                    bundleLoader.Load(charID);
                    do
                    {
                        yield return null;
                    } while (!bundleLoader.Loaded);

                    // create
                    GameObject newObject = NewPlayerCharacter(iSlot, AS_GlobalData.Instance.curAssist.data.leaderChar, 0);
                    AS_BattleCharacterClass battleChar = newObject.GetComponent<AS_BattleCharacterClass>();
                    battleChar.isAssist = true;
                    yield return null;
                }
            }
        }

        // preload player sfx, throw sfx
        PreloadAllSkillEffect((int)AS_Side.OUR, 2);
        PreloadAllSkillEffect((int)AS_Side.OUR, 1);

        // 3.5 preload Sfx, Appearance
        PreloadOverkillDrop(2);
        PreloadHitText(8);
        LoadParticlePrefab(SP_FULL_EFFECT, particlePrefabMap);
        LoadParticlePrefab(HEALING_EFFECT, particlePrefabMap);

        // 4.init player char skill
        // 4.1 ability
        InitAllAbility(AS_Side.OUR);
        // 4.2 skill
        InitPlayerSkill(); // assigned leaderskill

        // 5. init player char BattleAttribute (level, offset)
        RecalculateAttribute(AS_Side.OUR);

        // 6. reset to max SP
        ResetPlayerHPSP();

        playerInitOk = true;
    }

    /// <summary>
    /// Rebuilds the player's active skill and item effects from the snapshot, then overwrites each
    /// character's live state with the saved values. The order matters: attributes are recalculated
    /// and HP/SP reset first, and only afterwards are the saved HP and SP written, so the reset
    /// does not wipe them. Does nothing without a loaded snapshot.
    /// </summary>
    private void RestorePlayerSkillSnapshot()
    {
        if (snapshotLoaded)
        {
            foreach (AS_SkillSnapshot skillSnapshot in snapshot.playerSkillList)
            {
                // Type 4 entries are item effects, rebuilt from the item ID alone with no source
                // character.
                if (skillSnapshot.type == 4)
                {
                    AS_ItemInstance itemInstance = new AS_ItemInstance(skillSnapshot.ID);
                    itemInstance.maxTurn = skillSnapshot.maxTurn;
                    itemInstance.curTurn = skillSnapshot.curTurn;
                    AddSuperSkillInstance(AS_Side.OUR, itemInstance);
                    AddSkillInstanceByTargetList(skillSnapshot.targetSlot, AS_Side.OUR, itemInstance);
                }
                else
                {
                    AS_BattleCharacterClass charClass = null;
                    // The source character stays null when the saved side or slot is -1, or when
                    // that slot is now empty.
                    if (skillSnapshot.sourceSide != -1 && skillSnapshot.sourceSlot != -1 && charObject[skillSnapshot.sourceSide, skillSnapshot.sourceSlot] != null)
                    {
                        charClass = charObject[skillSnapshot.sourceSide, skillSnapshot.sourceSlot].GetComponent<AS_BattleCharacterClass>();
                    }

                    AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(skillSnapshot.ID);
                    AS_SkillInstance skillInstance = null;
                    // Type 2 rebuilds only the skill's pre-function and type 3 only its
                    // post-function. Both keep the skill's ID and are tagged with the matching
                    // support type. Any other type uses the full skill define.
                    if (skillSnapshot.type == 2)
                    {
                        skillInstance = new AS_SkillInstance(charClass, skillDefine.preFunction);
                        skillInstance.ID = skillDefine.ID;
                        skillInstance.supportType = AS_SupportInstanceType.PRE_SKILL;
                    }
                    else if (skillSnapshot.type == 3)
                    {
                        skillInstance = new AS_SkillInstance(charClass, skillDefine.postFunction);
                        skillInstance.ID = skillDefine.ID;
                        skillInstance.supportType = AS_SupportInstanceType.POST_SKILL;
                    }
                    else
                    {
                        skillInstance = new AS_SkillInstance(charClass, skillDefine);
                    }

                    // Saved turn counters are copied over so the effect resumes with the duration
                    // it had left.
                    skillInstance.maxTurn = skillSnapshot.maxTurn;
                    skillInstance.curTurn = skillSnapshot.curTurn;
                    AddSuperSkillInstance(AS_Side.OUR, skillInstance);
                    AddSkillInstanceByTargetList(skillSnapshot.targetSlot, AS_Side.OUR, skillInstance);
                }
            }

            // initial attribute
            RecalculateAttribute(AS_Side.OUR);
            ResetPlayerHPSP();

            // load char properties
            foreach (AS_CharSnapshot charSnapshot in snapshot.charList)
            {
                int charUID = charSnapshot.UID;
                int iSlot = charSnapshot.Slot;

                // player char
                if (charObject[0, iSlot] != null)
                {
                    AS_BattleCharacterClass battleChar = charObject[0, iSlot].GetComponent<AS_BattleCharacterClass>();
                    battleChar.HP = charSnapshot.HP;
                    battleChar.SP = charSnapshot.SP;
                    // The saved charge flag is stored as an integer, and any non-zero value means
                    // charging.
                    battleChar.isCharge = (charSnapshot.isCharge == 0) ? false : true;
                    battleChar.normalAction = charSnapshot.normalAction;
                    battleChar.normalSkill = charSnapshot.normalSkill;
                    battleChar.mode = charSnapshot.mode;
                    battleChar.barrier = charSnapshot.barrier;
                    battleChar.barrierEffect = charSnapshot.barrierEffect;
                    battleChar.OnHPEvent();

                    // icons
                    UpdateBuffIcon(battleChar);

                    // animation state
                    if (battleChar.HP <= 0)
                    {
                        battleChar.xScale = 0;
                        battleChar.UpdateScale();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The enemy counterpart of RestorePlayerSkillSnapshot, with the same type rules and order. It
    /// also restores each enemy's turn action count, turn action maximum and next move.
    /// </summary>
    private void RestoreEnemySkillSnapshot()
    {
        if (snapshotLoaded)
        {
            foreach (AS_SkillSnapshot skillSnapshot in snapshot.enemySkillList)
            {
                if (skillSnapshot.type == 4)
                {
                    AS_ItemInstance itemInstance = new AS_ItemInstance(skillSnapshot.ID);
                    itemInstance.maxTurn = skillSnapshot.maxTurn;
                    itemInstance.curTurn = skillSnapshot.curTurn;
                    AddSuperSkillInstance(AS_Side.ENEMY, itemInstance);
                    AddSkillInstanceByTargetList(skillSnapshot.targetSlot, AS_Side.ENEMY, itemInstance);
                }
                else
                {
                    AS_BattleCharacterClass charClass = null;
                    if (skillSnapshot.sourceSide != -1 && skillSnapshot.sourceSlot != -1 && charObject[skillSnapshot.sourceSide, skillSnapshot.sourceSlot] != null)
                    {
                        charClass = charObject[skillSnapshot.sourceSide, skillSnapshot.sourceSlot].GetComponent<AS_BattleCharacterClass>();
                    }

                    AS_SkillDefine skillDefine = AS_SkillTable.Instance.GetSkillDefine(skillSnapshot.ID);
                    AS_SkillInstance skillInstance = null;
                    if (skillSnapshot.type == 2)
                    {
                        skillInstance = new AS_SkillInstance(charClass, skillDefine.preFunction);
                        skillInstance.ID = skillDefine.ID;
                        skillInstance.supportType = AS_SupportInstanceType.PRE_SKILL;
                    }
                    else if (skillSnapshot.type == 3)
                    {
                        skillInstance = new AS_SkillInstance(charClass, skillDefine.postFunction);
                        skillInstance.ID = skillDefine.ID;
                        skillInstance.supportType = AS_SupportInstanceType.POST_SKILL;
                    }
                    else
                    {
                        skillInstance = new AS_SkillInstance(charClass, skillDefine);
                    }

                    skillInstance.maxTurn = skillSnapshot.maxTurn;
                    skillInstance.curTurn = skillSnapshot.curTurn;
                    AddSuperSkillInstance(AS_Side.ENEMY, skillInstance);
                    AddSkillInstanceByTargetList(skillSnapshot.targetSlot, AS_Side.ENEMY, skillInstance);
                }
            }

            // initial attribute
            RecalculateAttribute(AS_Side.ENEMY);
            ResetEnemyHPSP();

            // load char properties
            foreach (AS_CharSnapshot charSnapshot in snapshot.enemyList)
            {
                // Enemies are matched to their saved slot on side index 1. Snapshot entries whose
                // slot is empty are skipped.
                int iSlot = charSnapshot.Slot;

                if (charObject[1, iSlot] != null)
                {
                    AS_BattleCharacterClass battleChar = charObject[1, iSlot].GetComponent<AS_BattleCharacterClass>();
                    battleChar.HP = charSnapshot.HP;
                    battleChar.SP = charSnapshot.SP;
                    battleChar.isCharge = (charSnapshot.isCharge == 0) ? false : true;
                    battleChar.normalAction = charSnapshot.normalAction;
                    battleChar.normalSkill = charSnapshot.normalSkill;
                    battleChar.mode = charSnapshot.mode;
                    battleChar.barrier = charSnapshot.barrier;
                    battleChar.barrierEffect = charSnapshot.barrierEffect;
                    battleChar.turnActionCount = charSnapshot.turnActionCount;
                    battleChar.turnActionMax = charSnapshot.turnActionMax;
                    battleChar.nextMove = charSnapshot.nextMove;
                    battleChar.OnHPEvent();

                    // icons
                    UpdateBuffIcon(battleChar);

                    // animation state
                    if (battleChar.HP <= 0)
                    {
                        battleChar.xScale = 0;
                        battleChar.UpdateScale();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts the effect objects needed for the given action ID by every character on one side,
    /// then batch-preloads them into that side's prefab maps, pools and group. The counters and
    /// hitDropTotal are reset first, so each call covers only this side and action.
    /// </summary>
    private void PreloadAllSkillEffect(int side, int actionID)
    {
        toPreloadEffectCount.Clear();
        toPreloadParticleCount.Clear();
        hitDropTotal = 0;

        for (int iSlot = 0; iSlot < AS_BattleDefine.MAX_BATTLE_SLOT; iSlot++)
        {
            if (charObject[side, iSlot] != null)
            {
                AS_BattleCharacterClass battleChar = charObject[side, iSlot].GetComponent<AS_BattleCharacterClass>();
                CountSkillEffectObject(battleChar.charID, actionID, battleChar.charDefine);
            }
        }

        // The player side uses the shared effect pools; any other side value uses the enemy pools.
        if (side == (int)AS_Side.OUR)
        {
            // batch preload smsFile in toPreloadEffectCount
            BatchPreloadSMEffect(effectPrefabMap, effectPool, effectGroup);

            // batch preload particle in toPreloadParticleCount
            BatchPreloadParticle(particlePrefabMap, particlePool, effectGroup);
        }
        else
        {
            // batch preload smsFile in toPreloadEffectCount
            BatchPreloadSMEffect(enemyEffectPrefabMap, enemyEffectPool, enemyEffectGroup);

            // batch preload particle in toPreloadParticleCount
            BatchPreloadParticle(enemyParticlePrefabMap, enemyParticlePool, enemyEffectGroup);
        }

        // batch preload overkill drop
        BatchPreloadHitNumDrop();
    }

    /// <summary>
    /// Spawns a player character in a slot and sets its level, stats, types and terrain modifier,
    /// then attaches a buff icon. It returns null and logs when the character data is null or the
    /// character fails to load.
    /// </summary>
    public GameObject NewPlayerCharacter(int iSlot, AS_CharData charData, int charUID)
    {
        if (charData == null)
        {
            AS_Log.Error("ERROR: CharData not exist for UID: " + charUID);
            return null;
        }

        // some static property
        int charID = charData.ID;
        AS_CharacterDefine charDef = AS_CharacterTable.Instance.characterTable[charID];

        // replace and setup
        GameObject newObject = ReplaceChar((int)AS_Side.OUR, iSlot, charID);
        if (newObject == null)
        {
            AS_Log.Error("Error: fail to load char:" + charID);
            return null;
        }
        float centralOffset = -18;
        // This shifts the spawned character 18 units left of where ReplaceChar placed it.
        newObject.transform.localPosition += new Vector3(centralOffset, 0, 0);

        AS_BattleCharacterClass battleChar = newObject.GetComponent<AS_BattleCharacterClass>();
        battleChar.UID = charUID;
        battleChar.charID = charID;

        // An out-of-range level is logged and clamped to between 1 and MAX_LEVEL. The change is
        // written back into charData itself.
        if (charData.level <= 0)
        {
            AS_Log.Error("Error: Char: " + charID + " charUID: " + charUID + " level:" + charData.level);
            charData.level = 1;
        }

        if (charData.level > AS_Define.MAX_LEVEL)
        {
            AS_Log.Error("Error: Char: " + charID + " charUID: " + charUID + " level:" + charData.level);
            charData.level = AS_Define.MAX_LEVEL;
        }

        AS_LevelStat levelStat = AS_LevelTable.Instance.levelTable[charID].stat[charData.level];
        // A stat row with HP of zero or less counts as invalid. The search then falls back to the
        // highest level at or below MAX_LEVEL that has positive HP; for example, a table filled
        // only up to level 40 turns a requested 50 into 40. If no level qualifies, the invalid row
        // is kept.
        if (levelStat.HP <= 0)
        {
            AS_Log.Error("Error: Char: " + charID + " charUID: " + charUID + " level: " + charData.level + " Invalid stat");
            for (int level = AS_Define.MAX_LEVEL; level >= 1; level--)
            {
                if (AS_LevelTable.Instance.levelTable[charID].stat[level].HP > 0)
                {
                    charData.level = level;
                    levelStat = AS_LevelTable.Instance.levelTable[charID].stat[charData.level];
                    AS_Log.Error("Update Char: " + charID + " charUID: " + charUID + " to level: " + charData.level);
                    break;
                }
            }
        }
        battleChar.level = charData.level;
        battleChar.terrainSkillID = charData.terrainSkillID;
        battleChar.terrainSkillLevel = charData.terrainSkillLevel;

        battleChar.InitAttribute(levelStat, charData);
        battleChar.type1 = charDef.type1;
        battleChar.element1 = charDef.element1;
        battleChar.race = charDef.race;
        battleChar.race2 = charDef.race2;

        // The terrain modifier is chosen per slot, so moving a character to another slot changes
        // which modifier it gets.
        battleChar.SetTerrainModifier(terrainModifier[iSlot]);
        // show terrain arrow
        if (charButton[iSlot] != null)
        {
            charButton[iSlot].GetComponent<AS_BattleButtonClass>().ShowTerrainEffect(terrainModifier[iSlot]);
        }

        // add modifier icon
        float buffIconScale = 0.80f;
        GameObject buffObj = UnityEngine.Object.Instantiate(modifierIconPrefab) as GameObject;
        buffObj.transform.parent = newObject.transform;
        buffObj.transform.localPosition = new Vector3(0, 4.5f, 1);
        // A negative x scale mirrors the icon horizontally, and all axes are scaled to 80 percent.
        buffObj.transform.localScale = new Vector3(-1.0f * buffIconScale, buffIconScale, buffIconScale);
        AS_ModifierIconClass buffIconClass = buffObj.GetComponent<AS_ModifierIconClass>();
        buffIconClass.Reset();
        battleChar.buffIconObject = buffObj;

        return newObject;
    }
}
