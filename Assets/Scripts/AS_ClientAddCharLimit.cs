/*
 * Asks the server for more character space and applies its reply to AS_GlobalData. Execute sets
 * the URL, marks the client waiting, clears result, builds the common fields and sends; the caller
 * then polls CheckReply. ParseReply, the AS_Client override for the reply, copies the flags,
 * message, stone balances and new limit.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Buys more character box space with magic stones. The reply writes the stone balances and the
/// new characterListLimit straight into the global player data.
/// </summary>
public class AS_ClientAddCharLimit : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_add_char_limit.php";
		isWaiting = true;
		result = false;
		BuildData();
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
			// Keys match case-insensitively and unknown keys are ignored. Balances are written as
			// they arrive, even when result is false.
			if (string.Compare(pair.Key, "result", true) == 0)
				result = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "serverParseError", true) == 0)
				serverParseError = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "versionFail", true) == 0)
				versionFail = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "promptMsg", true) == 0)
				promptMsg = pair.Value.Str;
			else if (string.Compare(pair.Key, "magicStone", true) == 0)
				AS_GlobalData.Instance.playerData.magicStone = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "freeMagicStone", true) == 0)
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "charLimit", true) == 0)
				AS_GlobalData.Instance.playerData.characterListLimit = (int)pair.Value.Number;
		}
		// Set on failure too, since the balances may already have changed.
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
