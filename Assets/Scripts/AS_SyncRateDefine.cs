using System.Collections.Generic;

/// <summary>
/// Sync-rate limits of one character: how many break levels it has, the skill each break level
/// gives, the stat bonus per break level, and the cap of each stat added by feeding.
/// </summary>
public class AS_SyncRateDefine
{
	public int breakLimit;
	public List<int> breakSkill = new List<int> ();
	public int breakHp;
	public int breakAtk;
	public int breakDef;
	public int breakHel;
	public int maxAddHp;
	public int maxAddAtk;
	public int maxAddDef;
	public int maxAddHel;
}
