using System;

/// <summary>
/// A character dropped in battle: its table ID, level and sync, and the UID it got.
/// </summary>
[Serializable]
public class AS_EggDrop
{
	public int eggID;
	public int eggLevel;
	public int eggSync;
	public int UID;
}
