using System;

/// <summary>
/// An item (or EX gacha ticket) ID with a count. itemID 0 means not owned.
/// </summary>
[Serializable]
public struct AS_ItemData
{
	public int itemID;
	public int count;
}
