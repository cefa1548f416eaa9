using System;
using UnityEngine;
using Xunit;

public class JourneyTests
{
	internal static void Run(params string[] lines)
	{
		foreach (string line in lines) Program.Run(line);
	}

	// The server stand-in gives some names their own log-in (see the README).
	internal static void NewPlayerToHome(string name = "Hero")
	{
		Run("wait 4", "send TitleMainClass StarButtonClick", "wait 10", "send NewGameMain NameKeyboardClick", "type " + name, "wait 1",
			"send NewGameMain NameOKButtonClick", "wait 2", "send NewGameMain Char0ButtonClick", "wait 2", "send NewGameMain OKButtonClick", "wait 3");
		for (int page = 0; page < 3; page++)
			Run("send DramaMain StoryButtonDown", "send DramaMain StoryButtonUp", "wait 4");
	}

	// From a stage list, a stage is played to its result: a helper, the party, the stage's story
	// pages, the battle on auto, then the first-clear reward closed.
	internal static void PlayStage(string stage, int storyPages = 0)
	{
		Run("send " + stage + " ButtonClick", "wait 3",
			"send tk2dCamera MainUI/Anchor (MiddleCenter)/AssistLayer(Clone)/ScrollableArea/contentContainer/Dummy(Clone) ButtonClick", "wait 3",
			"send BattleListParty(Clone) BattleButtonClick", "wait 4");
		for (int page = 0; page < storyPages; page++)
			Run("send DramaMain StoryButtonDown", "send DramaMain StoryButtonUp", "wait 4");
		Run("wait 1", "send Main Camera EnableAuto", "wait 68", "send PresentDialog(Clone) OKButtonClick", "wait 2");
	}

	// A new player, driven with the Player's commands: title, tutorial download, name and first
	// character, the drama, the loading scene's log-in, and the home screen's top bar.
	[Fact]
	public void NewPlayerReachesHomeWithTheNameAndCharacterChosen()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Run("wait 4", "send TitleMainClass StarButtonClick", "wait 10");
			Assert.Equal("AS_NewGameScene", Application.loadedLevelName);
			Run("send NewGameMain NameKeyboardClick", "type Hero", "wait 1", "send NewGameMain NameOKButtonClick", "wait 2",
				"send NewGameMain Char0ButtonClick", "wait 2");
			Assert.Contains("CharConfirm/Name: Swordmaster", GameRun.Show());
			Run("send NewGameMain OKButtonClick", "wait 3");
			for (int page = 0; page < 3; page++)
				Run("send DramaMain StoryButtonDown", "send DramaMain StoryButtonUp", "wait 4");
			Assert.Equal("AS_HomeScene", Application.loadedLevelName);
			Assert.Contains("TopBar/TextName: Hero", GameRun.Show());
			Assert.Contains(AS_GlobalData.Instance.charData, c => c.ID == 3);
			Assert.Empty(Host.Errors);
		}
	}

	// The quest job: from home to a stage, a helper, the party, the battle (by touch), the result
	// and back home with the quest cleared and its stamina spent.
	[Fact]
	public void QuestIsPlayedFromHomeToTheResultAndBack()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			NewPlayerToHome();
			Run("send MainButtonBar QuestButtonClick", "wait 3", "send BattleListLayer(Clone) ChapterButtonClick 1", "wait 3",
				"send BattleListMap(Clone) ZoneButton00", "wait 3", "send 10101 ButtonClick", "wait 3",
				"send tk2dCamera MainUI/Anchor (MiddleCenter)/AssistLayer(Clone)/ScrollableArea/contentContainer/Dummy(Clone) ButtonClick", "wait 3",
				"send BattleListParty(Clone) BattleButtonClick", "wait 4");
			for (int page = 0; page < 2; page++)
				Run("send DramaMain StoryButtonDown", "send DramaMain StoryButtonUp", "wait 4");
			// Played by touch: a touch on an enemy makes it the target; a flick up fires a full-SP skill; presses attack.
			Run("wait 1", "touch BattleChar13");
			Assert.Contains("Main Camera/enemyNameText: Honey Slime", GameRun.Show());
			AS_BattleCharacterClass swordmaster = GameObject.Find("BattleChar01").GetComponent<AS_BattleCharacterClass>();
			swordmaster.AddSP(swordmaster.MaxSP); // the sparks of a long fight
			Run("touch CharButton_0 200", "wait 3");
			Assert.Equal(0, swordmaster.SP);
			for (int turn = 0; turn < 30 && Application.loadedLevelName == "AS_BattleScene"; turn++)
				Run("touch CharButton_0", "wait 1.5", "touch CharButton_8", "wait 3");
			Assert.Equal("AS_BattleResultScene", Application.loadedLevelName);
			Run("send PresentDialog(Clone) OKButtonClick", "wait 2", "send battleResultUI BackHome", "wait 8");
			Assert.Equal("AS_HomeScene", Application.loadedLevelName);
			Assert.True(AS_GlobalData.Instance.CheckQuestClear(10101));
			Assert.Equal(15, (int)AS_GlobalData.Instance.playerData.stamina);
			Assert.Empty(Host.Errors);
		}
	}

	// J13, too little stamina: after Forest Path, Forest Depths leaves 2 stamina (the stand-in's reply),
	// so Forest Guardian (4) opens the stamina dialog from the stage list; a ticket refills it.
	[Fact]
	public void TooLittleStaminaOpensTheStaminaDialogFromTheStageList()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			NewPlayerToHome();
			Run("send MainButtonBar QuestButtonClick", "wait 3", "send BattleListLayer(Clone) ChapterButtonClick 1", "wait 3",
				"send BattleListMap(Clone) ZoneButton00", "wait 3");
			PlayStage("10101", 2);
			Run("send battleResultUI BackHome", "wait 8");
			PlayStage("10102");
			Run("send battleResultUI BackHome", "wait 8", "send 10112 ButtonClick", "wait 1");
			Assert.Contains("UseItemDialog/ItemButton/ButtonGraphic/Count: (1)", GameRun.Show());
			Run("send BattleListStage(Clone) StaminaUseItem", "wait 1", "send MessageDialog OKButtonClick", "wait 2");
			Assert.Equal(20, (int)AS_GlobalData.Instance.playerData.stamina);
			Assert.Empty(Host.Errors);
		}
	}

	// J13, the day change: the stand-in's "Midnight" logs in five seconds before midnight UTC, so a
	// quest's result comes on the next day and asks to reconnect instead of offering home.
	[Fact]
	public void AResultOnTheNextDayAsksToReconnect()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			NewPlayerToHome("Midnight");
			Run("send MainButtonBar QuestButtonClick", "wait 3", "send BattleListLayer(Clone) ChapterButtonClick 1", "wait 3",
				"send BattleListMap(Clone) ZoneButton00", "wait 3");
			PlayStage("10101", 2);
			Assert.Contains("MessageDialog/Text: The date has changed.", GameRun.Show());
			Run("send MessageDialog CloseButtonClick", "wait 8");
			Assert.Equal("AS_HomeScene", Application.loadedLevelName);
			Assert.Empty(Host.Errors);
		}
	}
}
