/*
 * Looks up a player by UID and parses the reply's friend object into playerData. The caller runs
 * Execute and then polls CheckReply.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Looks a player up by UID. playerData stays empty (UID 0) when the reply has no player.
/// </summary>
public class AS_ClientFindPlayerByID : AS_Client
{
	public bool result = false;
	public AS_FriendData playerData = new AS_FriendData();

	public void Execute(int playerUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_find_player_by_id.php";
		isWaiting = true;
		result = false;
		// A fresh object is made on each call, so no data carries over between lookups, and
		// callers holding the old object keep the old result.
		playerData = new AS_FriendData();
		BuildData();
		AddField("playerUID", playerUID);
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
			else if (string.Compare(pair.Key, "friend", true) == 0 && pair.Value.Type == JSONValueType.Object)
				AS_GlobalData.Instance.ParseFriendDataJSONObject(pair.Value.Obj, playerData);
		}
		return result;
	}
}
