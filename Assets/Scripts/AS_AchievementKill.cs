/*
 * Plain data holder with a gained flag, three integer fields and its own gift object.
 */
using System;
using Boomlagoon.JSON;

using UnityEngine;
using Random = UnityEngine.Random;

public class AS_AchievementKill
{
	public bool gain;
	public int condition;
	public int conditionStr;
	public int value; 
	public AS_LoginGiftInfo gift = new AS_LoginGiftInfo();
}
