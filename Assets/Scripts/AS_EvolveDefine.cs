
/// <summary>
/// One evolve path: base character charID on path lvIndex becomes character id, using the
/// material characters in stuff (0 = empty slot). An id of 0 means "cannot evolve".
/// </summary>
public class AS_EvolveDefine
{
	public int charID;
	public int path;
	public int id;
	public int[] stuff = new int[5];
}
