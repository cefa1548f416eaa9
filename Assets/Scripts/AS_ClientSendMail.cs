/*
 * Posts a mail with a receiver UID, subject and content to the server and reports only whether it
 * was accepted. Nothing local changes, and any server message is left in promptMsg for the caller.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Sends a mail (subject and text) to the player receiverUID.
/// </summary>
public class AS_ClientSendMail : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	public void Execute(int receiverUID, string subject, string content)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_send_mail.php";
		isWaiting = true;
		result = false;
		BuildData();
		// The receiver goes as a number and the subject and content as strings, all added after
		// BuildData.
		AddField("receiverUID", receiverUID);
		AddField("subject", subject);
		AddField("content", content);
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
		// result stays false when the reply has no result key, since Execute cleared it before
		// sending.
		return result;
	}
}
