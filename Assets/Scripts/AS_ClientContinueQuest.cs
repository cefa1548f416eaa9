using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Revives the party in the running quest, paying with a continue ticket (useItem) or magic
/// stones. timestamp is the one the quest was entered with. The reply sets the new balances.
/// </summary>
public class AS_ClientContinueQuest : AS_Client
{
	public bool result = false;

	public void Execute(int questID, int timestamp, bool useItem)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_continue_quest.php";
		isWaiting = true;
		result = false;
		BuildData();
		AddField("questID", questID);
		AddField("timestamp", timestamp);
		// The server receives the flag as 1 or 0, never as a bool.
		AddField("useItem", useItem ? 1 : 0);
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
			else if (string.Compare(pair.Key, "magicStone", true) == 0)
				AS_GlobalData.Instance.playerData.magicStone = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "freeMagicStone", true) == 0)
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "continueTicket", true) == 0)
				AS_GlobalData.Instance.systemItem.continueTicket = (int)pair.Value.Number;
		}
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
