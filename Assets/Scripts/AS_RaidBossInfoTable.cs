/*
 * Holds the current raid boss list as a singleton that survives scene loads, and parses raid boss
 * records from server JSON. AS_ClientGetRaidBossList resets the table and passes its reply to
 * ParseList. ParseList builds one AS_RaidBossInfo for each object in the "list" array through the
 * static ParseRaidBossInfoJSONObject. The debug methods send the list request from a coroutine
 * that polls the client every frame until it replies or times out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

[Serializable]
public class AS_RaidContribution
{
    /// <summary>
    /// Neither the constructor nor the parser below sets this, so it stays 0.
    /// </summary>
    public int playerUID;
    public string playerName;
    public int damage;

    public AS_RaidContribution(string _playerName, int _damage)
    {
        playerName = _playerName;
        damage = _damage;
    }
}

[Serializable]
public class AS_RaidBossInfo
{
    public int ownerUID;
    public int raidUID;
    public int timestamp;
    public int level;
    public int questID;
    public int state;
    public int bossHP;
    public int bossMaxHP;
    public bool shared;

    public string ownerName;
    public int ownerCharID;

    /// <summary>
    /// Created inline, so Reset and the parser can Clear and Add on any instance.
    /// </summary>
    public List<AS_RaidContribution> damageList = new List<AS_RaidContribution>();
    
    public int timeLeft;


    // constructor
    public AS_RaidBossInfo()
    {

    }

    /// <summary>
    /// Returns every field to its default and empties damageList in place rather than replacing it.
    /// </summary>
    public void Reset()
    {
        ownerUID = 0;
        raidUID = 0;
        timestamp = 0;
        level = 0;
        questID = 0;
        state = 0;
        bossHP = 0;
        bossMaxHP = 0;
        shared = false;

        ownerName = "";
        ownerCharID = 0;
        damageList.Clear();

        timeLeft = 0;
    }
}

public class AS_RaidBossInfoTable : MonoBehaviour
{
    private static AS_RaidBossInfoTable instance;

    // data list
    public List<AS_RaidBossInfo> bossList;

    // parse json
    public JSONObject jsonObject = null;
    public bool loaded = false;

    public static AS_RaidBossInfoTable Instance
    {
        get
        {
            // Lookup order is the cached instance, then an existing component in the scene, then a
            // new GameObject named RaidBossTable with the component added.
            if (instance == null)
            {
                instance = (AS_RaidBossInfoTable)FindObjectOfType(typeof(AS_RaidBossInfoTable));
                if (instance == null)
                {
                    GameObject container = new GameObject();
                    container.name = "RaidBossTable";
                    instance = (AS_RaidBossInfoTable)container.AddComponent(typeof(AS_RaidBossInfoTable));
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        // A second copy destroys its whole GameObject and returns before Init, so only the first
        // copy keeps a bossList.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            // Keeps the table alive across scene loads so the parsed list survives.
            DontDestroyOnLoad(this.gameObject);
            instance = this;
        }

        Init();
    }

    void Start()
    {
    }

    void Init()
    {
        // bossList exists only after Init has run, and both Reset and ParseList rely on it.
        bossList = new List<AS_RaidBossInfo>();
    }


    /// <summary>
    /// Appends and never clears, so callers reset first. Keys other than "list", a "list" value
    /// that is not an array, and elements that are not objects add nothing.
    /// </summary>
    public void ParseList(JSONObject jsonObject)
    {
        // 迴圈取 KEY 代號
        foreach (KeyValuePair<string, JSONValue> it in jsonObject)
        {
            if (string.Compare(it.Key, "list", true) == 0)
            {
                if (it.Value.Type == JSONValueType.Array)
                {
                    // array
                    IEnumerator<JSONValue> it2 = it.Value.Array.GetEnumerator();

                    while (it2.MoveNext())
                    {
                        if (it2.Current.Type == JSONValueType.Object)
                        {
                            AS_RaidBossInfo raidInfo = new AS_RaidBossInfo();
                            ParseRaidBossInfoJSONObject(it2.Current.Obj, raidInfo);
                            bossList.Add(raidInfo);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fields whose keys are missing keep whatever raidInfo already held, so ParseList passes a
    /// fresh object for each element.
    /// </summary>
    public static void ParseRaidBossInfoJSONObject(JSONObject jsonObject, AS_RaidBossInfo raidInfo)
    {
        // 迴圈取 KEY 代號
        foreach (KeyValuePair<string, JSONValue> it in jsonObject)
        {
            if (string.Compare(it.Key, "ownerUID", true) == 0)
            {
                raidInfo.ownerUID = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "raidUID", true) == 0)
            {
                raidInfo.raidUID = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "timestamp", true) == 0)
            {
                raidInfo.timestamp = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "level", true) == 0)
            {
                raidInfo.level = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "questID", true) == 0)
            {
                raidInfo.questID = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "state", true) == 0)
            {
                raidInfo.state = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "bossHP", true) == 0)
            {
                raidInfo.bossHP = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "bossMaxHP", true) == 0)
            {
                raidInfo.bossMaxHP = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "shared", true) == 0)
            {
                // Compared without the int cast used elsewhere, so any nonzero value, 0.5
                // included, counts as shared.
                raidInfo.shared = (it.Value.Number == 0) ? false : true;
            }
            else if (string.Compare(it.Key, "ownerName", true) == 0)
            {
                raidInfo.ownerName = it.Value.Str;
            }
            else if (string.Compare(it.Key, "ownerCharID", true) == 0)
            {
                raidInfo.ownerCharID = (int)it.Value.Number;
            }
            else if (string.Compare(it.Key, "damageList", true) == 0)
            {
                // damageList arrives as an object whose keys are ignored; each value becomes one
                // contribution, in iteration order.
                if (it.Value.Type == JSONValueType.Object)
                {
                    foreach (KeyValuePair<string, JSONValue> it2 in it.Value.Obj)
                    {
                        // value
                        string _name = "";
                        int _damage = 0;

                        // A value that is not an object, or that lacks name or damage, still adds
                        // a contribution with "" and 0 for the missing parts. For example,
                        // {"a":{"name":"X"}} adds ("X", 0).
                        if (it2.Value.Type == JSONValueType.Object)
                        {
                            foreach (KeyValuePair<string, JSONValue> it3 in it2.Value.Obj)
                            {
                                if (string.Compare(it3.Key, "name", true) == 0)
                                {
                                    _name = it3.Value.Str;
                                }
                                else if (string.Compare(it3.Key, "damage", true) == 0)
                                {
                                    _damage = (int)it3.Value.Number;
                                }
                            }
                        }

                        raidInfo.damageList.Add(new AS_RaidContribution(_name, _damage));
                    }
                }
            }
            else if (string.Compare(it.Key, "timeLeft", true) == 0)
            {
                raidInfo.timeLeft = (int)it.Value.Number;
            }
        }
    }

    public void Reset()
    {
        jsonObject = null;
        bossList.Clear();
        loaded = false;
    }

    public void DebugGetRaidBossList()
    {
        // A new sequence number is taken before the coroutine builds the request.
        AS_Client.NewSeqNo();
        StartCoroutine(SendGetRaidBossList());
    }

    IEnumerator SendGetRaidBossList()
    {
        AS_ClientGetRaidBossList command = new AS_ClientGetRaidBossList();
        command.Execute();

        while (true)
        {
            // Each check runs one frame later, so polling is spread over frames instead of
            // blocking.
            yield return null;

            // time out
            if (command.IsTimeout())
            {
                AS_Log.Error("Timeout");
                yield break;
            }


            if (command.CheckReply())
            {
                break;
            }
        }

        // ParseError is checked only once a reply has arrived.
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            yield break;
        }


        // On success there is nothing left to do here, because the client's parser has already
        // refilled the table.
        if (command.result == true)
        {
        }
        else
        {
            AS_Log.Error("Fail");
        }
    }

    public void DebugEnterRaidBossByIndex(int index)
    {
        AS_Client.NewSeqNo();
        StartCoroutine(SendEnterRaidBossByIndex(index));
    }

    IEnumerator SendEnterRaidBossByIndex(int index)
    {
        yield return null;
    }
}
