using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Uploads the album: the IDs of every character the player has ever owned
/// (AS_GlobalData.charGain), under the key enter_game sends them back with.
/// </summary>
public class AS_ClientSetCharGainList : AS_Client
{
	public bool result = false;

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_set_char_gain_list.php";
		isWaiting = true;
		result = false;
		List<int> gained = new List<int>();
		for (int id = 0; id < AS_GlobalData.Instance.charGain.Count; id++)
		{
			if (AS_GlobalData.Instance.charGain[id])
				gained.Add(id);
		}
		BuildData();
		AddFieldIntList("charGain2", gained);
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
		}
		return result;
	}
}
