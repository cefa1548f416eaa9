/*
 * Sends a character evolution request that names the base character, a path value and five food
 * character UIDs, then applies the reply to the global data. ParseReply copies the status fields,
 * parses the evolved character and the list of deleted UIDs, and writes money and the character
 * data timestamp straight into AS_GlobalData as they arrive. Only when result is true does it
 * update the evolved character and then delete each listed character.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Boomlagoon.JSON;

public class AS_ClientCharEvo : AS_Client
{
	public bool		result = false;
	
	public string	promptMsg = "";
	
	public int		UID = 0;
	
	public AS_CharData	newChar = null;
	
	public List<int>	deletedCharUID = new List<int>();

	/// <summary>
	/// foodUID must hold at least five entries. Indexes 0 to 4 are read without a length check, so
	/// a shorter array throws IndexOutOfRangeException.
	/// </summary>
	public void Execute(int baseUID, int path, int[] foodUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_char_evo.php";
		
		isWaiting = true;
		
		result = false;
		UID = 0;
				
		// Cleared on each request so that UIDs from an earlier evolution are not deleted again.
		deletedCharUID.Clear();
		
		BuildData();
		
		AddField("charUID", baseUID.ToString());
		AddField("path", path.ToString());
		AddField("food0", foodUID[0].ToString());
		AddField("food1", foodUID[1].ToString());
		AddField("food2", foodUID[2].ToString());
		AddField("food3", foodUID[3].ToString());
		AddField("food4", foodUID[4].ToString());
		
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
			else if(string.Compare(pair.Key, "serverTS", true) == 0)
			{
				uint serverTS = (uint)pair.Value.Number;
				
				//----ADD-10.2.1: Add lost time logic
				AS_GlobalData.Instance.UpdateServerTime(serverTS, false);
			}
			else if(string.Compare(pair.Key, "newChar", true) == 0)
			{
				newChar = new AS_CharData();
				AS_GlobalData.Instance.ParseCharDataJSONObject(pair.Value.Obj, newChar);
			}
			else if(string.Compare(pair.Key, "deletedCharUID", true) == 0)
			{
				// Non-array values and non-numeric entries are skipped silently.
				if(pair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue nextValue in pair.Value.Array)
					{
						if(nextValue.Type == JSONValueType.Number)
						{
							deletedCharUID.Add((int)nextValue.Number);
						}
					}
				}
			}
			else if(string.Compare(pair.Key, "newMoney", true) == 0)
			{
				// Money is written whenever the key is present, even when result is false.
				AS_GlobalData.Instance.playerData.playerMoney = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "charDataTS", true) == 0)//ADD-11.2.7
			{
				AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number;
			}
		}
		
		if(result == true)
		{
			// add new or update
			if(newChar != null)
			{
				AS_GlobalData.Instance.UpdateCharacter(newChar);
			}
			
			// delete char
			foreach(int charUID in deletedCharUID)
			{
				AS_GlobalData.Instance.DeleteCharacter(charUID);
			}
		}

		AS_GlobalData.Instance.isDirty = true;//ADD-11.2.3
		
		return result;		
	}
}
