/*
 * Accepts or declines the friend request from fromUID through as_confirm_friend.php and reads the
 * reply. The reply supplies the result flag, the messages and any new friend entry.
 */
using Boomlagoon.JSON;

public class AS_ClientConfirmFriend : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;

	public AS_FriendData newFriend = null;

	public void Execute(int fromUID, int accept)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_confirm_friend.php";

		isWaiting = true;
		result = false;
		UID = 0;

		BuildData();
		AddField("fromUID", fromUID.ToString());
		AddField("accept", accept.ToString());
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
			else
			if (string.Compare(item.Key, "newFriend", true) == 0)
			{
				// A "newFriend" object is parsed and appended to the shared friendData list
				// whatever result says, since result may not have been read yet.
				AS_FriendData newFriend = new AS_FriendData();
				AS_GlobalData.Instance.ParseFriendDataJSONObject(item.Value.Obj, newFriend);
				AS_GlobalData.Instance.friendData.Add(newFriend);
			}
		}
		return result;
	}
}
