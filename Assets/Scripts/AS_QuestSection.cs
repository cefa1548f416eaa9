using System;
using System.Collections.Generic;

/// <summary>
/// One section (wave) of a running quest: its enemies in slot order and its terrain states.
/// </summary>
[Serializable]
public class AS_QuestSection
{
	public List<AS_EnemyConfig> enemyList = new List<AS_EnemyConfig>();
	public List<AS_TerrainStateLauncher> terrainStateLauncher = new List<AS_TerrainStateLauncher>();
}
