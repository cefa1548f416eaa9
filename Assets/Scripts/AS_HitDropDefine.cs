/*
 * Holds one hit drop entry: the rate values parsed by AS_DropDefineBase, plus min and max counts
 * for skill and recover stones.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// What a hit on an enemy may drop (see AS_DropDefineBase for the rates).
/// JSON: {"id":1,"rate":[money,soul,exp,skillStone,recoverStone,nothing],
/// "skillStone":[min,max],"recoverStone":[min,max]}
/// </summary>
[Serializable]
public class AS_HitDropDefine : AS_DropDefineBase
{
	/// <summary>
	/// Maps rate positions to drop types; the first and last positions are INVALID.
	/// </summary>
	public static AS_DropType[] typeTable = {
		AS_DropType.INVALID,
		AS_DropType.MONEY,
		AS_DropType.SOUL,
		AS_DropType.EXP,
		AS_DropType.S_STONE,
		AS_DropType.R_STONE,
		AS_DropType.INVALID,
	};

	/// <summary>
	/// Every bound defaults to 1, so an entry without a stone range keeps the range 1 to 1.
	/// </summary>
	public int skillStoneMin = 1;
	public int skillStoneMax = 1;
	public int recoverStoneMin = 1;
	public int recoverStoneMax = 1;

	public static AS_HitDropDefine Parse (JSONObject jsonObject)
	{
		AS_HitDropDefine drop = new AS_HitDropDefine ();
		foreach (KeyValuePair<string,JSONValue> p in jsonObject) {
			switch (p.Key) {
			case "skillStone":
				// Expects a two-value array in the order [min, max].
				drop.skillStoneMin = (int)p.Value.Array [0].Number;
				drop.skillStoneMax = (int)p.Value.Array [1].Number;
				break;
			case "recoverStone":
				drop.recoverStoneMin = (int)p.Value.Array [0].Number;
				drop.recoverStoneMax = (int)p.Value.Array [1].Number;
				break;
			default: drop.ParseRateValue (p.Key, p.Value); break;
			}
		}
		// Runs after all keys are read, so the rate table sees every rate whatever the order of
		// the keys.
		drop.UpdateRateTable (0, 0, 0, 0);
		return drop;
	}
}
