using UnityEngine;

[System.Serializable]
public class AS_ChainSkillDamageTable
{
	/// <summary>
	/// One entry per chain size, from one to six members; every entry is 1.
	/// </summary>
	float[] damageUp = new float[] {
		1f, // 1人
		1f, // 2人
		1f, // 3人
		1f, // 4人
		1f, // 5人
		1f // 6人
	};
}
