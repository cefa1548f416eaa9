/*
 * Loads every character's action definitions from the AS_ActionTable file into actionMap, which is
 * keyed by the owning character and action IDs packed together by GetKey. Parse reads each
 * action's own fields and builds its hits through ParseHit. It then sums the hit ratios into
 * totalRatio. ToBool lets boolean keys be written either as true/false or as numbers.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// The actions of every character, keyed by GetKey(charID, actionID). Action 1 is the normal
/// attack, 2 the skill. The enums (type, area, position, hit type, effectType) are numbers.
/// JSON: {"action":[{"charID":1,"id":1,"type":0,"area":0,"position":0,"moveFrame":10,
/// "dimBG":false,"power":100,"aniName":"","hit":[{"type":0,"frame":8,"ratio":100,"effectType":0,
/// "effect":-1,"effectFileID":0,"particleName":"","noFlip":false,"startPosX":0,..,"posX":0,..,
/// "range":0,"moveFrame":0,"maxDelayFrame":0,"checkTargetExist":false,"shakeID":0,
/// "soundName":""}]}]}
/// </summary>
public class AS_ActionTable : AS_DataTable<AS_ActionTable>
{
	public Dictionary<int, AS_ActionDefine> actionMap;

	public static AS_ActionTable Instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_ActionTable"; }
	}

	protected override void Reset ()
	{
		actionMap = new Dictionary<int, AS_ActionDefine> ();
	}

	public int GetKey (int charID, int actionID)
	{
		// Packs both IDs into one int: character 12, action 2 gives 12002. Keys stay distinct only
		// while actionID is from 0 to 999, and a charID above 2147483 overflows int.
		return charID * 1000 + actionID;
	}

	protected override void Parse (JSONObject jsonObject)
	{
		JSONArray list = jsonObject.GetArray ("action");
		if (list == null)
			return;
		foreach (JSONValue item in list) {
			if (item.Type != JSONValueType.Object)
				continue;
			// The owning character comes from the entry itself; when the key is absent the action
			// is keyed as character 0.
			int charID = 0;
			AS_ActionDefine action = new AS_ActionDefine ();
			foreach (KeyValuePair<string,JSONValue> p in item.Obj) {
				switch (p.Key) {
				// The cast truncates, so 3.9 reads as 3.
				case "charID": charID = (int)p.Value.Number; break;
				case "id": action.actionID = (int)p.Value.Number; break;
				case "type": action.actionType = (AS_ActionType)(int)p.Value.Number; break;
				case "area": action.actionArea = (AS_ActionArea)(int)p.Value.Number; break;
				case "position": action.position = (AS_ActionPos)(int)p.Value.Number; break;
				case "moveFrame": action.moveFrame = (int)p.Value.Number; break;
				case "dimBG": action.dimBG = ToBool (p.Value); break;
				case "power": action.power = (float)p.Value.Number; break;
				case "aniName": action.actionAniName = p.Value.Str; break;
				case "hit":
					// Hits are appended in the order they appear in the array.
					foreach (JSONValue hit in p.Value.Array)
						action.hit.Add (ParseHit (hit.Obj));
					break;
				}
			}
			// The sum runs after every key is read, so it covers all hits whatever the key order;
			// for example, hits with ratios 30 and 70 add 100.
			foreach (AS_ActionHit hit in action.hit)
				action.totalRatio += hit.ratio;
			// A later entry with the same character and action replaces an earlier one.
			actionMap [GetKey (charID, action.actionID)] = action;
		}
	}

	AS_ActionHit ParseHit (JSONObject jsonObject)
	{
		AS_ActionHit hit = new AS_ActionHit ();
		foreach (KeyValuePair<string,JSONValue> p in jsonObject) {
			// Any value that is not a number reads as 0 for numeric keys, so a quoted "8" frame
			// gives 0. The string keys take Str directly instead.
			float n = (p.Value.Type == JSONValueType.Number) ? (float)p.Value.Number : 0f;
			switch (p.Key) {
			case "type": hit.type = (AS_HitType)(int)n; break;
			case "frame": hit.frame = (int)n; break;
			case "moveFrame": hit.moveFrame = (int)n; break;
			case "ratio": hit.ratio = n; break;
			case "effectType": hit.effectType = (AS_EffectType)(int)n; break;
			case "effect": hit.effect = (int)n; break;
			case "effectFileID": hit.effectFileID = (int)n; break;
			case "particleName": hit.particleName = p.Value.Str; break;
			case "noFlip": hit.noFlip = ToBool (p.Value); break;
			case "startPosX": hit.startPosX = n; break;
			case "startPosY": hit.startPosY = n; break;
			case "startPosZ": hit.startPosZ = n; break;
			case "posX": hit.posX = n; break;
			case "posY": hit.posY = n; break;
			case "posZ": hit.posZ = n; break;
			case "range": hit.range = n; break;
			case "maxDelayFrame": hit.maxDelayFrame = (int)n; break;
			case "checkTargetExist": hit.checkTargetExist = ToBool (p.Value); break;
			case "shakeID": hit.shakeID = (int)n; break;
			case "soundName": hit.soundName = p.Value.Str; break;
			}
		}
		return hit;
	}

	static bool ToBool (JSONValue value)
	{
		// A boolean is used as is. Otherwise any nonzero Number counts as true: 1 gives true and 0
		// gives false.
		return (value.Type == JSONValueType.Boolean) ? value.Boolean : value.Number != 0;
	}
}
