/*
 * Defines the data for battle support effects and the live instances that apply them.
 * AS_SkillDefine holds a skill's modifier lists, grouped by when they fire (always, per turn, per
 * section, once), plus the condition lists that gate it. AS_SkillInstance binds one definition to
 * the character that cast it and tracks turns against its limit. Each Apply method on an instance
 * checks the conditions for the target first. Only then does it run that group's modifiers with
 * the source character, the target and addPower.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System;

/// <summary>
/// Holds the shared fields of a support effect. maxTurn is copied into instances, where 0 means the
/// effect never expires by turn count.
/// </summary>
public abstract class AS_SupportDefine
{			
	public int 						ID = 0;	
	public AS_SkillType				skillType = AS_SkillType.ATTACK;
	public AS_SkillTargetType		targetType;
	public List<AS_Modifier> 		alwaysModifierList = new List<AS_Modifier>();
	public List<AS_Modifier>  		turnModifierList = new List<AS_Modifier>();
	public List<AS_Modifier> 		sectionModifierList = new List<AS_Modifier>();
	public List<AS_Modifier> 		onceModifierList = new List<AS_Modifier>();
	public int						maxTurn = 0;	
	public AS_SkillApplyType 		applyType = AS_SkillApplyType.FOREVER;	
	public float 					displayValue = 0;
}

[Serializable()]
public class AS_SkillDefine : AS_SupportDefine
{	
	public int 						singleID = 0;
	
	/// <summary>
	/// The plain lists are AND lists: every entry must pass, and an empty list passes. The Or lists
	/// need at least one passing entry, except that an empty Or list also passes.
	/// </summary>
	public List<AS_SkillCondition>  sourceCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition>  sourceOrCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition>  targetCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition>  targetOrCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition>  firstCheckCondition = new List<AS_SkillCondition>();
	public List<AS_SkillCondition>  firstCheckOrCondition = new List<AS_SkillCondition>();
	
	public AS_DamageOverride		damageOverride = null;
	
	/// <summary>
	/// Further skill definitions held by reference; no method in this class runs them.
	/// </summary>
	public AS_SkillDefine		 	preFunction = null;
	
	public AS_SkillDefine		 	postFunction = null;
	
	public AS_SkillDefine		 	hitFunction = null;

	public int						power = 0;
	
	/// <summary>
	/// Chance to fire as a percentage, read by CheckRate. The default 100 always passes.
	/// </summary>
	public float					rate = 100;
	
	public AS_SkillDefine () : base()
	{
		skillType = AS_SkillType.ATTACK;
	}
	
	public void SetMaxTurn ( int _maxTurn )
	{
		maxTurn = _maxTurn;
	}

	public bool CheckSourceCondition ( AS_BattleCharacterBaseClass sourceChar)
	{
		foreach ( var condition in sourceCondition )
		{
			if(!condition.IsValid (sourceChar)) return false;
		}
		return true;
	}

	public bool CheckSourceOrCondition ( AS_BattleCharacterBaseClass sourceChar)
	{
		if (sourceOrCondition.Count == 0) return true;
		foreach ( var condition in sourceOrCondition )
		{
			if(condition.IsValid (sourceChar)) return true;
		}
		return false;
	}
	
	public bool CheckTargetCondition ( AS_BattleCharacterBaseClass targetChar)
	{
		foreach ( var condition in targetCondition )
		{
			if(!condition.IsValid (targetChar)) return false;
		}
		return true;
	}

	public bool CheckTargetOrCondition ( AS_BattleCharacterBaseClass targetChar)
	{
		if (targetOrCondition.Count == 0) return true;
		foreach ( var condition in targetOrCondition )
		{
			if(condition.IsValid (targetChar)) return true;
		}
		return false;
	}

	public bool CheckFirstCheckCondition ( AS_BattleCharacterBaseClass targetChar)
	{
		foreach ( var condition in firstCheckCondition )
		{
			if(!condition.IsValid (targetChar)) return false;
		}
		return true;
	}

	public bool CheckFirstCheckOrCondition ( AS_BattleCharacterBaseClass targetChar)
	{
		if (firstCheckOrCondition.Count == 0) return true;
		foreach ( var condition in firstCheckOrCondition )
		{
			if(condition.IsValid (targetChar)) return true;
		}
		return false;
	}

	public bool HaveModifier ( )
	{
		return ( alwaysModifierList.Count > 0 || turnModifierList.Count > 0 || sectionModifierList.Count > 0 || onceModifierList.Count > 0 );
	}	
	
	/// <summary>
	/// rate is scaled to hundredths of a percent and compared with a draw from 0 to 9999. Rate 37.5
	/// gives 3750 and passes for draws 0 through 3750, which is 3751 of 10000 outcomes; rate 100 or
	/// more always passes.
	/// </summary>
	public bool CheckRate()
	{
		int _rate = (int)(rate * 100 );
		int check = UnityEngine.Random.Range(0, 10000);
		return ( _rate >= check );
	}
}

/// <summary>
/// Live state of one applied effect. It counts turns against maxTurn and keeps a bit set of buff
/// states that subclasses fill in.
/// </summary>
public abstract class AS_SupportInstance
{	
	public AS_SupportInstanceType 	supportType = AS_SupportInstanceType.NONE;
	public int 						ID = 0;
	public int 						curTurn = 0;
	public int 						maxTurn = 0;
	public AS_BattleCharacterBaseClass			sourceChar;
	
	protected uint 					buffStateType = 0;
	
	public float					addPower = 0;
	
	public uint GetBuffStateType () { return buffStateType; }
	
	public void AddTurn ( int _turn )
	{
		curTurn += _turn;
	}
	
	/// <summary>
	/// maxTurn 0 means unlimited, so the instance never expires by turns. Otherwise, curTurn 3 with
	/// maxTurn 3 is expired.
	/// </summary>
	public bool IsExpired()
	{
		if ( maxTurn == 0 ) return false;
		if ( curTurn >= maxTurn )
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Has no effect on an unlimited instance, since IsExpired ignores curTurn when maxTurn is 0.
	/// </summary>
	public void SetExpired()
	{
		curTurn = maxTurn;
	}
	
	public abstract bool ApplyAlways( AS_BattleCharacterBaseClass targetChar, AS_ModifierProcessOrder processOrder );
	public abstract bool ApplyOnce( AS_BattleCharacterBaseClass targetChar );
	public abstract bool ApplyTurn( AS_BattleCharacterBaseClass targetChar );
	public abstract bool ApplySection( AS_BattleCharacterBaseClass targetChar );
	public abstract AS_SkillType GetSkillType ();
	public abstract AS_SkillApplyType GetApplyType ();
	public abstract bool ConditionValid ( AS_BattleCharacterBaseClass targetChar );
	public abstract bool FirstCheckValid ( AS_BattleCharacterBaseClass targetChar );
	public abstract int GetSingleID ();
	public abstract bool IsSectionExpired ();
}

[Serializable()]
public class AS_SkillInstance : AS_SupportInstance
{	
	public AS_SkillDefine	skillDefine;
	
	/// <summary>
	/// ID and maxTurn are copied from the definition at creation, so later SetMaxTurn calls on the
	/// shared definition do not change this instance's turn limit.
	/// </summary>
	public AS_SkillInstance( AS_BattleCharacterBaseClass _sourceChar, AS_SkillDefine _skillDefine )
	{
		supportType = AS_SupportInstanceType.AS_SKILL_INSTANCE;
		ID = _skillDefine.ID;
		sourceChar = _sourceChar;
		skillDefine = _skillDefine;
		maxTurn = skillDefine.maxTurn;
		UpdateBuffState ();
	}
		
	/// <summary>
	/// ORs the state type of every modifier in all four lists into buffStateType. This method only
	/// adds bits, so calling it again cannot remove a state.
	/// </summary>
	protected void UpdateBuffState ()
	{
		foreach ( var modifier in skillDefine.alwaysModifierList )
		{
			buffStateType |= (uint)modifier.stateType;
		}
		foreach ( var modifier in skillDefine.turnModifierList )
		{
			buffStateType |= (uint)modifier.stateType;
		}
		foreach ( var modifier in skillDefine.sectionModifierList )
		{
			buffStateType |= (uint)modifier.stateType;
		}
		foreach ( var modifier in skillDefine.onceModifierList )
		{
			buffStateType |= (uint)modifier.stateType;
		}
	}
	
	public override AS_SkillType GetSkillType ()
	{
		return skillDefine.skillType;
	}
	
	public override AS_SkillApplyType GetApplyType ()
	{
		return skillDefine.applyType;
	}

	/// <summary>
	/// Source conditions are checked against the casting character and target conditions against
	/// targetChar, and the first failing check ends the evaluation.
	/// </summary>
	public override bool ConditionValid ( AS_BattleCharacterBaseClass targetChar )
	{
		if( !skillDefine.CheckSourceCondition ( sourceChar )) return false;
		if( !skillDefine.CheckSourceOrCondition ( sourceChar )) return false;
		if( !skillDefine.CheckTargetOrCondition ( targetChar )) return false;
		return skillDefine.CheckTargetCondition ( targetChar );
	}

	/// <summary>
	/// Uses the separate first-check lists, both against targetChar, with the same AND and OR
	/// rules.
	/// </summary>
	public override bool FirstCheckValid ( AS_BattleCharacterBaseClass targetChar )
	{
		if( !skillDefine.CheckFirstCheckOrCondition ( targetChar )) return false;
		return skillDefine.CheckFirstCheckCondition ( targetChar );
	}

	public override bool ApplyAlways( AS_BattleCharacterBaseClass targetChar, AS_ModifierProcessOrder processOrder )
	{
		if( !ConditionValid ( targetChar )) return false;
		foreach ( var modifier in skillDefine.alwaysModifierList )
		{
			// Each call runs only the always modifiers tagged with the requested order. A false
			// return means the conditions failed, not that no modifier matched.
			if( modifier.processOrder != processOrder ) continue;
			modifier.Apply ( sourceChar, targetChar, addPower );
		}
		return true;
	}
	
	public override bool ApplyOnce( AS_BattleCharacterBaseClass targetChar )
	{
		if( !ConditionValid ( targetChar )) return false;
		foreach ( var modifier in skillDefine.onceModifierList )
		{
			modifier.Apply ( sourceChar, targetChar, addPower);
		}
		return true;
	}

	public override bool ApplyTurn( AS_BattleCharacterBaseClass targetChar )
	{
		if( !ConditionValid ( targetChar )) return false;
		foreach ( var modifier in skillDefine.turnModifierList )
		{
			modifier.Apply ( sourceChar, targetChar, addPower);
		}
		return true;
	}
	
	public override bool ApplySection( AS_BattleCharacterBaseClass targetChar )
	{
		if( !ConditionValid ( targetChar )) return false;
		foreach ( var modifier in skillDefine.sectionModifierList )
		{
			modifier.Apply ( sourceChar, targetChar, addPower);
		}
		return true;
	}
	
	public override int GetSingleID () { return skillDefine.singleID; }
	
	/// <summary>
	/// True as soon as any modifier in any of the four lists reports isSectionExpired.
	/// </summary>
	public override bool IsSectionExpired()
	{
		foreach ( var modifier in skillDefine.alwaysModifierList )
		{
			if( modifier.isSectionExpired ) return true;
		}	
		foreach ( var modifier in skillDefine.turnModifierList )
		{
			if( modifier.isSectionExpired ) return true;
		}	
		foreach ( var modifier in skillDefine.sectionModifierList )
		{
			if( modifier.isSectionExpired ) return true;
		}	
		foreach ( var modifier in skillDefine.onceModifierList )
		{
			if( modifier.isSectionExpired ) return true;
		}
		return false;
	}
}
