using UnityEngine;
using Boomlagoon.JSON;

public class AS_CharacterUpgrade
{
	/// <summary>
	/// Sums the experience the target gains from the material characters. UIDs of 0 or less are
	/// empty slots and are skipped, as are unknown UIDs. Returns 0 when the target is not found.
	/// </summary>
	public static int Exp(int TargetUID, int[] stuffUID)
	{
		float c1 = AS_FormulaPara.instance.c1;
		float c2 = AS_FormulaPara.instance.c2;
		float c3 = AS_FormulaPara.instance.c3;
		float elementReward = AS_FormulaPara.instance.c4;
		int exp = 0;
		
		// find target char data
		AS_CharData targetChar = AS_GlobalData.Instance.FindCharByUID(TargetUID);
		if (targetChar == null)
		{
			return 0;
		}
		AS_CharacterDefine	c0 = AS_CharacterTable.Instance.characterTable[targetChar.ID];
				
		for (int i = 0; i < stuffUID.Length; i++)
		{
			if (stuffUID[i] > 0)
			{
				//	get char data
				AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(stuffUID[i]);
				
				if (charData != null)
				{
					//	get char define data
					AS_CharacterDefine cd = AS_CharacterTable.Instance.characterTable[charData.ID];
					
					if (cd != null)
					{		
						if (cd.fixedExp > 0) {
							// A matching first element multiplies by 1 + c4. For example, fixedExp
							// 100 with c4 0.5 gives 150. Each material is truncated to int before
							// summing.
							exp += (int)((cd.fixedExp) * (1 + (c0.element1 != cd.element1 ? 0 : elementReward)));
						} else {
							// Example with no element match: rare 3, c1 1, expTableID 1, c2 0.5,
							// level 10, c3 2 gives 3 × (1 + 2 × 0.5) × 10 × 2 = 120.
							exp += (int)((cd.rare) * (c1 + (cd.expTableID + 1) * c2) * charData.level * c3 * (1 + (c0.element1 != cd.element1 ? 0 : elementReward)));
						}
					}
				}
			}
		}
		
		return exp;
	}
	
	/// <summary>
	/// Cost is target level × material count × b1, plus the summed material levels × b2, plus
	/// (targetRare − b3 × (1 + count)) × b4. Example: a rarity-0 target at level 10, materials at levels 5 and 7, b1 2,
	/// b2 3, b3 1, b4 4 gives 40 + 36 + (0 − 3) × 4 = 64.
	/// </summary>
	public static int  Expense(int TargetUID, int[] stuffUID)
	{
		float b1 = AS_FormulaPara.instance.b1;
		float b2 = AS_FormulaPara.instance.b2;
		float b3 = AS_FormulaPara.instance.b3;
		float elementPunish = AS_FormulaPara.instance.b4;
		int expense = 0;
		int sumLevel = 0;
		int targetRare = 0;
		
		//	find target char data
		AS_CharData targetChar = AS_GlobalData.Instance.FindCharByUID(TargetUID);
		if (targetChar == null)
		{
			return 0;
		}
		AS_CharacterDefine cd = AS_CharacterTable.Instance.characterTable[targetChar.ID];	
		targetRare = cd != null ? cd.rare : 0;
		
		for (int i = 0; i < stuffUID.Length; i++)
		{
			if (stuffUID[i] > 0)
			{				
				// Every nonempty slot is counted, even when its UID is not found. Only found
				// characters add their level.
				sumLevel++;
			
				//	get char data
				AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(stuffUID[i]);
				
				if (charData != null)
				{		
					expense += charData.level;		
				}
			}
		}
	
		return (int)((targetChar.level * sumLevel * b1) + (expense * b2) + (targetRare - (b3 * (1 + sumLevel))) * elementPunish);
	}
}
