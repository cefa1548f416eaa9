using System;

/// <summary>
/// An enemy that an action summons onto the field. JSON: {"id":..,"level":..}
/// </summary>
[Serializable]
public class AS_EnemySpawn
{
	public int ID;
	public int level;
}
