/*
 * Serialises every team in AS_GlobalData.partyData into a JSON array and sends it with the index
 * of the current team. Each team becomes an object holding its charUID array in slot order and its
 * charLeader value. The reply only reports success and a message, so local party data is not
 * changed.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Uploads every team (AS_GlobalData.partyData: the character UID per slot and the leader's
/// slot) and the selected team.
/// </summary>
public class AS_ClientSetParty : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_set_party.php";
		isWaiting = true;
		result = false;
		// Built from the current partyData at the time Execute is called; changes made afterwards
		// are not part of this request.
		JSONArray party = new JSONArray();
		foreach (AS_PartyData data in AS_GlobalData.Instance.partyData)
		{
			JSONArray charUID = new JSONArray();
			// Slot order is kept as array order, so the server sees the slots in the same
			// positions as partyData.
			foreach (int uid in data.charUID)
				charUID.Add(uid);
			JSONObject team = new JSONObject();
			team.Add("charUID", charUID);
			team.Add("charLeader", data.charLeader);
			party.Add(team);
		}
		BuildData();
		// Sent with AddFieldJSON rather than AddField so that the nested array keeps its
		// structure.
		AddFieldJSON("party", party);
		AddField("curParty", AS_GlobalData.Instance.curParty);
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
		}
		return result;
	}
}
