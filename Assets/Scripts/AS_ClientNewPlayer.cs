/*
 * Registers a new player with a name, a first selection value, a beta code, a random pad and the
 * SIG value, then sets up local data from the reply. ParseReply writes UID, checksum and creation
 * time into playerData as they arrive, holds on to the player object and collects the starting
 * characters. On success it applies the player object, saves the base data file, replaces all
 * characters with the starting list, builds the default party, saves and backs up, and marks the
 * data loaded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Boomlagoon.JSON;

public class AS_ClientNewPlayer : AS_Client
{
	/// <summary>
	/// Sent unchanged as the "sig" field on each request.
	/// </summary>
	int					SIG = 2;
	
	public bool			result = false;
	
	public string	promptMsg = "";

	public List<AS_CharData>	charList = new List<AS_CharData>();

	public void Execute(string playerName, int firstSelected, string betaCode)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_new_player.php";
		
		isWaiting = true;
		
		result = false;
		
		charList.Clear();
		
		BuildData();
		
		AddField("playerName", playerName);
		AddField("firstSelected", firstSelected);
		AddField("pad", UnityEngine.Random.Range(100000, 999999));
		
		AddField("sig", SIG);
		
		AddField("betaCode", betaCode);
		
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(true);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		AS_Log.Log("AS_ClientNewPlayer ParseReply");
	
		JSONObject playerObj = null;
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
				// Written into playerData directly, even if result later turns out false.
				AS_GlobalData.Instance.playerData.UID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "checksum", true) == 0)
			{
				AS_GlobalData.Instance.playerData.checksum = (uint)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "creationTime", true) == 0)
			{
				AS_GlobalData.Instance.playerData.creationTime = (uint)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "player", true) == 0)
			{
				// The player object is kept here and applied after all keys are read, only if
				// result is true.
				playerObj = pair.Value.Obj;
			}
			else if(string.Compare(pair.Key, "character", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Object)
				{
					ParseCharDictJSONObject(pair.Value.Obj);
				}
			}
		}
		
		// If result is true but no player key arrived, this step is skipped and the saves below
		// still run.
		if(result && playerObj != null)
		{
			AS_GlobalData.Instance.ParsePlayerJSONObject(playerObj);
		}
				
		// Characters are stored before SetDefaultParty runs, and Save and BackupSave come after
		// both steps.
		if(result)
		{
			// save base file
			if(AS_GlobalData.Instance.playerData.UID != 0)
			{
				AS_GlobalData.Instance.SaveBaseData(AS_GlobalData.Instance.GetBaseDataPath());	
			}
			else
			{
				AS_Log.Error("ERROR: CHECK: AS_ClientNewPlayer with UID == 0");
			}
						
			// store new chars
			AS_GlobalData.Instance.DeleteAllCharacter();
			
			foreach(AS_CharData newChar in charList)
			{
				AS_GlobalData.Instance.StoreNewCharacter(newChar);
			}
			
			AS_GlobalData.Instance.SetDefaultParty();
			
			AS_Log.Warning("New Game save");
			AS_GlobalData.Instance.Save();
			AS_GlobalData.Instance.BackupSave();
			
			AS_GlobalData.Instance.baseLoaded = true;
			AS_GlobalData.Instance.loaded = true;
			AS_GlobalData.Instance.isDirty = true;
		}
		
		return result;		
	}
	
	void ParseCharDictJSONObject(JSONObject jsonObject)
	{
		// Unlike AS_ClientGetAllChar, entries are added without checking UID or ID, so every
		// object value becomes a character.
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			// valid only value type is object
			if(pair.Value.Type == JSONValueType.Object)
			{
				AS_CharData newChar = new AS_CharData();
				
				AS_GlobalData.Instance.ParseCharDataJSONObject(pair.Value.Obj, newChar);			

				charList.Add(newChar);
			}
		}
	}
}
