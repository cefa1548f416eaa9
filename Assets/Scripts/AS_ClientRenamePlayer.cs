/*
 * Sends a requested name and stores the name the server returns, which may differ from the one
 * sent. The name is stored and the global data marked dirty only when the server succeeds and
 * playerName is present.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Renames the player. On success the name the server accepted (playerName) becomes the player's
/// name.
/// </summary>
public class AS_ClientRenamePlayer : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	public void Execute(string newName)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_rename_player.php";
		isWaiting = true;
		result = false;
		BuildData();
		AddField("playerName", newName);
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		// Null means the reply had no playerName; then the local name stays as it was even on
		// success.
		string playerName = null;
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
			else if (string.Compare(pair.Key, "playerName", true) == 0)
				playerName = pair.Value.Str;
		}
		// Both conditions are needed: a success without a name changes nothing, and a returned
		// name on failure is ignored.
		if (result && playerName != null)
		{
			AS_GlobalData.Instance.playerData.playerName = playerName;
			AS_GlobalData.Instance.isDirty = true;
		}
		return result;
	}
}
