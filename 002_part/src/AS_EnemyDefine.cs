using System;

/// <summary>
/// An enemy at one level: its stats, its overkill threshold, its size and what it drops on death.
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
}
