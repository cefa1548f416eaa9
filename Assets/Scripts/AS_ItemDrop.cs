using System;

/// <summary>
/// An item entry of a quest's drop list (AS_QuestDrop.itemList). No code reads its contents yet.
/// </summary>
[Serializable]
public class AS_ItemDrop
{
}
