using System;
using Boomlagoon.JSON;

/// <summary>
/// What the hit and spark drops share: baseRate holds one weight per typeTable slot (slot 0 is
/// never drawn; the last slot is "nothing"). UpdateRateTable raises the money, soul and stone
/// weights by the attacker's bonuses in percent and turns the weights into rising thresholds in
/// rateTable, up to totalRate.
/// </summary>
[Serializable]
public abstract class AS_DropDefineBase
{
	public const int TABLE_SIZE = 7;

	public int ID;
	public float[] baseRate = new float[TABLE_SIZE];
	public float[] rateTable = new float[TABLE_SIZE];
	public float totalRate = 0f;

	public void UpdateRateTable (float moneyUp, float soulUp, float sStoneUp, float rStoneUp)
	{
		float[] up = { 0, moneyUp, soulUp, 0, sStoneUp, rStoneUp, 0 };
		totalRate = 0f;
		for (int i = 1; i < TABLE_SIZE; i++) {
			totalRate += baseRate [i] * (1f + up [i] / 100f);
			rateTable [i] = totalRate;
		}
	}

	/// <summary>
	/// Reads the keys both drops share: id, and rate (the weights of slots 1 on). Other keys are
	/// ignored.
	/// </summary>
	protected void ParseRateValue (string key, JSONValue value)
	{
		switch (key) {
		case "id": ID = (int)value.Number; break;
		case "rate":
			for (int i = 0; i < value.Array.Length && i + 1 < TABLE_SIZE; i++)
				baseRate [i + 1] = (float)value.Array [i].Number;
			break;
		}
	}
}
