/*
 * Sends a friend request to targetUID through as_request_friend.php. The reply supplies only the
 * result flag, the prompt message and the UID.
 */
using Boomlagoon.JSON;

public class AS_ClientRequestFriend : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;

	public AS_FriendData waitingFriend = null;

	public void Execute(int targetUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_request_friend.php";

		isWaiting = true;
		result = false;
		UID = 0;

		BuildData();
		// The target is sent as a string, as the other friend clients do with their IDs.
		AddField("targetUID", targetUID.ToString());
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach (var item in jsonObject)
		{
			if (string.Compare(item.Key, "result", true) == 0)
			{
				result = ((int)item.Value.Number == 0 ? false : true);
			}
			else
			if (string.Compare(item.Key, "serverParseError", true) == 0)
			{
				serverParseError = ((int)item.Value.Number == 0 ? false : true);
			}
			else
			if (string.Compare(item.Key, "versionFail", true) == 0)
			{
				versionFail = ((int)item.Value.Number == 0 ? false : true);
			}
			else
			if (string.Compare(item.Key, "promptMsg", true) == 0)
			{
				promptMsg = item.Value.Str;
			}
			else
			if (string.Compare(item.Key, "UID", true) == 0)
			{
				UID = (int)item.Value.Number;
			}
		}
		return result;
	}
}
