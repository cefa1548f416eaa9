/// <summary>
/// Pairs an integer condition with a float override; the parameterless constructor yields condition
/// 0, value 1.
/// </summary>
public class AS_AttributeOverride
{
	public int conditionValue;
	public float overrideValue;

	public AS_AttributeOverride ()
	{
		Reset ();
	}

	public AS_AttributeOverride (int cond, float val)
	{
		conditionValue = cond;
		overrideValue = val;
	}
	
	public void Reset ()
	{
		conditionValue = 0;
		overrideValue = 1f;
	}
}
