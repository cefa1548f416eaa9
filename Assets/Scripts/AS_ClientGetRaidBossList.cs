/*
 * Requests the raid boss list and splits the reply between two stores. Boss point, kill count and
 * level go into AS_GlobalData, while the "list" array of the same reply goes to
 * AS_RaidBossInfoTable. The table is reset before parsing, so each reply replaces the previous
 * boss list rather than adding to it. The caller runs Execute and then polls CheckReply, as the
 * table's debug coroutine does.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using Boomlagoon.JSON;

public class AS_ClientGetRaidBossList : AS_Client
{
    // result
    public bool result = false;
    public string promptMsg = "";

    public AS_ClientGetRaidBossList()
        : base()
    {
    }

    public void Execute()
    {
        // URL
        url = AS_GlobalData.Instance.serverPath + "/as_get_raid_boss_list.php";
        isWaiting = true;

        // Cleared so that a reply missing the result key counts as a failure.
        result = false;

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
            }
            else if (string.Compare(it.Key, "bossPoint", true) == 0)
            {
                // Written into global state as soon as the key is seen, even if result later turns
                // out false.
                AS_GlobalData.Instance.raidBossPoint = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "killCount", true) == 0)
            {
                AS_GlobalData.Instance.raidKillCount = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "level", true) == 0)
            {
                AS_GlobalData.Instance.raidLevel = (int)it.Value.Number;
            }
        }


        // ParseList only appends to bossList, so without this Reset every fetch would repeat the
        // bosses from earlier fetches.
        AS_RaidBossInfoTable.Instance.Reset();
        // The whole reply object is passed. ParseList finds the "list" key itself and skips the
        // keys already handled above.
        AS_RaidBossInfoTable.Instance.ParseList(jsonObject);

        // The table is filled even when result is false, using whatever list the reply carried.
        return result;
    }
}
