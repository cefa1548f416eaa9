using System;
using System.IO;
using UnityEngine;
using Xunit;

// Jobs reached from the home screen's menus and the title's hidden corners, driven as the Player is.
public class Home3JobTests
{
	static void Run(params string[] lines) { JourneyTests.Run(lines); }

	const string ShortCut = "tk2dCamera MainUI/Anchor (UpperCenter)/ShortCutLayer(Clone)";

	// The achievements list shows each category's next goal from the shipped table.
	[Fact]
	public void AchievementsShowTheNextGoalOfEachCategory()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			JourneyTests.NewPlayerToHome();
			Run("send " + ShortCut + " AchievementsClick", "wait 2");
			string shown = GameRun.Show();
			Assert.Contains("Condition: Goal: Log in for 3 days", shown);
			Assert.Contains("Condition: Goal: Log in for 7 days", shown);
			Assert.Contains("Condition: Goal: Reach rank 5", shown);
			Assert.Contains("Condition: Goal: Clear quest 10101", shown);
			Assert.Empty(Host.Errors);
		}
	}

	// The announced point event shows the server's points and rank, and its reward list.
	[Fact]
	public void PointEventShowsPointsRankAndRewards()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			JourneyTests.NewPlayerToHome();
			Run("send " + ShortCut + " EventClick", "wait 3");
			Assert.Contains("InfoLayer/Total: 1200", GameRun.Show());
			Assert.Contains("InfoLayer/Rank: 3", GameRun.Show());
			Run("send PointEventMainLayer(Clone) Button01Click", "wait 3");
			Assert.Contains("Condition: Reach 3000 event points", GameRun.Show());
			Assert.Empty(Host.Errors);
		}
	}

	// The event result: clearing the event stage adds points, shown with the new total and rank.
	[Fact]
	public void EventStageClearShowsThePointsGained()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			JourneyTests.NewPlayerToHome();
			Run("send MainButtonBar QuestButtonClick", "wait 3", "send WorldBar NextButton", "wait 3",
				"send BattleListLayer(Clone) ChapterButtonClick 50", "wait 3", "send BattleListMap(Clone) ZoneButton00", "wait 3");
			JourneyTests.PlayStage("50101");
			Assert.Contains("PointEventResult/Get: +150", GameRun.Show());
			Assert.Contains("PointEventResult/Total: 1350", GameRun.Show());
			Assert.Empty(Host.Errors);
		}
	}

	// A gift code typed on the item-code screen is redeemed and its money arrives.
	[Fact]
	public void GiftCodeIsRedeemed()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			JourneyTests.NewPlayerToHome();
			Run("send MainButtonBar ItemCodeButtonClick", "wait 2", "send ItemCodeLayer(Clone) CodeKeyboardClick", "type GIFT2026", "wait 1",
				"send ItemCodeLayer(Clone) OKButtonClick", "wait 3");
			Assert.Contains("MessageDialog/Text: The code was accepted.", GameRun.Show());
			Assert.Equal(11000, AS_GlobalData.Instance.playerData.playerMoney);
			Assert.Empty(Host.Errors);
		}
	}

	// Nine quick presses on the title open the hidden rescue dialog; its code takes the found
	// account over once confirmed.
	[Fact]
	public void RescueCodeOpensAfterNinePressesAndTakesTheAccountOver()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Run("wait 4");
			for (int i = 0; i < 8; i++) Run("send RescueCode HidingButtonDown");
			Assert.DoesNotContain("RescueCode/Dialog", GameRun.Show());
			Run("send RescueCode HidingButtonDown", "wait 1", "send RescueCode CodeKeyboardClick", "type RESCUE123", "wait 1",
				"send RescueCode OKButtonClick", "wait 3");
			Assert.Contains("MessageDialog/Text: Player 20002 was found.", GameRun.Show());
			Run("send MessageDialog OKButtonClick", "wait 3");
			Assert.Contains("ASPlayerID: ID: 20002", GameRun.Show());
			Assert.Equal(20002, AS_GlobalData.Instance.playerData.UID);
			Assert.Empty(Host.Errors);
		}
	}

	// A Japanese build asks a new player to accept the terms declaration before the game starts.
	[Fact]
	public void JapaneseBuildAsksForTheTermsDeclarationFirst()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Run("wait 4");
			AS_ProjectSetting.Instance.localization = AS_Localization.JAPANESE; // the build's setting, as the settings file's "localization" gives it
			Run("send TitleMainClass StarButtonClick", "wait 1");
			Assert.Contains("DeclareDialogLayer(Clone)/ConfirmText: Age Declaration", GameRun.Show());
			Assert.Equal("AS_TitleScene", Application.loadedLevelName);
			Run("send DeclareDialogLayer(Clone) OkButton", "wait 10");
			Assert.Equal("AS_NewGameScene", Application.loadedLevelName);
			Assert.Empty(Host.Errors);
		}
	}

	// A transfer code issued from home goes to the Google Play saved game, and the title takes
	// the account over from it.
	[Fact]
	public void TransferCodeIsSavedAtHomeAndUsedOnTheTitle()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			JourneyTests.NewPlayerToHome();
			Run("send MainButtonBar InheritnaceStartButtonClick", "wait 2", "send InheritanceLayer(Clone) InheritanceButton", "wait 1",
				"send MessageDialog OKButtonClick", "wait 3");
			Assert.Contains("The transfer code was saved.", GameRun.Show());
			string save = File.ReadAllText(Path.Combine(Application.persistentDataPath, "SavedGames", "ASSave0"));
			Assert.StartsWith(AS_GlobalData.Instance.playerData.UID + ",48151623,", save);
			Application.LoadLevel("AS_TitleScene");
			Run("wait 4", "send TitleMainClass InheritnaceButtonClick", "wait 3", "send MessageDialog OKButtonClick", "wait 2");
			Assert.Contains("MessageDialog/Text: The account transfer is complete", GameRun.Show());
			Assert.Equal(3141592653u, AS_GlobalData.Instance.playerData.checksum);
			Assert.Empty(Host.Errors);
		}
	}
}
