/*
 * Sends the UIDs of the characters to sell. After the server's reply it removes the sold
 * characters from AS_GlobalData and updates the money and the character data timestamp. The caller
 * runs Execute and then polls CheckReply. ParseReply gathers deletedCharUID while reading and acts
 * on it only after all keys are read.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Sells characters for money. On success the characters the server names are deleted and the
/// new money total is set.
/// </summary>
public class AS_ClientCharSell : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	/// <summary>
	/// charUIDs holds one UID per selection slot; empty slots (0) are not sent.
	/// </summary>
	public void Execute(int[] charUIDs)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_char_sell.php";
		isWaiting = true;
		result = false;
		List<int> sold = new List<int>();
		foreach (int uid in charUIDs)
		{
			// Only positive UIDs are sent: slots {5, 0, 9} send [5, 9].
			if (uid > 0)
				sold.Add(uid);
		}
		BuildData();
		AddFieldIntList("charUID", sold);
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		List<int> deletedCharUID = new List<int>();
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
			else if (string.Compare(pair.Key, "deletedCharUID", true) == 0 && pair.Value.Type == JSONValueType.Array)
			{
				foreach (JSONValue uid in pair.Value.Array)
				{
					// Elements that are not numbers are skipped.
					if (uid.Type == JSONValueType.Number)
						deletedCharUID.Add((int)uid.Number);
				}
			}
			else if (string.Compare(pair.Key, "newMoney", true) == 0)
				AS_GlobalData.Instance.playerData.playerMoney = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "charDataTS", true) == 0)
				AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number;
		}

		// Deletion waits until every key is read, so it depends on the final result whatever the
		// key order. The server's list, not the request, decides which characters are removed.
		if (result)
		{
			foreach (int uid in deletedCharUID)
				AS_GlobalData.Instance.DeleteCharacter(uid);
		}
		// Money and the timestamp may have changed even on failure, so the data is marked dirty
		// either way.
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
