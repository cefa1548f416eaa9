/*
 * Loads the data of the current point event into a singleton that survives scene loads. Callers
 * call LoadData and wait for loaded before reading the fields. LoadData clears everything and
 * restarts GetJSONUpdate, which picks the file from AS_GlobalData.pointEventID and prefers a
 * downloaded bundle over the JSON shipped in StreamingAssets. ParseEvent then fills the header
 * fields and the button, gift, rank and help lists. Because Reset clears every field, a failed
 * load reads the same as no event.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

/// <summary>
/// Singleton with the point event named by AS_GlobalData.pointEventID (0 = no event), the twin of
/// AS_RaidEventTableClass. It reads the downloaded bundle GameData/AS_PointEvent&lt;ID&gt;.unity3d,
/// or else StreamingAssets/Data/AS_PointEvent&lt;ID&gt;.json:
/// {"event":{eventID,bg,bg2,button,help,reward,rank,endTime},
///  "button":[{eventID,questID,zoneID,icon,startTime,endTime}],
///  "gift":[{point,txt,Receive,m|f|s|c|i|gacha|stamina|continue|gachaEx,count}],
///  "rank":[{begin,end,txt,money,friendPoint,magicStone,charID,charCount,itemID,itemCount,
///           gachaTicket,staminaTicket,continueTicket,exTicketID,exTicketCount}],
///  "help":[str]}
/// </summary>
public class AS_PointEventTableClass : MonoBehaviour
{
    private static AS_PointEventTableClass _instance;
    /// <summary>
    /// The event ID is appended to this prefix. For example, ID 7 looks for AS_PointEvent7.unity3d
    /// and then AS_PointEvent7.json.
    /// </summary>
    private readonly string FILENAME = "AS_PointEvent";

    public int EventID;
    public string EventBG;
    public string EventBG2;
    public string EventButton;
    public string EventHelp;
    public string EventReward;
    public string EventRank;
    public string endTime;
    /// <summary>
    /// The four lists are appended to in file order by ParseEvent and are emptied only by Reset.
    /// </summary>
    public List<AS_PointEventButton> ButtonList = new List<AS_PointEventButton>();
    public List<AS_PointEventGift> GiftList = new List<AS_PointEventGift>();
    public List<AS_PointEventGiftRank> GiftRankList = new List<AS_PointEventGiftRank>();
    public List<string> HelpList = new List<string>();

    /// <summary>
    /// False from Reset until GetJSONUpdate finishes, whether the load succeeded or not.
    /// </summary>
    public bool loaded = false;

    public static AS_PointEventTableClass Instance
    {
        get
        {
            // When no component exists, a "PointEventTableClass" object is created. AddComponent
            // runs Awake at once, so the new instance starts out reset.
            if (_instance == null)
            {
                _instance = (AS_PointEventTableClass)FindObjectOfType(typeof(AS_PointEventTableClass));
                if (_instance == null)
                {
                    GameObject container = new GameObject();
                    container.name = "PointEventTableClass";
                    _instance = (AS_PointEventTableClass)container.AddComponent(typeof(AS_PointEventTableClass));
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// A lowercase alias that returns the same singleton as Instance.
    /// </summary>
    public static AS_PointEventTableClass instance { get { return Instance; } }

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        DontDestroyOnLoad(this.gameObject);
        _instance = this;
        // Awake only clears the fields; nothing is loaded until LoadData is called.
        Reset();
    }

    /// <summary>
    /// Started by name so that a new load stops one still running.
    /// </summary>
    public void LoadData()
    {
        // Resetting first sets loaded back to false while the new load runs, and stops the lists
        // from being appended to twice.
        Reset();
        StopCoroutine("GetJSONUpdate");
        StartCoroutine("GetJSONUpdate");
    }

    public void Reset()
    {
        loaded = false;
        EventID = 0;
        EventBG = "";
        EventBG2 = "";
        EventButton = "";
        EventHelp = "";
        EventReward = "";
        EventRank = "";
        endTime = "";
        ButtonList.Clear();
        GiftList.Clear();
        GiftRankList.Clear();
        HelpList.Clear();
    }

    /// <summary>
    /// Sets loaded on every exit; a missing or broken file leaves EventID 0 (no event).
    /// </summary>
    IEnumerator GetJSONUpdate()
    {
        // The ID is read once at the start, so changing pointEventID while the load runs has no
        // effect on it.
        int id = AS_GlobalData.Instance.pointEventID;
        string dataText = "";
        // 0 means no event: loaded becomes true at once, and every field keeps its Reset value.
        if (id == 0)
        {
            loaded = true;
            yield break;
        }

        string bundlePath = Application.persistentDataPath + "/GameData/" + FILENAME + id + ".unity3d";
        if (File.Exists(bundlePath))
        {
            WWW www = new WWW("file://" + bundlePath);
            yield return www;
            if (string.IsNullOrEmpty(www.error) && www.assetBundle != null)
            {
                // The text is taken from the bundle's main asset. If the bundle has no main asset,
                // dataText stays "" and the JSON fallback is used.
                if (www.assetBundle.mainAsset != null)
                    dataText = www.assetBundle.mainAsset.ToString();
                // Unload(false) releases the bundle but keeps the objects already loaded from it;
                // the text has already been copied into dataText.
                www.assetBundle.Unload(false);
            }
            www.Dispose();
        }
        // Reached with "" when the bundle is missing, failed to load or held no text. Each of
        // these cases falls back to the file in StreamingAssets.
        if (dataText == "")
        {
            string url = Application.streamingAssetsPath + "/Data/" + FILENAME + id + ".json";
            if (Application.platform != RuntimePlatform.Android)
                url = "file://" + url;
            WWW www = new WWW(url);
            yield return www;
            // With no file at all, the error is logged and loading ends with EventID 0.
            if (!string.IsNullOrEmpty(www.error))
            {
                AS_Log.Error("ERROR: File not exist:" + url);
                loaded = true;
                yield break;
            }
            dataText = www.text;
        }

        // The try block keeps a parse exception from ending the coroutine before loaded is set.
        // Fields that ParseEvent filled before the failure stay filled.
        try
        {
            JSONObject jsonObject = JSONObject.Parse(dataText);
            if (jsonObject != null)
                ParseEvent(jsonObject);
            else
                AS_Log.Error("ERROR: Fail to parse JSON file:" + FILENAME + id);
        }
        catch (Exception e)
        {
            AS_Log.Error("ERROR: Data parsing error. File:" + FILENAME + id);
            AS_Log.Error("Exception:" + e.ToString());
        }

        loaded = true;
    }

    void ParseEvent(JSONObject jsonObj)
    {
        // Top-level keys may come in any order and are matched case-insensitively. The list keys
        // are read only when their values are arrays, and unknown keys are ignored.
        foreach (KeyValuePair<string, JSONValue> pair in jsonObj)
        {
            if (string.Compare(pair.Key, "event", true) == 0)
                ParseEventInfo(pair.Value.Obj);
            else if (string.Compare(pair.Key, "button", true) == 0 && pair.Value.Type == JSONValueType.Array)
            {
                foreach (JSONValue item in pair.Value.Array)
                    ButtonList.Add(ParseButton(item.Obj));
            }
            else if (string.Compare(pair.Key, "gift", true) == 0 && pair.Value.Type == JSONValueType.Array)
            {
                foreach (JSONValue item in pair.Value.Array)
                    GiftList.Add(ParseGift(item.Obj));
            }
            else if (string.Compare(pair.Key, "rank", true) == 0 && pair.Value.Type == JSONValueType.Array)
            {
                foreach (JSONValue item in pair.Value.Array)
                    GiftRankList.Add(ParseGiftRank(item.Obj));
            }
            else if (string.Compare(pair.Key, "help", true) == 0 && pair.Value.Type == JSONValueType.Array)
            {
                foreach (JSONValue item in pair.Value.Array)
                    HelpList.Add(item.Str);
            }
        }
    }

    void ParseEventInfo(JSONObject jsonObj)
    {
        // If a header key appears twice, the later value wins.
        foreach (KeyValuePair<string, JSONValue> it in jsonObj)
        {
            if (string.Compare(it.Key, "eventID", true) == 0)
                EventID = (int)it.Value.Number;
            else if (string.Compare(it.Key, "bg", true) == 0)
                EventBG = it.Value.Str;
            else if (string.Compare(it.Key, "bg2", true) == 0)
                EventBG2 = it.Value.Str;
            else if (string.Compare(it.Key, "button", true) == 0)
                EventButton = it.Value.Str;
            else if (string.Compare(it.Key, "help", true) == 0)
                EventHelp = it.Value.Str;
            else if (string.Compare(it.Key, "reward", true) == 0)
                EventReward = it.Value.Str;
            else if (string.Compare(it.Key, "rank", true) == 0)
                EventRank = it.Value.Str;
            else if (string.Compare(it.Key, "endTime", true) == 0)
                endTime = it.Value.Str;
        }
    }

    AS_PointEventButton ParseButton(JSONObject jsonObj)
    {
        AS_PointEventButton button = new AS_PointEventButton();
        foreach (KeyValuePair<string, JSONValue> it in jsonObj)
        {
            if (string.Compare(it.Key, "eventID", true) == 0)
                button.EventID = (int)it.Value.Number;
            else if (string.Compare(it.Key, "questID", true) == 0)
                button.QuestId = (int)it.Value.Number;
            else if (string.Compare(it.Key, "zoneID", true) == 0)
                button.ZoneId = (int)it.Value.Number;
            else if (string.Compare(it.Key, "icon", true) == 0)
                button.ButtonIcon = it.Value.Str;
            else if (string.Compare(it.Key, "startTime", true) == 0)
                button.startTime = it.Value.Str;
            else if (string.Compare(it.Key, "endTime", true) == 0)
                button.endTime = it.Value.Str;
        }
        return button;
    }

    /// <summary>
    /// As in the raid table, each reward key sets type and number, and the last one read wins.
    /// </summary>
    AS_PointEventGift ParseGift(JSONObject jsonObj)
    {
        AS_PointEventGift obj = new AS_PointEventGift();
        foreach (KeyValuePair<string, JSONValue> pair in jsonObj)
        {
            // "point" is the point total that the reward needs. "txt" is read as a number, not as
            // text.
            if (string.Compare(pair.Key, "point", true) == 0)
                obj.Condition = (int)pair.Value.Number;
            else if (string.Compare(pair.Key, "txt", true) == 0)
                obj.ConditionString = (int)pair.Value.Number;
            else if (string.Compare(pair.Key, "Receive", true) == 0)
                obj.Receive = (int)pair.Value.Number != 0;
            else if (string.Compare(pair.Key, "count", true) == 0)
                obj.Gift.count = (int)pair.Value.Number;
            else
            {
                // Each reward key picks the gift type, and its value becomes the number.
                if (string.Compare(pair.Key, "m", true) == 0)
                    obj.Gift.type = AS_LoginGiftType.MONEY;
                else if (string.Compare(pair.Key, "f", true) == 0)
                    obj.Gift.type = AS_LoginGiftType.FRIEND_POINT;
                else if (string.Compare(pair.Key, "s", true) == 0)
                    obj.Gift.type = AS_LoginGiftType.MAGIC_STONE;
                else if (string.Compare(pair.Key, "c", true) == 0)
                    obj.Gift.type = AS_LoginGiftType.CHARACTER;
                else if (string.Compare(pair.Key, "i", true) == 0)
                    obj.Gift.type = AS_LoginGiftType.ITEM;
                else if (string.Compare(pair.Key, "gacha", true) == 0)
                    obj.Gift.type = AS_LoginGiftType.GACHA_TICKET;
                else if (string.Compare(pair.Key, "stamina", true) == 0)
                    obj.Gift.type = AS_LoginGiftType.STAMINA_TICKET;
                else if (string.Compare(pair.Key, "continue", true) == 0)
                    obj.Gift.type = AS_LoginGiftType.CONTINUE_TICKET;
                else if (string.Compare(pair.Key, "gachaEx", true) == 0)
                    obj.Gift.type = AS_LoginGiftType.GACHA_TICKET_EX;
                else
                    continue;
                // For example, {"point":500,"s":3} gives Condition 500, type MAGIC_STONE and
                // number 3. If both "m":100 and "s":3 appear, the later key sets both the type and
                // the number.
                obj.Gift.number = (int)pair.Value.Number;
            }
        }
        return obj;
    }

    /// <summary>
    /// A rank tier may hold several rewards at once, so its keys are the AS_Gift field names.
    /// </summary>
    AS_PointEventGiftRank ParseGiftRank(JSONObject jsonObj)
    {
        AS_PointEventGiftRank obj = new AS_PointEventGiftRank();
        AS_Gift g = obj.Gift;
        foreach (KeyValuePair<string, JSONValue> pair in jsonObj)
        {
            // Every value is read as a number before the key is known. Unlike the other parsers
            // here, the switch matches keys exactly (case-sensitively), and unknown keys are
            // ignored. For example, {"begin":1,"end":10,"magicStone":5} gives RangeBegin 1,
            // RangeEnd 10 and magicStone 5.
            int n = (int)pair.Value.Number;
            switch (pair.Key)
            {
                case "begin": obj.RangeBegin = n; break;
                case "end": obj.RangeEnd = n; break;
                case "txt": obj.ConditionString = n; break;
                case "money": g.money = n; break;
                case "friendPoint": g.friendPoint = n; break;
                case "magicStone": g.magicStone = n; break;
                case "charID": g.charID = n; break;
                case "charCount": g.charCount = n; break;
                case "itemID": g.itemID = n; break;
                case "itemCount": g.itemCount = n; break;
                case "gachaTicket": g.gachaTicket = n; break;
                case "staminaTicket": g.staminaTicket = n; break;
                case "continueTicket": g.continueTicket = n; break;
                case "exTicketID": g.exTicketID = n; break;
                case "exTicketCount": g.exTicketCount = n; break;
            }
        }
        return obj;
    }
}
