using System;

/// <summary>
/// A terrain state of a running quest section, copied from AS_QuestTerrainStateDefine or read from
/// the server's prediction.
/// </summary>
[Serializable]
public class AS_TerrainStateLauncher
{
	public int ID;
	public int startTurn;
	public bool isRepeat;
	public int coolDown;
}
