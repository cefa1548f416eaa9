using UnityEngine;

/// <summary>
/// Logs how long a piece of work takes: the time since it was made at each TakeTime and at Exit.
/// </summary>
public class AS_Tracer
{
	string name;
	float startTime;

	public AS_Tracer(string _name)
	{
		name = _name;
		startTime = Time.realtimeSinceStartup;
		AS_Log.Log(">> " + name);
	}

	public void TakeTime(string label)
	{
		AS_Log.Log(string.Format("-- {0} [{1}] {2:F3}s", name, label, Time.realtimeSinceStartup - startTime));
	}

	public void Exit()
	{
		AS_Log.Log(string.Format("<< {0} {1:F3}s", name, Time.realtimeSinceStartup - startTime));
	}
}
