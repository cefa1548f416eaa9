/*
 * Sends an invite code to the server's use-invite-code endpoint and reads whether it was accepted.
 * Execute resets result and UID, builds the common data, adds the code and sends. ParseReply reads
 * result, the error flags, promptMsg and UID, sets the global isDirty flag and returns result.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections.Generic;

public class AS_ClientUseInviteCode : AS_Client 
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;
	public int deletedGiftUID = 0;
	public int money = 0;
	public int magicStone = 0;
	public int friendPoint = 0;
	public int charID = 0;
	public int charCount = 0;
	public int item = 0;
	public int itemCount = 0;
	public int gachaTicket = 0;
	public int staminaTicket = 0;
	public int continueTicket = 0;

	public void Execute (int inviteCode)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_use_invite_code.php";
		isWaiting = true;
		result = false;
		UID = 0;
		BuildData();
		AddField("code", inviteCode);
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return base.InternalCheckReply();
	}
	
	override protected bool ParseReply(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			// Only the listed keys are read, matched case-insensitively; a non-zero number counts
			// as true, and isDirty is set even when result is false.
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
		}
				
		AS_GlobalData.Instance.isDirty = true;
		
		return result;
	}

}
