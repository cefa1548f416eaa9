/*
 * Loads banner definitions from a JSON file under persistent data into BannerList, and sets loaded
 * and notExist flags for callers to poll. The first component to wake keeps itself across scenes
 * and starts the load, and later copies destroy themselves. In the Windows editor the file is read
 * directly with a StreamReader; elsewhere it is read through WWW with a timeout. The text then
 * goes to ParseBannerJSONObject.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

public class AS_EntertainBannerTable : MonoBehaviour
{
    private const string FILENAME = "/Data/AS_EntertainBannerDefine.json";
    public static AS_EntertainBannerTable instance;
    public bool loaded = false;
    public bool notExist = false;

    public List<AS_BannerDefine> BannerList = new List<AS_BannerDefine>();

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            LoadData();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void LoadData()
    {
        // Both flags are lowered before the coroutine starts, so a caller polling loaded waits for
        // this load rather than a previous one.
        loaded = false;
        notExist = false;
        StartCoroutine(GetJSONUpdate());
    }

    private IEnumerator GetJSONUpdate()
    {
        string url = Application.persistentDataPath + FILENAME;

        string dataText;

        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            yield return null;

            StreamReader sr = null;
            try
            {
                sr = File.OpenText(url);
            }
            catch (Exception e)
            {
                AS_Log.Error("ERROR: Data parsing error. File:" + url);
                AS_Log.Error("Exception:" + e.ToString());
                notExist = true;
                yield break;
            }
            dataText = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();
        }
        else
        {
            url = "file://" + url;

            WWW www = new WWW(url);
            // The timeout is counted by summing Time.deltaTime, so it is measured in seconds of
            // scaled frame time.
            float elapsedTime = 0.0f;
            while (!www.isDone)
            {
                elapsedTime += Time.deltaTime;
                if (elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT) break;
                yield return null;
            }

            // A timeout leaves isDone false, so a timeout and a fetch error both raise notExist
            // and loaded before the coroutine quits.
            if (!www.isDone || !String.IsNullOrEmpty(www.error))
            {
                notExist = true;
                loaded = true;
                yield break;
            }

            dataText = www.text;
        }

        try
        {
            // A null parse result is marked as notExist, and a thrown exception is only logged;
            // loaded is raised in either case.
            JSONObject jsonObject = JSONObject.Parse(dataText);
            if (jsonObject != null)
            {
                ParseBannerJSONObject(jsonObject);
            }
            else
            {
                notExist = true;
                AS_Log.Error("ERROR: Fail to parse JSON file:" + url);
            }
        }
        catch (Exception e)
        {
            AS_Log.Error("ERROR: Data parsing error. File:/Data/AS_EntertainBannerDefine.json");
            AS_Log.Error("Exception:" + e.ToString());
        }

        loaded = true;
    }

    public void ParseBannerJSONObject(JSONObject JObj)
    {
        JSONValue value;

        value = JObj.GetValue("Banner");
        // The list is cleared before filling, so repeated loads replace it rather than append. If
        // "Banner" is missing, value is null and reading its Type throws; GetJSONUpdate catches
        // that and the list stays empty.
        BannerList.Clear();
        if (value.Type == JSONValueType.Array)
        {
            foreach (JSONValue item in value.Array)
            {
                AS_BannerDefine banner = new AS_BannerDefine();

                foreach (KeyValuePair<string, JSONValue> pair in item.Obj)
                {
                    if (String.Compare(pair.Key, "type", true) == 0)
                        banner.Type = (AS_BannerDefine.BANNER_TYPE)(int)pair.Value.Number;
                    else if (String.Compare(pair.Key, "title", true) == 0)
                        banner.title = pair.Value.Str;
                    else if (String.Compare(pair.Key, "name", true) == 0)
                        banner.name = pair.Value.Str;
                    else if (String.Compare(pair.Key, "value", true) == 0)
                    {
                        // A number goes to value and a string goes to valueStr, and the other
                        // field takes its default. For example, 5 gives value 5 and valueStr "",
                        // while "abc" gives 0 and "abc".
                        banner.value = pair.Value.Type == JSONValueType.Number ? (int)pair.Value.Number : 0;
                        banner.valueStr = pair.Value.Type == JSONValueType.String ? pair.Value.Str : "";
                    }
                    else if (String.Compare(pair.Key, "startTime", true) == 0)
                        banner.startTime = pair.Value.Str;
                    else if (String.Compare(pair.Key, "endTime", true) == 0)
                        banner.endTime = pair.Value.Str;
                }

                BannerList.Add(banner);
            }
        }
    }
}
