/*
 * Asks the server for the mail after a given UID and turns the reply's mail array into AS_Mail
 * objects added to AS_GlobalData.mailList. Execute keeps lastMailUID so ParseReply can tell a full
 * list (0), which first clears mailList, from newer mail that is appended at the end. The flags
 * and promptMsg are read in the same pass.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Fetches the mail newer than lastMailUID and appends it to AS_GlobalData.mailList (0 replaces
/// the list with all mail). Mail keys are the AS_Mail field names.
/// </summary>
public class AS_ClientGetMailAfterID : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	int lastMailUID = 0;

	public void Execute(int lastMailUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_mail_after_id.php";
		isWaiting = true;
		result = false;
		// Stored because ParseReply runs later and needs it to decide whether to clear mailList.
		this.lastMailUID = lastMailUID;
		BuildData();
		AddField("lastMailUID", lastMailUID);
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
			else if (string.Compare(pair.Key, "mail", true) == 0 && pair.Value.Type == JSONValueType.Array)
			{
				// The mail array is handled whenever it appears, whatever result says.
				if (lastMailUID == 0)
					AS_GlobalData.Instance.mailList.Clear();
				foreach (JSONValue mailValue in pair.Value.Array)
				{
					if (mailValue.Type != JSONValueType.Object)
						continue;
					AS_Mail mail = new AS_Mail();
					foreach (KeyValuePair<string, JSONValue> field in mailValue.Obj)
					{
						// Keys are lower-cased so matching ignores case. Unknown keys are skipped,
						// and a missing field keeps the AS_Mail default.
						switch (field.Key.ToLower())
						{
						case "mailuid": mail.mailUID = (int)field.Value.Number; break;
						case "fromplayername": mail.fromPlayerName = field.Value.Str; break;
						case "subject": mail.subject = field.Value.Str; break;
						case "content": mail.content = field.Value.Str; break;
						case "time": mail.time = (int)field.Value.Number; break;
						}
					}
					// Mail is added in the reply's array order, with no check for a UID already in
					// the list.
					AS_GlobalData.Instance.mailList.Add(mail);
				}
			}
		}
		return result;
	}
}
