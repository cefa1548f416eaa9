/// <summary>
/// An action an enemy may choose now, with the running sum of the rates up to it.
/// </summary>
public struct AS_ActionOption
{
	public AS_ActionRate actionRate;
	public float accumulatedRate;
}
