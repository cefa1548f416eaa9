/*
 * Requests the login gift table from the server and passes the reply's gift object to
 * AS_LoginGiftTable once the server reports success. Execute sets the URL, marks the client as
 * waiting, clears result and sends. The caller then polls CheckReply, and the reply is read by the
 * ParseReply override.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Fetches this month's login gift table; on success its "loginGift" object goes to
/// AS_LoginGiftTable, which also keeps a local copy.
/// </summary>
public class AS_ClientGetLoginGiftTable : AS_Client
{
	public bool result = false;

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_login_gift_table.php";
		isWaiting = true;
		// Cleared before each send so that a true left over from an earlier call never outlives a
		// new request.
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
		JSONObject loginGift = null;
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare(pair.Key, "result", true) == 0)
				result = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "serverParseError", true) == 0)
				serverParseError = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "versionFail", true) == 0)
				versionFail = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "loginGift", true) == 0 && pair.Value.Type == JSONValueType.Object)
				loginGift = pair.Value.Obj;
		}
		// Keys may come in any order and are matched ignoring case, so the gift object is kept
		// aside and parsed only after the loop has seen result. A missing or non-object loginGift
		// leaves the table untouched even on success.
		if (result && loginGift != null)
		{
			AS_LoginGiftTable.Instance.Parse(loginGift);
		}
		return result;
	}
}
