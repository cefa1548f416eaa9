using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// One entry of an enemy's action list: the action (or a charge, when charge is 1), its skill,
/// terrain state and summon, and when and how often the AI may choose it. uid is the entry's index
/// in the list. label/next chain one entry to another. move limits it to that action of the turn
/// (1 = first); sectionMax (0 = no limit) caps its uses in a section.
/// JSON: {"actionID":1,"skillID":0,"terrainStateID":0,"charge":0,"label":0,"next":0,"move":0,
/// "sectionMax":0,"startTurn":0,"hpAbove":0,"hpUnder":100,"rate":100,"cooldownAction":0,
/// "cooldownTurn":0,"spawn":{"id":..,"level":..}}
/// </summary>
[Serializable]
public class AS_ActionRate
{
	/// <summary>
	/// The normal attack, for an enemy that has no action it may choose.
	/// </summary>
	public static AS_ActionRate defaultAction = new AS_ActionRate ();

	public int uid = 0;
	public int actionID = 1;
	public int skillID = 0;
	public int terrainStateID = 0;
	public AS_EnemySpawn spawn = null;
	public int charge = 0;
	public int label = 0;
	public int next = 0;
	public int move = 0;
	public int sectionMax = 0;
	public int startTurn = 0;
	public float triggerHPAbove = 0f;
	public float triggerHPUnder = 100f;
	public float triggerRate = 100f;
	public int cooldownActionCount = 0;
	public int cooldownTurnCount = 0;

	public static AS_ActionRate Parse (JSONObject jsonObject, int uid)
	{
		AS_ActionRate rate = new AS_ActionRate ();
		rate.uid = uid;
		foreach (KeyValuePair<string,JSONValue> p in jsonObject) {
			if (p.Key == "spawn" && p.Value.Type == JSONValueType.Object) {
				rate.spawn = new AS_EnemySpawn ();
				rate.spawn.ID = (int)p.Value.Obj.GetNumber ("id");
				rate.spawn.level = (int)p.Value.Obj.GetNumber ("level");
				continue;
			}
			if (p.Value.Type != JSONValueType.Number)
				continue;
			int n = (int)p.Value.Number;
			switch (p.Key) {
			case "actionID": rate.actionID = n; break;
			case "skillID": rate.skillID = n; break;
			case "terrainStateID": rate.terrainStateID = n; break;
			case "charge": rate.charge = n; break;
			case "label": rate.label = n; break;
			case "next": rate.next = n; break;
			case "move": rate.move = n; break;
			case "sectionMax": rate.sectionMax = n; break;
			case "startTurn": rate.startTurn = n; break;
			case "hpAbove": rate.triggerHPAbove = (float)p.Value.Number; break;
			case "hpUnder": rate.triggerHPUnder = (float)p.Value.Number; break;
			case "rate": rate.triggerRate = (float)p.Value.Number; break;
			case "cooldownAction": rate.cooldownActionCount = n; break;
			case "cooldownTurn": rate.cooldownTurnCount = n; break;
			}
		}
		return rate;
	}
}
