using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// How many actions an enemy takes in a turn, weighted by rate, while its HP% is within
/// [triggerHPAbove, triggerHPUnder]. JSON: {"count":2,"rate":30,"hpAbove":0,"hpUnder":50}
/// </summary>
[Serializable]
public class AS_ActionCount
{
	public int count = 1;
	public float triggerHPAbove = 0f;
	public float triggerHPUnder = 100f;
	public float triggerRate = 100f;

	public static AS_ActionCount Parse (JSONObject jsonObject)
	{
		AS_ActionCount actionCount = new AS_ActionCount ();
		foreach (KeyValuePair<string,JSONValue> p in jsonObject) {
			if (p.Value.Type != JSONValueType.Number)
				continue;
			switch (p.Key) {
			case "count": actionCount.count = (int)p.Value.Number; break;
			case "hpAbove": actionCount.triggerHPAbove = (float)p.Value.Number; break;
			case "hpUnder": actionCount.triggerHPUnder = (float)p.Value.Number; break;
			case "rate": actionCount.triggerRate = (float)p.Value.Number; break;
			}
		}
		return actionCount;
	}
}
