/*
 * Loads an achievement definition table from JSON, read either from an asset bundle or as a plain
 * file, into one list per category, and reports whether a category has an entry ready to claim. A
 * single persistent component is kept: Awake destroys duplicates, Start calls LoadData, and
 * LoadData runs GetJSONUpdate as a coroutine, lowering the loaded flag before it and raising it
 * after. ParseJSONObject appends to the lists, so Reload clears them before loading again.
 * CompleteLogin, CompleteLevel, CompleteQuest() and CompleteCharGain read the lists through the
 * static instance field and look only at the first entry in each list whose gain flag is false.
 */
using Boomlagoon.JSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Category codes are held as static readonly ints rather than const, so they are read at run time
/// instead of being copied into the code that uses them.
/// </summary>
public class AchievementType
{
    public static readonly int NONE = 0;
    public static readonly int LOGIN = 1;
    public static readonly int LEVEL = 2;
    public static readonly int CHAR = 3;
    public static readonly int QUEST = 4;
    public static readonly int FRIEND = 5;
    public static readonly int ASSIST = 6;
    public static readonly int KILL = 7;
}

/// <summary>
/// One row of a category list; ParseJSONObject fills it and the Complete methods check it.
/// </summary>
public class AS_AchievementValue
{
    /// <summary>
    /// The Complete scans skip rows with this flag set and stop at the first row where it is false;
    /// it starts false.
    /// </summary>
    public bool gain;
    /// <summary>
    /// Threshold read from "cd". Depending on the list, it is compared with a day total, the player
    /// rank or a gained-character count, or used as a quest ID.
    /// </summary>
    public int condition;
    /// <summary>
    /// Read from "txt" as a number and truncated to int.
    /// </summary>
    public int conditionStr;
    public int value;
    /// <summary>
    /// Each row gets its own gift object, and the parser overwrites that object's type and number.
    /// </summary>
    public AS_LoginGiftInfo gift = new AS_LoginGiftInfo();
}

public class AS_AchievementsTable : MonoBehaviour
{
    /// <summary>
    /// Shared by the Instance getter and Awake. The Complete methods read this field directly, so
    /// it must already be set by Awake or by a read of Instance before they run.
    /// </summary>
    public static AS_AchievementsTable instance;
    private readonly string FILENAME = "AS_AchievementsDefine";

    /// <summary>
    /// Each list keeps rows in file order. The Complete scans depend on that order because they
    /// stop at the first row not yet gained.
    /// </summary>
    public List<AS_AchievementValue> DailyList = new List<AS_AchievementValue>();
    public List<AS_AchievementValue> LevelList = new List<AS_AchievementValue>();
    public List<AS_AchievementValue> CharList = new List<AS_AchievementValue>();
    public List<AS_AchievementValue> QuestList = new List<AS_AchievementValue>();
    public List<AS_AchievementValue> FriendAddList = new List<AS_AchievementValue>();
    public List<AS_AchievementValue> FriendBattleList = new List<AS_AchievementValue>();
    public List<AS_AchievementValue> KillList = new List<AS_AchievementValue>();
    /// <summary>
    /// Lowered when a load starts and raised when GetJSONUpdate ends, whether or not the load
    /// succeeded; notExist is raised for a failed fetch or a null parse result.
    /// </summary>
    public bool loaded = false;
    public bool notExist = false;

    /// <summary>
    /// Resolves the singleton lazily: first the cached field, then a scene search, and last a new
    /// GameObject with this component added.
    /// </summary>
    public static AS_AchievementsTable Instance
    {
	    get
	    {		    	
		    if (instance == null)
		    {
			    instance = (AS_AchievementsTable) FindObjectOfType(typeof(AS_AchievementsTable));			    
			    if (instance == null)
			    {
				    GameObject obj = new GameObject();
                    obj.name = "AchievementsTable";
                    instance = (AS_AchievementsTable)obj.AddComponent(typeof(AS_AchievementsTable));
			    }
		    }
		    return instance;
	    }
    }

    void Awake()
    {
        // A second copy destroys its whole GameObject and returns, so only the first copy survives
        // scene loads.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
            Init();
        }
    }

    void Start()
    {
        // Loading begins here, so the lists stay empty until the coroutine finishes some frames
        // later.
        LoadData();
    }

    public void Reset()
    {
        // Only lowers the flag; the lists keep their contents.
        loaded = false;
    }

    public void Reload()
    {
        // The lists must be cleared because parsing appends to them; without this, a reload would
        // double every entry.
        Reset();
        DailyList.Clear();
        LevelList.Clear();
        CharList.Clear();
        QuestList.Clear();
        FriendAddList.Clear();
        FriendBattleList.Clear();
        KillList.Clear();
        GC.Collect();
        LoadData();
    }

    public void Init()
    {
    }

    private IEnumerator GetJSONUpdate()
    {
        string url = "";
        string dataText = "";

        // The bundle path is used on every non-editor platform, and in the editor only when the
        // debug download flag is set. Otherwise the editor reads the raw JSON under Assets/Patch.
        if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor))
        {
            // AssetBundleを使用する。
            url = Application.persistentDataPath + "/GameData/" + FILENAME + ".unity3d";
            // Until a patch brings the bundle, the table shipped in StreamingAssets is read.
            if (!System.IO.File.Exists(url)) url = Application.streamingAssetsPath + "/Data/" + FILENAME + ".json";
            url = "file://" + url;
        }
        else
        {
            // エディタなら AssetBundleは使用しない。
            url = Application.dataPath + "/Patch/GameData/" + FILENAME + ".json";
            url = "file:///" + url;
        }

        WWW www = new WWW(url);
        // Yielding the WWW suspends the coroutine until the request completes.
        yield return www;

        // On a fetch error both flags are raised, so WaitDataAndStart stops waiting and callers
        // can see notExist.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError(string.Format("www fail!\n{0}", www.error));
            Debug.LogError("ERROR: File not exist:" + url);
            notExist = true;
            loaded = true;
            yield break;
        }

        Debug.Log("www load file complete : " + url);
        if (www.assetBundle != null)
        {
            // AssetBundleを使用する。
            if (www.assetBundle.mainAsset != null)
            {
                dataText = www.assetBundle.mainAsset.ToString();
            }
            // Unload(false) releases the bundle but keeps the asset whose text was already read.
            www.assetBundle.Unload(false);
        }
        else
        {
            // エディタならTextを読み込む。
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (www.text != null)
                {
                    dataText = www.text;
                }
            }
        }
        www.Dispose();
        Debug.Log(dataText);

        try
        {
            // Parsing can return null, which is marked as notExist, or it can throw. A thrown
            // exception is only logged, and in both cases loaded still becomes true below.
            JSONObject jsonObject = JSONObject.Parse(dataText);

            if (jsonObject != null)
            {
                ParseJSONObject(jsonObject);
            }
            else
            {
                notExist = true;
                Debug.LogError("ERROR: Fail to prase JSON file:" + url);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("ERROR: Data parsing error. File:" + FILENAME);
            Debug.LogError("Exception:" + e.ToString());
        }

        // Raised last, so anything polling the flag sees it only after the lists are filled.
        loaded = true;
    }

    private IEnumerator WaitDataAndStart()
    {
        StartCoroutine(GetJSONUpdate());
        while (true)
        {
            // Polls the flag once per frame through Instance, which is this object after Awake,
            // until GetJSONUpdate raises it.
            if (Instance.loaded)
            {
                break;
            }
            yield return null;
        }
    }

    public void LoadData()
    {
        loaded = false;
        // Started by name, which lets StopCoroutine with the same string stop it.
        StartCoroutine("WaitDataAndStart");
    }

    /// <summary>
    /// Each section is read only when its key is present. "Login" fills the daily login list that
    /// the screen reads; no section fills KillList.
    /// </summary>
    private void ParseJSONObject(JSONObject JObj)
    {
        JSONValue value;

        if ((value = JObj.GetValue("Login")) != null)
        {
            ParseJSONObject(value, DailyList);
        }
        if ((value = JObj.GetValue("Level")) != null)
        {
            ParseJSONObject(value, LevelList);
        }
        if ((value = JObj.GetValue("Char")) != null)
        {
            ParseJSONObject(value, CharList);
        }
        if ((value = JObj.GetValue("Quest")) != null)
        {
            ParseJSONObject(value, QuestList);
        }
        if ((value = JObj.GetValue("FdAdd")) != null)
        {
            ParseJSONObject(value, FriendAddList);
        }
        if ((value = JObj.GetValue("FdBattle")) != null)
        {
            ParseJSONObject(value, FriendBattleList);
        }
    }

    private void ParseJSONObject(JSONValue value, List<AS_AchievementValue> list)
    {
        // Any value other than an array is ignored, and the list stays unchanged.
        if (value.Type == JSONValueType.Array)
        {
            List<JSONValue> arr = value.Array;
            foreach (JSONValue item in arr)
            {
                AS_AchievementValue stuff = new AS_AchievementValue();
                // Keys are matched without regard to case; unknown keys are skipped.
                foreach (KeyValuePair<string, JSONValue> pair in item.Obj)
                {
                    // Numbers are cast to int, which drops the fraction (2.9 becomes 2).
                    if (String.Compare(pair.Key, "cd", true) == 0)
                        stuff.condition = (int)pair.Value.Number;
                    else if (String.Compare(pair.Key, "txt", true) == 0)
                        stuff.conditionStr = (int)pair.Value.Number;
                    else if (String.Compare(pair.Key, "m", true) == 0)
                    {
                        // Each gift key sets both type and number, so if a row carries two gift
                        // keys, the one enumerated last wins. For example, if "s" comes after "m",
                        // the row ends as MAGIC_STONE with the "s" amount.
                        stuff.gift.type = AS_LoginGiftType.MONEY;
                        stuff.gift.number = (int)pair.Value.Number;
                    }
                    else if (String.Compare(pair.Key, "f", true) == 0)
                    {
                        stuff.gift.type = AS_LoginGiftType.FRIEND_POINT;
                        stuff.gift.number = (int)pair.Value.Number;
                    }
                    else if (String.Compare(pair.Key, "s", true) == 0)
                    {
                        stuff.gift.type = AS_LoginGiftType.MAGIC_STONE;
                        stuff.gift.number = (int)pair.Value.Number;
                    }
                    else if (String.Compare(pair.Key, "c", true) == 0)
                    {
                        stuff.gift.type = AS_LoginGiftType.CHARACTER;
                        stuff.gift.number = (int)pair.Value.Number;
                    }
                    else if (String.Compare(pair.Key, "i", true) == 0)
                    {
                        stuff.gift.type = AS_LoginGiftType.ITEM;
                        stuff.gift.number = (int)pair.Value.Number;
                    }
                    else if (String.Compare(pair.Key, "gacha", true) == 0)
                    {
                        stuff.gift.type = AS_LoginGiftType.GACHA_TICKET;
                        stuff.gift.number = (int)pair.Value.Number;
                    }
                    else if (String.Compare(pair.Key, "stamina", true) == 0)
                    {
                        stuff.gift.type = AS_LoginGiftType.STAMINA_TICKET;
                        stuff.gift.number = (int)pair.Value.Number;
                    }
                    else if (String.Compare(pair.Key, "continue", true) == 0)
                    {
                        stuff.gift.type = AS_LoginGiftType.CONTINUE_TICKET;
                        stuff.gift.number = (int)pair.Value.Number;
                    }
                    else if (String.Compare(pair.Key, "count", true) == 0)
                        stuff.gift.count = (int)pair.Value.Number;
                }
                // Every array item adds a row, even one with no recognized keys, which leaves its
                // fields at their defaults.
                list.Add(stuff);
            }
        }
    }

    /// <summary>
    /// Returns true as soon as one category reports a claimable entry, and the remaining categories
    /// are not checked. CompleteLogin is called here with a fixed total of 10.
    /// </summary>
    public bool CompleteAchievement()
    {
        // ログイン系
        if (CompleteLogin(10))
        {
            return true;
        }
        // レベル系
        if (CompleteLevel())
        {
            return true;
        }
        // クエスト系
        if (CompleteQuest())
        {
            return true;
        }
        // フレンド系
        if (CompleteFriend())
        {
            return true;
        }
        // キャラ系
        if (CompleteCharGain())
        {
            return true;
        }
        // アシスト系
        if (CompleteAssist())
        {
            return true;
        }
        // 討伐系
        if (CompleteKill())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds the first row not yet gained and reports whether TotalDay reaches its condition; later
    /// rows are never examined. Example: with conditions 1, 3 and 7, the first two gained and
    /// TotalDay 5, the check is 5 &lt; 7, so the result is false. An empty list, or one where every
    /// row is gained, also gives false.
    /// </summary>
    public bool CompleteLogin(int TotalDay)
    {
        // ログイン系
        foreach (AS_AchievementValue data in AS_AchievementsTable.instance.DailyList)
        {
            if (data.gain == false)
            {
                if (TotalDay >= data.condition)
                {
                    return true;
                }
                break;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Uses the same first-ungained scan, comparing the condition with the player rank from
    /// AS_GlobalData.
    /// </summary>
    public bool CompleteLevel()
    {
        // レベル系
        foreach (AS_AchievementValue data in AS_AchievementsTable.instance.LevelList)
        {
            if (data.gain == false)
            {
                if (AS_GlobalData.Instance.playerData.playerRank >= data.condition)
                {
                    return true;
                }
                break;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same scan, but the condition of the first ungained row is a quest ID checked with
    /// CheckQuestClear.
    /// </summary>
    public bool CompleteQuest()
    {
        // クエスト系
        foreach (AS_AchievementValue data in AS_AchievementsTable.instance.QuestList)
        {
            if (data.gain == false)
            {
                if (AS_GlobalData.Instance.CheckQuestClear(data.condition))
                {
                    return true;
                }
                break;
            }
        }
        return false;
    }

    /// <summary>
    /// Looks only at rows whose condition equals questID. Gained matches are passed over, and the
    /// first ungained match decides the result through CheckQuestClear.
    /// </summary>
    public bool CompleteQuest(int questID)
    {
        // クエスト系
        foreach (AS_AchievementValue data in AS_AchievementsTable.instance.QuestList)
        {
            if (questID == data.condition)
            {
                if (data.gain == false)
                {
                    if (AS_GlobalData.Instance.CheckQuestClear(data.condition))
                    {
                        return true;
                    }
                    break;
                }
            }
        }
        return false;
    }

    public bool CompleteFriend()
    {
        // フレンド系
        for (int i = 0; i < instance.FriendAddList.Count; i++)
        {
        }
        return false;
    }

    public bool CompleteCharGain()
    {
        // キャラ系
        AS_AchievementValue data;
        // The character total is fetched once before the scan. Example: rows 5, 10 and 20 with the
        // first gained and a total of 12 give 12 >= 10, so the result is true.
        int size = AS_GlobalData.Instance.CharGainTotal();
        for (int i = 0; i < instance.CharList.Count; i++)
        {
            data = instance.CharList[i];
            if (data.gain == false)
            {
                if (size >= data.condition)
                {
                    return true;
                }
                break;
            }
        }
        return false;
    }

    public bool CompleteAssist()
    {
        // アシスト系
        for (int i = 0; i < instance.FriendBattleList.Count; i++)
        {
        }
        return false;
    }
    
    public bool CompleteKill()
    {
        // 討伐系
        for (int i = 0; i < instance.KillList.Count; i++)
        {
        }
        return false;
    }
}
