using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// What the downloaded banner tables share (AS_BannerTable, AS_GachaBannerDefine,
/// AS_ShopBannerDefine): the banner list read from persistentDataPath/Data/&lt;FileName&gt; in the
/// shape of AS_EntertainBannerDefine.json, {"Banner":[{type,title,name,value,startTime,endTime}]},
/// and the md5 of that file, which the loading scene compares with the server's to decide on a
/// new download.
/// </summary>
public abstract class AS_BannerTableBase : MonoBehaviour
{
    public List<AS_BannerDefine> BannerList = new List<AS_BannerDefine>();
    public string md5 = "";
    public bool loaded = false;
    public bool notExist = false;

    protected abstract string FileName { get; }

    public void LoadData()
    {
        loaded = false;
        notExist = false;
        StartCoroutine(GetJSONUpdate());
    }

    private IEnumerator GetJSONUpdate()
    {
        string url = "file://" + Application.persistentDataPath + "/Data/" + FileName;
        WWW www = new WWW(url);
        float elapsedTime = 0.0f;
        while (!www.isDone)
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT) break;
            yield return null;
        }

        // A missing file leaves the list empty and md5 "", so the server's md5 differs and the
        // file is downloaded.
        if (!www.isDone || !String.IsNullOrEmpty(www.error))
        {
            BannerList.Clear();
            md5 = "";
            notExist = true;
            loaded = true;
            yield break;
        }

        md5 = AS_Define.CalculateMD5(www.bytes);
        try
        {
            JSONObject jsonObject = JSONObject.Parse(www.text);
            if (jsonObject != null)
                ParseBannerJSONObject(jsonObject);
            else
                notExist = true;
        }
        catch (Exception e)
        {
            AS_Log.Error("ERROR: Data parsing error. File:" + FileName);
            AS_Log.Error("Exception:" + e.ToString());
        }

        loaded = true;
    }

    public void ParseBannerJSONObject(JSONObject JObj)
    {
        JSONValue value = JObj.GetValue("Banner");
        BannerList.Clear();
        if (value == null || value.Type != JSONValueType.Array)
            return;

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
