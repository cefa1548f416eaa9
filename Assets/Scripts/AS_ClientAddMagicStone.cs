using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Credits a store purchase. The caller sets count (the stones bought) and receipt (the store's
/// receipt) before Execute; the server checks the receipt and replies with the new stone balances.
/// </summary>
public class AS_ClientAddMagicStone : AS_Client
{
	public bool result = false;
	public int count = 0;
	public string receipt = "";

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_add_magic_stone.php";
		isWaiting = true;
		result = false;
		BuildData();
		AddField("count", count);
		AddField("receipt", receipt);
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
		}
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
