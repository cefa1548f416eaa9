using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Records a finished tutorial step on the server. The flag is the step's quest ID; the caller
/// marks it cleared locally on success.
/// </summary>
public class AS_ClientSetTutorialFlag : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	public void Execute(int flag)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_set_tutorial_flag.php";
		isWaiting = true;
		result = false;
		BuildData();
		AddField("flag", flag);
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
		}
		return result;
	}
}
