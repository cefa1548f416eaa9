/*
 * Holds a battle character's identity, side and slot, points, live stats, multiplier factors and
 * state bit sets as public fields that the other battle code reads and writes directly. It
 * declares as abstract the operations that change them or drive the visuals. The only concrete
 * logic is IsNoActionState, which ORs three AS_Modifier bits into one mask and asks the subclass's
 * HaveAbnormalState about it. With its field defaults, a fresh character starts waiting on the
 * player side against the enemy side, with every multiplier at 1 and every bonus at 0.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A character in battle as the modifiers, skills and the battle scene see it: its points, its
/// current stats (reset from baseAttr and then changed by the skills), its state bits and its place.
/// AS_BattleCharacterClass does the work.
/// </summary>
public abstract class AS_BattleCharacterBaseClass : MonoBehaviour
{
	/// <summary>
	/// Nothing here sets it, so it stays null until assigned from outside.
	/// </summary>
	public AS_BattleMainBaseClass battleMain = null;

	public int charID = 0;
	public int UID = 0;
	public int level = 1;
	public AS_Element element1;
	public AS_UnitType type1;
	public int race = 0;
	public int race2 = 0;
	public bool isLeader = false;
	public bool isAssist = false;
	public int terrainSkillID = 0;
	public int terrainSkillLevel = 0;
	public int action2SkillID = 0;

	/// <summary>
	/// These are independent fields, so putting a character on the enemy side means setting
	/// selfSide and oppSide both.
	/// </summary>
	public AS_Side selfSide = AS_Side.PLAYER_SIDE;
	public AS_Side oppSide = AS_Side.ENEMY_SIDE;
	public AS_Side m_actionSide = AS_Side.ENEMY_SIDE;
	public int selfSlotID = 0;
	public AS_CharacterState state = AS_CharacterState.CHAR_WAIT;

	public AS_Attribute baseAttr = new AS_Attribute();
	public AS_AbilityFactor abilityFactor = new AS_AbilityFactor();

	/// <summary>
	/// Current and maximum points. Nothing here keeps HP within MaxHP or SP within MaxSP; that is
	/// left to the AddHP, SubHP and AddSP implementations.
	/// </summary>
	public int HP = 0;
	public int MaxHP = 0;
	public int SP = 0;
	public int MaxSP = 0;
	public int newHP = 0;
	public int hpBeforeAction = 0;
	public int Atk = 0;
	public int Def = 0;
	public int Hel = 0;

	/// <summary>
	/// Multipliers start at 1 and additive rates at 0, so a character with no skill applied keeps
	/// the values it was reset to.
	/// </summary>
	public float DamageFactor = 1f;
	public float AttackDamageFactor = 1f;
	public float criticalRate = 0f;
	public float criticalPower = 1f;
	public float chargePower = 1f;
	public float chargeDefenceFactor = 1f;
	public float damageReflection = 0f;
	public float RStoneFactor = 1f;
	public float sparkMoneyDropUp = 0f;
	public float sparkSoulDropUp = 0f;
	public float sparkSStoneDropUp = 0f;
	public float sparkRStoneDropUp = 0f;
	public float hitSStoneDropUp = 0f;
	public float hitRStoneDropUp = 0f;
	public float curActionTotalDamage = 0f;

	// Bits of AS_Modifier: the states the character is in, those it resists, and those it may take
	// only limitBuffStateMaxCount times.
	public uint buffState = 0;
	public uint resistState = 0;
	public uint limitBuffState = 0;
	/// <summary>
	/// Counts the limited states taken so far against limitBuffStateMaxCount; both start at 0.
	/// </summary>
	public int limitBuffStateCurCount = 0;
	public int limitBuffStateMaxCount = 0;

	/// <summary>
	/// Starts as the ordinary attack animation; ChangeNormalAction replaces it.
	/// </summary>
	public int normalAction = AS_AniID.ATTACK;
	public int normalSkill = 0;
	public int mode = 0;
	public int barrier = 0;
	public int barrierEffect = 0;
	public bool isCharge = false;

	/// <summary>
	/// The lists start empty rather than null, so callers can add to them at once.
	/// </summary>
	public List<AS_AttributeOverride> attackRaceDefOverrideList = new List<AS_AttributeOverride>();
	public List<int> commonEffectIDList = new List<int>();
	public List<int> previousEffectIDList = new List<int>();

	/// <summary>
	/// True while a state keeps the character from acting: paralysis, stun or sleep.
	/// </summary>
	public bool IsNoActionState()
	{
		// The three bits are ORed into one mask; whether any of them or all of them must be set is
		// decided by the subclass's HaveAbnormalState.
		return HaveAbnormalState(AS_Modifier.PARALYSIS | AS_Modifier.STUN | AS_Modifier.SLEEP);
	}

	/// <summary>
	/// Everything from here on is implemented by the concrete character. Other battle code calls
	/// these operations through this type.
	/// </summary>
	public abstract void SetBodyEffectObject(int mode);
	public abstract void SetBarrierEffectObject(int mode);
	public abstract void RemoveCommonBodyEffectObject(int mode);
	public abstract void AddCommonBodyEffectObject(int mode);
	public abstract bool CanInputAction();
	public abstract AS_ActionDefine GetCurAction();
	public abstract void AddSP(int val);
	public abstract void FillSP();
	public abstract void AddHP(int val);
	public abstract void RegenAddHP(int val);
	public abstract void SubHP(int val);
	public abstract void AbnormalSubHP(int val, uint abnormalState);
	public abstract void SetHPPercentage(float percentage);
	public abstract void Revive(bool isFullHP);
	public abstract bool HaveOverkillDrop();
	public abstract bool HaveAbnormalState(uint _state);
	public abstract void ClearAbnormalState(uint stateRemoved);
	public abstract void ResistAbnormalState(uint toResist);
	public abstract bool IsUsingItem(int itemID);
	public abstract bool IsHavingSingleSkill(int singleID);
	public abstract bool IsResistSkill(AS_SupportInstance skill);
	public abstract bool IsLimitBuffState(AS_SupportInstance skill);
	public abstract void AddLimitBuffStateCount(AS_SupportInstance skill);
	public abstract void ResetWaitState();
	public abstract void ChangeNormalAction(int _actionID);
	public abstract void ChangeNormalSkill(int _skill);
	public abstract void ChangeMode(int _mode);
	public abstract void AddCommonBodyEffectID(int _mode);
	public abstract void SetBarrier(int _barrier);
	public abstract void SetBarrierEffect(int _effect);
	public abstract void ForceDefZeroRace(int _race);
	public abstract void ForceDefHalfRace(int _race);
	public abstract void Shake(float amount, float time);
	public abstract void EnterBattlefield();
}
