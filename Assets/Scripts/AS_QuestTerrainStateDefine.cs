using System;

/// <summary>
/// A terrain state a quest section defines: which state, the turn it starts, and whether it comes
/// back after coolDown turns.
/// </summary>
[Serializable]
public class AS_QuestTerrainStateDefine
{
	public int ID;
	public int startTurn;
	public bool isRepeat;
	public int coolDown;
}
