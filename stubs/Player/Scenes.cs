// The host's part of the engine stand-in: the scene table. Each scene creates only its root
// controllers; what the scene file would hold besides them comes from the engine's placeholders.
using System;
using UnityEngine;

public static class Scenes
{
	public const string First = "AS_LogoScene";

	public static void Register()
	{
		Host.SceneTable[First] = () => Host.CreateSceneObject("Logo", typeof(AS_LogoClass));
	}
}
