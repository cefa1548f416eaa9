using UnityEngine;

/// <summary>
/// Where a character's full picture, its background and its shadow sit, and their scales (one row
/// of AS_CharacterFullPosTable).
/// </summary>
public class AS_CharPosDefine
{
	public int id;
	public Vector3 Pos;
	public Vector3 PosBG;
	public Vector3 PosShd;
	public Vector3 Scale;
	public Vector3 ScaleShd;
	public bool ShadowEnable;
}
