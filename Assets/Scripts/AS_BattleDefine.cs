using UnityEngine;

/// <summary>
/// Sizes of the battle: each side has a 3 x 3 grid of slots.
/// </summary>
public class AS_BattleDefine
{
	public const int MAX_BATTLE_SLOT = 9;

	/// <summary>
	/// Where an SP or HP drop flies to, above the character that takes it.
	/// </summary>
	public static Vector3 CHAR_GET_DROP_OFFSET = new Vector3(0f, 2f, 0f);
}
