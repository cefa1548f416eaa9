/*
 * Fetches the friend requests and collects them into requestList, parsing each one with
 * AS_GlobalData.ParseFriendDataJSONObject. Global data is left unchanged; the caller reads
 * requestList after CheckReply.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Fetches the friend requests waiting for this player's answer into requestList.
/// </summary>
public class AS_ClientGetAllFriendRequest : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public List<AS_FriendData> requestList = new List<AS_FriendData>();

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_all_friend_request.php";
		isWaiting = true;
		result = false;
		// Cleared on each call, so the list reflects only the latest reply.
		requestList.Clear();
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
			else if (string.Compare(pair.Key, "request", true) == 0 && pair.Value.Type == JSONValueType.Array)
			{
				foreach (JSONValue friendValue in pair.Value.Array)
				{
					// Elements that are not objects are skipped. The requests are added even when
					// result is false.
					if (friendValue.Type == JSONValueType.Object)
					{
						AS_FriendData friend = new AS_FriendData();
						AS_GlobalData.Instance.ParseFriendDataJSONObject(friendValue.Obj, friend);
						requestList.Add(friend);
					}
				}
			}
		}
		return result;
	}
}
