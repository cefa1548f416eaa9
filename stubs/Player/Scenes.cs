// The host's part of the engine stand-in: the scene table. Each scene creates only its root
// controllers, in the order their Awake finds each other (the last script on a root is its controller);
// what the scene file would hold besides them comes from the engine's placeholders.
using System;
using UnityEngine;

public static class Scenes
{
	public const string First = "AS_LogoScene";

	public static void Register()
	{
		Host.SceneTable[First] = () => Host.CreateSceneObject("Logo", typeof(AS_LogoClass));
		Host.SceneTable["AS_TitleScene"] = () => {
			Host.CreateSceneObject("Data", typeof(AS_DataGroupPresistantClass), typeof(AS_AchievementsTable), typeof(AS_StringTable));
			Host.CreateSceneObject("TitleMainClass", typeof(AS_TitleClass));
			// The hidden rescue dialog starts closed; nine quick presses open it.
			Host.CreateSceneObject("RescueCode", typeof(AS_RescueCodeClass)).transform.Find("Dialog").gameObject.SetActive(false);
			// The gacha lineup lives from the title on (its Start clears the list, so it must not start after a reply).
			Host.CreateSceneObject("GachaList", typeof(AS_GachaList));
			// The store hooks live from the title on (a second copy destroys itself).
			Host.CreateSceneObject("Billing", typeof(AS_Billing));
			// The terms texts load from the title on, so the screens that show them find them read.
			Host.CreateSceneObject("RegulationTable", typeof(AS_RegulationTable));
		};
		Host.SceneTable["AS_LoadingScene"] = () => {
			Host.CreateSceneObject("LoadingMain", typeof(AS_LoadingClass));
			Host.CreateSceneObject("Tips", typeof(TextureLoaderClass), typeof(AS_TipsClass));
		};
		Host.SceneTable["AS_DownPatchTutorialScene"] = () => Host.CreateSceneObject("DownLoadPatchTutorial", typeof(AS_DownLoadPatchTutorialClass));
		Host.SceneTable["AS_DownPatchScene"] = () => Host.CreateSceneObject("DownLoadPatch", typeof(AS_DownLoadPatchClass));
		Host.SceneTable["AS_NewGameScene"] = () => Host.CreateSceneObject("NewGameMain", typeof(AS_NewGameMainClass));
		Host.SceneTable["AS_HomeScene"] = () => {
			Host.CreateSceneObject("AssetsBundleManage", typeof(AS_AssetsBundleManageClass));
			Host.CreateSceneObject("MainButtonBar", typeof(AS_MainButtonBarClass));
			// The top bar looks for a scene quest list here; the list is a prefab made on demand, so the scene's object holds none.
			Host.CreateSceneObject("BattleListMain");
			// Likewise its town screen, a relic of the town design: none here, so no stray alchemy screen claims AS_AlchemyClass.instance.
			Host.CreateSceneObject("TownMainClass");
			Host.CreateSceneObject("TopBar", typeof(AS_TopBarClass));
			Host.CreateSceneObject("BackBar", typeof(UIFadeInOut), typeof(AS_BackButtonClass), typeof(AS_BackBarClass));
			Host.CreateSceneObject("Marquee", typeof(TextMesh), typeof(AS_Marquee));
			Host.CreateSceneObject("Message", typeof(AS_MessageClass));
			Host.CreateSceneObject("HomeMain", typeof(AS_BackButtonClass), typeof(AudioSource), typeof(AS_HomeMainClass));
		};
		Host.SceneTable["AS_BattleScene"] = () => {
			// The slot markers the battle reads its layout from (BattleCharBase01-09 the party, 11-19 the enemies): a 3x3 grid a side, facing each other.
			for (int side = 0; side < 2; side++)
				for (int slot = 0; slot < 9; slot++)
					Host.CreateSceneObject("BattleCharBase" + (side * 10 + slot + 1).ToString("D2")).transform.position = new Vector3(slot % 3 * 3f - 3f, 0f, (side == 0 ? -1f : 1f) * (4f + slot / 3 * 2f));
			AS_BattleMainClass battle = Host.CreateSceneObject("Main Camera", typeof(AudioSource), typeof(AS_AssetsBundleBattleCharLoaderClass), typeof(AS_AssetsBundleBattleBGMClass), typeof(AS_BattleMainClass)).GetComponent<AS_BattleMainClass>();
			// The battle snapshot's key and IV, set in the scene's inspector: those the prediction file is written with.
			battle.debug3 = AS_QuestPrediction.Instance.SAVE_KEY;
			battle.debug4 = AS_QuestPrediction.Instance.SAVE_IV;
			// The revive dialog starts closed; losing opens it.
			battle.ReviveDialog.SetActive(false);
		};
		Host.SceneTable["AS_BattleResultScene"] = () => {
			// The icons of the characters hatched from dropped eggs load through the scene's bundle manager.
			Host.CreateSceneObject("AssetsBundleManage", typeof(AS_AssetsBundleManageClass));
			Host.CreateSceneObject("BattleResultMain", typeof(AS_BattleResultMainClass));
		};
	}
}
