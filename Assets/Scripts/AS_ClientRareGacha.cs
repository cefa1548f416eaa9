/*
 * Runs a rare gacha draw for a count, a ticket flag and a type, and applies the reply.
 * InternalExecute picks one of two server scripts depending on newGachaEnabled, resets the draw
 * results and sends the fields. ParseReply collects the drawn characters and writes currency,
 * gacha tickets, friend points and the character data timestamp into AS_GlobalData as each key
 * arrives. Only on success are the drawn characters stored and, when an extra gacha ticket ID
 * comes back, its count updated.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Boomlagoon.JSON;

public class AS_ClientRareGacha : AS_Client
{
	public bool		result = false;
	
	public string	promptMsg = "";
	
	public int		UID = 0;
	
	public List<AS_CharData>	newCharList = new List<AS_CharData>();
	
	public int		exGachaTicketID = 0;
	
	public int		newExGachaTicketCount = 0;

	public void Execute(int count, bool useTicket, int type)
	{
		InternalExecute(count, useTicket, type);
	}

	void InternalExecute(int count, bool useTicket, int type)
	{
		// The flag is read from AS_GlobalData, which AS_ClientEnterGame fills from its
		// newGachaEnabled key, so its value at call time picks the script.
		if(AS_GlobalData.Instance.newGachaEnabled)
		{
			url = AS_GlobalData.Instance.serverPath + "/as_rare_gacha_2.php";		
		}
		else
		{
			url = AS_GlobalData.Instance.serverPath + "/as_rare_gacha.php";			
		}
		
		isWaiting = true;
		
		result = false;
		UID = 0;
		
		newCharList.Clear();
		exGachaTicketID = 0;
		newExGachaTicketCount = 0;
		
		BuildData();
		
		AddField("count", count.ToString());
		// The boolean is sent as 1 or 0, while count and type are sent as decimal strings.
		AddField("useTicket", (useTicket) ? 1 : 0);
		
		AddField("type", type.ToString());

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
			else if(string.Compare(pair.Key, "newCharacter", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue charValue in pair.Value.Array)
					{
						if(charValue.Type == JSONValueType.Object)
						{
							AS_CharData newChar = new AS_CharData();
							
							AS_GlobalData.Instance.ParseCharDataJSONObject(charValue.Obj, newChar);
													
							newCharList.Add(newChar);
						}
					}
				}
			}
			else if(string.Compare(pair.Key, "newMagicStone", true) == 0)
			{
				// Currency and ticket values replace the stored ones whenever their keys are
				// present, even when result is false.
				AS_GlobalData.Instance.playerData.magicStone = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "newFreeMagicStone", true) == 0)
			{
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "newGachaTicket", true) == 0)
			{
				AS_GlobalData.Instance.systemItem.gachaTicket = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "newFriendPoint", true) == 0)
			{
				AS_GlobalData.Instance.playerData.friendPoint = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "charDataTS", true) == 0)//ADD-11.2.7
			{
				AS_GlobalData.Instance.charDataTS = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "exGachaTicketID", true) == 0)
			{
				exGachaTicketID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "newExGachaTicketCount", true) == 0)
			{
				newExGachaTicketCount = (int)pair.Value.Number;
			}
		}
		
		// store new chars
		if(result == true)
		{
			foreach(AS_CharData newChar in newCharList)
			{
				AS_GlobalData.Instance.StoreNewCharacter(newChar);
			}
			
			// An ID of 0, the value it is reset to, means no extra ticket count is updated. For
			// example, ID 12 with count 3 calls UpdateExGachaTicketCount(12, 3).
			if(exGachaTicketID != 0)
			{
				AS_GlobalData.Instance.UpdateExGachaTicketCount(exGachaTicketID, newExGachaTicketCount);
			}
		}
		AS_GlobalData.Instance.isDirty = true;//ADD-11.2.6
		
		return result;
	}
}
