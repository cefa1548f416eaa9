/*
 * Plain data holders for point events: a button tied to event, quest and zone IDs with start and
 * end time strings, a gift earned at a condition with a Receive flag, and a gift for a rank range.
 */
using Boomlagoon.JSON;
using UnityEngine;

public class AS_PointEventButton
{
    public int EventID;
    public int QuestId;
    public int ZoneId;
    public string ButtonIcon;
    public string startTime;
    public string endTime;
}

public class AS_PointEventGift
{
    public int ConditionString;
    public int Condition;
	public bool Receive;
    public AS_LoginGiftInfo Gift = new AS_LoginGiftInfo();
}

public class AS_PointEventGiftRank
{
    public int RangeBegin;
    public int RangeEnd;
    public int ConditionString;
    public AS_Gift Gift = new AS_Gift();
}
