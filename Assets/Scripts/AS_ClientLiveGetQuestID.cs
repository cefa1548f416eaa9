/*
 * Fetches the quest ID used by live mode and stores it in AS_GlobalData.liveQuestID. The result
 * flag, promptMsg and UID stay on this object for the caller. The caller calls Execute and then
 * polls CheckReply until it returns true.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;
using System.Security.Cryptography;

public class AS_ClientLiveGetQuestID : AS_Client
{
    // result
    public bool result = false;
    public string promptMsg = "";
    public int UID = 0;

    public AS_ClientLiveGetQuestID( )
        : base( )
    {
    }

    public void Execute()
    {
        // URL
        url = AS_GlobalData.Instance.serverPath + "/as_live_get_quest_id.php";
        isWaiting = true;

        result = false;
        // Reset with result so that no value from an earlier request survives a reply that lacks
        // these keys.
        UID = 0;

        // build data
        BuildData();

        // request
        SendRequest_2();
	}

    public bool CheckReply()
    {
        return InternalCheckReply(false);
	}

    protected override bool ParseReply(JSONObject jsonObject)
    {
        foreach (KeyValuePair<string, JSONValue> it in jsonObject) 
        {
            if (string.Compare(it.Key, "result", true) == 0) 
            {
                result = ((int)it.Value.Number == 0) ? false : true;
            }
            else if (string.Compare(it.Key, "serverParseError", true) == 0) 
            {
                serverParseError = ((int)it.Value.Number == 0) ? false : true;
            }
            else if (string.Compare(it.Key, "versionFail", true) == 0) 
            {
                versionFail = ((int)it.Value.Number == 0) ? false : true;
            }
            else if (string.Compare(it.Key, "promptMsg", true) == 0) 
            {
                promptMsg = it.Value.Str;
            }
            else if (string.Compare(it.Key, "UID", true) == 0) 
            {
                // The number is truncated to int; a fractional value loses its fraction.
                UID = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "questID", true) == 0)
            {
                // Written to shared global state as soon as the key appears, independent of
                // result, so a failing reply that still carries questID overwrites the stored ID.
                AS_GlobalData.Instance.liveQuestID = (int)it.Value.Number;
            }
        }
        
		return result;
	}
}
