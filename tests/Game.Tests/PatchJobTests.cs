/*
 * Two end-to-end tests drive the game against a local server from Program.StartServer, which is
 * disposed when its using block ends, so each test gets its own server. Each test first calls
 * GameRun.Start and then scripts the player's path through JourneyTests with string commands such
 * as wait, send, tap and type. The checks read the loaded scene name, files under
 * Application.persistentDataPath, the quest-clear flags in AS_GlobalData and the text dump
 * returned by GameRun.Show. Every test ends by requiring Host.Errors to be empty.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class PatchJobTests
{
	// The server's patch list names bundles the new player lacks, so the log-in goes through the
	// full patch download (the tables' bundles reloaded) and then home, with every listed bundle on disk.
	[Fact]
	public void FullPatchIsDownloadedBeforeHome()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			JourneyTests.NewPlayerToHome();
			Assert.Equal("AS_HomeScene", Application.loadedLevelName);
			// Checking one bundle from CharFull and one from GameData shows that the download
			// wrote both kinds of bundle into the persistent data folder.
			Assert.True(File.Exists(Application.persistentDataPath + "/CharFull/Mon_0013_n.unity3d"));
			Assert.True(File.Exists(Application.persistentDataPath + "/GameData/AS_CharacterDefine.unity3d"));
			Assert.True(AS_PatchCheckClass.PatchExist());
			Assert.Empty(Host.Errors);
		}
	}

	// A player the server has not seen clear the tutorial (the stand-in's "Tutorial" name) is led
	// by the overlays through the tutorial battle, evolve, power-up and summon, each step reported.
	[Fact]
	public void TutorialOverlaysLeadANewPlayerThroughTheTutorial()
	{
		// These are scene-path prefixes for the tutorial overlay and the character list. Because
		// list ends in CharButton_, appending "1", "2" or "3" names a single list button by its
		// index.
		const string tut = "tk2dCamera MainUI/Anchor (MiddleCenter)/Tutorial2Layer(Clone)/";
		const string list = "tk2dCamera MainUI/Anchor (UpperCenter)/CharListBaseLayer(Clone)/CharListScrollableArea/contentContainer/CharButton_";
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			JourneyTests.Run("wait 4", "send TitleMainClass StarButtonClick", "wait 10", "send NewGameMain NameKeyboardClick", "type Tutorial", "wait 1",
				"send NewGameMain NameOKButtonClick", "wait 2", "send NewGameMain Char0ButtonClick", "wait 2", "send NewGameMain OKButtonClick", "wait 3");
			// Each of the three story pages takes one button press, a down then an up, followed by
			// a wait of 4.
			for (int page = 0; page < 3; page++)
				JourneyTests.Run("send DramaMain StoryButtonDown", "send DramaMain StoryButtonUp", "wait 4");
			// Only the first ten characters of the expected text are matched against the dump.
			Assert.Contains("Tutorial3Layer(Clone)/Drama/Text: " + ST.s(1410101).Substring(0, 10), GameRun.Show());

			JourneyTests.Run("tap tk2dCamera MainUI/Anchor (UpperCenter)/Tutorial3Layer(Clone)/HomeEntryQuest/BGButton", "wait 1",
				"send MainButtonBar QuestButtonClick", "wait 3", "tap " + tut + "QuestChapter/BGButton", "wait 1",
				"send BattleListLayer(Clone) ChapterButtonClick 1", "wait 3", "send BattleListMap(Clone) ZoneButton00", "wait 3", "send 1000 ButtonClick", "wait 3",
				"send tk2dCamera MainUI/Anchor (MiddleCenter)/AssistLayer(Clone)/ScrollableArea/contentContainer/Dummy(Clone) ButtonClick", "wait 3",
				"send BattleListParty(Clone) BattleButtonClick", "wait 6", "send Main Camera HideTutorial", "send Main Camera EnableAuto");
			// Auto battle was switched on by the last send above, so the battle runs for sixteen
			// waits of 5 each, 80 in all. The tutorial overlay is hidden after each wait.
			for (int i = 0; i < 16; i++)
				JourneyTests.Run("wait 5", "send Main Camera HideTutorial");
			JourneyTests.Run("send PresentDialog(Clone) OKButtonClick", "wait 2", "send battleResultUI BackHome", "wait 8");
			// The tutorial steps are checked as quests 1000 to 1003 in order: the battle here,
			// then evolve, power-up and summon below.
			Assert.True(AS_GlobalData.Instance.CheckQuestClear(1000));
			Assert.Contains("Tutorial1Layer(Clone)/Drama/Text: " + ST.s(1410111).Substring(0, 10), GameRun.Show());

			// Buttons 2 and 3 from the list fill slots 0 and 1 before the evolve runs.
			JourneyTests.Run("send MainButtonBar TeamButtonClick", "wait 1", "send MainButtonBar CharEvolveButtonClick", "wait 3", "tap " + list + "1", "wait 2",
				"tap " + tut + "EvolveDsc1/BGButton", "wait 1", "tap " + tut + "EvolveDsc2/BGButton", "wait 1", "tap " + tut + "EvolveDsc3/BGButton", "wait 1",
				"send CharEvolveLayer(Clone) SlotButton0", "wait 1", "tap " + list + "2", "wait 1", "send CharEvolveLayer(Clone) SlotButton1", "wait 1", "tap " + list + "3", "wait 1",
				"send CharEvolveLayer(Clone) ExecuteCharEvolve", "wait 8", "send CharEffectEvolveLayer(Clone) CloseButtonClick", "wait 2", "send MainButtonBar ToHome", "wait 2");
			Assert.True(AS_GlobalData.Instance.CheckQuestClear(1001));

			JourneyTests.Run("send MainButtonBar TeamButtonClick", "wait 1", "send MainButtonBar CharUpgradeButtonClick", "wait 3", "tap " + list + "1", "wait 2",
				"tap " + tut + "UpgradeDsc1/BGButton", "wait 1", "send CharUpgradeLayer(Clone) SlotButton", "wait 1", "tap " + list + "2", "wait 1",
				"send CharSelectConfirm ButtonClick", "wait 2", "tap " + tut + "UpgradeDsc3/BGButton", "wait 1", "send CharUpgradeLayer(Clone) ExecuteCharUpgrade", "wait 11",
				"send CharEffectUpgradeLayer(Clone) CloseButtonClick", "wait 2", "send MainButtonBar ToHome", "wait 2");
			Assert.True(AS_GlobalData.Instance.CheckQuestClear(1002));

			JourneyTests.Run("send MainButtonBar GachaButtonClick", "wait 4", "send GachaExLayer(Clone) OneGachaClick", "wait 1", "send GachaExLayer(Clone) ConfirmClick", "wait 10",
				"send GachaEffectLayer(Clone) GachaStartClick", "wait 10", "send GachaEffectLayer(Clone) GachaExitClick", "wait 9");
			Assert.True(AS_GlobalData.Instance.CheckQuestClear(1003));
			Assert.Equal("AS_HomeScene", Application.loadedLevelName);
			// The player's own name shows in the dump as "TextName: Tutorial", so it is removed
			// first. Any "Tutorial" left after that would come from an overlay layer that is still
			// present.
			Assert.DoesNotContain("Tutorial", GameRun.Show().Replace("TextName: Tutorial", ""));
			Assert.Empty(Host.Errors);
		}
	}
}
