using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Asks the server whether a new player may start: it answers like AS_ClientEnterGame does on
/// failure (showNotice for a maintenance notice, versionFail for an old client, promptMsg).
/// </summary>
public class AS_ClientCheckServer : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public bool showNotice = false;

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_check_server.php";
		isWaiting = true;
		result = false;
		showNotice = false;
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
			if (string.Compare(pair.Key, "result", true) == 0)
				result = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "serverParseError", true) == 0)
				serverParseError = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "versionFail", true) == 0)
				versionFail = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "promptMsg", true) == 0)
				promptMsg = pair.Value.Str;
			else if (string.Compare(pair.Key, "showNotice", true) == 0)
				showNotice = ((int)pair.Value.Number != 0);
		}
		return result;
	}
}
