using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Chain skill damage factors by ID (AS_DamageOverride.chainSkillTable): damageUp[n-1] multiplies
/// the damage when n chain characters match. JSON: {"chainSkillFactor":[{"id":1,"damageUp":[..]}]}
/// </summary>
public class AS_ChainSkillFactorTable : AS_DataTable<AS_ChainSkillFactorTable>
{
	private Dictionary<int, AS_ChainSkillFactor> factorMap;

	public static AS_ChainSkillFactorTable Instance {
		get { return GetTable (); }
	}

	protected override string FileName {
		get { return "AS_ChainSkillFactorTable"; }
	}

	protected override void Reset ()
	{
		factorMap = new Dictionary<int, AS_ChainSkillFactor> ();
	}

	protected override void Parse (JSONObject jsonObject)
	{
		JSONArray list = jsonObject.GetArray ("chainSkillFactor");
		if (list == null)
			return;
		foreach (JSONValue item in list) {
			AS_ChainSkillFactor factor = new AS_ChainSkillFactor ();
			factor.id = (int)item.Obj.GetNumber ("id");
			foreach (JSONValue value in item.Obj.GetArray ("damageUp"))
				factor.damageUp.Add ((float)value.Number);
			factorMap [factor.id] = factor;
		}
	}

	/// <summary>
	/// Null when the ID is unknown.
	/// </summary>
	public AS_ChainSkillFactor GetChainSkillFactor (int ID)
	{
		AS_ChainSkillFactor factor;
		return factorMap.TryGetValue (ID, out factor) ? factor : null;
	}
}
