/*
 * Loads the skill table through the AS_DataTable base. Parse reads each object of the "skill"
 * array with ParseSkill and stores it in skillMap by ID, and GetSkillDefine looks skills up.
 * ParseSkill calls itself for preFunction, postFunction and hitFunction. Those nested skills are
 * stored only on their parent, never in skillMap, so they can be reached only through it.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Skills by ID: active skills, leader skills and terrain skills (ID 0 is the empty skill that a
/// character without a terrain skill gets). skillType, targetType and applyType are numbers; the
/// modifiers and conditions are read as in AS_Modifier and AS_SkillCondition.
/// JSON: {"skill":[{"id":1,"skillType":0,"targetType":0,"applyType":1,"maxTurn":3,
/// "displayValue":10,"singleID":0,"power":100,"rate":100,
/// "always":[{"type":"AS_DamageUpModifier","value":[10]}],"turn":[..],"section":[..],"once":[..],
/// "sourceCondition":[{"type":"row","value":1}],"sourceOrCondition":[..],
/// "targetCondition":[..],"targetOrCondition":[..],"firstCheckCondition":[..],
/// "firstCheckOrCondition":[..],"damageOverride":{..},"preFunction":{a skill},
/// "postFunction":{..},"hitFunction":{..}}]}
/// </summary>
public class AS_SkillTable : AS_DataTable<AS_SkillTable>
{
	private Dictionary<int, AS_SkillDefine> skillMap;

	public static AS_SkillTable Instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_SkillTable"; }
	}

	protected override void Reset ()
	{
		skillMap = new Dictionary<int, AS_SkillDefine> ();
	}

	protected override void Parse (JSONObject jsonObject)
	{
		JSONArray list = jsonObject.GetArray ("skill");
		// A file without a "skill" array leaves the map empty.
		if (list == null)
			return;
		foreach (JSONValue item in list) {
			// Non-object entries in the array are skipped.
			if (item.Type != JSONValueType.Object)
				continue;
			AS_SkillDefine skill = ParseSkill (item.Obj);
			// A later skill with the same ID replaces the earlier one.
			skillMap [skill.ID] = skill;
		}
	}

	AS_SkillDefine ParseSkill (JSONObject jsonObject)
	{
		AS_SkillDefine skill = new AS_SkillDefine ();
		foreach (KeyValuePair<string,JSONValue> p in jsonObject) {
			JSONValue v = p.Value;
			switch (p.Key) {
			case "id": skill.ID = (int)v.Number; break;
			// The numbers are cast straight to the enums, so the JSON values must match the enum
			// values.
			case "skillType": skill.skillType = (AS_SkillType)(int)v.Number; break;
			case "targetType": skill.targetType = (AS_SkillTargetType)(int)v.Number; break;
			case "applyType": skill.applyType = (AS_SkillApplyType)(int)v.Number; break;
			case "maxTurn": skill.SetMaxTurn ((int)v.Number); break;
			case "displayValue": skill.displayValue = (float)v.Number; break;
			case "singleID": skill.singleID = (int)v.Number; break;
			case "power": skill.power = (int)v.Number; break;
			case "rate": skill.rate = (float)v.Number; break;
			// Each modifier and condition key fills the matching list on this new skill, so every
			// skill gets its own lists.
			case "always": AS_Modifier.ParseModifierList (skill.alwaysModifierList, v); break;
			case "turn": AS_Modifier.ParseModifierList (skill.turnModifierList, v); break;
			case "section": AS_Modifier.ParseModifierList (skill.sectionModifierList, v); break;
			case "once": AS_Modifier.ParseModifierList (skill.onceModifierList, v); break;
			case "sourceCondition": AS_SkillCondition.ParseConditionList (skill.sourceCondition, v); break;
			case "sourceOrCondition": AS_SkillCondition.ParseConditionList (skill.sourceOrCondition, v); break;
			case "targetCondition": AS_SkillCondition.ParseConditionList (skill.targetCondition, v); break;
			case "targetOrCondition": AS_SkillCondition.ParseConditionList (skill.targetOrCondition, v); break;
			case "firstCheckCondition": AS_SkillCondition.ParseConditionList (skill.firstCheckCondition, v); break;
			case "firstCheckOrCondition": AS_SkillCondition.ParseConditionList (skill.firstCheckOrCondition, v); break;
			// A new AS_DamageOverride is created for each skill that has the key and is then
			// filled from the object.
			case "damageOverride":
				skill.damageOverride = new AS_DamageOverride ();
				AS_DamageOverride.ParseDamageOverrideJSONObject (skill.damageOverride, v.Obj);
				break;
			// A nested object has the same format as a top-level skill and is parsed by the same
			// method, so nesting can go as deep as the data does.
			case "preFunction": skill.preFunction = ParseSkill (v.Obj); break;
			case "postFunction": skill.postFunction = ParseSkill (v.Obj); break;
			case "hitFunction": skill.hitFunction = ParseSkill (v.Obj); break;
			}
		}
		return skill;
	}

	/// <summary>
	/// Null when the ID is unknown.
	/// </summary>
	public AS_SkillDefine GetSkillDefine (int ID)
	{
		AS_SkillDefine define;
		return skillMap.TryGetValue (ID, out define) ? define : null;
	}
}
