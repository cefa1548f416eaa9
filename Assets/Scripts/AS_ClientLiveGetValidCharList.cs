/*
 * Fetches the IDs of the characters allowed to enter live mode and replaces
 * AS_GlobalData.validCharList with them. Execute resets result and UID and sends the request, and
 * CheckReply is polled until the reply has been parsed. Only the charList key changes global
 * state; the other keys stay on this object for the caller.
 */
using Boomlagoon.JSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

public class AS_ClientLiveGetValidCharList : AS_Client
{
    // result
    public bool result = false;
    public string promptMsg = "";
    public int UID = 0;

    public AS_ClientLiveGetValidCharList( )
        : base( )
    {
    }

    public void Execute()
    {
        // URL
        url = AS_GlobalData.Instance.serverPath + "/as_live_get_valid_char_list.php";
		isWaiting = true;

        result = false;
        // Cleared with result so that values from a previous request do not leak into this one.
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
                UID = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "charList", true) == 0)
            {
                // 出戰角色ID
                AS_GlobalData.Instance.validCharList.Clear();

                // The list was already cleared above, so a charList value that is not an array
                // leaves the list empty rather than unchanged.
                if (it.Value.Type == JSONValueType.Array)
                {
                    IEnumerator<JSONValue> it2 = it.Value.Array.GetEnumerator();

                    while (it2.MoveNext())
                    {
                        // Non-numeric elements are skipped and numbers are truncated. For example,
                        // [3, "x", 8.9] yields [3, 8].
                        if (it2.Current.Type == JSONValueType.Number) 
                        {
                            // Elements are added in array order and duplicates are kept.
                            AS_GlobalData.Instance.validCharList.Add((int)it2.Current.Number);
                        }
                    }
                }
            }
        }
        
		return result;
	}
}
