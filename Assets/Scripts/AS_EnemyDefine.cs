using System;
using System.Collections.Generic;

/// <summary>
/// An enemy at one level: its stats, its overkill threshold, its size and what it drops on death.
/// Its AI: the actions it chooses from and how many it takes a turn. Its hit and spark drops are
/// the AS_HitDropTable entries it names (0: none); statGrowth is its gain per raid level.
/// </summary>
[Serializable]
public class AS_EnemyDefine
{
	public int ID;
	public int level;
	public int hp;
	public int atk;
	public int def;
	public int hel;
	public int overKill;
	public float scale = 1f;
	public AS_DeadDropDefine deadDrop = null;
	public List<AS_ActionRate> actionArray = null;
	public List<AS_ActionCount> actionCountArray = null;
	public int hitDropID = 0;
	public int sparkDropID = 0;
	public AS_EnemyStatGrowth statGrowth = null;

	public AS_HitDropDefine hitDrop {
		get { return AS_HitDropTable.Instance.GetHitDropDefine (hitDropID); }
	}

	public AS_SparkDropDefine sparkDrop {
		get { return AS_HitDropTable.Instance.GetSparkDropDefine (sparkDropID); }
	}
}
