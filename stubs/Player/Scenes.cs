// The host's part of the engine stand-in: the scene table. Each scene creates only its root
// controllers, in the order their Awake finds each other; what the scene file would hold besides
// them comes from the engine's placeholders.
using System;
using UnityEngine;

public static class Scenes
{
	public const string First = "AS_LogoScene";

	public static void Register()
	{
		Host.SceneTable[First] = () => Host.CreateSceneObject("Logo", typeof(AS_LogoClass));
		Host.SceneTable["AS_TitleScene"] = () => {
			Host.CreateSceneObject("Data", typeof(AS_DataGroupPresistantClass), typeof(AS_StringTable));
			Host.CreateSceneObject("TitleMainClass", typeof(AS_TitleClass));
			Host.CreateSceneObject("RescueCode", typeof(AS_RescueCodeClass));
		};
		Host.SceneTable["AS_LoadingScene"] = () => {
			Host.CreateSceneObject("LoadingMain", typeof(AS_LoadingClass));
			Host.CreateSceneObject("Tips", typeof(TextureLoaderClass), typeof(AS_TipsClass));
		};
		Host.SceneTable["AS_DownPatchTutorialScene"] = () => Host.CreateSceneObject("DownLoadPatchTutorial", typeof(AS_DownLoadPatchTutorialClass));
		Host.SceneTable["AS_NewGameScene"] = () => Host.CreateSceneObject("NewGameMain", typeof(AS_NewGameMainClass));
		Host.SceneTable["AS_HomeScene"] = () => {
			Host.CreateSceneObject("AssetsBundleManage", typeof(AS_AssetsBundleManageClass));
			Host.CreateSceneObject("MainButtonBar", typeof(AS_MainButtonBarClass));
			// The top bar looks for a scene quest list here; the list is a prefab made on demand, so the scene's object holds none.
			Host.CreateSceneObject("BattleListMain");
			Host.CreateSceneObject("TopBar", typeof(AS_TopBarClass));
			Host.CreateSceneObject("BackBar", typeof(UIFadeInOut), typeof(AS_BackButtonClass), typeof(AS_BackBarClass));
			Host.CreateSceneObject("Marquee", typeof(TextMesh), typeof(AS_Marquee));
			Host.CreateSceneObject("HomeMain", typeof(AS_BackButtonClass), typeof(AudioSource), typeof(AS_HomeMainClass));
		};
		Host.SceneTable["AS_BattleScene"] = () => Host.CreateSceneObject("Main Camera", typeof(AudioSource), typeof(AS_AssetsBundleBattleCharLoaderClass), typeof(AS_AssetsBundleBattleBGMClass), typeof(AS_BattleMainClass));
		Host.SceneTable["AS_BattleResultScene"] = () => Host.CreateSceneObject("BattleResultMain", typeof(AS_BattleResultMainClass));
	}
}
