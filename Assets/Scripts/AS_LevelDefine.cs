
/// <summary>
/// Level stats of one character, indexed by level (1 to AS_Define.MAX_LEVEL); a level with no
/// data reads as all zeros.
/// </summary>
public class AS_LevelDefine
{
	public AS_LevelStat[] stat = new AS_LevelStat[AS_Define.MAX_LEVEL + 1];
}
