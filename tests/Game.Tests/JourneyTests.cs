using System;
using System.IO;
using System.Linq;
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

	// From home to the first zone's stage list.
	internal static void ToFirstZone()
	{
		Run("send MainButtonBar QuestButtonClick", "wait 3", "send BattleListLayer(Clone) ChapterButtonClick 1", "wait 3",
			"send BattleListMap(Clone) ZoneButton00", "wait 3");
	}

	// From a stage list to the stage's battle, with the first helper; the party screen's own steps
	// (an item edit) run before the battle button.
	internal static void StageToBattle(string stage, params string[] partySteps)
	{
		Run("send " + stage + " ButtonClick", "wait 3",
			"send tk2dCamera MainUI/Anchor (MiddleCenter)/AssistLayer(Clone)/ScrollableArea/contentContainer/Dummy(Clone) ButtonClick", "wait 3");
		Run(partySteps);
		Run("send BattleListParty(Clone) BattleButtonClick", "wait 4");
	}

	// From home to the battle of a stage of the first zone.
	internal static void ToBattle(int questID, params string[] partySteps)
	{
		ToFirstZone();
		StageToBattle(questID.ToString(), partySteps);
	}

	// From a stage list, a stage is played to its result: the stage's story pages, the battle on
	// auto, then the first-clear reward closed.
	internal static void PlayStage(string stage, int storyPages = 0)
	{
		StageToBattle(stage);
		for (int page = 0; page < storyPages; page++)
			Run("send DramaMain StoryButtonDown", "send DramaMain StoryButtonUp", "wait 4");
		Run("wait 1", "send Main Camera EnableAuto", "wait 68", "send PresentDialog(Clone) OKButtonClick", "wait 2");
	}

	// The party screen's item edit: an Elixir goes into the first carry slot.
	static readonly string[] CarryAnElixir = { "send BattleListParty(Clone) EditButton", "wait 3", "send ItemEditLayer(Clone) SlotSelect0", "wait 1",
		"send Item_1 EditButtonClick", "wait 2", "send ItemEditLayer(Clone) BackButton", "wait 3" };

	static string Lines(string shown, string part)
	{
		return string.Join("\n", Array.FindAll(shown.Split('\n'), l => l.Contains(part)));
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

	// The quest job: from home to a stage, a helper, the party with an item carried, the battle (by touch), the result
	// and back home with the quest cleared and its stamina spent.
	[Fact]
	public void QuestIsPlayedFromHomeToTheResultAndBack()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			NewPlayerToHome();
			ToBattle(10101, CarryAnElixir);
			for (int page = 0; page < 2; page++)
				Run("send DramaMain StoryButtonDown", "send DramaMain StoryButtonUp", "wait 4");
			// Played by touch: a touch on an enemy makes it the target; a flick up fires a full-SP skill; presses attack.
			Run("wait 1", "touch BattleChar13");
			Assert.Contains("Main Camera/enemyNameText: Honey Slime", GameRun.Show());
			AS_BattleCharacterClass swordmaster = GameObject.Find("BattleChar01").GetComponent<AS_BattleCharacterClass>();
			swordmaster.AddSP(swordmaster.MaxSP); // the sparks of a long fight
			Run("touch CharButton_0 200", "wait 3");
			Assert.Equal(0, swordmaster.SP);
			// The Elixir carried in: the item button opens the panel, a touch picks it, a touch on a character uses it.
			swordmaster.AddHP(-200); // a hit past the barrier
			Run("send Main Camera ItemButton", "wait 1", "touch BattleItemButton(Clone)", "wait 0.5", "touch CharButton_0", "wait 1");
			Assert.Contains("BattleItemButton(Clone)/textCount: 0", GameRun.Show());
			Assert.Contains("CharButton_0/textHP: 440/440", GameRun.Show());
			Run("send Main Camera ItemButton", "wait 1");
			for (int turn = 0; turn < 30 && Application.loadedLevelName == "AS_BattleScene"; turn++)
				Run("touch CharButton_0", "wait 1.5", "touch CharButton_8", "wait 3");
			Assert.Equal("AS_BattleResultScene", Application.loadedLevelName);
			Assert.Contains("battleResultUI/ItemButton_0/Name: Healing Herb", GameRun.Show());
			Run("send PresentDialog(Clone) OKButtonClick", "wait 2", "send battleResultUI BackHome", "wait 8");
			Assert.Equal("AS_HomeScene", Application.loadedLevelName);
			Assert.True(AS_GlobalData.Instance.CheckQuestClear(10101));
			Assert.Equal(15, (int)AS_GlobalData.Instance.playerData.stamina);
			Assert.Contains(AS_GlobalData.Instance.charData, c => c.ID == 13);
			Assert.Empty(Host.Errors);
		}
	}

	// Losing: a stage whose enemy beats a new player's party offers the revive; a stone brings
	// the party back at full strength to fight on.
	[Fact]
	public void LostBattleOffersTheReviveAndAStoneRevives()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			NewPlayerToHome();
			ToBattle(10103);
			Run("wait 1", "send Main Camera EnableAuto", "wait 30");
			string shown = GameRun.Show();
			Assert.Contains("CharButton_0/textHP: 0/440", shown);
			Assert.Contains("ReviveDialog/MagicStoneButton/ButtonGraphic/Count: (5)", shown);
			Assert.Contains("ReviveDialog/Text1: Your party has fallen!", shown);
			Run("send Main Camera UseMagicStoneButtonClick", "wait 1");
			shown = GameRun.Show();
			Assert.DoesNotContain("ReviveDialog", shown);
			Assert.Contains("CharButton_0/textHP: 440/440", shown);
			Assert.Equal(4, AS_GlobalData.Instance.playerData.totalMagicStone);
			Assert.Empty(Host.Errors);
		}
	}

	// Eleven new partners from one quest: the result shows ten, the box gains all eleven, and the
	// result goes home.
	[Fact]
	public void AResultWithElevenNewPartnersGoesHome()
	{
		GameRun.Start();
		string reply = File.ReadAllText(Path.Combine(Host.ProjectRoot, "stubs", "GameServer", "replies", "as_complete_quest.json"));
		int start = reply.IndexOf("\t\t{", reply.IndexOf("\"newCharacter\"")), end = reply.IndexOf("\t\t}", start) + 3;
		string partner = reply.Substring(start, end - start);
		reply = reply.Substring(0, start) + string.Join(",\n", Enumerable.Range(1, 11).Select(i => partner.Replace("4{{seqNo}}01", (4900 + i).ToString()))) + reply.Substring(end);
		using (Net.Server(Net.StockRoot("as_complete_quest", reply))) {
			NewPlayerToHome();
			ToFirstZone();
			PlayStage("10101", 2);
			Assert.Empty(Host.Errors);
			Run("send battleResultUI BackHome", "wait 8");
			Assert.Equal("AS_HomeScene", Application.loadedLevelName);
			Assert.Equal(11, AS_GlobalData.Instance.charData.Count(c => c.UID > 4900 && c.UID <= 4911));
		}
	}

	// Quitting mid-battle and starting again with the same save folder: the title offers the saved
	// quest, which goes on at the saved section with the party's HP and the helper.
	[Fact]
	public void BattleQuitMidwayResumesAfterARestart()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			NewPlayerToHome();
			ToBattle(10101, CarryAnElixir);
			for (int page = 0; page < 2; page++)
				Run("send DramaMain StoryButtonDown", "send DramaMain StoryButtonUp", "wait 4");
			Run("wait 1", "send Main Camera EnableAuto", "wait 9", "send Main Camera EnableAuto", "wait 8", "send Main Camera MenuButton", "wait 1");
			string before = GameRun.Show();
			int helper = AS_GlobalData.Instance.curAssist.data.UID;
			GameRun.Start(persistentDataPath: Host.PersistentDataPath);
			Run("wait 4", "send MessageDialog OKButtonClick", "wait 11", "send Main Camera MenuButton", "wait 1");
			string after = GameRun.Show();
			Assert.Equal("AS_BattleScene", Application.loadedLevelName);
			Assert.Contains("Stage/Count: 2 / 3", before);
			Assert.Equal(Lines(before, "Stage/Count"), Lines(after, "Stage/Count"));
			Assert.Equal(Lines(before, "textHP"), Lines(after, "textHP"));
			Assert.Contains("CharButton_8/textHP", after);
			Assert.Contains("BattleItemButton(Clone)/textName: Elixir", after);
			Assert.Equal(helper, AS_GlobalData.Instance.curAssist.data.UID);
			Assert.Empty(Host.Errors);
		}
	}

	// Too little stamina: after Forest Path, Forest Depths leaves 2 stamina (the stand-in's reply),
	// so Forest Guardian (4) opens the stamina dialog from the stage list; a ticket refills it.
	[Fact]
	public void TooLittleStaminaOpensTheStaminaDialogFromTheStageList()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			NewPlayerToHome();
			ToFirstZone();
			PlayStage("10101", 2);
			Run("send battleResultUI BackHome", "wait 8");
			PlayStage("10102");
			Run("send battleResultUI BackHome", "wait 8", "send 10112 ButtonClick", "wait 1");
			Assert.Contains("UseItemDialog/ItemButton/ButtonGraphic/Count: (1)", GameRun.Show());
			Assert.Contains("UseItemDialog/Text1: Recover Stamina", GameRun.Show());
			Run("send BattleListStage(Clone) StaminaUseItem", "wait 1", "send MessageDialog OKButtonClick", "wait 2");
			Assert.Equal(20, (int)AS_GlobalData.Instance.playerData.stamina);
			Assert.Empty(Host.Errors);
		}
	}

	// The day change: the stand-in's "Midnight" logs in five seconds before midnight UTC, so a
	// quest's result comes on the next day and asks to reconnect instead of offering home.
	[Fact]
	public void AResultOnTheNextDayAsksToReconnect()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			NewPlayerToHome("Midnight");
			ToFirstZone();
			PlayStage("10101", 2);
			Assert.Contains("MessageDialog/Text: The date has changed.", GameRun.Show());
			Run("send MessageDialog CloseButtonClick", "wait 8");
			Assert.Equal("AS_HomeScene", Application.loadedLevelName);
			Assert.Empty(Host.Errors);
		}
	}
}
