using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// What the downloaded banner tables share (AS_BannerTable, AS_GachaBannerDefine,
/// AS_ShopBannerDefine): the banner list of their local copy in persistentDataPath/Data, in the
/// shape of AS_EntertainBannerDefine.json, {"Banner":[{type,title,name,value,startTime,endTime}]}.
/// </summary>
public abstract class AS_BannerTableBase : AS_DownloadedDataTable
{
    public List<AS_BannerDefine> BannerList = new List<AS_BannerDefine>();

    // A missing file leaves the list empty and md5 "", so the server's md5 differs and the file
    // is downloaded.
    protected override void Clear()
    {
        BannerList.Clear();
        md5 = "";
    }

    protected override void ParseLocalCopy(JSONObject jsonObject)
    {
        ParseBannerJSONObject(jsonObject);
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
