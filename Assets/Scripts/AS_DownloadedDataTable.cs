using UnityEngine;
using System;
using System.Collections;
using Boomlagoon.JSON;

/// <summary>
/// What the tables the game downloads into persistentDataPath/Data share (AS_NoticeTable,
/// AS_LoginGiftTable and the banner tables of AS_BannerTableBase): the local copy read back at
/// start, and the md5 the loading scene compares with the server's to decide on a new download.
/// Callers poll loaded, then check notExist.
/// </summary>
public abstract class AS_DownloadedDataTable : MonoBehaviour
{
    public string md5 = "";
    public bool loaded = false;
    public bool notExist = false;

    // The file's name in persistentDataPath/Data.
    protected abstract string FileName { get; }

    // No local copy: the table is emptied.
    protected abstract void Clear();

    protected abstract void ParseLocalCopy(JSONObject jsonObject);

    // By default the md5 is that of the local copy's bytes.
    protected virtual void ReadMd5(byte[] bytes)
    {
        md5 = AS_Define.CalculateMD5(bytes);
    }

    public void LoadData()
    {
        loaded = false;
        notExist = false;
        StartCoroutine(GetJSONUpdate());
    }

    private IEnumerator GetJSONUpdate()
    {
        WWW www = new WWW("file://" + Application.persistentDataPath + "/Data/" + FileName);
        float elapsedTime = 0.0f;
        while (!www.isDone)
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT) break;
            yield return null;
        }

        if (!www.isDone || !String.IsNullOrEmpty(www.error))
        {
            Clear();
            notExist = true;
            loaded = true;
            yield break;
        }

        ReadMd5(www.bytes);
        try
        {
            JSONObject jsonObject = JSONObject.Parse(www.text);
            if (jsonObject != null)
                ParseLocalCopy(jsonObject);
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
}
