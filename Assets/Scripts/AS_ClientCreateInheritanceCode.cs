/*
 * Asks the server to create an inheritance code protected by the given password, and keeps the
 * returned UID, code and timestamp in public fields. Execute clears those fields and result before
 * sending, so values read after a reply come from that request. ParseReply fills them and returns
 * result.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections.Generic;

public class AS_ClientCreateInheritanceCode : AS_Client {
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;
	public int code = 0;
	public int timestamp = 0;
	
	public void Execute (int password)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_create_inheritance_code.php";
		isWaiting = true;
		result = false;
		UID = 0;
		code = 0;
		timestamp = 0;
		BuildData();
		AddField("password", password);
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
			// Any key the reply leaves out keeps the 0 or false that Execute set, and a non-zero
			// flag counts as true.
			if (string.Compare (pair.Key, "result", true) == 0) {
				result = (((int)pair.Value.Number)==0?false:true);
			} else if (string.Compare (pair.Key, "serverParseError", true) == 0) {
				serverParseError = (((int)pair.Value.Number)==0?false:true);
			} else if (string.Compare (pair.Key, "versionFail", true) == 0) {
				versionFail = (((int)pair.Value.Number)==0?false:true);
			} else if (string.Compare (pair.Key, "promptMsg", true) == 0) {
				promptMsg = pair.Value.Str;
			} else if (string.Compare ("UID", pair.Key, true) == 0) {
				UID = (int)pair.Value.Number;
			} else if (string.Compare ("code", pair.Key, true) == 0) {
				code = (int)pair.Value.Number;
			} else if (string.Compare ("timestamp", pair.Key, true) == 0) {
				timestamp = (int)pair.Value.Number;
			}
		}
		
		AS_GlobalData.Instance.isDirty = true;
		
		return result;
	}

}
