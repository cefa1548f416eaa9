/*
 * Plain serializable data that holds a saved battle. It stores per-character values for both
 * sides, the skill effects active on each side, and save metadata with the quest ID. The lists
 * start empty rather than null.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class AS_CharSnapshot
{
	public 	int	charID;
	public 	int	level;
	public 	bool	isLeader;
	public 	bool	isAssist;
	public 	int	Slot;
	public 	int	UID;
	public 	int	MaxHP;
	public 	int	HP;
	public 	int	SP;
	public 	int	isCharge;
	public 	int	normalAction;
	public 	int	normalSkill;
	public 	int	mode;
	public 	int	barrier;
	public 	int	barrierEffect;
	public 	int	turnActionCount;
	public 	int	turnActionMax;
	public 	int	nextMove;
	
}

[Serializable]
public class AS_SkillSnapshot
{
	public int type;
	public int ID;
	public int curTurn;
	public int maxTurn;
	/// <summary>
	/// Source side and slot default to -1 instead of 0 until they are assigned.
	/// </summary>
	public int sourceSide = -1;
	public int sourceSlot = -1;
	public List<int> targetSlot = new List<int>();
}

[Serializable]
public class AS_BattleSnapshot
{
	public 	float 		curSaveVersion;
	public	int 		complete;
	public	int			uploaded;
	public	int 		timestamp;
	public int questID;

	public List<AS_CharSnapshot> charList = new List<AS_CharSnapshot>();
	public List<AS_CharSnapshot> enemyList = new List<AS_CharSnapshot>();
	
	public List<AS_SkillSnapshot> playerSkillList = new List<AS_SkillSnapshot>();
	public List<AS_SkillSnapshot> enemySkillList = new List<AS_SkillSnapshot>();
}
