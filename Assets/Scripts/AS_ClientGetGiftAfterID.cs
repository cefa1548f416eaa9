/*
 * Fetches gifts after a given gift UID into AS_GlobalData.giftList. ParseGift maps each gift
 * object onto an AS_Gift. Execute remembers afterGiftUID so that ParseReply knows whether to clear
 * the list before adding.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Fetches the present box after a gift UID into AS_GlobalData.giftList (0 replaces the list with
/// every gift). Gift keys are the AS_Gift field names.
/// </summary>
public class AS_ClientGetGiftAfterID : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	int afterGiftUID = 0;

	public void Execute(int afterGiftUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_gift_after_id.php";
		isWaiting = true;
		result = false;
		// Kept so that ParseReply can tell a full reload (0) from an append.
		this.afterGiftUID = afterGiftUID;
		BuildData();
		AddField("afterGiftUID", afterGiftUID);
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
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
			else if (string.Compare(pair.Key, "gift", true) == 0 && pair.Value.Type == JSONValueType.Array)
			{
				// The clear happens only when a gift array arrives, so a reply without one leaves
				// the list as it was. A nonzero afterGiftUID appends the new gifts after the
				// existing ones.
				if (afterGiftUID == 0)
					AS_GlobalData.Instance.giftList.Clear();
				foreach (JSONValue giftValue in pair.Value.Array)
				{
					// Elements that are not objects are skipped, and gifts are added in reply
					// order.
					if (giftValue.Type == JSONValueType.Object)
						AS_GlobalData.Instance.giftList.Add(ParseGift(giftValue.Obj));
				}
			}
		}
		return result;
	}

	AS_Gift ParseGift(JSONObject jsonObject)
	{
		AS_Gift gift = new AS_Gift();
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			// The cast is done before the key is checked. The string keys subject and content do
			// not use it; the cast truncates any fraction.
			int value = (int)pair.Value.Number;
			// Lowercasing makes the keys case-insensitive, as with the Compare calls in
			// ParseReply. Unknown keys are ignored.
			switch (pair.Key.ToLower())
			{
			case "giftuid": gift.giftUID = value; break;
			case "subject": gift.subject = pair.Value.Str; break;
			case "content": gift.content = pair.Value.Str; break;
			case "time": gift.time = value; break;
			case "money": gift.money = value; break;
			case "friendpoint": gift.friendPoint = value; break;
			case "magicstone": gift.magicStone = value; break;
			case "charid": gift.charID = value; break;
			case "charcount": gift.charCount = value; break;
			case "itemid": gift.itemID = value; break;
			case "itemcount": gift.itemCount = value; break;
			case "gachaticket": gift.gachaTicket = value; break;
			case "staminaticket": gift.staminaTicket = value; break;
			case "continueticket": gift.continueTicket = value; break;
			case "exticketid": gift.exTicketID = value; break;
			case "exticketcount": gift.exTicketCount = value; break;
			}
		}
		// Fields missing from the object keep AS_Gift's defaults.
		return gift;
	}
}
