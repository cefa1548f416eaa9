using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// What a hit on an enemy may drop. baseRate holds one weight per typeTable slot (slot 0 is never
/// drawn; the last slot is "nothing"). UpdateRateTable raises the money, soul and stone weights by
/// the attacker's bonuses in percent and turns the weights into rising thresholds in rateTable, up
/// to totalRate. JSON: {"id":1,"rate":[money,soul,exp,skillStone,recoverStone,nothing],
/// "skillStone":[min,max],"recoverStone":[min,max]}
/// </summary>
[Serializable]
public class AS_HitDropDefine
{
	public const int TABLE_SIZE = 7;
	public static AS_DropType[] typeTable = {
		AS_DropType.INVALID,
		AS_DropType.MONEY,
		AS_DropType.SOUL,
		AS_DropType.EXP,
		AS_DropType.S_STONE,
		AS_DropType.R_STONE,
		AS_DropType.INVALID,
	};

	public int ID;
	public float[] baseRate = new float[TABLE_SIZE];
	public float[] rateTable = new float[TABLE_SIZE];
	public float totalRate = 0f;
	public int skillStoneMin = 1;
	public int skillStoneMax = 1;
	public int recoverStoneMin = 1;
	public int recoverStoneMax = 1;

	public void UpdateRateTable (float moneyUp, float soulUp, float sStoneUp, float rStoneUp)
	{
		float[] up = { 0, moneyUp, soulUp, 0, sStoneUp, rStoneUp, 0 };
		totalRate = 0f;
		for (int i = 1; i < TABLE_SIZE; i++) {
			totalRate += baseRate [i] * (1f + up [i] / 100f);
			rateTable [i] = totalRate;
		}
	}

	public static AS_HitDropDefine Parse (JSONObject jsonObject)
	{
		AS_HitDropDefine drop = new AS_HitDropDefine ();
		foreach (KeyValuePair<string,JSONValue> p in jsonObject) {
			switch (p.Key) {
			case "id": drop.ID = (int)p.Value.Number; break;
			case "rate":
				for (int i = 0; i < p.Value.Array.Length && i + 1 < TABLE_SIZE; i++)
					drop.baseRate [i + 1] = (float)p.Value.Array [i].Number;
				break;
			case "skillStone":
				drop.skillStoneMin = (int)p.Value.Array [0].Number;
				drop.skillStoneMax = (int)p.Value.Array [1].Number;
				break;
			case "recoverStone":
				drop.recoverStoneMin = (int)p.Value.Array [0].Number;
				drop.recoverStoneMax = (int)p.Value.Array [1].Number;
				break;
			}
		}
		drop.UpdateRateTable (0, 0, 0, 0);
		return drop;
	}
}
