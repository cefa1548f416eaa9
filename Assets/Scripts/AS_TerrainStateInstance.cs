/*
 * Holds one terrain state's effect on a battle character, driven by the terrain data that the
 * constructor looks up by ID. The constructor copies the turn limit and ORs the state bits of
 * every modifier into buffStateType. Each Apply method first runs ConditionValid on the target and
 * then calls Apply on one of the four modifier lists. The target is passed as both the source and
 * the receiver, together with the inherited addPower. IsSectionExpired reports whether any
 * modifier in any of the lists ends with the section, and GetSingleID always returns 0.
 */
using System;
using UnityEngine;

[Serializable]
public class AS_TerrainStateInstance : AS_SupportInstance
{
    /// <summary>
    /// Set once in the constructor; every other member reads it.
    /// </summary>
    public AS_TerrainStateDefine terrainStateDefine;

    // コンストラクタ
    public AS_TerrainStateInstance(int terrainStateID)
    {
        supportType = AS_SupportInstanceType.AS_TERRAIN_STATE_INSTANCE;
        ID = terrainStateID;

        // An ID of zero or less is only logged; the lookup below still runs with it.
        if (terrainStateID <= 0)
        {
            AS_Log.Error("ERROR: new AS_TerrainStateInstance:  terrainStateID: " + terrainStateID);
        }

        terrainStateDefine = AS_TerrainStateTable.Instance.Find(terrainStateID);
        maxTurn = terrainStateDefine.maxTurn;

        // Must follow the lookup, because it reads the terrain data's lists.
        UpdateBuffState();
    }

    // BuffState を更新
    protected void UpdateBuffState()
    {
        // OR only adds bits: a list holding STR_DOWN (32) and DEF_DOWN (64) adds 96, and bits
        // already set stay set.
        foreach (AS_Modifier modifier in terrainStateDefine.alwaysModifierList)
        {
            buffStateType |= modifier.stateType;
        }
        foreach (AS_Modifier modifier in terrainStateDefine.turnModifierList)
        {
            buffStateType |= modifier.stateType;
        }
        foreach (AS_Modifier modifier in terrainStateDefine.sectionModifierList)
        {
            buffStateType |= modifier.stateType;
        }
        foreach (AS_Modifier modifier in terrainStateDefine.onceModifierList)
        {
            buffStateType |= modifier.stateType;
        }
    }

    // 地形効果種別取得
    public override AS_SkillType GetSkillType()
    {
        return terrainStateDefine.skillType;
    }


    // 発動タイプ取得
    public override AS_SkillApplyType GetApplyType()
    {
        return terrainStateDefine.applyType;
    }


    // 対象条件チェック
    public override bool ConditionValid(AS_BattleCharacterBaseClass targetChar)
    {
        // ターゲット条件(OR)
        bool validTarget = terrainStateDefine.CheckTargetOrCondition(targetChar);
        // If the OR check fails, the AND check is skipped.
        if (validTarget == false)
        {
            return false;
        }

        // ターゲット条件(AND)
        bool validTargetCondition = terrainStateDefine.CheckTargetCondition(targetChar);

        // The target is valid only when both the OR and the AND conditions pass.
        return validTargetCondition;
    }


    // 開始判定 チェック
    public override bool FirstCheckValid(AS_BattleCharacterBaseClass targetChar)
    {
        // 開始判定 OR
        bool validTarget = terrainStateDefine.CheckFirstCheckOrCondition(targetChar);
        // As in ConditionValid, a failed OR check skips the AND check.
        if (validTarget == false)
        {
            return false;
        }

        // 開始判定 AND
        bool firstCheckCondition = terrainStateDefine.CheckFirstCheckCondition(targetChar);

        return firstCheckCondition;
    }


    // ダメージ計算前、ダメージ計算後、ターン終了後
    // applyTime = AS_ModifierApplyTime.ALWAYS
    public override bool ApplyAlways(AS_BattleCharacterBaseClass targetChar, AS_ModifierProcessOrder processOrder)
    {
        // ターゲット条件
        if (!ConditionValid(targetChar))
        {
            // A target that fails the conditions gets no modifiers.
            return false;
        }

        foreach (AS_Modifier modifier in terrainStateDefine.alwaysModifierList)
        {
            // Only modifiers for the requested phase run, so each one fires once per pass through
            // the phases.
            if (modifier.processOrder == processOrder)
            {
                // Source and receiver are the same character, so ratio modifiers read the target's
                // own stats.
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

        foreach (AS_Modifier modifier in terrainStateDefine.onceModifierList)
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

        foreach (AS_Modifier modifier in terrainStateDefine.turnModifierList)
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

        foreach (AS_Modifier modifier in terrainStateDefine.sectionModifierList)
        {
            modifier.Apply(targetChar, targetChar, addPower);
        }

        return true;
    }

    // 地形では単体IDは使用しない
    public override int GetSingleID()
    {
        // Callers that compare single IDs get 0 for every terrain state.
        return 0;
    }

    // 効力を終了するか
    public override bool IsSectionExpired()
    {
        // isSectionExpired が true のリストからEffectを探す
        foreach (AS_Modifier modifier in terrainStateDefine.alwaysModifierList)
        {
            // Lists are checked in the order always, turn, section, once, and the first flagged
            // modifier returns true.
            if (modifier.isSectionExpired)
            {
                return true;
            }
        }

        foreach (AS_Modifier modifier in terrainStateDefine.turnModifierList)
        {
            if (modifier.isSectionExpired)
            {
                return true;
            }
        }

        foreach (AS_Modifier modifier in terrainStateDefine.sectionModifierList)
        {
            if (modifier.isSectionExpired)
            {
                return true;
            }
        }

        foreach (AS_Modifier modifier in terrainStateDefine.onceModifierList)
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
