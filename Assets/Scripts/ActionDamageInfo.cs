/// <summary>
/// Damage an action does to one target slot, summed over its hits.
/// </summary>
public struct ActionDamageInfo
{
	public float totalDamage;
	public float totalNoDefenceDamage;
	public bool isCritical;
	public bool isKiller;
	public bool isDestroyBarrier;
}
