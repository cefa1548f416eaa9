/*
 * Reports a character share to the server and exposes whether the server accepted it. Only the
 * flags are read from the reply, and nothing in global data changes.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Tells the server that the player shared a character on Facebook.
/// </summary>
public class AS_ClientFbShareChar : AS_Client
{
	public bool result = false;

	/// <summary>
	/// Both the instance UID and the character ID are sent.
	/// </summary>
	public void Execute(int charUID, int charID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_fb_share_char.php";
		isWaiting = true;
		result = false;
		BuildData();
		AddField("charUID", charUID);
		AddField("charID", charID);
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
		}
		return result;
	}
}
