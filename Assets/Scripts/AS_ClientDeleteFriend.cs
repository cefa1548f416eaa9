/*
 * Asks the server to remove a friend and, when the reply's result is true, removes that friend
 * from the global friend list. Execute remembers the UID so that ParseReply can use it.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Removes a friend. On success the friend also leaves the global friend list.
/// </summary>
public class AS_ClientDeleteFriend : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	int friendUID = 0;

	public void Execute(int friendUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_delete_friend.php";
		isWaiting = true;
		result = false;
		// A second Execute before the reply arrives would overwrite this value, and ParseReply
		// would then remove that friend instead.
		this.friendUID = friendUID;
		BuildData();
		AddField("friendUID", friendUID);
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
		if (result)
		{
			// Removes every entry with this UID, duplicates included. When result is false the
			// list is left unchanged.
			AS_GlobalData.Instance.friendData.RemoveAll(f => f.UID == friendUID);
		}
		return result;
	}
}
