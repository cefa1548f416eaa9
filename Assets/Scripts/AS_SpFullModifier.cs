using UnityEngine;

public class AS_SpFullModifier : AS_Modifier
{
	public AS_SpFullModifier()
	{	
		// Runs once per application rather than over time.
		applyTime = AS_ModifierApplyTime.ONCE;
	}
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower) 
	{
		// Only the target is filled; sourceChar and addPower are ignored.
		battleChar.FillSP();
	}
}
