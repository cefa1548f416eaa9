// The host's part of the engine stand-in: the scene table. Each scene creates only its root
// controllers, in the order their Awake finds each other (the last script on a root is its controller);
// what the scene file would hold besides them comes from the engine's placeholders.
using System;
using System.IO;
using System.Text.Json;
using UnityEngine;

public static class Scenes
{
	public const string First = "AS_LogoScene";

	// A value of the game's settings file (Assets/StreamingAssets/AS_ServerSetting.json), or null.
	public static string Settings(string key)
	{
		JsonElement value;
		JsonElement root = JsonDocument.Parse(File.ReadAllText(Path.Combine(Host.ProjectRoot, "Assets/StreamingAssets/AS_ServerSetting.json"))).RootElement;
		return root.TryGetProperty(key, out value) ? value.GetString() : null;
	}

	// Children that the scene holds hidden until the game's code shows them.
	static GameObject Hide(GameObject root, params string[] paths)
	{
		foreach (string path in paths) root.transform.Find(path).gameObject.SetActive(false);
		return root;
	}

	public static void Register()
	{
		Host.SceneTable[First] = () => Host.CreateSceneObject("Logo", typeof(AS_LogoClass));
		Host.SceneTable["AS_TitleScene"] = () => {
			GameObject data = Host.CreateSceneObject("Data", typeof(AS_DataGroupPresistantClass), typeof(AS_AchievementsTable), typeof(AS_StaffTable), typeof(AS_StringTable));
			// The build's settings object on Data: its localization, where the settings file names one (a Japanese build: "JAPANESE").
			GameObject setting = new GameObject("ProjectSetting");
			setting.transform.parent = data.transform;
			AS_ProjectSetting project = setting.AddComponent<AS_ProjectSetting>();
			string localization = Settings("localization");
			if (localization != null) project.localization = (AS_Localization)Enum.Parse(typeof(AS_Localization), localization);
			Host.CreateSceneObject("TitleMainClass", typeof(AS_TitleClass));
			// The hidden rescue dialog starts closed; nine quick presses open it.
			Hide(Host.CreateSceneObject("RescueCode", typeof(AS_RescueCodeClass)), "Dialog");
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
		// The download scenes hold their complete layer hidden.
		Host.SceneTable["AS_DownPatchTutorialScene"] = () => Hide(Host.CreateSceneObject("DownLoadPatchTutorial", typeof(AS_DownLoadPatchTutorialClass)), "CompleteLayer");
		Host.SceneTable["AS_DownPatchScene"] = () => Hide(Host.CreateSceneObject("DownLoadPatch", typeof(AS_DownLoadPatchClass)), "CompleteLayer");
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
			// The 3D cameras: the characters' draws their layer only, the background's draw no layer that takes touches; the UI camera draws the rest.
			string[] cameras = { "CharCamera", "3DBGCamera", "3DBGCameraFront" };
			foreach (string name in cameras)
				Host.CreateSceneObject(name, typeof(Camera), typeof(AS_3DCameraClass)).GetComponent<Camera>().cullingMask = name == cameras[0] ? 1 << AS_Define.BATTLE_SPRITE_LAYER : 0;
			// The character buttons' base points (CharButtonBase1-9), a 3x3 grid low on the screen, apart so that a touch finds one.
			for (int slot = 0; slot < 9; slot++)
				Host.CreateSceneObject("CharButtonBase" + (slot + 1)).transform.position = new Vector3(slot % 3 * 300f - 300f, -500f - slot / 3 * 160f, 0f);
			// Its revive and confirm dialogs start hidden.
			GameObject main = Hide(Host.CreateSceneObject("Main Camera", typeof(AudioSource), typeof(AS_AssetsBundleBattleCharLoaderClass), typeof(AS_AssetsBundleBattleBGMClass), typeof(AS_BattleMainClass)), "ReviveDialog", "ConfirmLayer");
			// The battle snapshot's key and IV, set in the scene's inspector: those the prediction file is written with.
			AS_BattleMainClass battle = main.GetComponent<AS_BattleMainClass>();
			battle.debug3 = AS_QuestPrediction.Instance.SAVE_KEY;
			battle.debug4 = AS_QuestPrediction.Instance.SAVE_IV;
		};
		Host.SceneTable["AS_BattleResultScene"] = () => {
			// The icons of the characters hatched from dropped eggs load through the scene's bundle manager.
			Host.CreateSceneObject("AssetsBundleManage", typeof(AS_AssetsBundleManageClass));
			Host.CreateSceneObject("BattleResultMain", typeof(AS_BattleResultMainClass));
		};
	}
}
