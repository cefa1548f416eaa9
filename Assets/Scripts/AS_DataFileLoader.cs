/*
 * Downloads a data file from AS_GlobalData's eventDataPath and writes it under
 * persistentDataPath/Data. Load starts AS_ClientEventDataLoader and polls it once per frame until
 * it times out or reports a reply. It then checks for a parse error and the result, and calls the
 * callback only on success.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_DataFileLoader
{	
	private AS_ClientEventDataLoader command = new AS_ClientEventDataLoader();
	
	EventDataLoaderCallback Callback;
	
	public IEnumerator Load(string fileName, EventDataLoaderCallback _callback)
	{
		Callback = _callback;
		
		command.Execute(fileName);

		while(true)
		{
			yield return null;
			if( command.IsTimeout() == true )
			{
				break;
			}
			
			bool isReceive = command.CheckReply();
			if( isReceive == true )
			{
				break;
			}
		}
		
		if( command.ParseError() == true )
		{
			AS_Log.Error("Parse Reply Fail");
	
			yield break;
		}
		
		// Because of the early exits, the callback only ever receives result true.
		if(command.result == true)
			AS_Log.Log("AS_EventDataLoader Success");
		else
		{
			AS_Log.Error("AS_EventDataLoader Fail");
			yield break;
		}
		
		if(Callback != null)
			Callback(fileName, command.result);
	}

}

public class AS_ClientEventDataLoader : AS_Client 
{
	public bool result = false;
	private string filePath = string.Empty;

	public void Execute( string fileName)
	{
		filePath = Application.persistentDataPath + "/Data/" + fileName;
		string url = AS_GlobalData.Instance.eventDataPath + "/Data/" + fileName;

		// レスポンス待ち状態にする.
		isWaiting = true;
		result = false;

        www = new WWW(url);
		elapsedTime = 0.0f;
	}
	
	public bool CheckReply()
	{
		return InternalCheckWriteFile();
	}
	
	private bool InternalCheckWriteFile()
	{
		if( isWaiting == false )
		{
			return true;
		}

		elapsedTime += Time.deltaTime;

		// Returns false while the download runs. True means it has finished, either with an error
		// (isError set, isWaiting left true) or after the file has been written.
		if( www.isDone == false )
		{
			return false;
		}

		if( string.IsNullOrEmpty(www.error) == false )
		{
			isError = true;
			AS_Log.Error(www.error);
			return true;
		}

		// Overwrites any existing file; the Data directory must already exist.
		System.IO.File.WriteAllBytes(filePath, www.bytes);
		result = true;

		isWaiting = false;
		return true;
	}

	override protected bool ParseReply(Boomlagoon.JSON.JSONObject jsonObject)
	{
		return true;
	}
}
