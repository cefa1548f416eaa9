/*
 * A battle modifier, set to apply only once, that tells the battle to remove every skill on the
 * side opposite the source character. The target character is used only to reach battleMain.
 */
using UnityEngine;

//============================================================================
// 技能 End 時結束全部敵方 Duration 類技能
//============================================================================
public class AS_EndAllOppositeSkillModifier : AS_Modifier
{
    public AS_EndAllOppositeSkillModifier()
	{
        applyTime = AS_ModifierApplyTime.ONCE;
    }

    public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
        // 取消所有敵方技能
        battleChar.battleMain.RemoveAllSkill(sourceChar.oppSide);
    }
}
