using System;

/// <summary>
/// One enemy choice of a quest's enemy pool or of a section's enemy list. accumulatedRate is the
/// running total of the rates up to this entry (0-100); count caps how often it can be picked, 0
/// meaning no cap.
/// </summary>
[Serializable]
public class AS_QuestEnemyDefine
{
	public int ID;
	public int level;
	public float accumulatedRate;
	public int count = 0;
}
