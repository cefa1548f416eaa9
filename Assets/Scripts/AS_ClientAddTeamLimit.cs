/*
 * Asks the server to raise the player's party team limit and writes the reply into the shared
 * AS_GlobalData state. Execute clears result and UID, builds the request and sends it. The caller
 * then polls CheckReply until it returns true, after which result, promptMsg and UID hold the
 * reply. The parser writes the stone counts and the team limit directly into the global player
 * data, then marks the global data dirty.
 */
using Boomlagoon.JSON;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

public class AS_ClientAddTeamLimit : AS_Client
{
    // result
    public bool result = false;
    public string promptMsg = "";
    public int UID = 0;

    public AS_ClientAddTeamLimit( )
        : base( )
    {
    }

    public void Execute()
    {
        // URL
        url = AS_GlobalData.Instance.serverPath + "/as_add_team_limit.php";
        isWaiting = true;
        // Cleared before sending, so a reply with no result key reads as failure and not as an
        // earlier call's success.
        result = false;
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
                // Number is cast to int before the test, so 0.5 truncates to 0 and gives false,
                // while any other nonzero integer gives true.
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
            else if (string.Compare(it.Key, "magicStone", true) == 0) 
            {
                AS_GlobalData.Instance.playerData.magicStone = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "freeMagicStone", true) == 0) 
            {
                AS_GlobalData.Instance.playerData.freeMagicStone = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "teamLimit", true) == 0)
            {
                AS_GlobalData.Instance.playerData.partyTeamLimit = (int)it.Value.Number;

                // 隊伍已存在但沒有儲存到手機, 這時要補上隊伍
                if (AS_GlobalData.Instance.playerData.partyTeamLimit > AS_GlobalData.Instance.partyData.Count)
                {
                    AS_GlobalData.Instance.partyData.Add(new AS_PartyData());
                    // The entry at the last index is the one just added, so only the new party is
                    // reset.
                    AS_GlobalData.Instance.partyData[(AS_GlobalData.Instance.partyData.Count - 1)].Reset();
                }
            }

        }

        // Set after the loop whatever result is, so the stone and limit values count as changed
        // even when the request failed.
        AS_GlobalData.Instance.isDirty = true;
        
		return result;
	}
}
