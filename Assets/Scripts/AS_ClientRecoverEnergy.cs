/*
 * Asks the server to refill the player's energy, either with an energy ticket or without one, and
 * copies the updated counters into the global player and system-item data. Execute takes the
 * ticket choice and adds it to the common request fields. CheckReply is polled until the reply is
 * parsed. The parser then marks the global data dirty whatever the outcome.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;
using System.Security.Cryptography;

public class AS_ClientRecoverEnergy : AS_Client
{
    // result
    public bool result = false;
    public string promptMsg = "";
    public List<AS_FriendData> requestList = new List<AS_FriendData>( );

    public AS_ClientRecoverEnergy( )
        : base( )
    {
    }

    public void Execute(bool useTicket )
    {
		// URL
		url = AS_GlobalData.Instance.serverPath + "/as_recover_energy.php";
        isWaiting = true;
		
		// Cleared so a reply without a result key reads as failure.
		result = false;

        // build data
        BuildData( );
		// The flag is sent as 1 for a ticket and 0 otherwise, after BuildData, so it travels with
		// the common fields built there.
		AddField( "useTicket", (useTicket) ? 1:0 );
        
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
            }
            else if (string.Compare(it.Key, "energy", true) == 0) {
                // Energy is kept as a float, unlike the other counters, which are truncated to
                // int.
                AS_GlobalData.Instance.playerData.energy = (float) it.Value.Number;
            }
            else if (string.Compare(it.Key, "magicStone", true) == 0) {
                AS_GlobalData.Instance.playerData.magicStone = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "freeMagicStone", true) == 0) {
                AS_GlobalData.Instance.playerData.freeMagicStone = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "energyTicket", true) == 0) {
                // The ticket count comes from the server, so a ticket refill shows the reduced
                // count only once this key is parsed.
                AS_GlobalData.Instance.systemItem.energyTicket = (int) it.Value.Number;
            }
		}

        // Set after the loop even when result is false, so the energy and stone values count as
        // changed either way.
        AS_GlobalData.Instance.isDirty = true;

		return result;
	}
}
