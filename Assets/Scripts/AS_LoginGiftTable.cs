using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

/// <summary>
/// Singleton with this month's login gifts. AS_ClientGetLoginGiftTable hands the server's table
/// to Parse, which also keeps it in persistentDataPath/Data/AS_LoginGiftTable.json; at start the
/// table is read back from that copy. Shape:
/// {"year":2026,"month":12,"md5":"...","gift":[{"m":1000},{"gacha":1,"count":1},...]}
/// with one gift object per day, day 1 first, keyed like the event gifts
/// (m, f, s, c, i, gacha, stamina, continue, gachaEx, count).
/// </summary>
public class AS_LoginGiftTable : AS_DownloadedDataTable
{
    public class MonthGift
    {
        public int year;
        public int month;
        public int totalDay;
        // 1-based: gift[day], gift[0] is unused.
        public AS_LoginGiftInfo[] gift = new AS_LoginGiftInfo[1];
    }

    private static AS_LoginGiftTable instance;

    public MonthGift loginGift = new MonthGift();

    public static AS_LoginGiftTable Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (AS_LoginGiftTable)FindObjectOfType(typeof(AS_LoginGiftTable));
                if (instance == null)
                {
                    GameObject container = new GameObject();
                    container.name = "LoginGiftTable";
                    instance = (AS_LoginGiftTable)container.AddComponent(typeof(AS_LoginGiftTable));
                }
            }
            return instance;
        }
    }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        LoadData();
    }

    protected override string FileName { get { return "AS_LoginGiftTable.json"; } }

    // No local copy: year, month and md5 stay empty, so the loading scene asks the server.
    protected override void Clear()
    {
    }

    // The md5 is the server's, kept in the copy itself.
    protected override void ReadMd5(byte[] bytes)
    {
    }

    protected override void ParseLocalCopy(JSONObject jsonObject)
    {
        ParseLoginGift(jsonObject);
    }

    /// <summary>
    /// Takes the table the server sent, in the shape above, and keeps a local copy of it.
    /// </summary>
    public void Parse(JSONObject jsonObject)
    {
        ParseLoginGift(jsonObject);
        try
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Data");
            File.WriteAllText(Application.persistentDataPath + "/Data/" + FileName, jsonObject.ToString());
        }
        catch (Exception e)
        {
            AS_Log.Error("ERROR: save login gift table. Exception:" + e.ToString());
        }
        notExist = false;
        loaded = true;
    }

    void ParseLoginGift(JSONObject jsonObject)
    {
        MonthGift table = new MonthGift();
        List<AS_LoginGiftInfo> gifts = new List<AS_LoginGiftInfo>();
        gifts.Add(null);
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (String.Compare(pair.Key, "year", true) == 0)
                table.year = (int)pair.Value.Number;
            else if (String.Compare(pair.Key, "month", true) == 0)
                table.month = (int)pair.Value.Number;
            else if (String.Compare(pair.Key, "md5", true) == 0)
                md5 = pair.Value.Str;
            else if (String.Compare(pair.Key, "gift", true) == 0 && pair.Value.Type == JSONValueType.Array)
            {
                foreach (JSONValue item in pair.Value.Array)
                    gifts.Add(ParseGift(item.Obj));
            }
        }
        table.gift = gifts.ToArray();
        table.totalDay = table.gift.Length - 1;
        loginGift = table;
    }

    AS_LoginGiftInfo ParseGift(JSONObject jsonObj)
    {
        AS_LoginGiftInfo gift = new AS_LoginGiftInfo();
        foreach (KeyValuePair<string, JSONValue> pair in jsonObj)
        {
            if (String.Compare(pair.Key, "count", true) == 0)
            {
                gift.count = (int)pair.Value.Number;
                continue;
            }
            if (String.Compare(pair.Key, "m", true) == 0)
                gift.type = AS_LoginGiftType.MONEY;
            else if (String.Compare(pair.Key, "f", true) == 0)
                gift.type = AS_LoginGiftType.FRIEND_POINT;
            else if (String.Compare(pair.Key, "s", true) == 0)
                gift.type = AS_LoginGiftType.MAGIC_STONE;
            else if (String.Compare(pair.Key, "c", true) == 0)
                gift.type = AS_LoginGiftType.CHARACTER;
            else if (String.Compare(pair.Key, "i", true) == 0)
                gift.type = AS_LoginGiftType.ITEM;
            else if (String.Compare(pair.Key, "gacha", true) == 0)
                gift.type = AS_LoginGiftType.GACHA_TICKET;
            else if (String.Compare(pair.Key, "stamina", true) == 0)
                gift.type = AS_LoginGiftType.STAMINA_TICKET;
            else if (String.Compare(pair.Key, "continue", true) == 0)
                gift.type = AS_LoginGiftType.CONTINUE_TICKET;
            else if (String.Compare(pair.Key, "gachaEx", true) == 0)
                gift.type = AS_LoginGiftType.GACHA_TICKET_EX;
            else
                continue;
            gift.number = (int)pair.Value.Number;
        }
        return gift;
    }
}
