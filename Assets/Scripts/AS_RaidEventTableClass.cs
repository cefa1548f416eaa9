/*
 * Loads one raid event's definition from a data file named after the event and exposes it as
 * public fields on a singleton that survives scene loads. LoadData resets the fields and restarts
 * the GetJSONUpdate coroutine. That coroutine picks an asset bundle or a JSON file depending on
 * the platform, reads its text and passes the parsed object to ParseEvent. ParseEvent sends the
 * event, gift, help and boss sections to their own parsers. Callers wait for loaded to become true
 * and then check notExist; a raidEventID of 0 finishes at once with nothing loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class AS_RaidEventTableClass : MonoBehaviour
{
    // singleton
    public static AS_RaidEventTableClass instance;

    // file path
    private readonly string FILENAME = "AS_RaidEvent";

    // data list
    public int EventID;
    public int EventCutInID;
    public string EventName;
    public string EventBG;
    public string EventBG2;
    public string EventButton;
    public string EventEndButton;
    public AS_BannerDefine EventBanner = new AS_BannerDefine();
    public string startTime;
    public string endTime;
    public List<AS_PointEventGift> GiftList = new List<AS_PointEventGift>( );
    public List<string> HelpList = new List<string>( );
    public int bossCharID;

    // md5
    public string md5 = "";

    // parse json
    public JSONObject jsonObject = null;

    /// <summary>
    /// loaded becomes true at every exit of GetJSONUpdate, whether it succeeds or fails. notExist
    /// becomes true only when the file failed to load or parsed to null.
    /// </summary>
    public bool loaded = false;
    public bool notExist = false;


    public static AS_RaidEventTableClass Instance
    {
        get
        {
            if (instance == null)
            {
                // Lookup order is the static field, then an existing component in the scene, then
                // a new GameObject named RaidEventTableClass.
                instance = (AS_RaidEventTableClass)FindObjectOfType(typeof(AS_RaidEventTableClass));
                if (instance == null)
                {
                    GameObject container = new GameObject();
                    container.name = "RaidEventTableClass";
                    instance = (AS_RaidEventTableClass)container.AddComponent(typeof(AS_RaidEventTableClass));
                }
            }
            return instance;
        }
    }

    void Awake() 
    {
        // A duplicate destroys its own GameObject so the first table stays the only one.
        if (instance != null && instance != this) 
        {
            Destroy(this.gameObject);
            return;
        } 
        else 
        {
            DontDestroyOnLoad(this.gameObject);
            instance = this;
        }

        Init();
    }
    void Init()
    {
    }


    public void Reload()
    {
        // Reload does exactly what LoadData does, including the reset.
        LoadData();
    }


    public void LoadData()
    {
        // Reset
        Reset();
        
        // stop coroutine
        StopCoroutine("GetJSONUpdate");
        
        // get
        StartCoroutine("GetJSONUpdate");
    }


    /// <summary>
    /// EventName is not among the reset fields, so it keeps the previous event's name until a name
    /// key is parsed. EventCutInID is reset to 6 rather than 0, and only a cutInID key in the file
    /// changes it.
    /// </summary>
    public void Reset()
    {
        jsonObject = null;
        loaded = false;
        notExist = false;
        EventID = 0;
        EventCutInID = 6;
        EventBG = "";
        EventBG2 = "";
        EventButton = "";
        EventEndButton = "";
        // The banner is replaced with a new object rather than cleared field by field.
        EventBanner = new AS_BannerDefine();
        startTime = "";
        endTime = "";
        GiftList.Clear();
        HelpList.Clear();
        bossCharID = 0;
    }

    IEnumerator GetJSONUpdate()
    {
        string url = "";
        string dataText = "";

        // An ID of 0 ends the load at once: no file is read, notExist stays false and all fields
        // keep their reset values.
        if (AS_GlobalData.Instance.raidEventID == 0)
        {
            notExist = false;
            loaded = true;
            yield break;
        }

        // The bundle path is used on every platform other than the editor, and in the editor only
        // when the debug download flag is set; otherwise the editor reads the raw JSON from
        // StreamingAssets.
        if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor))
        {
            // editor. 測試 AssetBunle. 強制從下載的 AssetBundle 讀 data
            url = Application.persistentDataPath + "/GameData/" + FILENAME + AS_GlobalData.Instance.raidEventID + ".unity3d";
            url = "file://" + url;
        }
        else
        {
            // editor 從 StreamingAssets 讀 json
            url = Application.streamingAssetsPath + "/Data/" + FILENAME + AS_GlobalData.Instance.raidEventID + ".json";
            url = "file:///" + url;
        }

        WWW www = new WWW(url);

        // Suspends the coroutine until the file load finishes or fails.
        yield return www;

        // check for errors
        if (!string.IsNullOrEmpty(www.error))
        {
            // A failed load sets notExist and loaded together and leaves the reset values in
            // place.
            AS_Log.Error(string.Format("www fail!\n{0}", www.error));
            AS_Log.Error("ERROR: File not exist:" + url);

            notExist = true;
            loaded = true;
            yield break;
        }

        AS_Log.Log("www load file complete : " + url);

        // Bundle text is taken from the main asset's ToString. Unload(false) then frees the
        // bundle, after the text has already been copied into dataText.
        if (www.assetBundle != null)
        {
            // data from manifest file
            if (www.assetBundle.mainAsset != null)
            {
                dataText = www.assetBundle.mainAsset.ToString();
            }

            www.assetBundle.Unload(false);
        }
        else
        {
            // load file directly
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                // Raw text is read only in the editor, so on a device a load that yields no bundle
                // leaves dataText as it started.
                if (www.text != null)
                {
                    dataText = www.text;
                }
            }
        }

        // Disposed only after the text has been copied out of it.
        www.Dispose();

        // Waits one more frame before parsing, so the load and the parse happen on different
        // frames.
        yield return null;


        // parse
        try
        {
            jsonObject = JSONObject.Parse(dataText);
            if (jsonObject != null)
            {
                // Parse
                ParseEvent(jsonObject);
            }
            else
            {
                // A null parse result marks the event missing, but loaded is still set below.
                notExist = true;

                // 不存在
                AS_Log.Error("ERROR: Fail to parse JSON file:" + url);
            }
        }
        catch (Exception e)
        {
            // A parse exception is only logged. notExist stays false, and any fields set before
            // the exception keep their values, so the event can look loaded with partial data.
            AS_Log.Error("ERROR: Data parsing error. File:" + FILENAME);
            AS_Log.Error("Exception:" + e.ToString());
        }


        // finish
        loaded = true;

        yield break;
    }



    /// <summary>
    /// Sections are handled in the file's key order and unknown keys are ignored. "event" and
    /// "boss" are read through Obj with no type check, while the gift and help parsers check for
    /// arrays themselves.
    /// </summary>
    void ParseEvent(JSONObject jsonObj)
    {
        // 迴圈取 KEY 代號
        foreach (KeyValuePair<string, JSONValue> pair in jsonObj)
        {
            if (string.Compare(pair.Key, "event", true) == 0)
            {
                ParseEventInfo(pair.Value.Obj);
            }
            else if (string.Compare(pair.Key, "gift", true) == 0)
            {
                ParseEventGiftTable(pair.Value);
            }
            else if (string.Compare(pair.Key, "help", true) == 0)
            {
                ParseHelpTable(pair.Value);
            }
            else if (string.Compare(pair.Key, "boss", true) == 0)
            {
                ParseBossInfo(pair.Value.Obj);
            }
        }
    }

    void ParseEventInfo(JSONObject jsonObj)
    {
        // 迴圈取 KEY 代號
        foreach (KeyValuePair<string, JSONValue> it in jsonObj)
        {
            if (string.Compare(it.Key, "eventID", true) == 0)
            {
                EventID = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "name", true) == 0)
            {
                EventName = it.Value.Str;
            }
            else if (string.Compare(it.Key, "bg", true) == 0)
            {
                EventBG = it.Value.Str;
            }
            else if (string.Compare(it.Key, "bg2", true) == 0)
            {
                EventBG2 = it.Value.Str;
            }
            else if (string.Compare(it.Key, "button", true) == 0)
            {
                EventButton = it.Value.Str;
            }
            else if (string.Compare(it.Key, "endButton", true) == 0)
            {
                EventEndButton = it.Value.Str;
            }
            else if (string.Compare(it.Key, "banner", true) == 0)
            {
                foreach (KeyValuePair<string, JSONValue> it2 in it.Value.Obj)
                {
                    if (string.Compare(it2.Key, "type", true) == 0)
                    {
                        // The numeric value is cast directly to the BANNER_TYPE enum.
                        EventBanner.Type = (AS_BannerDefine.BANNER_TYPE)it2.Value.Number;
                    }
                    else if (string.Compare(it2.Key, "title", true) == 0)
                    {
                        EventBanner.title = it2.Value.Str;
                    }
                    else if (string.Compare(it2.Key, "name", true) == 0)
                    {
                        EventBanner.name = it2.Value.Str;
                    }
                    else if (string.Compare(it2.Key, "value", true) == 0)
                    {
                        // A numeric value fills value and blanks valueStr, and a string does the
                        // reverse. For example, "value": 3 gives value 3 and valueStr "".
                        EventBanner.value = (it2.Value.Type == JSONValueType.Number) ? (int)it2.Value.Number : 0;
                        EventBanner.valueStr = (it2.Value.Type == JSONValueType.String) ? it2.Value.Str : "";
                    }
                }
            }
            else if (string.Compare(it.Key, "startTime", true) == 0)
            {
                startTime = it.Value.Str;
            }
            else if (string.Compare(it.Key, "endTime", true) == 0)
            {
                endTime = it.Value.Str;
            }
            else if (string.Compare(it.Key, "cutInID", true) == 0)
            {
                // Overrides the default of 6 set by Reset.
                EventCutInID = (int) it.Value.Number;
            }
        }
    }

    /// <summary>
    /// The list is cleared only when the value is an array, so a gift section that is not an array
    /// leaves the list as Reset left it, and elements that are not objects are skipped.
    /// </summary>
    public void ParseEventGiftTable(JSONValue jsonValue)
    {
        if (jsonValue.Type == JSONValueType.Array)
        {
            GiftList.Clear();

            IEnumerator<JSONValue> it = jsonValue.Array.GetEnumerator();

            while (it.MoveNext())
            {
                if (it.Current.Type == JSONValueType.Object)
                {
                    ParseEventGiftJSONObject(it.Current.Obj);
                }
            }
        }
    }

    public void ParseEventGiftJSONObject(JSONObject jsonObj)
    {
        // Each object yields exactly one gift, even one that carries none of the keys below.
        AS_PointEventGift obj = new AS_PointEventGift();

        // 迴圈取 KEY 代號
        foreach (KeyValuePair<string, JSONValue> pair in jsonObj)
        {
            if (string.Compare(pair.Key, "kill", true) == 0)
            {
                obj.Condition = (int) pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "txt", true) == 0)
            {
                // The txt value is stored as a number in ConditionString.
                obj.ConditionString = (int) pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "Receive", true) == 0)
            {
                obj.Receive = ((int)pair.Value.Number == 0) ? false : true;
            }
            else if (string.Compare(pair.Key, "m", true) == 0)  // money
            {
                // Each gift-type key sets both type and number. If an object holds more than one
                // such key, the last one seen wins; for example, {"m":100,"s":5} ends as
                // MAGIC_STONE with number 5.
                obj.Gift.type = AS_LoginGiftType.MONEY;
                obj.Gift.number = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "f", true) == 0)  // friend point
            {
                obj.Gift.type = AS_LoginGiftType.FRIEND_POINT;
                obj.Gift.number = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "s", true) == 0)  // magic stone
            {
                obj.Gift.type = AS_LoginGiftType.MAGIC_STONE;
                obj.Gift.number = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "c", true) == 0)  // character
            {
                obj.Gift.type = AS_LoginGiftType.CHARACTER;
                obj.Gift.number = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "i", true) == 0)  // item
            {
                obj.Gift.type = AS_LoginGiftType.ITEM;
                obj.Gift.number = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "gacha", true) == 0)  // gacha ticket
            {
                obj.Gift.type = AS_LoginGiftType.GACHA_TICKET;
                obj.Gift.number = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "stamina", true) == 0)  // stamina ticket 
            {
                obj.Gift.type = AS_LoginGiftType.STAMINA_TICKET;
                obj.Gift.number = (int) pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "continue", true) == 0)  // continue ticket
            {
                obj.Gift.type = AS_LoginGiftType.CONTINUE_TICKET;
                obj.Gift.number = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "count", true) == 0)  // count
            {
                // count is set apart from the type keys, so it can appear before or after them.
                obj.Gift.count = (int)pair.Value.Number;
            }
            else if( string.Compare( pair.Key, "gachaEx", true ) == 0 ) // gacha ticket ex
            {
                obj.Gift.type = AS_LoginGiftType.GACHA_TICKET_EX;
                obj.Gift.number = (int)pair.Value.Number;
            }
        }

        // Gifts keep the order of the file's array.
        GiftList.Add(obj);
    }

    public void ParseHelpTable( JSONValue jsonValue )
    {
        if (jsonValue.Type == JSONValueType.Array)
        {
            HelpList.Clear();

            IEnumerator<JSONValue> it = jsonValue.Array.GetEnumerator();

            while (it.MoveNext())
            {
                // Each element's Str is appended in array order, without a type check.
                HelpList.Add( it.Current.Str );
            }
        }
    }

    public void ParseBossInfo(JSONObject jsonObj)
    {
        // 迴圈取 KEY 代號
        foreach (KeyValuePair<string, JSONValue> it in jsonObj)
        {
            if (string.Compare(it.Key, "charID", true) == 0)
            {
                // Only charID is read from the boss section; if it is missing, bossCharID stays at
                // the 0 set by Reset.
                bossCharID = (int)it.Value.Number;
            }
        }    
    }
}
