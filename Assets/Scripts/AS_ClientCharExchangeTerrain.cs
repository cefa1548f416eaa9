using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Feeds a material character to roll a new terrain skill for a character. The reply names the
/// rolled skill and a timestamp; the choice is settled later by AS_ClientCharConfirmTerrain with
/// that timestamp. On success the material is deleted and the money is set.
/// </summary>
public class AS_ClientCharExchangeTerrain : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int newTerrainSkillID = 0;
	public int timestamp = 0;

	public void Execute(int charUID, int materialUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_char_exchange_terrain.php";
		isWaiting = true;
		result = false;
		newTerrainSkillID = 0;
		timestamp = 0;
		BuildData();
		AddField("charUID", charUID);
		AddField("materialUID", materialUID);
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
			else if (string.Compare(pair.Key, "newTerrainSkillID", true) == 0)
				newTerrainSkillID = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "timestamp", true) == 0)
				timestamp = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "deletedCharUID", true) == 0 && pair.Value.Type == JSONValueType.Array)
			{
				foreach (JSONValue uid in pair.Value.Array)
				{
					if (uid.Type == JSONValueType.Number)
						deletedCharUID.Add((int)uid.Number);
				}
			}
			else if (string.Compare(pair.Key, "newMoney", true) == 0)
				AS_GlobalData.Instance.playerData.playerMoney = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "charDataTS", true) == 0)
				AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number;
		}

		if (result)
		{
			foreach (int uid in deletedCharUID)
				AS_GlobalData.Instance.DeleteCharacter(uid);
		}
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
