using System;

/// <summary>
/// One owned character: its table ID, growth and terrain skill. UID is the server's ID for this
/// copy; 0 means none.
/// </summary>
[Serializable]
public class AS_CharData
{
	public int UID;
	public int ID;
	public int level;
	public int exp;
	public int skillLevel;
	public int breakMaxSync;
	public int addHp;
	public int addAtk;
	public int addDef;
	public int addHel;
	public int terrainSkillID;
	public int terrainSkillLevel;
}
