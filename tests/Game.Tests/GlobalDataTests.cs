using System;
using UnityEngine;
using Xunit;

public class GlobalDataTests
{
	// What the title reads at start: a saved account comes back with its UID; after "new game"
	// (Reset, then Save) the next start has no account, even though the base file held one.
	[Fact]
	public void LocalSaveIsReadBackAtTheNextStart()
	{
		GameRun.Start();
		AS_GlobalData data = AS_GlobalData.Instance;
		Assert.True(data.started);
		Assert.False(data.baseLoaded);
		data.playerData.UID = 4242;
		data.SaveBaseData(data.GetBaseDataPath());
		data.Save();

		Host.Reset();
		Host.Frame();
		AS_GlobalData again = AS_GlobalData.Instance;
		Assert.NotSame(data, again);
		Assert.True(again.started);
		Assert.True(again.baseLoaded);
		Assert.Equal(4242, again.playerData.UID);

		again.Reset();
		again.Save();
		Host.Reset();
		Host.Frame();
		Assert.True(AS_GlobalData.Instance.started);
		Assert.False(AS_GlobalData.Instance.baseLoaded);
		Assert.Equal(0, AS_GlobalData.Instance.playerData.UID);
	}

	// Every name a screen sets before loading the loading scene leads on to the scene it means.
	[Fact]
	public void LoadingSceneActsOnEveryNextSceneAScreenSets()
	{
		string[] enterGame = { "AS_HomeScene", "AS_DownPatchScene", "AS_DownPatchTutorialScene" };
		var cases = new (AS_NextScene next, string[] to)[] {
			(AS_NextScene.TOWN, enterGame), (AS_NextScene.MainScene, enterGame),
			(AS_NextScene.NEXT_INGAME, enterGame), (AS_NextScene.AS_NOWSTOCKROOM, enterGame),
			(AS_NextScene.HOME, new[] { "AS_HomeScene" }), (AS_NextScene.NEXT_HOME, new[] { "AS_HomeScene" }),
			(AS_NextScene.GACHA, new[] { "AS_HomeScene" }), (AS_NextScene.LAST_QUEST, new[] { "AS_HomeScene" }),
			(AS_NextScene.BATTLE, new[] { "AS_BattleScene" }), (AS_NextScene.AS_BATTLE_SCENE, new[] { "AS_BattleScene" }),
		};
		GameRun.Start();
		using (Net.Server()) {
			foreach (var c in cases) {
				GameRun.Start();
				AS_GlobalData.Instance.nextScene = c.next;
				Application.LoadLevel("AS_LoadingScene");
				for (int i = 0; i < 1200 && Host.LastRequestedScene == "AS_LoadingScene"; i++) Host.Frame();
				Assert.True(Array.IndexOf(c.to, Host.LastRequestedScene) >= 0, c.next + " -> " + Host.LastRequestedScene);
			}
		}
	}
}
