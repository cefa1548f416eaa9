using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The home screen's jobs, driven as the Player is, from a new player's first arrival at home.
public class HomeJobTests
{
	static void Run(params string[] lines) { JourneyTests.Run(lines); }
	static string Show() { return GameRun.Show(); }
	static AS_PlayerData Player { get { return AS_GlobalData.Instance.playerData; } }

	// Home with the arrival queue (friend points, login bonus, notices) closed.
	static void Home(string name = "Hero")
	{
		JourneyTests.NewPlayerToHome(name);
		Run("send PresentDialog(Clone) OKButtonClick", "wait 4", "send LoginBonusLayer(Clone) OkButtonClick", "wait 2",
			"send NoticeLayer(Clone) CloseButton", "wait 2");
	}

	// Summons from the gacha screen, through the reveal, back to the gacha screen.
	static void Summon(string button)
	{
		Run("send GachaExLayer(Clone) " + button, "wait 1", "send GachaExLayer(Clone) ConfirmClick", "wait 6",
			"send GachaEffectLayer(Clone) GachaStartClick", "wait 12");
		for (int i = 0; i < 4 && Show().Contains("CharStatusLayer(Clone)"); i++) Run("send CharStatusLayer(Clone) BackButton", "wait 1");
		Run("send GachaEffectLayer(Clone) GachaExitClick", "wait 4");
	}

	// Home with a box of Swordmaster, Mage (rare gacha) and two Honey Slimes (nine friend gacha).
	static void HomeWithFourCharacters()
	{
		Home();
		Run("send MainButtonBar GachaButtonClick", "wait 4");
		Summon("OneGachaClick");
		Run("send DraggableButton(Clone)#2 DraggableButtonDown", "send DraggableButton(Clone) DraggableButtonRelease", "wait 2");
		Summon("NineFrinedGachaClick");
	}

	static int Count(int id) { return AS_GlobalData.Instance.charData.Count(c => c.ID == id); }

	// The top bar shows the player; the arrival queue shows friend points, then the login bonus,
	// then the notices; the top bar's town button brings the party screen home, whose tab shows the
	// present and friend-request badges.
	[Fact]
	public void HomeShowsTheTopBarThenTheArrivalQueueInOrder()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			JourneyTests.NewPlayerToHome();
			string shown = Show();
			Assert.Contains("TopBar/TextMoney: 10000", shown);
			Assert.Contains("TopBar/TextMagicStone: 5", shown);
			Assert.Contains("PresentDialog(Clone)/Single/Title: You received friend points!", shown);
			Assert.Contains("PresentDialog(Clone)/Single/Dummy/Count: 10 Pt", shown);
			Assert.DoesNotContain("LoginBonusLayer(Clone)", shown);
			Run("send PresentDialog(Clone) OKButtonClick", "wait 4");
			Assert.Contains("LoginBonusLayer(Clone)", Show());
			Assert.DoesNotContain("NoticeLayer(Clone)", Show());
			Run("send LoginBonusLayer(Clone) OkButtonClick", "wait 2");
			Assert.Contains("NoticeLayer(Clone)", Show());
			Run("send NoticeLayer(Clone) CloseButton", "wait 2", "send MainButtonBar PartyEditButtonClick", "wait 3", "send TopBar TownButtonClick", "wait 3");
			shown = Show();
			Assert.Contains("ShortCutLayer(Clone)/PresentCountBG/TextMesh: 3", shown);
			Assert.Contains("ShortCutLayer(Clone)/Friend/CountBG/TextMesh: 1", shown);
			Assert.Empty(Host.Errors);
		}
	}

	// Newer notices whose answer is refused, then a refused content timestamp: each time the
	// notices kept from before are listed, and the screen takes taps again.
	[Fact]
	public void ARefusedNoticeAnswerStillListsTheKeptNotices()
	{
		GameRun.Start();
		string root = Net.StockRoot("as_get_notice", "{\"result\":0}");
		using (Net.Server(root)) {
			Home();
			File.WriteAllText(Path.Combine(root, "replies", "as_get_content_timestamp.json"), "{\"result\":1,\"contentTS\":1797120001,\"patchTS\":1797120000}");
			Run("send ShortCutLayer(Clone) NotictClick", "wait 2");
			Assert.Contains("Dummy(Clone)/Title: Welcome", Show());
			Assert.True(tk2dUIManager.Instance.InputEnabled);
			File.WriteAllText(Path.Combine(root, "replies", "as_get_content_timestamp.json"), "{\"result\":0}");
			Run("send NoticeLayer(Clone) CloseButton", "wait 2", "send ShortCutLayer(Clone) NotictClick", "wait 2");
			Assert.Contains("Dummy(Clone)/Title: Welcome", Show());
			Assert.True(tk2dUIManager.Instance.InputEnabled);
		}
	}

	// The back key at home asks whether to quit; yes quits the game.
	[Fact]
	public void BackKeyAtHomeAsksToQuit()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Run("key Escape", "wait 1");
			Assert.Contains("MessageDialog/Text: Quit the game?", Show());
			Run("send MessageDialog OKButtonClick", "wait 1");
			Assert.True(Host.QuitRequested);
			Assert.Empty(Host.Errors);
		}
	}

	// The day change: back from a pause across midnight (the stand-in's "Midnight" logs in five
	// seconds before it), home asks to reconnect.
	[Fact]
	public void ResumingOnTheNextDayAsksToReconnect()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home("Midnight");
			Assert.DoesNotContain("MessageDialog/Text", Show());
			Run("pause 6", "wait 1");
			Assert.Contains("MessageDialog/Text: The date has changed.", Show());
			Run("send MessageDialog CloseButtonClick", "wait 8");
			Assert.Equal("AS_HomeScene", Application.loadedLevelName);
			Assert.Empty(Host.Errors);
		}
	}

	// The banner carousel: a tap on the first banner opens its target, the gacha screen.
	[Fact]
	public void BannerTapOpensItsTarget()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Run("send tk2dCamera MainUI/Anchor (LowerCenter)/BannerLayer(Clone)/ScrollAreaPage ButtonClick", "wait 4");
			Assert.Contains("GachaExLayer(Clone)/", Show());
			Assert.Empty(Host.Errors);
		}
	}

	// The login bonus, reopened from the shortcut, shows today's gift and the month; OK closes it.
	[Fact]
	public void LoginBonusShowsTodaysGift()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Run("send ShortCutLayer(Clone) LoginBonusClick", "wait 4");
			Assert.Contains("LoginBonusLayer(Clone)/NPC/Text: Today's login bonus:\n1000G！", Show());
			Assert.Contains("LoginBonusLayer(Clone)/MonText: 12", Show());
			Run("send LoginBonusLayer(Clone) OkButtonClick", "wait 1");
			Assert.DoesNotContain("LoginBonusLayer(Clone)", Show());
			Assert.Empty(Host.Errors);
		}
	}

	// The notices list the server's notices; a row opens its text.
	[Fact]
	public void NoticesListAndOpenTheServersNotices()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Run("send ShortCutLayer(Clone) NotictClick", "wait 2");
			Assert.Contains("Dummy(Clone)/Title: Welcome", Show());
			Assert.Contains("Dummy(Clone)/Title: Maintenance", Show());
			Run("send tk2dCamera MainUI/Anchor (MiddleCenter)/NoticeLayer(Clone)/ScrollableArea/contentContainer/Dummy(Clone) NoticeButtonClick", "wait 1");
			Assert.Contains("Detial/Content(Clone): Welcome to the game. Clear quests to", Show());
			Run("send NoticeLayer(Clone) BackButtonClick", "send NoticeLayer(Clone) CloseButton", "wait 2");
			Assert.DoesNotContain("NoticeLayer(Clone)", Show());
			Assert.Empty(Host.Errors);
		}
	}

	// The rare gacha spends the stones for a Mage; the nine-friend gacha spends friend points for
	// two Honey Slimes.
	[Fact]
	public void GachaSpendsStonesAndFriendPointsForNewCharacters()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Run("send MainButtonBar GachaButtonClick", "wait 4");
			Summon("OneGachaClick");
			Assert.Equal(0, Player.totalMagicStone);
			Assert.Equal(1, Count(5));
			Run("send DraggableButton(Clone)#2 DraggableButtonDown", "send DraggableButton(Clone) DraggableButtonRelease", "wait 2");
			Assert.Contains("PriceInfo0/Point: 500", Show());
			Summon("NineFrinedGachaClick");
			Assert.Equal(100, Player.friendPoint);
			Assert.Equal(2, Count(13));
			Assert.Contains("PriceInfo0/Point: 100", Show());
			Assert.Empty(Host.Errors);
		}
	}

	// The nine-draw: the stand-in's "Veteran" has the 45 stones, and nine characters come.
	[Fact]
	public void NineDrawBringsNineCharacters()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home("Veteran");
			Run("send MainButtonBar GachaButtonClick", "wait 4");
			Summon("NineGachaClick");
			Assert.Equal(10, AS_GlobalData.Instance.charData.Count);
			Assert.Equal(5, Player.totalMagicStone);
			Assert.Empty(Host.Errors);
		}
	}

	// The old gacha screen (the log-in's newGachaEnabled 0, the stand-in's "OldGacha"): a stone
	// draw brings a Mage.
	[Fact]
	public void OldGachaScreenDrawsAMageForStones()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home("OldGacha");
			Run("send MainButtonBar GachaButtonClick", "wait 4", "send GachaLayer(Clone) NormalConfirmButtonClick", "wait 1",
				"send GachaLayer(Clone) OneGachaClick", "wait 6", "send GachaEffectLayer(Clone) GachaStartClick", "wait 12");
			Assert.Contains("CharStatusLayer(Clone)/Header/Name: Mage", Show());
			Assert.Equal(1, Count(5));
			Assert.Equal(0, Player.totalMagicStone);
			Assert.Empty(Host.Errors);
		}
	}

	// The Mage put into slot 2 joins the party, its cost counts and its max level shows as MAX, and
	// leaving saves the party.
	[Fact]
	public void PartyEditPutsACharacterIntoTheParty()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			HomeWithFourCharacters();
			AS_GlobalData.Instance.charData.First(c => c.ID == 5).level = AS_CharacterTable.Instance.characterTable[5].maxLevel;
			Run("send MainButtonBar PartyEditButtonClick", "wait 3", "send PartyEditLayer(Clone) SlotBtnDown2", "wait 3",
				"send CharButton_1 ButtonClick", "wait 3");
			Assert.Contains("PartyCardInfo/TextName: Mage", Show());
			Assert.Contains("Cost_BG/TextPartyCost: 16 / 30", Show());
			Assert.Contains("PartyCardInfo/TextLevel: MAX", Show());
			Run("send MainButtonBar HomeButtonClick", "wait 3");
			int mage = AS_GlobalData.Instance.charData.First(c => c.ID == 5).UID;
			Assert.Contains(mage, AS_GlobalData.Instance.partyData[AS_GlobalData.Instance.curParty].charUID);
			Assert.Empty(Host.Errors);
		}
	}

	// The character list opens a character's status page.
	[Fact]
	public void CharacterListOpensTheStatusPage()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			HomeWithFourCharacters();
			Run("send MainButtonBar CharListButtonClick", "wait 3");
			Assert.Contains("CountBox/TextCount: 4/50", Show());
			Run("send CharButton_1 ButtonClick", "wait 3");
			string shown = Show();
			Assert.Contains("CharStatusLayer(Clone)/Header/Name: Mage", shown);
			Assert.Contains("CharStatusLayer(Clone)/Header/No: No. 005", shown);
			Assert.Contains("CharStatusLayer(Clone)/Skill/SkillName: Guard Aura", shown);
			Assert.Contains("CharStatusLayer(Clone)/Skill/LeaderSkillName: Mana Shield", shown);
			Assert.Contains("DesSync/TextSync: Sync Bonus", shown);
			Assert.Empty(Host.Errors);
		}
	}

	// Feeding a Honey Slime (500 exp) to the Swordmaster raises it to level 6, as the exp table
	// puts it, in the effect and on the panel, and costs money.
	[Fact]
	public void UpgradeFeedsAMaterialToRaiseTheLevel()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			HomeWithFourCharacters();
			Run("send MainButtonBar CharUpgradeButtonClick", "wait 3", "send CharButton_0 ButtonClick", "wait 3",
				"send CharUpgradeLayer(Clone) SlotButton", "wait 2", "send CharButton_2 ButtonClick", "wait 1",
				"send CharSelectConfirm ButtonClick", "wait 2");
			Assert.Contains("CharUpgradeLayer(Clone)/Pay/GetExp: 500", Show());
			Run("send CharUpgradeLayer(Clone) ExecuteCharUpgrade", "wait 8", "send CharEffectUpgradeLayer(Clone) SkipButtonDown", "wait 8");
			Assert.Contains("Success/Exp/Level: 6/50", Show());
			Run("send CharEffectUpgradeLayer(Clone) CloseButtonClick", "wait 3");
			Assert.Contains("CharUpgradeLayer(Clone)/Info/Level: 6/50", Show());
			Assert.Contains("TopBar/TextMoney: 9500", Show());
			Assert.Equal(6, AS_GlobalData.Instance.charData.First(c => c.ID == 3).level);
			Assert.Equal(1, Count(13));
			Assert.Empty(Host.Errors);
		}
	}

	// The Mage with two Honey Slimes evolves into a Sorcerer.
	[Fact]
	public void EvolveTurnsTheMageIntoASorcerer()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			HomeWithFourCharacters();
			Run("send MainButtonBar CharEvolveButtonClick", "wait 3", "send CharButton_1 ButtonClick", "wait 2",
				"send CharEvolveLayer(Clone) SlotButton0", "wait 2", "send CharButton_2 ButtonClick", "wait 2",
				"send CharEvolveLayer(Clone) SlotButton1", "wait 2", "send CharButton_3 ButtonClick", "wait 2");
			Assert.Contains("CharEvolveLayer(Clone)/Info/NextName: Sorcerer", Show());
			Run("send CharEvolveLayer(Clone) ExecuteCharEvolve", "wait 18", "send CharEffectEvolveLayer(Clone) CloseButtonClick", "wait 3");
			Assert.Contains("CharEvolveLayer(Clone)/Info/Name: Sorcerer", Show());
			Assert.Contains("TopBar/TextMoney: 8000", Show());
			Assert.Equal(new[] { 3, 6 }, AS_GlobalData.Instance.charData.Select(c => c.ID).OrderBy(i => i));
			Assert.Empty(Host.Errors);
		}
	}

	// A party member: a Honey Slime in the party is no evolve material.
	[Fact]
	public void EvolveTakesNoPartyMemberAsMaterial()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			HomeWithFourCharacters();
			Run("send MainButtonBar PartyEditButtonClick", "wait 3", "send PartyEditLayer(Clone) SlotBtnDown2", "wait 3",
				"send CharButton_2 ButtonClick", "wait 3", "send MainButtonBar HomeButtonClick", "wait 3");
			int slime = AS_GlobalData.Instance.partyData[AS_GlobalData.Instance.curParty].charUID.First(uid => AS_GlobalData.Instance.charData.Any(c => c.UID == uid && c.ID == 13));
			Run("send MainButtonBar CharEvolveButtonClick", "wait 3", "send CharButton_1 ButtonClick", "wait 2",
				"send CharEvolveLayer(Clone) SlotButton0", "wait 2", "send CharButton_2 ButtonClick", "wait 2", "send CharButton_3 ButtonClick", "wait 2");
			Assert.DoesNotContain(slime, AS_GlobalData.Instance.CharUIDsSelect);
			Assert.Empty(Host.Errors);
		}
	}

	// A Honey Slime sold after the confirmation leaves the box and pays money.
	[Fact]
	public void SellRemovesTheCharacterAndPays()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			HomeWithFourCharacters();
			Run("send MainButtonBar CharSellButtonClick", "wait 3", "send CharButton_2 ButtonClick", "wait 1",
				"send CharSelectConfirm ButtonClick", "wait 1");
			Assert.Contains("MessageDialog/Text: Sell the selected characters?", Show());
			Run("send MessageDialog OKButtonClick", "wait 3");
			Assert.Contains("CountBox/TextCount: 3/50", Show());
			Assert.Contains("TopBar/TextMoney: 10500", Show());
			Assert.Equal(1, Count(13));
			Assert.Empty(Host.Errors);
		}
	}

	// A material gives the Swordmaster a new terrain skill, kept after the choice.
	[Fact]
	public void TerrainSkillIsLearnedFromAMaterial()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			HomeWithFourCharacters();
			Run("send MainButtonBar CharTerrainSkillButtonClick", "wait 3", "send CharButton_0 ButtonClick", "wait 2",
				"send CharTerrainSkillLayer(Clone) SlotButtonClick", "wait 2", "send CharButton_2 ButtonClick", "wait 2",
				"send CharTerrainSkillLayer(Clone) ExecuteTerrainSkill", "wait 10");
			Assert.Contains("NewSkill/AreaName: Front Row Rally", Show());
			Run("send CharEffectTnSkillLayer(Clone) UseNewSkillButton", "wait 1", "send CharEffectTnSkillLayer(Clone) ConfirmButton", "wait 3");
			Assert.Contains("InfoSkill/AreaName: Front Row Rally Lv.1", Show());
			Assert.Contains("TopBar/TextMoney: 9000", Show());
			Assert.Equal(101, AS_GlobalData.Instance.charData.First(c => c.ID == 3).terrainSkillID);
			Assert.Contains("InfoSkill/Slot3x3/Slot", Show());
			// The Mage, with no terrain skill, shows no skill area.
			Run("send CharTerrainSkillLayer(Clone) BackButtonClick", "wait 2", "send CharButton_1 ButtonClick", "wait 2");
			Assert.DoesNotContain("InfoSkill/Slot3x3/Slot", Show());
			Assert.Empty(Host.Errors);
		}
	}

	// A stone raises the character box limit; buying stones asks, then fails unpaid.
	[Fact]
	public void ShopRaisesALimitWithAStoneAndBuyingStaysUnpaid()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Run("send MainButtonBar ShopClick", "wait 3", "send ShopLayer(Clone) CharButton", "wait 1");
			Assert.Contains("Confirm/Text_3: Current limit: 50", Show());
			Run("send ShopLayer(Clone) ConfirmButton", "wait 2");
			Assert.Equal(55, Player.characterListLimit);
			Assert.Equal(4, Player.totalMagicStone);
			Assert.Contains("ShopLayer(Clone)/Info/MagicStone: 4", Show());
			Run("send ShopLayer(Clone) BuyButtonClick", "wait 3", "send Goods_1 ButtonClick", "wait 1");
			Assert.Contains("MessageDialog/Text: Buy this item?\nStarter Pack\nPrice: 90", Show());
			Run("send MessageDialog OKButtonClick", "wait 2");
			Assert.Equal(4, Player.totalMagicStone);
			Assert.Empty(Host.Errors);
		}
	}

	// The store's paid branch: a purchase the store completes is sent to the server, and the
	// stones it returns are the player's.
	[Fact]
	public void PaidPurchaseAddsTheStonesTheServerReturns()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Unibiller.MarkPaidForTest("as.stone.starter");
			Run("send MainButtonBar ShopClick", "wait 3", "send ShopLayer(Clone) BuyButtonClick", "wait 3", "send Goods_1 ButtonClick", "wait 1",
				"send MessageDialog OKButtonClick", "wait 3");
			Assert.Equal(15, Player.totalMagicStone);
			Assert.Empty(Host.Errors);
		}
	}

	// The quest shop: the stand-in's rank-30 "Veteran" buys a quest for a stone.
	[Fact]
	public void QuestShopSellsAQuestToARank30Player()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home("Veteran");
			Run("send MainButtonBar ShopClick", "wait 3", "send ShopLayer(Clone) BuyQuestButton", "wait 3",
				"send tk2dCamera MainUI/Anchor (UpperCenter)/ShopQuestListLayer(Clone)/ScrollableArea/contentContainer/Dummy(Clone) ButtonClick", "wait 1");
			Assert.Contains("Confirm/UsePoint: 1", Show());
			Run("send ShopQuestListLayer(Clone) ConfirmBuyButton", "wait 0.5");
			Assert.Contains("ButtonGraphic/TextCount: 2", Show());
			Assert.Equal(49, Player.totalMagicStone);
			Assert.Empty(Host.Errors);
		}
	}

	// A request received is confirmed; a friend is removed; a player found by ID gets a request.
	[Fact]
	public void FriendRequestsAreConfirmedFriendsRemovedFoundAndInvited()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Run("send ShortCutLayer(Clone) FriendClick", "wait 3");
			Assert.Contains("Confirm_0/ButtonGraphic/Name: Eden", Show());
			Run("send Confirm_0 OKButtonClick", "wait 0.5");
			Assert.Contains("Message/Text: You are now friends!", Show());
			Assert.Contains("FriendsInviteLayer(Clone)/CountBox/TextCount: 0", Show());
			Run("send MainButtonBar FriendButtonClick", "wait 3");
			Assert.Contains("FriendsLayer(Clone)/CountBox/TextCount: 3/20", Show());
			Run("send Dummy(Clone)#2 ButtonClick", "wait 1", "send FriendsLayer(Clone) DeleteButtonClick", "wait 1");
			Assert.Contains("MessageDialog/Text: Remove Bram from your friends?", Show());
			Run("send MessageDialog OKButtonClick", "wait 0.5");
			Assert.Contains("FriendsLayer(Clone)/CountBox/TextCount: 2/20", Show());
			Assert.DoesNotContain("ButtonGraphic/Name: Bram", Show());
			Run("send MainButtonBar FriendFindButtonClick", "wait 3", "send FriendFindLayer(Clone) IDKeyboardClick", "type 30005", "wait 0.5",
				"send FriendFindLayer(Clone) FindButtonClick", "wait 2");
			Assert.Contains("FriendFindLayer(Clone)/Result/Name: Dana", Show());
			Run("send FriendFindLayer(Clone) InviteButtonClick", "wait 0.5");
			Assert.Contains("Message/Text: A friend request was sent.", Show());
			Assert.Empty(Host.Errors);
		}
	}

	// An empty answer after requests: the request list shows no earlier request, and the
	// count is back to 0.
	[Fact]
	public void AnEmptyRequestListShowsNoEarlierRequest()
	{
		GameRun.Start();
		string root = Net.StockRoot("as_get_all_friend_request", File.ReadAllText(Path.Combine(Host.ProjectRoot, "stubs", "GameServer", "replies", "as_get_all_friend_request.json")));
		using (Net.Server(root)) {
			Home();
			Run("send ShortCutLayer(Clone) FriendClick", "wait 3", "send MainButtonBar HomeButtonClick", "wait 3");
			File.WriteAllText(Path.Combine(root, "replies", "as_get_all_friend_request.json"), "{\"result\":1,\"request\":[]}");
			Run("send ShortCutLayer(Clone) FriendClick", "wait 3");
			Assert.DoesNotContain("Confirm_0/ButtonGraphic/Name: Eden", Show());
			Assert.Equal(0, AS_GlobalData.Instance.friendRequest);
			Assert.Empty(Host.Errors);
		}
	}

	// A harmless mistake: an ID that is no player's finds nobody.
	[Fact]
	public void FriendFindByAnUnknownIDFindsNobody()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Run("send MainButtonBar FriendFindButtonClick", "wait 3", "send FriendFindLayer(Clone) IDKeyboardClick", "type 99999", "wait 0.5",
				"send FriendFindLayer(Clone) FindButtonClick", "wait 0.5");
			Assert.Contains("Message/Text: No player has that ID.", Show());
			Assert.DoesNotContain("Result/Name:", Show());
			Assert.Empty(Host.Errors);
		}
	}

	// One present is received (a Mage), then all the rest (money and stones).
	[Fact]
	public void PresentsAreReceivedOneThenAll()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Run("send ShortCutLayer(Clone) PresentClick", "wait 3");
			Assert.Contains("PresentLayer(Clone)/CountBox/TextCount: 3", Show());
			Run("send Present_1 ReceiveButtonClick", "wait 2");
			Assert.Contains("PresentDialog(Clone)/Single/DummyResource/Icon/Name: Mage", Show());
			Assert.Equal(1, Count(5));
			Run("send PresentDialog(Clone) OKButtonClick", "wait 1", "send PresentLayer(Clone) ReceiveAllPresent", "wait 3");
			Assert.Contains("PresentLayer(Clone)/CountBox/TextCount: 0", Show());
			Assert.Equal(11000, Player.playerMoney);
			Assert.Equal(10, Player.totalMagicStone);
			Assert.Contains("TopBar/TextMagicStone: 10", Show());
			Assert.Empty(Host.Errors);
		}
	}

	// The mail box lists a friend's mail and opens it; a mail is written to a friend (an empty
	// text is refused unposted; the stand-in refuses Bram's, echoing it) and sent; reopened, the box
	// lists each mail once.
	[Fact]
	public void MailIsListedOpenedAndSent()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Run("send MainButtonBar MailButtonClick", "wait 3");
			Assert.Contains("Mail_0/ButtonGraphic/Subject: Thanks!", Show());
			Run("send Mail_0 OpenButtonClick", "wait 1");
			Assert.Contains("MailDialog/Content: Thanks for the help in the fores", Show());
			Run("send MailDialog CloseButtonClick", "wait 1");
			Assert.DoesNotContain("MailDialog/", Show());
			Run("send MainButtonBar FriendButtonClick", "wait 3", "send Dummy(Clone)#2 ButtonClick", "wait 1", "send FriendsLayer(Clone) MailButtonClick",
				"wait 1", "send MailDialog SendButtonClick", "wait 1");
			Assert.Contains("MailDialog/Name: Bram", Show());
			Assert.Contains("Message/Text: Please write a message.", Show());
			Assert.DoesNotContain("MessageDialog/", Show());
			Run("send MailDialog SubjectKeyboardClick", "type Hi", "wait 0.5", "send MailDialog ContentKeyboardClick", "type See you", "wait 0.5",
				"send MailDialog SendButtonClick", "wait 1");
			Assert.Contains("MessageDialog/Text: Box of 20002 full: Hi, See you", Show());
			Run("send MessageDialog OKButtonClick", "send MailDialog CloseButtonClick", "send Dummy(Clone)#1 ButtonClick", "wait 1", "send FriendsLayer(Clone) MailButtonClick",
				"wait 1", "send MailDialog ContentKeyboardClick", "type Thanks", "wait 0.5", "send MailDialog SendButtonClick", "wait 1");
			Assert.DoesNotContain("MailDialog/", Show());
			Assert.Contains("Message/Text: Your mail was sent.", Show());
			Run("send MainButtonBar MailButtonClick", "wait 3");
			Assert.Contains("MailLayer(Clone)/CountBox/TextCount: 1", Show());
			Assert.Empty(Host.Errors);
		}
	}

	// The player info page renames the player; the top bar follows.
	[Fact]
	public void PlayerInfoRenamesThePlayer()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Run("send MainButtonBar PlayerInfoButtonClick", "wait 3");
			Assert.Contains("PlayerInfoLayer(Clone)/Info/TextID: " + Player.UID, Show());
			Run("send PlayerInfoLayer(Clone) RemaneButtonClick", "wait 0.5", "send PlayerInfoLayer(Clone) RenameKeyboardClick", "type Lancelot",
				"wait 0.5", "send PlayerInfoLayer(Clone) RenameComfirmClick", "wait 0.5");
			Assert.Equal("Lancelot", Player.playerName);
			Assert.Contains("TopBar/TextName: Lancelot", Show());
			Assert.Contains("PlayerInfoLayer(Clone)/Info/TextName: Lancelot", Show());
			Assert.Empty(Host.Errors);
		}
	}

	// The music slider sets the music volume; the other-info page opens the terms.
	[Fact]
	public void SettingsChangeTheMusicVolumeAndShowTheTerms()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Home();
			Run("send MainButtonBar VolumeButtonClick", "wait 3");
			Assert.Contains("AudioOptionLayer(Clone)/BGM Text: 100", Show());
			AS_AudioOptionLayer.instance.BGMSlider.GetComponent<tk2dUIScrollbar>().Value = 0.5f;
			Run("send AudioOptionLayer(Clone) changeBGMVolume", "wait 0.5");
			Assert.Equal(0.5f, AS_GlobalData.Instance.bgmVolume);
			Assert.Contains("AudioOptionLayer(Clone)/BGM Text: 50", Show());
			Run("send MainButtonBar OtherSubButtonClick", "wait 3", "send OtherInfoLayer(Clone) Button1", "wait 2");
			Assert.Contains("Dummy(Clone)/Text: Terms of Service", Show());
			Assert.Empty(Host.Errors);
		}
	}
}
