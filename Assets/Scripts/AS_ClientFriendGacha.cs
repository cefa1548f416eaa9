/*
 * Draws count characters from the friend-point gacha. Execute clears newCharList and sends the
 * count. ParseReply parses each returned character object with
 * AS_GlobalData.ParseCharDataJSONObject, sets the new friend points and timestamp, and stores the
 * characters only when result is true.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Draws count characters from the friend-point gacha. On success the drawn characters are
/// stored and kept in newCharList for the effect; the new friend points are set.
/// </summary>
public class AS_ClientFriendGacha : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public List<AS_CharData> newCharList = new List<AS_CharData>();

	public void Execute(int count)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_friend_gacha.php";
		isWaiting = true;
		result = false;
		// Cleared here, so the list never mixes the draws of two calls.
		newCharList.Clear();
		BuildData();
		AddField("count", count);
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
			else if (string.Compare(pair.Key, "newCharacter", true) == 0 && pair.Value.Type == JSONValueType.Array)
			{
				foreach (JSONValue charValue in pair.Value.Array)
				{
					// Elements that are not objects are skipped.
					if (charValue.Type == JSONValueType.Object)
					{
						AS_CharData newChar = new AS_CharData();
						AS_GlobalData.Instance.ParseCharDataJSONObject(charValue.Obj, newChar);
						newCharList.Add(newChar);
					}
				}
			}
			else if (string.Compare(pair.Key, "newFriendPoint", true) == 0)
				AS_GlobalData.Instance.playerData.friendPoint = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "charDataTS", true) == 0)
				AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number;
		}

		// Storing waits until every key is read. On failure newCharList still holds whatever was
		// parsed, but none of it is stored.
		if (result)
		{
			foreach (AS_CharData newChar in newCharList)
				AS_GlobalData.Instance.StoreNewCharacter(newChar);
		}
		// Friend points and the timestamp may already have been written, so the data is marked
		// dirty whatever the result.
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
