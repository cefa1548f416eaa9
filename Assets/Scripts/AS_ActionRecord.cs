/// <summary>
/// What an enemy has done with one of its actions in this section: how often it was used and the
/// cooldowns still running. Held in an array beside the enemy's action list (same index as uid).
/// </summary>
public struct AS_ActionRecord
{
	public int count;
	public int cooldownActionCount;
	public int cooldownTurnCount;

	public void Reset ()
	{
		count = 0;
		cooldownActionCount = 0;
		cooldownTurnCount = 0;
	}
}
