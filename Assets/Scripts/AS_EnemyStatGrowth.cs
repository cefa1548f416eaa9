using System;

/// <summary>
/// What an enemy gains per raid quest level. JSON: {"hp":..,"atk":..,"def":..}
/// </summary>
[Serializable]
public class AS_EnemyStatGrowth
{
	public int hp;
	public int atk;
	public int def;
}
