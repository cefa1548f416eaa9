/*
 * Holds the modifiers applied when a unit attacks or defends, as public fields that callers set
 * directly. The constructor calls Reset, which restores the neutral values: both damage factors 1,
 * all bonuses and SP additions 0, and every flag false except AttackDamageEffectEnabled.
 */
using UnityEngine;

public class AS_AbilityFactor
{
	public float AttackDamageFactor;
	public bool AttackDamageEffectEnabled;
	public float DefenceDamageFactor;
	public float CriticalRateUp;
	public float CriticalPowerAdd;
	public float ChargePowerAdd;
	public bool DestroyBarrier;
	public bool isTough;
	public bool isDefenceWithHPPercentageDamageLimit;
	public int attackHitAddSP;
	public int defenceHitAddSP;

	public AS_AbilityFactor ()
	{
		Reset ();
	}
	
	public void Reset ()
	{
		AttackDamageFactor = 1f;
		AttackDamageEffectEnabled = true;
		DefenceDamageFactor = 1f;
		CriticalRateUp = 0f;
		CriticalPowerAdd = 0f;
		ChargePowerAdd = 0f;
		DestroyBarrier = false;
		isTough = false;
		isDefenceWithHPPercentageDamageLimit = false;
		attackHitAddSP = 0;
		defenceHitAddSP = 0;
	}
}
