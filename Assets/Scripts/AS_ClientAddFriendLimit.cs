/*
 * Sends a request to the server's add-friend-limit endpoint and reads its JSON reply. Execute
 * resets result and UID, builds the common request data and sends it. ParseReply, an override of
 * AS_Client, reads the reply and copies the stone counts and shopFriendLimit into the shared
 * player data whether or not result is true.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections.Generic;

public class AS_ClientAddFriendLimit : AS_Client 
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_add_friend_limit.php";
		isWaiting = true;
		result = false;
		UID = 0;
		BuildData();
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return base.InternalCheckReply();
	}
	
	/// <summary>
	/// Keys match case-insensitively, and a numeric flag counts as true when it is non-zero, so a
	/// "result" of 2 gives true; isDirty is set on every reply.
	/// </summary>
	override protected bool ParseReply(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare (pair.Key, "result", true) == 0) {
				result = (((int)pair.Value.Number)==0?false:true);
			} else if (string.Compare (pair.Key, "serverParseError", true) == 0) {
				serverParseError = (((int)pair.Value.Number)==0?false:true);
			} else if (string.Compare (pair.Key, "versionFail", true) == 0) {
				versionFail = (((int)pair.Value.Number)==0?false:true);
			} else if (string.Compare (pair.Key, "promptMsg", true) == 0) {
				promptMsg = pair.Value.Str;
			} else if (string.Compare (pair.Key, "UID", true) == 0) {
				UID = (int)pair.Value.Number;
			} 
			// stone
			else if (string.Compare (pair.Key, "magicStone", true) == 0) {
				AS_GlobalData.Instance.playerData.magicStone = (int)pair.Value.Number;
			} else if (string.Compare (pair.Key, "freeMagicStone", true) == 0) {
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)pair.Value.Number;
			} else if (string.Compare (pair.Key, "shopFriendLimit", true) == 0) {
				AS_GlobalData.Instance.playerData.shopFriendLimit = (int)pair.Value.Number;
			}
		}
				
		AS_GlobalData.Instance.isDirty = true;
		
		return result;
	}

}
