using System;
using UnityEngine;
using Xunit;

// The album and the item screens, reached from the home screen as the Player does.
public class Home4JobTests
{
	static void Run(params string[] lines) { JourneyTests.Run(lines); }

	static void ToHome()
	{
		JourneyTests.NewPlayerToHome();
		Run("send PresentDialog(Clone) OKButtonClick", "wait 1", "send LoginBonusLayer(Clone) OkButtonClick", "wait 1");
	}

	// The album marks the characters the server says were gained; one opens its status page,
	// which shares it with a caption.
	[Fact]
	public void AlbumShowsGainedCharactersAndOpensTheirStatus()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			ToHome();
			Run("send MainButtonBar CharOmakeButtonClick", "wait 3");
			Assert.Contains("CharButton_3/ButtonGraphic/Info_Number(Clone): 003", GameRun.Show());
			Run("send CharButton_3 ButtonClick", "wait 2");
			Assert.Contains("CharStatusLayer(Clone)/Header/Name: Swordmaster", GameRun.Show());
			Assert.DoesNotContain("FBCaption", GameRun.Show());
			// Shared: the caption typed on the keyboard is what is posted.
			Run("send CharStatusLayer(Clone) ShareToFB", "wait 1", "send MessageDialog OKButtonClick", "wait 3", "type My Swordmaster", "wait 0.1");
			Assert.Contains("FBCaption/CaptionText: My Swordmaster", GameRun.Show());
			Run("send CharStatusLayer(Clone) FBOKButton", "wait 2");
			Assert.DoesNotContain("FBCaption", GameRun.Show());
			Assert.Contains("MessageDialog/Text: The picture was shared.", GameRun.Show());
			Assert.Empty(Host.Errors);
		}
	}

	// From alchemy, an owned item is put in a carry slot, and the item list shows its description.
	[Fact]
	public void AlchemyCarriesAnItemAndListsItsDescription()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			ToHome();
			Run("send MainButtonBar AlchemyButtonClick", "wait 3", "send AlchemyLayer(Clone) AlchemyButton01", "wait 3",
				"send ItemEditLayer(Clone) SlotSelect0", "wait 1", "send Item_1 EditButtonClick", "wait 2");
			Assert.Contains("Equip/Slot0/Name: Elixir", GameRun.Show());
			Assert.Equal(2, AS_GlobalData.Instance.itemCarryID[0]);
			Run("send ItemEditLayer(Clone) BackButton", "wait 3", "send AlchemyLayer(Clone) AlchemyButton02", "wait 3",
				"send Item_0 SellButtonClick", "wait 1");
			Assert.Contains("ItemInfo/BGFrame/Dec: Restores 30% of one ally's HP.", GameRun.Show());
			Assert.Empty(Host.Errors);
		}
	}
}
