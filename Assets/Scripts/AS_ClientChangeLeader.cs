/*
 * Asks the server to make the character with the given UID the leader, then reads the reply into
 * result, promptMsg, UID and the base class's error flags, and marks the global data dirty
 * whatever the outcome.
 */
using UnityEngine;
using System.Collections.Generic;

using Boomlagoon.JSON;

public class AS_ClientChangeLeader : AS_Client
{
	public bool		result = false;
	
	public string	promptMsg = "";
	
	public int		UID = 0;
	
	public void Execute(int charUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_change_leader.php";
		
		isWaiting = true;
		
		// These are reset before each request, so a reply without these keys reports failure and
		// UID 0.
		result = false;
		UID = 0;
		
		BuildData();
		
		AddField("charUID", charUID.ToString());
		
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if(string.Compare(pair.Key, "result", true) == 0)
			{
				result = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "serverParseError", true) == 0)
			{
				serverParseError = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "versionFail", true) == 0)
			{
				versionFail = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "promptMsg", true) == 0)
			{
				promptMsg = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "UID", true) == 0)
			{
				UID = (int)pair.Value.Number;
			}
		}
			
		// isDirty is set even when result is false.
		AS_GlobalData.Instance.isDirty = true;//ADD-11.2.3
		
		return result;		
	}
}
