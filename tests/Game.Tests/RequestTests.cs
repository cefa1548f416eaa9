using UnityEngine;
using Xunit;

public class RequestTests
{
	static AS_CharData Char(int UID, int ID)
	{
		AS_CharData c = new AS_CharData();
		c.UID = UID;
		c.ID = ID;
		return c;
	}

	// Each reply lands in the global state the screen reads back: selling removes exactly the
	// sold characters and sets the money; a received gift leaves the box and its character is
	// stored; a stamina refill paid by ticket spends the ticket.
	[Fact]
	public void RepliesAreAppliedToTheGlobalState()
	{
		GameRun.Start();
		AS_GlobalData data = AS_GlobalData.Instance;
		foreach (int UID in new[] { 1001, 1002, 1003 }) data.StoreNewCharacter(Char(UID, 1));
		AS_Gift money = new AS_Gift(), character = new AS_Gift();
		money.giftUID = 501;
		character.giftUID = 502;
		data.giftList.Add(money);
		data.giftList.Add(character);
		data.giftCount = 2;
		data.playerData.stamina = 3;
		data.systemItem.staminaTicket = 1;

		using (Net.Server()) {
			AS_ClientCharSell sell = new AS_ClientCharSell();
			sell.Execute(new[] { 1001, 0, 1003 });
			Assert.True(Net.Poll(sell.CheckReply, sell.IsTimeout));
			Assert.True(sell.result);

			AS_ClientReceiveGift gift = new AS_ClientReceiveGift();
			gift.Execute(502);
			Assert.True(Net.Poll(gift.CheckReply, gift.IsTimeout));
			Assert.True(gift.result);

			AS_ClientRecoverStamina recover = new AS_ClientRecoverStamina();
			recover.Execute(true);
			Assert.True(Net.Poll(recover.CheckReply, recover.IsTimeout));
			Assert.True(recover.result);
		}

		Assert.Null(data.FindCharByUID(1001));
		Assert.Null(data.FindCharByUID(1003));
		Assert.Equal(10500, data.playerData.playerMoney);
		Assert.Same(money, Assert.Single(data.giftList));
		Assert.Equal(1, data.giftCount);
		Assert.Equal(new[] { 1002, 400502 }, data.charData.ConvertAll(c => c.UID));
		Assert.Equal(5, data.FindCharByUID(400502).ID);
		Assert.Equal(20f, data.playerData.stamina);
		Assert.Equal(0, data.systemItem.staminaTicket);
	}
}
