using System;

/// <summary>
/// One hit of an action's frame script: when it lands (frame, at 30 frames a second), how it
/// lands (type; a shot flies moveFrame frames), its share of the damage (ratio of the action's
/// totalRatio), the effect it shows (an animation of the character's effect file effectFileID, or
/// the particle particleName) from startPos to pos (+- range), and its camera shake and sound.
/// </summary>
[Serializable]
public class AS_ActionHit
{
	public AS_HitType type;
	public int frame = 0;
	public int moveFrame = 0;
	public float ratio = 0f;
	public AS_EffectType effectType;
	public int effect = -1;
	public int effectFileID = 0;
	public string particleName = "";
	public bool noFlip = false;
	public float startPosX, startPosY, startPosZ;
	public float posX, posY, posZ;
	public float range = 0f;
	public int maxDelayFrame = 0;
	public bool checkTargetExist = false;
	public int shakeID = 0;
	public string soundName = "";
}
