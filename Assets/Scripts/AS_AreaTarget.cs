/// <summary>
/// Battle slots each AS_ActionArea reaches, indexed by its value. A slot is column * 3 + row, so a
/// row holds the slots row, row + 3 and row + 6; ROW is added to the attacker's row. The first slot
/// of CROSS is its centre.
/// </summary>
public class AS_AreaTarget
{
	public static readonly int[][] slot = new int[][] {
		new int[] { 0 },							// SINGLE
		new int[] { 0, 3, 6 },						// ROW
		new int[] { 4, 1, 3, 5, 7 },				// CROSS
		new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 },	// ALL
		new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 },	// ALL_EXCLUDE_SELF
		new int[] { 0 },							// ENEMY
		new int[0], new int[0], new int[0], new int[0], new int[0], new int[0],
		new int[0], new int[0], new int[0], new int[0], new int[0], new int[0],
		new int[] { 0, 3, 6 },						// ROW_1
		new int[] { 1, 4, 7 },						// ROW_2
		new int[] { 2, 5, 8 },						// ROW_3
	};
}
