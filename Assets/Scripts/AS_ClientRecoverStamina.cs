using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Refills stamina, paying with a stamina ticket (useTicket) or magic stones. The stamina twin of
/// AS_ClientRecoverEnergy: the reply writes stamina, the stone balances and the stamina ticket
/// count straight into the global data.
/// </summary>
public class AS_ClientRecoverStamina : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	public void Execute(bool useTicket)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_recover_stamina.php";
		isWaiting = true;
		result = false;
		BuildData();
		// The server receives the flag as 1 or 0, never as a bool.
		AddField("useTicket", useTicket ? 1 : 0);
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
			else if (string.Compare(pair.Key, "stamina", true) == 0)
				AS_GlobalData.Instance.playerData.stamina = (float)pair.Value.Number;
			else if (string.Compare(pair.Key, "magicStone", true) == 0)
				AS_GlobalData.Instance.playerData.magicStone = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "freeMagicStone", true) == 0)
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "staminaTicket", true) == 0)
				AS_GlobalData.Instance.systemItem.staminaTicket = (int)pair.Value.Number;
		}
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
