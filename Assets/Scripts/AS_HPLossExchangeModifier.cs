/*
 * Raises a character's attack, defence and heal by a fixed step for each whole block of HP the
 * character has lost, and runs in the post-process phase.
 */
using UnityEngine;

//============================================================================
// 根據已損失 HP 換成相對應攻擊/防禦/恢復的 Modifier
//============================================================================
public class AS_HPLossExchangeModifier : AS_Modifier
{
    /// <summary>
    /// Size of one block of lost HP; it must be positive, because zero makes the integer division
    /// below throw when lossHP is zero or more.
    /// </summary>
    private int hpLossRatio = 0;   // hpLoss Ratio
    private int attack = 0;        // attack
    private int defence = 0;       // defence
    private int heal = 0;          // heal

    public AS_HPLossExchangeModifier(int _hpLossRatio, int _attack, int _defence, int _heal )
	{
        hpLossRatio = _hpLossRatio;
		attack = _attack;
		defence = _defence;
		heal = _heal;
        processOrder = AS_ModifierProcessOrder.POST_PROCESS;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
        // The steps below are added to the stats as they stand when Apply runs, so each call adds
        // its bonus again.
        int lossHP = battleChar.MaxHP - battleChar.HP;

        if( lossHP >= hpLossRatio )
        {
            // Integer division counts only whole blocks. For example, with MaxHP 1000, HP 650 and
            // a ratio of 100, 350 lost HP gives 3 blocks, so Atk rises by 3 times attack.
            int lossCount = lossHP / hpLossRatio;
            battleChar.Atk += attack * lossCount;
            battleChar.Def += defence * lossCount;
            battleChar.Hel += heal * lossCount;
        }
	}
}
