/*
 * Defines the battle state bit flags, the abstract modifier base and its JSON factory, and every
 * concrete modifier. Each subclass constructor sets stateType, applyTime and modifyValue, and its
 * Apply changes one battle character. Data reaches the classes through ParseModifierList, which
 * passes each object to ParseModifierJSONObject; that method finds the class by name and calls the
 * constructor whose parameter count matches the values. Percent modifiers take (modifyValue +
 * addPower)% of a stat, and factor modifiers multiply a stat by 1 ± value/100. Clear and resist
 * modifiers hand bit masks to the character.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using Boomlagoon.JSON;

/// <summary>
/// One effect of a skill, item, terrain state or ability on a battle character. The state bits
/// mark what a support instance carries (buff icons, clearing and resisting); the icon of bit n
/// is spriteName[n].
/// </summary>
public abstract class AS_Modifier
{
	public const uint POISON = 1u << 0;
	public const uint BLEED = 1u << 1;
	public const uint PARALYSIS = 1u << 2;
	public const uint STUN = 1u << 3;
	public const uint SLEEP = 1u << 4;
	public const uint STR_DOWN = 1u << 5;
	public const uint DEF_DOWN = 1u << 6;
	public const uint HEL_DOWN = 1u << 7;
	public const uint HP_LIMIT_DOWN = 1u << 8;
	public const uint HP_REGEN = 1u << 9;
	public const uint DAMAGE_DOWN = 1u << 10;
	public const uint DAMAGE_UP = 1u << 11;
	public const uint CRITICAL_UP = 1u << 12;
	public const uint CRITICAL_DOWN = 1u << 13;
	public const uint RESIST_STR_DOWN = 1u << 14;
	public const uint RESIST_DEF_DOWN = 1u << 15;
	public const uint RESIST_HEL_DOWN = 1u << 16;
	public const uint RESIST_POISON = 1u << 17;
	public const uint RESIST_BLEED = 1u << 18;
	public const uint RESIST_PARALYSIS = 1u << 19;
	public const uint RESIST_STUN = 1u << 20;
	public const uint RESIST_SLEEP = 1u << 21;
	/// <summary>
	/// Equals the number of bits 0 to 21 and the length of spriteName, so a new state needs a new
	/// bit, a new entry there and a new count here.
	/// </summary>
	public const int MAX_STATE = 22;

	// The states that can be cleared and resisted, and the resists of all of them.
	public const uint ALL_NEGATIVE_STATE = POISON | BLEED | PARALYSIS | STUN | SLEEP | STR_DOWN | DEF_DOWN | HEL_DOWN;
	public const uint ALL_RESIST_NEGATIVE_STATE = RESIST_POISON | RESIST_BLEED | RESIST_PARALYSIS | RESIST_STUN | RESIST_SLEEP | RESIST_STR_DOWN | RESIST_DEF_DOWN | RESIST_HEL_DOWN;

	/// <summary>
	/// Index order must follow the bit positions: RESIST_POISON is 1 &lt;&lt; 17, and entry 17 is
	/// its icon.
	/// </summary>
	public static string[] spriteName = {
		"state_poison", "state_bleed", "state_paralysis", "state_stun", "state_sleep",
		"state_str_down", "state_def_down", "state_hel_down", "state_hp_limit_down", "state_hp_regen",
		"state_damage_down", "state_damage_up", "state_critical_up", "state_critical_down",
		"state_resist_str_down", "state_resist_def_down", "state_resist_hel_down", "state_resist_poison",
		"state_resist_bleed", "state_resist_paralysis", "state_resist_stun", "state_resist_sleep",
	};

	/// <summary>
	/// Stays 0 in constructors that don't set it (heal, clear, drop-rate and similar), so those
	/// modifiers add no state bits.
	/// </summary>
	public uint stateType = 0;
	/// <summary>
	/// Left at ALWAYS by every constructor except those that set TURN or ONCE explicitly.
	/// </summary>
	public AS_ModifierApplyTime applyTime = AS_ModifierApplyTime.ALWAYS;
	/// <summary>
	/// None of the constructors here change it, so every modifier shown runs in the NORMAL phase of
	/// ApplyAlways.
	/// </summary>
	public AS_ModifierProcessOrder processOrder = AS_ModifierProcessOrder.NORMAL;
	/// <summary>
	/// Holds a percent for ratio modifiers and a flat amount for fixed ones, as each constructor
	/// sets it.
	/// </summary>
	public float modifyValue = 0;
	// true: the instance holding this modifier ends with the battle section.
	public bool isSectionExpired = false;

	/// <summary>
	/// sourceChar is the character whose skill it is; null for the terrain modifiers.
	/// </summary>
	public abstract void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower);

	/// <summary>
	/// Builds a modifier from the data: {"type":"AS_PoisonModifier","value":[10]} names the class
	/// and the arguments of its constructor; one number may stand without brackets, none may be
	/// left out. null (logged) when the class or the argument count is unknown.
	/// </summary>
	public static AS_Modifier ParseModifierJSONObject(JSONObject jsonObject)
	{
		string typeName = jsonObject.GetString("type");
		// Type.GetType with a bare name finds only types in the calling assembly or the core
		// library; these classes sit in the global namespace, so their plain class name is enough.
		System.Type type = string.IsNullOrEmpty(typeName) ? null : System.Type.GetType(typeName);
		// IsSubclassOf rejects AS_Modifier itself and any unrelated type named in the data.
		if (type != null && type.IsSubclassOf(typeof(AS_Modifier)))
		{
			List<double> args = new List<double>();
			JSONValue value = jsonObject.GetValue("value");
			// With an array, every element is read as a number in order.
			if (value != null && value.Type == JSONValueType.Array)
			{
				foreach (JSONValue arg in value.Array) args.Add(arg.Number);
			}
			else if (value != null && value.Type == JSONValueType.Number)
			{
				// A bare number becomes the single argument; when "value" is missing, args stays
				// empty and only a parameterless constructor can match, as for AS_ClearPoison.
				args.Add(value.Number);
			}
			// GetConstructors returns the public instance constructors, and the first one with the
			// right parameter count wins.
			foreach (ConstructorInfo ctor in type.GetConstructors())
			{
				ParameterInfo[] param = ctor.GetParameters();
				if (param.Length != args.Count) continue;
				object[] callArgs = new object[param.Length];
				for (int i = 0; i < param.Length; i++)
				{
					// Convert.ChangeType turns the double into float or int; for int it rounds to
					// the nearest value with halves going to even, so 10.6 becomes 11 and 2.5
					// becomes 2.
					callArgs[i] = System.Convert.ChangeType(args[i], param[i].ParameterType);
				}
				return (AS_Modifier)ctor.Invoke(callArgs);
			}
		}
		// Reached when the name is missing or unknown, the type is not a modifier, or no
		// constructor takes that many values; for example,
		// {"type":"AS_PoisonModifier","value":[10,5]} has two values against a one-parameter
		// constructor.
		AS_Log.Error("Invalid modifier: " + jsonObject.ToString());
		return null;
	}

	/// <summary>
	/// Adds the modifiers of a data array to the list, skipping the invalid ones.
	/// </summary>
	public static void ParseModifierList(List<AS_Modifier> list, JSONValue value)
	{
		// A null or non-array value leaves the list unchanged.
		if (value == null || value.Type != JSONValueType.Array) return;
		foreach (JSONValue item in value.Array)
		{
			// Entries that are not objects count as invalid and are dropped, the same as objects
			// that fail to parse.
			AS_Modifier modifier = (item.Type == JSONValueType.Object) ? ParseModifierJSONObject(item.Obj) : null;
			if (modifier != null) list.Add(modifier);
		}
	}
}

/// <summary>
/// Poison whose damage each turn is a percent of the source's current Atk.
/// </summary>
public class AS_PoisonModifier : AS_Modifier
{
	public AS_PoisonModifier(float _ratio)
	{
		stateType = AS_Modifier.POISON;
		applyTime = AS_ModifierApplyTime.TURN;
		modifyValue = _ratio;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float totalDamageBase = (float)sourceChar.Atk;
		// With Atk 200, ratio 10 and addPower 5: 200 × 15 × 0.01 = 30 damage; the cast to int
		// below truncates fractions.
		float totalDamage = totalDamageBase * (float)(modifyValue + addPower) * 0.01f;
		//スパーク増加込みにすると、異常攻撃の倍数も増大してしまうので、main側で増加させない

		battleChar.AbnormalSubHP((int)totalDamage, AS_Modifier.POISON);
	}
}

/// <summary>
/// Uses baseAttr.Atk rather than Atk, so modifiers that lower the current Atk, such as
/// AS_AttackDownModifier, don't shrink this damage.
/// </summary>
public class AS_PoisonByBaseAttackModifier : AS_Modifier
{
	public AS_PoisonByBaseAttackModifier(float _ratio)
	{
		stateType = AS_Modifier.POISON;
		applyTime = AS_ModifierApplyTime.TURN;
		modifyValue = _ratio;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float totalDamageBase = (float)sourceChar.baseAttr.Atk;
		float totalDamage = totalDamageBase * (float)(modifyValue + addPower) * 0.01f;

		battleChar.AbnormalSubHP((int)totalDamage, AS_Modifier.POISON);
	}
}

/// <summary>
/// Flat damage; the value plus addPower is truncated, so 50 + 2.7 deals 52.
/// </summary>
public class AS_PoisonFixedModifier : AS_Modifier
{
	public AS_PoisonFixedModifier(int _damage)
	{
		stateType = AS_Modifier.POISON;
		applyTime = AS_ModifierApplyTime.TURN;
		modifyValue = _damage;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.AbnormalSubHP((int)(modifyValue + addPower), AS_Modifier.POISON);
	}
}

/// <summary>
/// Same formula as AS_PoisonModifier, but it carries and reports the BLEED bit.
/// </summary>
public class AS_BleedModifier : AS_Modifier
{
	public AS_BleedModifier(float _ratio)
	{
		stateType = AS_Modifier.BLEED;
		applyTime = AS_ModifierApplyTime.TURN;
		modifyValue = _ratio;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float totalDamageBase = (float)sourceChar.Atk;
		float totalDamage = totalDamageBase * (float)(modifyValue + addPower) * 0.01f;

		battleChar.AbnormalSubHP((int)totalDamage, AS_Modifier.BLEED);
	}
}

/// <summary>
/// Same formula as AS_PoisonByBaseAttackModifier, with the BLEED bit.
/// </summary>
public class AS_BleedByBaseAttackModifier : AS_Modifier
{
	public AS_BleedByBaseAttackModifier(float _ratio)
	{
		stateType = AS_Modifier.BLEED;
		applyTime = AS_ModifierApplyTime.TURN;
		modifyValue = _ratio;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float totalDamageBase = (float)sourceChar.baseAttr.Atk;
		float totalDamage = totalDamageBase * (float)(modifyValue + addPower) * 0.01f;

		battleChar.AbnormalSubHP((int)totalDamage, AS_Modifier.BLEED);
	}
}

/// <summary>
/// Same as AS_PoisonFixedModifier, with the BLEED bit.
/// </summary>
public class AS_BleedFixedModifier : AS_Modifier
{
	public AS_BleedFixedModifier(int _damage)
	{
		stateType = AS_Modifier.BLEED;
		applyTime = AS_ModifierApplyTime.TURN;
		modifyValue = _damage;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.AbnormalSubHP((int)(modifyValue + addPower), AS_Modifier.BLEED);
	}
}

/// <summary>
/// The effect comes only from the PARALYSIS bit. Because isSectionExpired is set, the
/// IsSectionExpired method of any instance holding this modifier returns true.
/// </summary>
public class AS_ParalysisModifier : AS_Modifier
{
	public AS_ParalysisModifier()
	{
		stateType = AS_Modifier.PARALYSIS;
		applyTime = AS_ModifierApplyTime.TURN;	//スキルと違うのは、この対象は当事者に与える異常なので、addPowerなどは無意味。

		//ターンが経過したらなくなる（つまりクリアされた時だけ有効）
		isSectionExpired = true;
		return;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		return;	//スキルと違って、あくまで状態を与えて行動を完全停止するだけで、これ自体は何もしない
	}
}

/// <summary>
/// Works like AS_ParalysisModifier, with the STUN bit.
/// </summary>
public class AS_StunModifier : AS_Modifier
{
	public AS_StunModifier()
	{
		stateType = AS_Modifier.STUN;
		applyTime = AS_ModifierApplyTime.TURN;	//スキルと違うのは、この対象は当事者に与える異常なので、addPowerなどは無意味。

		//ターンが経過したらなくなる（つまりクリアされた時だけ有効）
		isSectionExpired = true;
		return;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		return;	//スキルと違って、あくまで状態を与えて行動を完全停止するだけで、これ自体は何もしない
	}
}

/// <summary>
/// Works like AS_ParalysisModifier, with the SLEEP bit.
/// </summary>
public class AS_SleepModifier : AS_Modifier
{
	public AS_SleepModifier()
	{
		stateType = AS_Modifier.SLEEP;
		applyTime = AS_ModifierApplyTime.TURN;	//スキルと違うのは、この対象は当事者に与える異常なので、addPowerなどは無意味。

		//ターンが経過したらなくなる（つまりクリアされた時だけ有効）
		isSectionExpired = true;
		return;
	}
	
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		return;	//スキルと違って、あくまで状態を与えて行動を完全停止するだけで、これ自体は何もしない
	}
}




// 状態異常回復
public class AS_ClearAllNegative : AS_Modifier
{
	// コンストラクタ
	public AS_ClearAllNegative()
	{
		// stateType stays 0, so clearing adds no state icon.
		applyTime = AS_ModifierApplyTime.ONCE;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// One call clears the mask of bits 0 to 7, the eight negative states.
		battleChar.ClearAbnormalState(AS_Modifier.ALL_NEGATIVE_STATE);
	}
}

//過重解除
public class AS_ClearAttackDown : AS_Modifier
{
	// コンストラクタ
	public AS_ClearAttackDown()
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ClearAbnormalState(AS_Modifier.STR_DOWN);
	}
}

//呪い解除
public class AS_ClearDefenceDown : AS_Modifier
{
	// コンストラクタ
	public AS_ClearDefenceDown()
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		return;
	}
    
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ClearAbnormalState(AS_Modifier.DEF_DOWN);
	}
}

//治療不可解除
public class AS_ClearHealDown : AS_Modifier
{
	// コンストラクタ
	public AS_ClearHealDown()
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ClearAbnormalState(AS_Modifier.HEL_DOWN);
	}
}

//毒解除
public class AS_ClearPoison : AS_Modifier
{
	// コンストラクタ
	public AS_ClearPoison()
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ClearAbnormalState(AS_Modifier.POISON);
	}
}

//流血解除
public class AS_ClearBleed : AS_Modifier
{
	// コンストラクタ
	public AS_ClearBleed()
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ClearAbnormalState(AS_Modifier.BLEED);
	}
}

//麻痺解除
public class AS_ClearParalysis : AS_Modifier
{
	// コンストラクタ
	public AS_ClearParalysis()
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Nothing happens unless the state is present, so the wait state is not reset on a
		// character that is not paralysed.
		if (battleChar.HaveAbnormalState(AS_Modifier.PARALYSIS) == true)
		{//麻痺が掛かっている時だけ
			//かかっている時に、解除できる
			battleChar.ClearAbnormalState(AS_Modifier.PARALYSIS);
			// After the state is cleared, the wait state is reset so the character can act again.
			battleChar.ResetWaitState();

			// The button is updated only for a player-side character while
			// battleMain.CheckSide(PLAYER_SIDE) holds; CanInputAction decides whether the button
			// is enabled.
			if (battleChar.selfSide == AS_Side.PLAYER_SIDE && battleChar.battleMain.CheckSide(AS_Side.PLAYER_SIDE) == true)
			{
				battleChar.battleMain.EnablePlayerButton(battleChar.selfSlotID, battleChar.CanInputAction());
			}
		}
	}
}

//気絶解除
public class AS_ClearStun : AS_Modifier
{
	// コンストラクタ
	public AS_ClearStun()
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Same flow as AS_ClearParalysis, for STUN.
		if (battleChar.HaveAbnormalState(AS_Modifier.STUN) == true)
		{//気絶が掛かっている時だけ
			//かかっている時に、解除できる
			battleChar.ClearAbnormalState(AS_Modifier.STUN);
			battleChar.ResetWaitState();
			
			if (battleChar.selfSide == AS_Side.PLAYER_SIDE && battleChar.battleMain.CheckSide(AS_Side.PLAYER_SIDE) == true)
			{
				battleChar.battleMain.EnablePlayerButton(battleChar.selfSlotID, battleChar.CanInputAction());
			}
		}
	}
}

//睡眠解除
public class AS_ClearSleep : AS_Modifier
{
	// コンストラクタ
	public AS_ClearSleep()
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Same flow as AS_ClearParalysis, for SLEEP.
		if (battleChar.HaveAbnormalState(AS_Modifier.SLEEP) == true)
		{//睡眠が掛かっている時だけ
			//かかっている時に、解除できる
			battleChar.ClearAbnormalState(AS_Modifier.SLEEP);
			battleChar.ResetWaitState();

			if (battleChar.selfSide == AS_Side.PLAYER_SIDE && battleChar.battleMain.CheckSide(AS_Side.PLAYER_SIDE) == true)
			{
				battleChar.battleMain.EnablePlayerButton(battleChar.selfSlotID, battleChar.CanInputAction());
			}
		}
	}
}

// レジスト
public class AS_ResistAllNegativeModifier : AS_Modifier
{
	// コンストラクタ
	public AS_ResistAllNegativeModifier()
	{
		// Carries all eight RESIST bits, from 14 to 21, for display, while Apply passes the
		// matching negative bits.
		stateType = AS_Modifier.ALL_RESIST_NEGATIVE_STATE;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// The mask passed is the negative states (bits 0 to 7), not the RESIST bits held in
		// stateType.
		battleChar.ResistAbnormalState(AS_Modifier.ALL_NEGATIVE_STATE);
	}
}

// レジスト過重
public class AS_ResistAttackDownModifier : AS_Modifier
{
	// コンストラクタ
	public AS_ResistAttackDownModifier()
	{
		stateType = AS_Modifier.RESIST_STR_DOWN;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Each single resist follows the same split: stateType holds the RESIST bit, and Apply
		// passes the plain state bit.
		battleChar.ResistAbnormalState(AS_Modifier.STR_DOWN);
	}
}

// レジスト守備力下げ
public class AS_ResistDefenceDownModifier : AS_Modifier
{
	// コンストラクタ
	public AS_ResistDefenceDownModifier()
	{
		stateType = AS_Modifier.RESIST_DEF_DOWN;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ResistAbnormalState(AS_Modifier.DEF_DOWN);
	}
}

// レジスト治療力下げ
public class AS_ResistHealDownModifier : AS_Modifier
{
	// コンストラクタ
	public AS_ResistHealDownModifier()
	{
		stateType = AS_Modifier.RESIST_HEL_DOWN;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ResistAbnormalState(AS_Modifier.HEL_DOWN);
	}
}

//毒
public class AS_ResistPoisonModifier : AS_Modifier
{
	// コンストラクタ
	public AS_ResistPoisonModifier()
	{
		stateType = AS_Modifier.RESIST_POISON;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ResistAbnormalState(AS_Modifier.POISON);
	}
}

//流血
public class AS_ResistBleedModifier : AS_Modifier
{
	// コンストラクタ
	public AS_ResistBleedModifier()
	{
		stateType = AS_Modifier.RESIST_BLEED;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ResistAbnormalState(AS_Modifier.BLEED);
	}
}

//麻痺
public class AS_ResistParalysisModifier : AS_Modifier
{
	// コンストラクタ
	public AS_ResistParalysisModifier()
	{
		stateType = AS_Modifier.RESIST_PARALYSIS;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ResistAbnormalState(AS_Modifier.PARALYSIS);
	}
}

//気絶
public class AS_ResistStunModifier : AS_Modifier
{
	// コンストラクタ
	public AS_ResistStunModifier()
	{
		stateType = AS_Modifier.RESIST_STUN;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ResistAbnormalState(AS_Modifier.STUN);
	}
}

//睡眠
public class AS_ResistSleepModifier : AS_Modifier
{
	// コンストラクタ
	public AS_ResistSleepModifier()
	{
		stateType = AS_Modifier.RESIST_SLEEP;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ResistAbnormalState(AS_Modifier.SLEEP);
	}
}

//狂戦士
// 通常攻撃を固定
public class AS_ChangeNormalAction : AS_Modifier
{
	/// <summary>
	/// The action ID that ChangeNormalAction receives on every Apply.
	/// </summary>
	public int actionID;

	// コンストラクタ
	public AS_ChangeNormalAction(int _actionID)
	{
		actionID = _actionID;
		return;
	}

	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ChangeNormalAction(actionID);
	}
}

//石化
// 通常攻撃を石化専用スキルに変更
public class AS_ChangeNormalSkill : AS_Modifier
{
	public int skillID;	//石化より発動する詳しいスキルのID

	// コンストラクタ
	public AS_ChangeNormalSkill(int _skillID)
	{
		skillID = _skillID;
		return;
	}

	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ChangeNormalSkill(skillID);
	}
}

//憑き

public class AS_ChangeMode : AS_Modifier
{
	/// <summary>
	/// Passed unchanged to ChangeMode.
	/// </summary>
	private int mode;

	// コンストラクタ
	public AS_ChangeMode(int _mode)
	{
		mode = _mode;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ChangeMode(mode);
	}
}

public class AS_CommonBodyEffect : AS_Modifier
{
	/// <summary>
	/// Passed unchanged to AddCommonBodyEffectID.
	/// </summary>
	private int mode;
	
	// コンストラクタ
	public AS_CommonBodyEffect(int _mode)
	{
		mode = _mode;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.AddCommonBodyEffectID(mode);
	}
}

//禁呪

public class AS_ForceDefZeroRaceModifier : AS_Modifier
{
	/// <summary>
	/// The race value handed to ForceDefZeroRace.
	/// </summary>
	private int race;
	
	// コンストラクタ
	public AS_ForceDefZeroRaceModifier(int _race)
	{
		race = _race;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ForceDefZeroRace(race);
	}
}

public class AS_ForceDefHalfRaceModifier : AS_Modifier
{
	/// <summary>
	/// The race value handed to ForceDefHalfRace.
	/// </summary>
	private int race;
	
	// コンストラクタ
	public AS_ForceDefHalfRaceModifier(int _race)
	{
		race = _race;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.ForceDefHalfRace(race);
	}
}

[System.Serializable]
public class AS_DamageDownModifier : AS_Modifier
{
	public float factor = 1.0f;
	
	// コンストラクタ
	public AS_DamageDownModifier(float _val)
	{
		stateType = AS_Modifier.DAMAGE_DOWN;
		modifyValue = _val;
		// The factor is computed once from the value; a value of 20 gives 0.8.
		factor = 1.0f - modifyValue * 0.01f;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// addPower lowers the factor further: with factor 0.8 and addPower 5 the result is 0.75.
		// DamageFactor is multiplied, so two such applies on 1.0 give 0.8 × 0.8 = 0.64.
		float modifyFactor = factor - addPower * 0.01f;
		battleChar.DamageFactor = battleChar.DamageFactor * modifyFactor;
	}
}

[System.Serializable]
public class AS_DamageUpModifier : AS_Modifier
{
	public float factor = 1.0f;
	
	// コンストラクタ
	public AS_DamageUpModifier(float _val)
	{
		stateType = AS_Modifier.DAMAGE_UP;
		modifyValue = _val;
		// A value of 25 gives 1.25; addPower raises it in Apply, so addPower 5 gives 1.30.
		factor = 1.0f + modifyValue * 0.01f;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float modifyFactor = factor + addPower * 0.01f;
		battleChar.DamageFactor = battleChar.DamageFactor * modifyFactor;
	}
}

[System.Serializable]
public class AS_CriticalFactorModifier : AS_Modifier
{
	// コンストラクタ
	public AS_CriticalFactorModifier(float _val)
	{
		// The sign of the value picks the bit, and 0 sets no bit.
		if (_val > 0.0f)
		{
			//上昇
			stateType = AS_Modifier.CRITICAL_UP;
		} 
		else if (_val < 0.0f)
		{
			//低下
			stateType = AS_Modifier.CRITICAL_DOWN;
		}
		else
		{
			//なし
			stateType = 0;
		}
		
		modifyValue = _val;

		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// Additive: criticalRate grows by value + addPower on each Apply, so a negative value
		// lowers it.
		battleChar.criticalRate += modifyValue + addPower;

		return;
	}
}

[System.Serializable]
public class SparkDropMoneyRateUp : AS_Modifier
{
	// コンストラクタ
	public SparkDropMoneyRateUp(float _val)
	{
		modifyValue = _val;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// This and the other drop-rate modifiers below add value + addPower to one of the
		// character's fields and set no state bit.
		battleChar.sparkMoneyDropUp += modifyValue + addPower;

		return;
	}
}

[System.Serializable]
public class SparkDropSoulRateUp : AS_Modifier
{
	// コンストラクタ
	public SparkDropSoulRateUp(float _val)
	{
		modifyValue = _val;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.sparkSoulDropUp += modifyValue + addPower;
		
		return;
	}
}

[System.Serializable]
public class SparkDropSStoneRateUp : AS_Modifier
{
	// コンストラクタ
	public SparkDropSStoneRateUp(float _val)
	{
		modifyValue = _val;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.sparkSStoneDropUp += modifyValue + addPower;
		
		return;
	}
}

[System.Serializable]
public class SparkDropRStoneRateUp : AS_Modifier
{
	// コンストラクタ
	public SparkDropRStoneRateUp(float _val)
	{
		modifyValue = _val;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.sparkRStoneDropUp += modifyValue + addPower;
		
		return;
	}
}

[System.Serializable]
public class HitDropSStoneRateUp : AS_Modifier
{
	// コンストラクタ
	public HitDropSStoneRateUp(float _val)
	{
		modifyValue = _val;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.hitSStoneDropUp += modifyValue + addPower;
		
		return;
	}
}

[System.Serializable]
public class HitDropRStoneRateUp : AS_Modifier
{
	// コンストラクタ
	public HitDropRStoneRateUp(float _val)
	{
		modifyValue = _val;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		battleChar.hitRStoneDropUp += modifyValue + addPower;
		
		return;
	}
}

[System.Serializable]
public class RStoneEffect : AS_Modifier
{
	public float factor = 1.0f;
	
	// コンストラクタ
	public RStoneEffect(float _val)
	{
		modifyValue = _val;
		// Same factor scheme as AS_DamageUpModifier, applied to RStoneFactor.
		factor = 1.0f + modifyValue * 0.01f;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float modifyFactor = factor + addPower * 0.01f;
		battleChar.RStoneFactor = battleChar.RStoneFactor * modifyFactor;
	}
}

[System.Serializable]
public class AS_AttackDownModifier : AS_Modifier
{
	public float factor = 1.0f;
	
	// コンストラクタ
	public AS_AttackDownModifier(float _val)
	{
		stateType = AS_Modifier.STR_DOWN;
		modifyValue = _val;
		// A value of 30 gives 0.7.
		factor = 1.0f - modifyValue * 0.01f;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float modifyFactor = factor - addPower * 0.01f;
		// Atk is overwritten and truncated: 150 × 0.7 = 105. Each Apply multiplies whatever Atk
		// holds at that moment.
		battleChar.Atk = (int)(battleChar.Atk * modifyFactor);
	}
}

[System.Serializable]
public class AS_DefenceDownModifier : AS_Modifier
{
	public float factor = 1.0f;
	
	// コンストラクタ
	public AS_DefenceDownModifier(float _val)
	{
		stateType = AS_Modifier.DEF_DOWN;
		modifyValue = _val;
		factor = 1.0f - modifyValue * 0.01f;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float modifyFactor = factor - addPower * 0.01f;
		// Same scheme as AS_AttackDownModifier, on Def.
		battleChar.Def = (int)(battleChar.Def * modifyFactor);
	}
}

//治療効果低下
[System.Serializable]
public class AS_HealDownModifier : AS_Modifier
{
	public float factor = 1.0f;
	
	// コンストラクタ
	public AS_HealDownModifier(float _val)
	{
		stateType = AS_Modifier.HEL_DOWN;
		modifyValue = _val;
		factor = 1.0f - modifyValue * 0.01f;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float modifyFactor = factor - addPower * 0.01f;
		// Same scheme, on Hel.
		battleChar.Hel = (int)(battleChar.Hel * modifyFactor);
	}
}

//最大HP効果低下
[System.Serializable]
public class AS_MaxHPDownModifier : AS_Modifier
{
	public float factor = 1.0f;
	
	// コンストラクタ
	public AS_MaxHPDownModifier(float _val)
	{
		stateType = AS_Modifier.HP_LIMIT_DOWN;
		modifyValue = _val;
		factor = 1.0f - modifyValue * 0.01f;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float modifyFactor = factor - addPower * 0.01f;
		// Same scheme, on MaxHP; with MaxHP 1000 and a value of 10, MaxHP becomes 900.
		battleChar.MaxHP = (int)(battleChar.MaxHP * modifyFactor);
	}
}


public class AS_HealModifier : AS_Modifier
{
	// コンストラクタ
	public AS_HealModifier(float _ratio)
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		modifyValue = _ratio;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float totalHealBase = (float)sourceChar.Hel;
		// Heals a percent of the source's Hel; with Hel 80 and ratio 150 the heal is 120.
		float totalHeal = totalHealBase * (float)(modifyValue + addPower) * 0.01f;
		//スパーク増加込みにすると、回復の倍数も増大してしまうので、main側で増加させない
		
		battleChar.AddHP((int)totalHeal);
	}
}

public class AS_HealFixedModifier : AS_Modifier
{
	// コンストラクタ
	public AS_HealFixedModifier(float _value)
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		modifyValue = _value;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		// A flat heal truncated to int, so 30 + 0.9 heals 30.
		battleChar.AddHP((int)(modifyValue + addPower));
	}
}

public class AS_HealPercentModifier : AS_Modifier
{
	// コンストラクタ
	public AS_HealPercentModifier(float _percent)
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		modifyValue = _percent;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float totalHealBase = (float)battleChar.MaxHP;
		//スパーク増加込みにすると、回復の倍数も増大してしまうので、main側で増加させない
		float totalHeal = totalHealBase * (float)(modifyValue + addPower) * 0.01f;

		battleChar.AddHP((int)totalHeal);
	}
}

public class AS_HealDamagePercentModifier : AS_Modifier
{
	// コンストラクタ
	public AS_HealDamagePercentModifier(float _percent)
	{
		applyTime = AS_ModifierApplyTime.ONCE;
		modifyValue = _percent;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float totalHealBase = (float)battleChar.curActionTotalDamage;
		//スパーク増加込みにすると、回復の倍数も増大してしまうので、main側で増加させない
		float totalHeal = totalHealBase * (float)(modifyValue + addPower) * 0.01f;
		
		battleChar.AddHP((int)totalHeal);
	}
}

public class AS_RegenModifier : AS_Modifier
{
	// コンストラクタ
	public AS_RegenModifier(float _ratio)
	{
		stateType = AS_Modifier.HP_REGEN;
		applyTime = AS_ModifierApplyTime.TURN;
		modifyValue = _ratio;
		return;
	}
	
	// 効力適用
	public override void Apply(AS_BattleCharacterBaseClass sourceChar, AS_BattleCharacterBaseClass battleChar, float addPower)
	{
		float totalHealBase = (float)sourceChar.Hel;
		// Each turn, heals a percent of the source's Hel through RegenAddHP; it carries the
		// HP_REGEN bit.
		float totalHeal = totalHealBase * (float)(modifyValue + addPower) * 0.01f;
		
		battleChar.RegenAddHP((int)totalHeal);
	}
}
