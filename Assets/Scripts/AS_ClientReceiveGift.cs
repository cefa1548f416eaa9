/*
 * Claims one gift by UID and applies what the reply reports to the local player state. Currencies
 * and system tickets are overwritten with the new totals as soon as their keys appear. The item,
 * the ex gacha ticket and any new characters are gathered during the loop and applied only once
 * result is known. On success the gift is deleted from the local list by the UID that Execute
 * stored.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Takes one gift out of the present box. The reply carries the new totals of what the gift
/// gave, as AS_ClientItemCode's does; on success the gift is removed from giftList and any
/// characters it gave are stored. One instance may be executed again for the next gift.
/// </summary>
public class AS_ClientReceiveGift : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	/// <summary>
	/// Kept from Execute so ParseReply can delete the matching gift once the server confirms it.
	/// </summary>
	int giftUID = 0;

	public void Execute(int giftUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_receive_gift.php";
		isWaiting = true;
		result = false;
		promptMsg = "";
		this.giftUID = giftUID;
		BuildData();
		AddField("giftUID", giftUID);
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		// Zero means the reply named no item or ticket; the updates below run only for IDs above
		// zero.
		int item = 0;
		int newItemCount = 0;
		int exGachaTicketID = 0;
		int newExGachaTicketCount = 0;
		// Characters are collected first and stored only if result turns out true, because the
		// order of keys in the reply is not fixed.
		List<AS_CharData> newCharList = new List<AS_CharData>();
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare(pair.Key, "result", true) == 0)
				result = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "serverParseError", true) == 0)
				serverParseError = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "versionFail", true) == 0)
				versionFail = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "promptMsg", true) == 0)
				promptMsg = pair.Value.Str;
			else if (string.Compare(pair.Key, "newMoney", true) == 0)
				AS_GlobalData.Instance.playerData.playerMoney = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "newMagicStone", true) == 0)
				AS_GlobalData.Instance.playerData.magicStone = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "newFreeMagicStone", true) == 0)
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "newFriendPoint", true) == 0)
				AS_GlobalData.Instance.playerData.friendPoint = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "newGacha", true) == 0)
				AS_GlobalData.Instance.systemItem.gachaTicket = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "newStamina", true) == 0)
				AS_GlobalData.Instance.systemItem.staminaTicket = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "newContinue", true) == 0)
				AS_GlobalData.Instance.systemItem.continueTicket = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "item", true) == 0)
				item = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "newItemCount", true) == 0)
				newItemCount = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "exGachaTicketID", true) == 0)
				exGachaTicketID = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "newExGachaTicketCount", true) == 0)
				newExGachaTicketCount = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "newCharacter", true) == 0 && pair.Value.Type == JSONValueType.Array)
			{
				// Each object in newCharacter is parsed into a fresh AS_CharData by AS_GlobalData;
				// entries that are not objects are skipped.
				foreach (JSONValue charValue in pair.Value.Array)
				{
					if (charValue.Type == JSONValueType.Object)
					{
						AS_CharData newChar = new AS_CharData();
						AS_GlobalData.Instance.ParseCharDataJSONObject(charValue.Obj, newChar);
						newCharList.Add(newChar);
					}
				}
			}
			else if (string.Compare(pair.Key, "charDataTS", true) == 0)
				AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number;
		}

		if (result)
		{
			AS_GlobalData.Instance.DeleteGift(giftUID);
			foreach (AS_CharData newChar in newCharList)
				AS_GlobalData.Instance.StoreNewCharacter(newChar);
			// newItemCount is a total, not an increment: item 5 with newItemCount 12 sets the
			// count of item 5 to 12.
			if (item > 0)
				AS_GlobalData.Instance.UpdateItemCount(item, newItemCount);
			if (exGachaTicketID > 0)
				AS_GlobalData.Instance.UpdateExGachaTicketCount(exGachaTicketID, newExGachaTicketCount);
		}
		// Marked dirty even on failure, since the currency totals above may already have been
		// written.
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
