/*
 * Holds damage settings with a default for every field and fills them from a JSON object.
 * ParseDamageOverrideJSONObject walks the object's keys case-insensitively. It overwrites only the
 * fields whose keys are present, so the caller's defaults or earlier values survive for the rest.
 * List fields are appended to and never cleared, so parsing into the same instance twice
 * duplicates their entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

[System.Serializable]
public class AS_DamageOverride
{
	public float actionPower = 100;
	public int fixedDamage = 0;
	public float hpPercentageDamage = 0f;
	public int hpPercentageDamageLimit = 0;
	public int additionFixedDamage = 0;
	public float additionHPPercentageDamage = 0f;
	public int additionHPPercentageDamageLimit = 0;
	public bool DestroyBarrier = false;
	public float overkillDamageFactor = 1f;
	public int chainSkillTable = 0;
	public List<int> chainSkillCharTypeList = new List<int> ();
	public List<int> chainSkillRaceList = new List<int> ();
	public List<int> chainSkillCharIDList = new List<int> ();
	public List<int> chainSkillNotCharIDList = new List<int> ();
	public int HPExchangeDamagePercent = 0;
	public int HPExchangeDamageRate = 0;
	public int HPLossDamageRate = 0;

	/// <summary>
	/// One static instance that holds the field defaults.
	/// </summary>
	public static AS_DamageOverride defaultValue = new AS_DamageOverride ();

	public static void ParseDamageOverrideJSONObject (AS_DamageOverride damageOverride, JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> entry in jsonObject) {
			if (string.Compare (entry.Key, "ActionPower", true) == 0) {
				damageOverride.actionPower = (float)entry.Value.Number;
			} else if (string.Compare (entry.Key, "FixedDamage", true) == 0) {
				// Integer fields take the JSON number truncated toward zero, so 12.9 becomes 12.
				damageOverride.fixedDamage = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "HPPercentageDamage", true) == 0) {
				damageOverride.hpPercentageDamage = (float)entry.Value.Number;
			} else if (string.Compare (entry.Key, "HPPercentageDamageLimit", true) == 0) {
				damageOverride.hpPercentageDamageLimit = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "AdditionFixedDamage", true) == 0) {
				damageOverride.additionFixedDamage = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "AdditionHPPercentageDamage", true) == 0) {
				damageOverride.additionHPPercentageDamage = (float)entry.Value.Number;
			} else if (string.Compare (entry.Key, "AdditionHPPercentageDamageLimit", true) == 0) {
				damageOverride.additionHPPercentageDamageLimit = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "AttackDestroyBarrier", true) == 0) {
				// The number is truncated to int first, so 0.5 counts as false, while 1 or more,
				// or -1 or less, counts as true.
				damageOverride.DestroyBarrier = !((int)entry.Value.Number == 0);
			} else if (string.Compare (entry.Key, "OverkillDamageFactor", true) == 0) {
				damageOverride.overkillDamageFactor = (float)entry.Value.Number;
			} else if (string.Compare (entry.Key, "chainSkillTable", true) == 0) {
				damageOverride.chainSkillTable = (int)entry.Value.Number;
			} else if (string.Compare (entry.Key, "chainSkillCharType", true) == 0) {
				// chainSkillCharType and chainSkillRace accept an array or a single number;
				// chainSkillCharID and chainSkillNotCharID below accept only arrays and ignore any
				// other value.
				if (entry.Value.Type == JSONValueType.Array) {
					IEnumerator<JSONValue> Array = entry.Value.Array.GetEnumerator ();
					while (Array.MoveNext()) {
						damageOverride.chainSkillCharTypeList.Add ((int)Array.Current.Number);
					}
				} else {
					damageOverride.chainSkillCharTypeList.Add ((int)entry.Value.Number);
				}
			} else if (string.Compare (entry.Key, "chainSkillRace", true) == 0) {
				if (entry.Value.Type == JSONValueType.Array) {
					IEnumerator<JSONValue> Array = entry.Value.Array.GetEnumerator ();
					while (Array.MoveNext()) {
						damageOverride.chainSkillRaceList.Add ((int)Array.Current.Number);
					}
				} else {
					damageOverride.chainSkillRaceList.Add ((int)entry.Value.Number);
				}
			} else if (string.Compare (entry.Key, "chainSkillCharID", true) == 0) {
				if (entry.Value.Type == JSONValueType.Array) {
					IEnumerator<JSONValue> Array = entry.Value.Array.GetEnumerator ();
					while (Array.MoveNext()) {
						damageOverride.chainSkillCharIDList.Add ((int)Array.Current.Number);
					}
				}
			} else if (string.Compare (entry.Key, "chainSkillNotCharID", true) == 0) {
				if (entry.Value.Type == JSONValueType.Array) {
					IEnumerator<JSONValue> Array = entry.Value.Array.GetEnumerator ();
					while (Array.MoveNext()) {
						damageOverride.chainSkillNotCharIDList.Add ((int)Array.Current.Number);
					}
				}
			} else if (string.Compare (entry.Key, "HPExchangeDamage", true) == 0) {
				// Both parts start at 0 and are always written, so an HPExchangeDamage object
				// without Rate sets HPExchangeDamageRate to 0 even if it held another value
				// before.
				int percent = 0;
				int rate = 0;
				foreach (KeyValuePair<string,JSONValue> entry2 in entry.Value.Obj) {
					if (string.Compare (entry2.Key, "Percent", true) == 0) {
						percent = (int)entry2.Value.Number;
					} else if (string.Compare (entry2.Key, "Rate", true) == 0) {
						rate = (int)entry2.Value.Number;
					}
				}
				damageOverride.HPExchangeDamagePercent = percent;
				damageOverride.HPExchangeDamageRate = rate;
			} else if (string.Compare (entry.Key, "HPLossDamage", true) == 0) {
				// Unlike HPExchangeDamage, HPLossDamageRate changes only when the nested object
				// has a Rate key.
				foreach (KeyValuePair<string,JSONValue> entry2 in entry.Value.Obj) {
					if (string.Compare (entry2.Key, "Rate", true) == 0) {
						damageOverride.HPLossDamageRate = (int)entry2.Value.Number;
					}
				}
			}
		}
	}	
}
