using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Settles a terrain skill roll: terrainSkillID is the skill the player keeps (the rolled one or
/// the old one) and timestamp is the token from AS_ClientCharExchangeTerrain. On success the
/// reply's character fields are written onto the stored character.
/// </summary>
public class AS_ClientCharConfirmTerrain : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	int charUID = 0;

	public void Execute(int charUID, int timestamp, int terrainSkillID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_char_confirm_terrain.php";
		isWaiting = true;
		result = false;
		this.charUID = charUID;
		BuildData();
		AddField("charUID", charUID);
		AddField("timestamp", timestamp);
		AddField("terrainSkillID", terrainSkillID);
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		JSONObject newChar = null;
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
			else if (string.Compare(pair.Key, "newChar", true) == 0 && pair.Value.Type == JSONValueType.Object)
				newChar = pair.Value.Obj;
			else if (string.Compare(pair.Key, "charDataTS", true) == 0)
				AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number;
		}

		AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(charUID);
		if (result && newChar != null && charData != null)
		{
			AS_GlobalData.Instance.ParseCharDataJSONObject(newChar, charData);
		}
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
