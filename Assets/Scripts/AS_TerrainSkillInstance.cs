/*
 * Skill instance built from a source character and skill data, whose addPower comes from the
 * caller.
 */
using System;
using UnityEngine;

[Serializable]
public class AS_TerrainSkillInstance : AS_SkillInstance
{
    // コンストラクタ
    public AS_TerrainSkillInstance(AS_BattleCharacterBaseClass _sourceChar, AS_SkillDefine _skillDefine, int _addPower)
        : base(_sourceChar, _skillDefine)
    {
        addPower = _addPower;
    }
}
