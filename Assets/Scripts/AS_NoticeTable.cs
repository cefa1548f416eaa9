/*
 * Keeps the server notices in a singleton that survives scene loads. Instance finds or creates the
 * component. Awake keeps the first copy, destroys any duplicate and calls the base LoadData, which
 * ends in either Clear or ParseLocalCopy. ParseNoticeJSONObject is public, so code that holds a
 * JSON object of the same shape can also refill the list directly.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Singleton with the notices downloaded to persistentDataPath/Data/AS_NoticeTable.json:
/// {"Notice":[{id,type,title,content,summary,image,value,platform,startTime,endTime,isNew}]}.
/// md5 is the md5 of that file; the loading scene downloads a new copy when the server's differs.
/// </summary>
public class AS_NoticeTable : AS_DownloadedDataTable
{
    private static AS_NoticeTable instance;

    public List<AS_Notice> noticeMap = new List<AS_Notice>();

    public static AS_NoticeTable Instance
    {
        get
        {
            // When no component exists in the scene, a GameObject named "NoticeTable" is created.
            // AddComponent runs Awake at once, which registers the instance and loads the data
            // before it is returned.
            if (instance == null)
            {
                instance = (AS_NoticeTable)FindObjectOfType(typeof(AS_NoticeTable));
                if (instance == null)
                {
                    GameObject container = new GameObject();
                    container.name = "NoticeTable";
                    instance = (AS_NoticeTable)container.AddComponent(typeof(AS_NoticeTable));
                }
            }
            return instance;
        }
    }

    private void Awake()
    {
        // A second component, for example one placed in a scene loaded later, destroys its own
        // GameObject and keeps the first instance and its data.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        LoadData();
    }

    protected override string FileName { get { return "AS_NoticeTable.json"; } }

    // No local copy: an empty list and md5 "", so the loading scene downloads the file.
    protected override void Clear()
    {
        noticeMap.Clear();
        md5 = "";
    }

    protected override void ParseLocalCopy(JSONObject jsonObject)
    {
        ParseNoticeJSONObject(jsonObject);
    }

    /// <summary>
    /// Replaces the list with the "Notice" array of the given object, in file order.
    /// </summary>
    public void ParseNoticeJSONObject(JSONObject JObj)
    {
        JSONValue value = JObj.GetValue("Notice");
        // The list is cleared before the type check. A file without a "Notice" array therefore
        // leaves an empty list rather than stale notices.
        noticeMap.Clear();
        if (value == null || value.Type != JSONValueType.Array)
            return;

        foreach (JSONValue item in value.Array)
        {
            AS_Notice notice = new AS_Notice();
            // Each element must be an object. Keys are matched case-insensitively, and unknown
            // keys are ignored.
            foreach (KeyValuePair<string, JSONValue> pair in item.Obj)
            {
                if (String.Compare(pair.Key, "id", true) == 0)
                    notice.ID = (int)pair.Value.Number;
                else if (String.Compare(pair.Key, "type", true) == 0)
                    notice.Type = (int)pair.Value.Number;
                else if (String.Compare(pair.Key, "title", true) == 0)
                    notice.title = pair.Value.Str;
                else if (String.Compare(pair.Key, "content", true) == 0)
                    notice.content = pair.Value.Str;
                else if (String.Compare(pair.Key, "summary", true) == 0)
                    notice.summary = pair.Value.Str;
                else if (String.Compare(pair.Key, "image", true) == 0)
                    notice.image = pair.Value.Str;
                else if (String.Compare(pair.Key, "value", true) == 0)
                {
                    // "value" may be a number or a string, and the form that is not used gets 0 or
                    // "". For example, "value":"abc" gives value 0 and valueStr "abc".
                    notice.value = pair.Value.Type == JSONValueType.Number ? (int)pair.Value.Number : 0;
                    notice.valueStr = pair.Value.Type == JSONValueType.String ? pair.Value.Str : "";
                }
                else if (String.Compare(pair.Key, "platform", true) == 0)
                    notice.platform = (int)pair.Value.Number;
                else if (String.Compare(pair.Key, "startTime", true) == 0)
                    notice.startTime = pair.Value.Str;
                else if (String.Compare(pair.Key, "endTime", true) == 0)
                    notice.endTime = pair.Value.Str;
                else if (String.Compare(pair.Key, "isNew", true) == 0)
                    notice.IsNew = pair.Value.Type == JSONValueType.Boolean ? pair.Value.Boolean : pair.Value.Number != 0;
            }
            noticeMap.Add(notice);
        }
    }
}
