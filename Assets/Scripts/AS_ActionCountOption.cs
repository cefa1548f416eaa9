/// <summary>
/// A number of actions an enemy may take this turn, with the running sum of the rates up to it.
/// </summary>
public struct AS_ActionCountOption
{
	public int count;
	public float accumulatedRate;
}
