using UnityEngine;

/// <summary>
/// Raises Hel by a percentage (the terrain bonus of a slot uses 5): 5 gives a factor of 1.05.
/// </summary>
[System.Serializable]
public class AS_HealUpModifier : AS_Modifier
{
	public float factor = 1.0f;

	public AS_HealUpModifier(float _val)
	{
		modifyValue = _val;
		factor = 1.0f + modifyValue * 0.01f;
	}

	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float modifyFactor = factor + addPower * 0.01f;
		battleChar.Hel = (int)(battleChar.Hel * modifyFactor);
	}
}
