/*
 * Downloads one file with Unity's WWW and writes its bytes into the app's persistent data folder.
 * An Execute overload starts the request and records the local target path. CheckReply is then
 * polled once per frame. When the download ends without error, CheckReply writes the file and sets
 * result. GetMd5 hashes the downloaded bytes.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;
using Boomlagoon.JSON;

public class AS_ClientImageLoader : AS_Client
{
    public bool result = false;
    string filePath = string.Empty;

    bool CheckLocal(string fileName){
        return System.IO.File.Exists(filePath);
    }

    public void Execute(string fileName)
    {
        // The file is read from the event data path but saved under the persistent data path, with
        // the same relative name.
        filePath = Application.persistentDataPath + "/Image/" + fileName;
        string tmpPath = AS_GlobalData.Instance.eventDataPath + "/Image/" + fileName;

        isWaiting = true;
        result = false;

        www = new WWW(tmpPath);
        elapsedTime = 0.0f;
    }

    public void Execute(string folder,string fileName)
    {
         
        filePath = Application.persistentDataPath + folder + fileName;
        // A random value is appended as a query string, so each request URL differs from the last.
        string tmpPath = AS_GlobalData.Instance.patchPath + folder + fileName+"?t="+UnityEngine.Random.value;
        
        // Spaces are escaped as "%20" for the TW localization and as "+" for every other one.
        switch(AS_ProjectSetting.Instance.localization){
        case AS_Localization.TW:
            tmpPath = tmpPath.Replace(" ","%20");
            break;
        default:
            tmpPath = tmpPath.Replace(" ","+");
            break;
        }
        
        AS_Log.Log(tmpPath);

        isWaiting = true;
        result = false;

        www = new WWW(tmpPath);
        elapsedTime = 0.0f;
    }

    public bool CheckReply()
    {
        return InternalCheckWriteFile();
    }

    bool InternalCheckWriteFile()
    {
        // When nothing is pending, either because Execute was never called or the file is already
        // written, this reports done.
        if (!isWaiting)
            return true;

        elapsedTime += Time.deltaTime;
        if (!www.isDone)
        {
            return false;
        }

        // On an error the method returns false and leaves isWaiting set. A caller looping on
        // CheckReply therefore keeps polling until its own timeout check stops it.
        if (!string.IsNullOrEmpty(www.error))
        {
            isError = true;
            AS_Log.Error(www.error);
            AS_Log.Error("Error: filePath:"+filePath);
            return false;
        }

        // WriteAllBytes replaces any existing file at filePath.
        System.IO.File.WriteAllBytes(filePath, www.bytes);

        result = true;
        isWaiting = false;
        return true;
    }
    protected override bool ParseReply(JSONObject jsonObject)
    {
        return true;
    }
    public string GetMd5()
    {
        // Empty text counts as no download, and the method returns an empty string.
        if (www != null && !string.IsNullOrEmpty (www.text)) {
            return AS_Define.CalculateMD5(www.bytes);
        }
        return string.Empty;
    }
 
}
