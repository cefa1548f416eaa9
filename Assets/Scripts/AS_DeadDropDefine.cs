using System;

/// <summary>
/// An enemy's drop on death. rateTable holds rising thresholds (0-100) checked against one roll in
/// item, treasure, egg order: a roll up to the item threshold gives the item, up to the treasure
/// threshold the treasure, up to the egg threshold the egg.
/// </summary>
[Serializable]
public class AS_DeadDropDefine
{
	public const int ITEM_INDEX = 0;
	public const int TREASURE_INDEX = 1;
	public const int EGG_INDEX = 2;

	public float[] rateTable = new float[3];
	public int itemID;
	public int itemCount;
	public int treasureID;
	public int eggID;
	public int eggLevel;
	public int eggSync;
}
