/*
 * Holds one item's effect on a battle character, driven by the item data that the constructor
 * looks up by ID. The constructor copies the turn limit and ORs the state bits of every modifier
 * into buffStateType. Each Apply method first runs ConditionValid on the target and then calls
 * Apply on one of the four modifier lists. The target is passed as both the source and the
 * receiver, together with the inherited addPower. IsSectionExpired reports whether any modifier in
 * any of the lists ends with the section.
 */
using System;
using UnityEngine;

[Serializable]
public class AS_ItemInstance : AS_SupportInstance
{
    /// <summary>
    /// Set once in the constructor; every other member reads it, so nothing else works before the
    /// lookup below.
    /// </summary>
    public AS_ItemDefine itemDefine;

    // コンストラクタ
    public AS_ItemInstance(int itemID)
    {
        supportType = AS_SupportInstanceType.AS_ITEM_INSTANCE;
        ID = itemID;

        // An ID of zero or less is only logged; construction still goes on to the lookup with that
        // ID.
        if (itemID <= 0)
        {
            AS_Log.Error("ERROR: new AS_ItemInstance:  itemID: " + itemID);
        }

        itemDefine = AS_ItemDataDefine.GetInstance().Find(itemID);
        maxTurn = itemDefine.maxTurn;

        // Must come after itemDefine is assigned, because it walks the item's modifier lists.
        UpdateBuffState();
    }

    // BuffState を更新
    protected void UpdateBuffState()
    {
        // Bits are only OR'ed in, never cleared, so a list holding POISON (1) and BLEED (2) leaves
        // bits 1|2 = 3 set on top of whatever was already there.
        foreach (AS_Modifier modifier in itemDefine.alwaysModifierList)
        {
            buffStateType |= modifier.stateType;
        }
        foreach (AS_Modifier modifier in itemDefine.turnModifierList)
        {
            buffStateType |= modifier.stateType;
        }
        foreach (AS_Modifier modifier in itemDefine.sectionModifierList)
        {
            buffStateType |= modifier.stateType;
        }
        foreach (AS_Modifier modifier in itemDefine.onceModifierList)
        {
            buffStateType |= modifier.stateType;
        }
    }

    // アイテム種別取得
    public override AS_SkillType GetSkillType()
    {
        return itemDefine.skillType;
    }


    // 発動タイプ取得
    public override AS_SkillApplyType GetApplyType()
    {
        return itemDefine.applyType;
    }


    // 対象条件チェック
    public override bool ConditionValid(AS_BattleCharacterBaseClass targetChar)
    {
        // ターゲット条件(OR)
        bool validTarget = itemDefine.CheckTargetOrCondition(targetChar);
        // If the OR check fails, the AND check is not evaluated at all.
        if (validTarget == false)
        {
            return false;
        }

        // ターゲット条件(AND)
        bool validTargetCondition = itemDefine.CheckTargetCondition(targetChar);

        // The target is valid only when both the OR and the AND conditions pass.
        return validTargetCondition;
    }


    // 開始判定 チェック
    public override bool FirstCheckValid(AS_BattleCharacterBaseClass targetChar)
    {
        // 開始判定 OR
        bool validTarget = itemDefine.CheckFirstCheckOrCondition(targetChar);
        // As in ConditionValid, a failed OR check skips the AND check.
        if (validTarget == false)
        {
            return false;
        }

        // 開始判定 AND
        bool firstCheckCondition = itemDefine.CheckFirstCheckCondition(targetChar);

        return firstCheckCondition;
    }


    // ダメージ計算前、ダメージ計算後、ターン終了後
    // applyTime = AS_ModifierApplyTime.ALWAYS
    public override bool ApplyAlways(AS_BattleCharacterBaseClass targetChar, AS_ModifierProcessOrder processOrder)
    {
        // ターゲット条件
        if (!ConditionValid(targetChar))
        {
            // A target that fails the conditions gets no modifiers, and the caller sees false.
            return false;
        }

        // Only modifiers whose processOrder matches this call run, so the caller walks the same
        // list once per phase and each modifier fires in just one phase.
        foreach (AS_Modifier modifier in itemDefine.alwaysModifierList)
        {
            if (modifier.processOrder == processOrder)
            {
                // Source and receiver are the same character, so ratio modifiers read the target's
                // own stats; for example, AS_PoisonModifier takes targetChar.Atk.
                modifier.Apply(targetChar, targetChar, addPower);
            }
        }

        // Returns true once the conditions held, even when no modifier matched the phase.
        return true;
    }


    // 一回のみ発動
    // applyTime = AS_ModifierApplyTime.ONCE
    public override bool ApplyOnce(AS_BattleCharacterBaseClass targetChar)
    {
        // ターゲット条件
        if (!ConditionValid(targetChar))
        {
            return false;
        }

        foreach (AS_Modifier modifier in itemDefine.onceModifierList)
        {
            // Every once-modifier runs, whatever its processOrder.
            modifier.Apply(targetChar, targetChar, addPower);
        }

        return true;
    }

    // ターン一度の発動
    // applyTime = AS_ModifierApplyTime.TURN
    public override bool ApplyTurn(AS_BattleCharacterBaseClass targetChar)
    {
        if (!ConditionValid(targetChar))
        {
            return false;
        }

        foreach (AS_Modifier modifier in itemDefine.turnModifierList)
        {
            modifier.Apply(targetChar, targetChar, addPower);
        }

        return true;
    }

    // 区間内一度の発動
    public override bool ApplySection(AS_BattleCharacterBaseClass targetChar)
    {
        if (!ConditionValid(targetChar))
        {
            return false;
        }

        foreach (AS_Modifier modifier in itemDefine.sectionModifierList)
        {
            modifier.Apply(targetChar, targetChar, addPower);
        }

        return true;
    }

    // アイテムでは単体IDの代わりにアイテムIDを返す
    public override int GetSingleID()
    {
        // Returns the item data's ID where other instances return a single-unit ID.
        return itemDefine.ID;
    }

    // 効力を終了するか
    public override bool IsSectionExpired()
    {
        // isSectionExpired が true のリストからEffectを探す
        foreach (AS_Modifier modifier in itemDefine.alwaysModifierList)
        {
            // Lists are searched in the order always, turn, section, once, and the first flagged
            // modifier ends the search.
            if (modifier.isSectionExpired)
            {
                return true;
            }
        }

        foreach (AS_Modifier modifier in itemDefine.turnModifierList)
        {
            if (modifier.isSectionExpired)
            {
                return true;
            }
        }

        foreach (AS_Modifier modifier in itemDefine.sectionModifierList)
        {
            if (modifier.isSectionExpired)
            {
                return true;
            }
        }

        foreach (AS_Modifier modifier in itemDefine.onceModifierList)
        {
            if (modifier.isSectionExpired)
            {
                return true;
            }
        }

        // Returns false only when no modifier in any of the four lists has isSectionExpired set.
        return false;
    }
}
