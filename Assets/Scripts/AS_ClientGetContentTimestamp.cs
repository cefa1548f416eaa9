using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Fetches the server's content and patch timestamps into AS_GlobalData; callers compare them
/// with the values from before to decide whether to reload notices or patch files.
/// </summary>
public class AS_ClientGetContentTimestamp : AS_Client
{
	public bool result = false;

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_content_timestamp.php";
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
			if (string.Compare(pair.Key, "result", true) == 0)
				result = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "serverParseError", true) == 0)
				serverParseError = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "versionFail", true) == 0)
				versionFail = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "contentTS", true) == 0)
				AS_GlobalData.Instance.contentTS = (uint)pair.Value.Number;
			else if (string.Compare(pair.Key, "patchTS", true) == 0)
				AS_GlobalData.Instance.patchTS = (uint)pair.Value.Number;
		}
		return result;
	}
}
