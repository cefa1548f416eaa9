using System.Collections.Generic;

/// <summary>
/// Sortie conditions of a quest (the "condition" object of AS_QuestInfo.json). Empty lists and
/// zero limits mean no restriction.
/// </summary>
public class AS_QuestCondition
{
    public List<int> elementOnly = new List<int>();
    public List<int> raceOnly = new List<int>();
    public List<int> typeOnly = new List<int>();
    public List<int> charNeed = new List<int>();
    public List<int> charBan = new List<int>();
    public int maxRare = 0;
    public int totalCost = 0;
}
