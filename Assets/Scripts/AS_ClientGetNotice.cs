/*
 * Fetches the notice list and, when the server reports success, passes the whole reply object to
 * AS_NoticeTable.ParseNoticeJSONObject, which picks out the notices itself. Only the result,
 * serverParseError and versionFail flags are read here.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Fetches the current notices; on success the reply's "Notice" list replaces
/// AS_NoticeTable.noticeMap.
/// </summary>
public class AS_ClientGetNotice : AS_Client
{
	public bool result = false;

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_notice.php";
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
		}
		// On failure the table keeps its previous notices.
		if (result)
		{
			AS_NoticeTable.Instance.ParseNoticeJSONObject(jsonObject);
		}
		return result;
	}
}
