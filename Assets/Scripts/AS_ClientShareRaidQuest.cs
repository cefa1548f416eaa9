/*
 * Sends a request that shares one raid with a list of players. Execute hands its arguments to
 * InternalExecute, which adds the raid UID and the player UID array as a JSON array. CheckReply is
 * polled until the reply is parsed into result, promptMsg and the private UID.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;
using System.Security.Cryptography;

public class AS_ClientShareRaidQuest : AS_Client
{
    // result
    public bool result = false;
    public string promptMsg = "";
    private int UID = 0;

    public AS_ClientShareRaidQuest()
        : base()
    {
    }


    /// <summary>
    /// The public entry point only forwards to InternalExecute, so callers use the same path either
    /// way.
    /// </summary>
    public void Execute(int raidUID, List<int> playerUIDList)
    {
        InternalExecute(raidUID, playerUIDList);
    }


    private void InternalExecute(int raidUID, List<int> playerUIDList)
    {
        // URL
        url = AS_GlobalData.Instance.serverPath + "/as_share_raid_quest.php";
        isWaiting = true;

        result = false;
        // Cleared with result so nothing from an earlier share survives.
        UID = 0;


        // build data
        BuildData();
        // The raid UID goes as a plain field, while the player list below goes as a JSON array.
        AddField("raidUID", raidUID);

        JSONArray jsonArray = new JSONArray();
        foreach (int id in playerUIDList)
        {
            // IDs of zero or below are dropped before sending. For example, [5, 0, -1, 7] sends
            // [5, 7], and an empty or all-invalid list still sends an empty array.
            if (id > 0)
            {
                jsonArray.Add(id);
            }
        }
        // AddFieldJSON is used here so that the player list arrives as an array rather than as a
        // single value.
        AddFieldJSON("playerUIDList", jsonArray);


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
                // The UID field is private, so the reply's UID is kept inside this object and not
                // exposed to callers.
                UID = (int)it.Value.Number;
            }
        }

        return result;
    }
}
