using System;

/// <summary>
/// One quest on sale in the shop: its price in magic stones, the runs bought (count) and allowed
/// (countMax), and the quest.
/// </summary>
[Serializable]
public class AS_ShopQuestInfo
{
	public int count;
	public int countMax;
	public int magicStone;
	public AS_QuestInfo quest;
}
