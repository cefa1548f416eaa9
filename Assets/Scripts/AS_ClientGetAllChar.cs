/*
 * Downloads every character the player owns and replaces the local character store with them.
 * ParseReply reads the status fields, collects valid characters from the "character" object into
 * charList and writes charDataTS to AS_GlobalData. Only on success does it delete all local
 * characters, store the new list and re-sort it with the current sort type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Boomlagoon.JSON;

public class AS_ClientGetAllChar : AS_Client
{
	public bool		result = false;
	
	public string	promptMsg = "";
	
	public int		UID = 0;
	
	public List<AS_CharData>	charList = new List<AS_CharData>();

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_all_char.php";
		
		isWaiting = true;
		
		result = false;
		UID = 0;
		
		// Cleared on each request so that characters from a previous call are not stored twice.
		charList.Clear();
		
		BuildData();
		
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if(string.Compare(pair.Key, "result", true) == 0)
			{
				result = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "serverParseError", true) == 0)
			{
				serverParseError = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "versionFail", true) == 0)
			{
				versionFail = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "promptMsg", true) == 0)
			{
				promptMsg = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "UID", true) == 0)
			{
				UID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "character", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Object)
				{
					ParseCharDictJSONObject(pair.Value.Obj);
				}
			}
			else if(string.Compare(pair.Key, "charDataTS", true) == 0)//ADD-11.2.7
			{
				AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number;
			}
		}
		
		// store new chars
		if(result)
		{
			// Everything is deleted before storing, so a successful reply with an empty or missing
			// "character" object leaves no characters.
			AS_GlobalData.Instance.DeleteAllCharacter();
			
			foreach(AS_CharData newChar in charList)
			{
				AS_GlobalData.Instance.StoreNewCharacter(newChar);
			}
			AS_GlobalData.Instance.CharSorting(AS_GlobalData.Instance.charSortType, true);

		}
		
		return result;
	}
	
	void ParseCharDictJSONObject(JSONObject jsonObject)
	{
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			// valid only value type is object
			if(pair.Value.Type == JSONValueType.Object)
			{
				AS_CharData newChar = new AS_CharData();
				
				AS_GlobalData.Instance.ParseCharDataJSONObject(pair.Value.Obj, newChar);		
				// The dictionary keys are ignored. Each entry must be an object whose parsed UID
				// and ID are both positive; otherwise it is logged and skipped.
				if((newChar.UID > 0)&&(newChar.ID > 0/*null char delete*/))
				{
					charList.Add(newChar);
				}
				else
				{
					AS_Log.Error("ParseCharDictJSONObject: add UID:"+newChar.UID+", charID:"+newChar.ID);					
				}
			}
		}
	}
}
