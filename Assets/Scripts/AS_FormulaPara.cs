using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// The parameters of the character formulas: a1-a3 the sell price, b1-b4 the upgrade cost, c1-c4
/// the upgrade exp (c4 the same-element bonus). JSON: {"a1":..,"a2":..,...,"c4":..}. The field
/// values hold until the file is read, so a screen that asks first still gets working numbers.
/// </summary>
public class AS_FormulaPara : AS_DataTable<AS_FormulaPara>
{
	public float a1 = 50f, a2 = 10f, a3 = 1f;
	public float b1 = 100f, b2 = 10f, b3 = 0f, b4 = 0f;
	public float c1 = 50f, c2 = 10f, c3 = 1f, c4 = 0.5f;

	public static AS_FormulaPara instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_FormulaPara"; }
	}

	protected override void Reset ()
	{
	}

	protected override void Parse (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> p in jsonObject) {
			float v = (float)p.Value.Number;
			switch (p.Key) {
			case "a1": a1 = v; break;
			case "a2": a2 = v; break;
			case "a3": a3 = v; break;
			case "b1": b1 = v; break;
			case "b2": b2 = v; break;
			case "b3": b3 = v; break;
			case "b4": b4 = v; break;
			case "c1": c1 = v; break;
			case "c2": c2 = v; break;
			case "c3": c3 = v; break;
			case "c4": c4 = v; break;
			}
		}
	}
}
