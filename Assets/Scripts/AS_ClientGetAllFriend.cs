/*
 * Fetches the full friend list from as_get_all_friend.php. ParseReply rebuilds
 * AS_GlobalData.friendData from the reply's "friend" array.
 */
using Boomlagoon.JSON;

public class AS_ClientGetAllFriend : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_all_friend.php";

		isWaiting = true;
		result = false;
		UID = 0;

		BuildData();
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
			if (string.Compare(item.Key, "friend", true) == 0)
			{
				// The list is cleared as soon as a "friend" key appears. A non-array value
				// therefore leaves it empty, and non-object elements are skipped.
				AS_GlobalData.Instance.friendData.Clear();
				int count = 0;
				if (item.Value.Type == JSONValueType.Array)
				{
					foreach (JSONValue friendValue in item.Value.Array)
					{
						if (friendValue.Type == JSONValueType.Object)
						{
							AS_FriendData friend = new AS_FriendData();
							AS_GlobalData.Instance.ParseFriendDataJSONObject(friendValue.Obj, friend);
							AS_GlobalData.Instance.friendData.Add(friend);
						}
					}
				}
			}
		}
		return result;
	}
}
