/*
 * Requests the gacha lineup from the server and turns the JSON reply into AS_GachaInfo entries
 * held by the AS_GachaList singleton. Execute sets the URL, raises isWaiting, clears result and
 * hands off to the base class's BuildData and SendRequest_2. Callers then poll CheckReply, which
 * defers to the base class's InternalCheckReply. ParseReply reads the top-level keys, copies flags
 * into this object and timestamps into AS_GlobalData, and passes the "list" object down to
 * ParseGachaListObject. That method builds one AS_GachaInfo per member through
 * ParseGachaInfoObject.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

/// <summary>
/// Requests the gacha lineup from the server and fills AS_GachaList from the reply.
/// </summary>
public class AS_ClientGetGachaList : AS_Client
{
    /// <summary>
    /// True only after a parsed reply carried a nonzero "result". Execute clears it for each new
    /// request.
    /// </summary>
    public bool result = false;
    /// <summary>
    /// Execute does not reset this, so a reply without "promptMsg" leaves the text from an earlier
    /// reply in place.
    /// </summary>
    public string promptMsg = "";

    public void Execute()
    {
        // result is reset before sending so a true value left from an earlier reply is not read.
        url = AS_GlobalData.Instance.serverPath + "/as_get_gacha_list.php";
        isWaiting = true;
        result = false;
        BuildData();
        SendRequest_2();
    }

    public bool CheckReply()
    {
        return InternalCheckReply(false);
    }

    /// <summary>
    /// Keys are matched case-insensitively. It returns false when the reply has no "result" key.
    /// </summary>
    protected override bool ParseReply(JSONObject jsonObject)
    {
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            // Numbers are cast to int before the nonzero test, so a value of 0.5 becomes 0 and
            // reads as false.
            if (String.Compare(pair.Key, "result", true) == 0)
                result = (int)pair.Value.Number != 0;
            else if (String.Compare(pair.Key, "serverParseError", true) == 0)
                serverParseError = (int)pair.Value.Number != 0;
            else if (String.Compare(pair.Key, "versionFail", true) == 0)
                versionFail = (int)pair.Value.Number != 0;
            else if (String.Compare(pair.Key, "promptMsg", true) == 0)
                promptMsg = pair.Value.Str;
            else if (String.Compare(pair.Key, "list", true) == 0)
            {
                // The list is cleared whenever "list" is present, even if its value is not an
                // object. If the key is absent, the previous list is kept.
                AS_GachaList.Instance.Reset();
                if (pair.Value.Type == JSONValueType.Object)
                    ParseGachaListObject(pair.Value.Obj);
            }
            else if (String.Compare(pair.Key, "contentTS", true) == 0)
                AS_GlobalData.Instance.contentTS = (uint)pair.Value.Number;
            else if (String.Compare(pair.Key, "patchTS", true) == 0)
                AS_GlobalData.Instance.patchTS = (uint)pair.Value.Number;
        }

        // Only the "result" key decides the return value. serverParseError and versionFail are
        // stored but do not change it.
        return result;
    }

    /// <summary>
    /// Each object-valued member becomes one entry and its key is discarded. Members of any other
    /// type are skipped.
    /// </summary>
    private void ParseGachaListObject(JSONObject jsonObject)
    {
        // Entries are appended in the order the parser enumerates the members. Entries left from
        // before are removed only by the Reset call in ParseReply.
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (pair.Value.Type == JSONValueType.Object)
                AS_GachaList.Instance.infoList.Add(ParseGachaInfoObject(pair.Value.Obj));
        }
    }

    /// <summary>
    /// Fields missing from the reply keep their defaults; strings stay null.
    /// </summary>
    private AS_GachaInfo ParseGachaInfoObject(JSONObject jsonObject)
    {
        // A fresh object per entry, so each entry gets its own bannerList and bannerCommand.
        AS_GachaInfo gachaInfo = new AS_GachaInfo();

        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (String.Compare(pair.Key, "type", true) == 0)
                gachaInfo.type = (int)pair.Value.Number;
            else if (String.Compare(pair.Key, "name", true) == 0)
                gachaInfo.name = pair.Value.Str;
            else if (String.Compare(pair.Key, "info", true) == 0)
                gachaInfo.info = pair.Value.Str;
            else if (String.Compare(pair.Key, "buttonIcon", true) == 0)
                gachaInfo.buttonIcon = pair.Value.Str;
            else if (String.Compare(pair.Key, "buttonInfo", true) == 0)
                gachaInfo.buttonInfo = pair.Value.Str;
            else if (String.Compare(pair.Key, "startTime", true) == 0)
                gachaInfo.startTime = pair.Value.Str;
            else if (String.Compare(pair.Key, "endTime", true) == 0)
                gachaInfo.endTime = pair.Value.Str;
            else if (String.Compare(pair.Key, "banner", true) == 0)
            {
                // Banners are replaced, not merged, and array items that are not strings are
                // dropped.
                gachaInfo.bannerList.Clear();
                // A "banner" value that is not an array still clears the list, leaving it empty.
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (JSONValue item in pair.Value.Array)
                    {
                        if (item.Type == JSONValueType.String)
                            gachaInfo.bannerList.Add(item.Str);
                    }
                }
            }
            else if (String.Compare(pair.Key, "ticket", true) == 0)
                gachaInfo.useTicket = (int)pair.Value.Number != 0;
            else if (String.Compare(pair.Key, "friendPoint", true) == 0)
                gachaInfo.useFriendPoint = (int)pair.Value.Number != 0;
            else if (String.Compare(pair.Key, "exTicketID", true) == 0)
                gachaInfo.exTicketID = (int)pair.Value.Number;
            else if (String.Compare(pair.Key, "exTicketCount", true) == 0)
                gachaInfo.exTicketCount = (int)pair.Value.Number;
            else if (String.Compare(pair.Key, "exTicketCheck", true) == 0)
                gachaInfo.exTicketCheck = (int)pair.Value.Number != 0;
            else if (String.Compare(pair.Key, "friendPointCount", true) == 0)
                gachaInfo.friendPointCount = (int)pair.Value.Number;
            else if (String.Compare(pair.Key, "9Plus1", true) == 0)
                gachaInfo.is9Plus1 = (int)pair.Value.Number != 0;
            else if (String.Compare(pair.Key, "bannerCommand", true) == 0)
            {
                // A bannerCommand that is not an object leaves the default AS_BannerDefine
                // untouched.
                if (pair.Value.Type == JSONValueType.Object)
                {
                    foreach (KeyValuePair<string, JSONValue> pair2 in pair.Value.Obj)
                    {
                        // The number passes through int into BANNER_TYPE, so any integer is stored
                        // even if no enum member has that value.
                        if (String.Compare(pair2.Key, "type", true) == 0)
                            gachaInfo.bannerCommand.Type = (AS_BannerDefine.BANNER_TYPE)(int)pair2.Value.Number;
                        else if (String.Compare(pair2.Key, "value", true) == 0)
                        {
                            // The JSON type of "value" decides which field is filled: {"value": 5}
                            // gives value 5 and valueStr "", while {"value": "x"} gives value 0
                            // and valueStr "x". Any other type leaves 0 and "".
                            gachaInfo.bannerCommand.value = pair2.Value.Type == JSONValueType.Number ? (int)pair2.Value.Number : 0;
                            gachaInfo.bannerCommand.valueStr = pair2.Value.Type == JSONValueType.String ? pair2.Value.Str : "";
                        }
                    }
                }
            }
        }
        return gachaInfo;
    }
}

/// <summary>
/// One lineup entry as parsed from the reply. Fields absent from the reply keep the defaults
/// declared here.
/// </summary>
public class AS_GachaInfo
{
    public int type;
    public string name;
    public string info;
    public string buttonIcon;
    public string buttonInfo;
    public string startTime;
    public string endTime;
    /// <summary>
    /// Created with each instance and refilled from the "banner" key, so entries never share a
    /// list.
    /// </summary>
    public List<string> bannerList = new List<string>();
    public bool useTicket = false;
    public bool useFriendPoint = false;
    public int exTicketID = 0;
    public int exTicketCount = 0;
    /// <summary>
    /// Set from "exTicketCheck" with the same nonzero test as the other flags. A value of 0 or a
    /// missing key leaves it false.
    /// </summary>
    public bool exTicketCheck = false;
    public int friendPointCount = 0;
    public bool is9Plus1 = false;
    /// <summary>
    /// Always present, so readers get a default AS_BannerDefine rather than null when the reply has
    /// no bannerCommand.
    /// </summary>
    public AS_BannerDefine bannerCommand = new AS_BannerDefine();
}
