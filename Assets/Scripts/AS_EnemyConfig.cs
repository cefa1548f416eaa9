using System;

/// <summary>
/// One enemy of a prediction's section: which enemy define (ID and level) and what it drops.
/// </summary>
[Serializable]
public class AS_EnemyConfig
{
	public int ID;
	public int level;
	public AS_DeadDropResult deadDrop = null;
	public AS_DeadDropResult overkillDrop = null;
}
