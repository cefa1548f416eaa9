using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Powers up one character by feeding it material characters. On success the reply's character
/// fields are written onto the stored base character, the materials are deleted and the money is
/// set; totalSkillUp and bigSuccess are kept for the effect.
/// </summary>
public class AS_ClientCharComposite : AS_Client
{
	public bool result = false;
	public int totalSkillUp = 0;
	public int bigSuccess = 0;

	int charUID = 0;

	/// <summary>
	/// materialUIDs holds one UID per selection slot; empty slots (0) are not sent.
	/// </summary>
	public void Execute(int baseCharUID, int[] materialUIDs)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_char_composite.php";
		isWaiting = true;
		result = false;
		totalSkillUp = 0;
		bigSuccess = 0;
		charUID = baseCharUID;
		List<int> foodUID = new List<int>();
		foreach (int uid in materialUIDs)
		{
			if (uid > 0)
				foodUID.Add(uid);
		}
		BuildData();
		AddField("charUID", baseCharUID);
		AddFieldIntList("foodUID", foodUID);
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		JSONObject newChar = null;
		List<int> deletedCharUID = new List<int>();
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare(pair.Key, "result", true) == 0)
				result = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "serverParseError", true) == 0)
				serverParseError = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "versionFail", true) == 0)
				versionFail = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "serverTS", true) == 0)
				AS_GlobalData.Instance.UpdateServerTime((uint)pair.Value.Number, false);
			else if (string.Compare(pair.Key, "totalSkillUp", true) == 0)
				totalSkillUp = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "bigSuccess", true) == 0)
				bigSuccess = (int)pair.Value.Number;
			else if (string.Compare(pair.Key, "newChar", true) == 0 && pair.Value.Type == JSONValueType.Object)
				newChar = pair.Value.Obj;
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
			// Keys missing from newChar leave the stored values, so the base keeps its ID.
			AS_CharData baseChar = AS_GlobalData.Instance.FindCharByUID(charUID);
			if (newChar != null && baseChar != null)
				AS_GlobalData.Instance.ParseCharDataJSONObject(newChar, baseChar);
			foreach (int uid in deletedCharUID)
				AS_GlobalData.Instance.DeleteCharacter(uid);
		}
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
