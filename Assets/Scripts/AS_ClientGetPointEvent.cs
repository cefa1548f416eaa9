/*
 * Sends an event ID and copies the player's point and rank in that event from the reply into
 * AS_GlobalData, along with the usual flags and promptMsg.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Fetches the player's points and rank in a point event into AS_GlobalData.
/// </summary>
public class AS_ClientGetPointEvent : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	public void Execute(int eventID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_point_event.php";
		isWaiting = true;
		result = false;
		BuildData();
		AddField("eventID", eventID);
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		// Point and rank are written as soon as their keys are seen, so they are updated even when
		// result is false. A missing key leaves the old value in place.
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
			else if (string.Compare(pair.Key, "pointEventPoint", true) == 0)
				AS_GlobalData.Instance.PointEventPoint = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "pointEventRank", true) == 0)
				AS_GlobalData.Instance.PointEventRank = (int)pair.Value.Number;
		}
		// result stays false when the reply has no result key, since Execute cleared it.
		return result;
	}
}
