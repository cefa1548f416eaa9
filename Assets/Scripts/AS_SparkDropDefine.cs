/*
 * Builds one spark drop definition from a JSON object. The big skill stone and big recover stone
 * count ranges are read here. Every other key goes to the base ParseRateValue, and UpdateRateTable
 * runs once all keys are read.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// What a spark (a second hit on an enemy within a moment) may drop (see AS_DropDefineBase for
/// the rates).
/// JSON: {"id":1,"rate":[money,soul,exp,bigSkillStone,bigRecoverStone,nothing],
/// "bigSkillStone":[min,max],"bigRecoverStone":[min,max]}
/// </summary>
[Serializable]
public class AS_SparkDropDefine : AS_DropDefineBase
{
	/// <summary>
	/// Seven entries with INVALID first and last. Entries 1 to 5 are listed in the same order as
	/// the money, soul, exp, bigSkillStone and bigRecoverStone rates.
	/// </summary>
	public static AS_DropType[] typeTable = {
		AS_DropType.INVALID,
		AS_DropType.MONEY,
		AS_DropType.SOUL,
		AS_DropType.EXP,
		AS_DropType.BS_STONE,
		AS_DropType.BR_STONE,
		AS_DropType.INVALID,
	};

	/// <summary>
	/// A count range stays 1 to 1 when its key is absent.
	/// </summary>
	public int bigSkillStoneMin = 1;
	public int bigSkillStoneMax = 1;
	public int bigRecoverStoneMin = 1;
	public int bigRecoverStoneMax = 1;

	public static AS_SparkDropDefine Parse (JSONObject jsonObject)
	{
		AS_SparkDropDefine drop = new AS_SparkDropDefine ();
		foreach (KeyValuePair<string,JSONValue> p in jsonObject) {
			switch (p.Key) {
			case "bigSkillStone":
				// Each range must be an array of at least two numbers, [min, max]. For example,
				// [2,4] gives min 2 and max 4.
				drop.bigSkillStoneMin = (int)p.Value.Array [0].Number;
				drop.bigSkillStoneMax = (int)p.Value.Array [1].Number;
				break;
			case "bigRecoverStone":
				drop.bigRecoverStoneMin = (int)p.Value.Array [0].Number;
				drop.bigRecoverStoneMax = (int)p.Value.Array [1].Number;
				break;
			default: drop.ParseRateValue (p.Key, p.Value); break;
			}
		}
		// Called only after every key has been read, so the rate table is built from the complete
		// set of rates.
		drop.UpdateRateTable (0, 0, 0, 0);
		return drop;
	}
}
