using System;
using System.Collections.Generic;

/// <summary>
/// One attack or skill of a character: the area it strikes, how the character moves to it
/// (moveFrame at 30 frames a second over BATTLE_MOVE_REF_DIST), whether the background dims, its
/// power, the animation it plays (empty: the normal attack animation) and its hits. totalRatio is
/// the sum of the hits' ratios.
/// </summary>
[Serializable]
public class AS_ActionDefine
{
	public int actionID;
	public AS_ActionType actionType;
	public AS_ActionArea actionArea;
	public AS_ActionPos position;
	public int moveFrame = 0;
	public bool dimBG = false;
	public float power = 100f;
	public float totalRatio = 0f;
	public string actionAniName = "";
	public List<AS_ActionHit> hit = new List<AS_ActionHit> ();
}
