/*
 * Performs the enter-game request, which sends only the common data plus a random pad value, and
 * loads most of the session state from the reply into AS_GlobalData. ParseReply reads result
 * first, then walks every key, copying status flags, server time, tickets, cleared quests, owned
 * character IDs, party slots, items, hash strings, feature switches and event IDs into the
 * singleton. The player object is applied only on success, but most other keys are written
 * whatever result says. A backendInheritance object goes to ParseInheritanceObject, which replaces
 * the player identity, saves the base data file and marks the data loaded. After the loop, a
 * successful reply clears the mail, gift and friend request state and sets loaded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Boomlagoon.JSON;

public class AS_ClientEnterGame : AS_Client
{
	public bool		result = false;
	
	public string	promptMsg = "";
	
	public bool		showNotice = false;
	
	public bool		backTitle = false;	
	
	public int		UID = 0;
	
	public int serverCharDataTS = 0;
	
	public bool isBackendInheritance = false;

	public void Execute(int playerUID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_enter_game.php";
		AS_Log.Warning("AS_ClientEnterGame: URL: " + url);
		
		isWaiting = true;
		
		result = false;
		UID = 0;
		
		BuildData();

		// pad is a random six-digit number from 100000 to 999998, because the int overload of
		// Random.Range excludes its upper bound.
		AddField("pad", UnityEngine.Random.Range(100000, 999999));
		
		SendRequest_2();
	}

	public bool CheckReply()
	{
		// Passes true to InternalCheckReply, as AS_ClientNewPlayer does. The other clients here
		// pass false.
		return InternalCheckReply(true);
	}
	
	protected override bool ParseReply(JSONObject jsonObject)
	{
		bool isClearLog = false;
		// The result is read first, so the player object is applied whatever the key order.
		JSONValue resultValue = jsonObject.GetValue("result");
		if (resultValue != null && resultValue.Type == JSONValueType.Number)
		{
			result = ((int)resultValue.Number != 0);
		}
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
			else if(string.Compare(pair.Key, "promptMsg", true) == 0)
			{
				promptMsg = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "versionFail", true) == 0)
			{
				versionFail = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "showNotice", true) == 0)
			{
				showNotice = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "backTitle", true) == 0)
			{
				backTitle = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "staminaRecoverTime", true) == 0)
			{
				AS_GlobalData.Instance.staminaRecoverTime = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "energyRecoverTime", true) == 0)
			{
				AS_GlobalData.Instance.energyRecoverTime = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "UID", true) == 0)
			{
				UID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "serverTS", true) == 0)
			{
				uint serverTS = (uint)pair.Value.Number;
				
				//----ADD-10.2.1: Add lost time logic
				AS_GlobalData.Instance.UpdateServerTime(serverTS, true);
			}
			else if(string.Compare(pair.Key, "player", true) == 0)
			{
				if(result)
				{
					AS_GlobalData.Instance.ParsePlayerJSONObject(pair.Value.Obj);
				}
			}
			else if(string.Compare(pair.Key, "charDataTS", true) == 0)
			{
				// The timestamp is kept in serverCharDataTS on this client, and the global
				// charDataTS is not touched here.
				serverCharDataTS = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "systemItem", true) == 0)
			{
				// Only the three known ticket keys are read. Other keys in systemItem are ignored,
				// and tickets missing from it keep their previous counts.
				if(pair.Value.Type == JSONValueType.Object)
				{
					foreach(KeyValuePair<string, JSONValue> nextPair in pair.Value.Obj)
					{
						if(string.Compare(nextPair.Key, "gacha", true) == 0)
						{
							AS_GlobalData.Instance.systemItem.gachaTicket = (int)nextPair.Value.Number;
						}
						else if(string.Compare(nextPair.Key, "stamina", true) == 0)
						{
							AS_GlobalData.Instance.systemItem.staminaTicket = (int)nextPair.Value.Number;
						}
						else if(string.Compare(nextPair.Key, "continue", true) == 0)
						{
							AS_GlobalData.Instance.systemItem.continueTicket = (int)nextPair.Value.Number;
						}
					}
				}
			}
			else if(string.Compare(pair.Key, "questClear", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Array)
				{
					// The list is cleared only when the value is an array, so a non-array value
					// leaves the previous cleared quests in place. Each quest ID is used as both
					// key and value.
					AS_GlobalData.Instance.questClearData.Clear();
					
					foreach(JSONValue nextValue in pair.Value.Array)
					{
						if(nextValue.Type == JSONValueType.Number)
						{
							int questID = (int)nextValue.Number;
							AS_GlobalData.Instance.questClearData.Add(questID, questID);
						}
					}
				}
			}
			else if(string.Compare(pair.Key, "charGain2", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Array)
				{
					// charGain is rebuilt with MAX_CHARACTER_DEFINE false entries, one per
					// character ID, and each ID in the array then flips its slot to true.
					AS_GlobalData.Instance.charGain.Clear();
					for(int ngi = 0; ngi < AS_Define.MAX_CHARACTER_DEFINE; ngi++)
					{
						AS_GlobalData.Instance.charGain.Add(false);
					}
										
					foreach(JSONValue nextValue in pair.Value.Array)
					{
						if(nextValue.Type == JSONValueType.Number)
						{
							int gainCharID = (int)nextValue.Number;
							// IDs must be from 1 to MAX_CHARACTER_DEFINE minus 1, so index 0 and
							// out-of-range IDs are dropped. For example, the array [3, 0, 3] sets
							// only charGain[3].
							if((gainCharID > 0)&&(gainCharID < AS_Define.MAX_CHARACTER_DEFINE))
							{
								AS_GlobalData.Instance.charGain[gainCharID] = true;
							}
						}
					}
				}
			}
			else if(string.Compare(pair.Key, "partyTeamLimit", true) == 0)
			{
				// partyData is rebuilt with one empty AS_PartyData per allowed team, so a limit of
				// 3 gives three slots and a limit of 0 gives none.
				AS_GlobalData.Instance.playerData.partyTeamLimit = (int)pair.Value.Number;
				
				AS_GlobalData.Instance.partyData.Clear();
				for(int ngi = 0; ngi < AS_GlobalData.Instance.playerData.partyTeamLimit; ngi++)
				{
					AS_GlobalData.Instance.partyData.Add(new AS_PartyData());
				}				
			}
			else if(string.Compare(pair.Key, "party", true) == 0)
			{
				// Fills the slots in order. This relies on partyData already holding
				// partyTeamLimit entries, either from the partyTeamLimit key read earlier in the
				// same reply or from before. Non-object entries do not use up a slot, and objects
				// beyond the limit are dropped: with a limit of 2, a third object is ignored.
				int i = 0;
				if(pair.Value.Type == JSONValueType.Array)
				{
					foreach(JSONValue nextValue in pair.Value.Array)
					{	
						if(i >= AS_GlobalData.Instance.playerData.partyTeamLimit)
						{
							break;
						}
						
						if(nextValue.Type == JSONValueType.Object)
						{
							AS_GlobalData.Instance.ParsePartyJSONObject(nextValue.Obj, AS_GlobalData.Instance.partyData[i]);
							i++;
						}
					}
				}
			}
			else if(string.Compare(pair.Key, "item", true) == 0)
			{
				// Item data is cleared even when the value is not an object, unlike questClear, so
				// a value of another type leaves no items.
				AS_GlobalData.Instance.itemData.Clear();
				if(pair.Value.Type == JSONValueType.Object)
				{
					AS_GlobalData.Instance.ParseItemList(pair.Value.Obj);
				}
			}
			// ADD_NEW_EXGACHA
			else if(string.Compare(pair.Key, "exGachaTicket", true) == 0)
			{
				// Follows the same rule as item: the list is cleared first and refilled only from
				// an object.
				AS_GlobalData.Instance.exGachaTicket.Clear();
				if(pair.Value.Type == JSONValueType.Object)
				{
					AS_GlobalData.Instance.ParseExGachaTicketList(pair.Value.Obj);
				}				
			}
			else if(string.Compare(pair.Key, "monthLoginCount", true) == 0)
			{
				//AgeConfirm Change its property var from this newMonthLoginCount
				AS_GlobalData.Instance.newMonthLoginCount = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "md5LoginGift", true) == 0)
			{
				// The md5 strings are stored as sent, and this method does not compare them with
				// anything.
				AS_GlobalData.Instance.md5LoginGift = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "md5Banner", true) == 0)
			{
				AS_GlobalData.Instance.md5Banner = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "md5GachaBanner", true) == 0)
			{
				AS_GlobalData.Instance.md5GachaBanner = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "md5Notice", true) == 0)
			{
				AS_GlobalData.Instance.md5Notice = pair.Value.Str;
			}
			else if(string.Compare(pair.Key, "md5ShopBanner", true) == 0)
			{
				AS_GlobalData.Instance.md5ShopBanner = pair.Value.Str;
			}
			//백엔드 이전
			else if(string.Compare(pair.Key, "backendInheritance", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Object)
				{
					// The flag is raised only for an object value. ParseInheritanceObject runs at
					// once, before the later keys in the loop and whatever result is.
					isBackendInheritance = true;
					JSONObject inheritanceObject = pair.Value.Obj;
					//UID 및 유저데이터/ UID는 북스토어의 UID가 와서 로컬의 UID 로 바꾼다.
					ParseInheritanceObject(inheritanceObject);
				}							
			}
			
			//first buy
			else if(string.Compare(pair.Key, "welcomepack", true) == 0)
			{
				AS_GlobalData.Instance.FirstBuyGoods = ((int)pair.Value.Number != 0);
			}
			
			else if(string.Compare(pair.Key, "friendPointAdd", true) == 0)
			{
				AS_GlobalData.Instance.friendPointAdd = (int)pair.Value.Number;
			}
			//결제합계 1000엔당 1
			else if(string.Compare(pair.Key, "monthlyExpense", true) == 0)
			{
				AS_GlobalData.Instance.TotalExpense = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "exchangeTerrainSkillUIEnabled", true) == 0)
			{
				AS_GlobalData.Instance.exchangeTerrainSkillUIEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "syncRateUIEnabled", true) == 0)
			{
                AS_GlobalData.Instance.syncRateUIEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "sectionKeepSkillEnabled", true) == 0)
			{
				AS_GlobalData.Instance.sectionKeepSkillEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "openMainChapter", true) == 0)
			{
				AS_GlobalData.Instance.openMainChapter = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "gachaProbabilityUp", true) == 0)
			{
				AS_GlobalData.Instance.GachaProbabilityUp = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "charVoiceEnabled", true) == 0)
			{
				AS_GlobalData.Instance.CharVoiceEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "abilityEnabled", true) == 0)
			{
				AS_GlobalData.Instance.abilityEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "newGachaEnabled", true) == 0)
			{
				AS_GlobalData.Instance.newGachaEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "battleSnapshotEnabled", true) == 0)
			{
				AS_GlobalData.Instance.battleSnapshotEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "newQuestListEnabled", true) == 0)
			{
				AS_GlobalData.Instance.newQuestListEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "buyQuestEnabled", true) == 0)
			{
				AS_GlobalData.Instance.buyQuestEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "partyTeamLimitEnabled", true) == 0)
			{
				AS_GlobalData.Instance.partyTeamLimitEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "shopPartyTeamLimitEnabled", true) == 0)
			{
				AS_GlobalData.Instance.shopPartyTeamLimitEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "keepLeaderSkillEnabled", true) == 0)
			{
				AS_GlobalData.Instance.keepLeaderSkillEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "writeLogEnabled", true) == 0)
			{
				AS_GlobalData.Instance.writeLogEnabled = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "clearLog", true) == 0)
			{
				// The flag is only recorded here. After the loop it produces a debug log line and
				// nothing else.
				isClearLog = ((int)pair.Value.Number != 0);
			}
			else if(string.Compare(pair.Key, "logLevel", true) == 0)
			{
				// The number is cast straight to AS_LogLevel with no range check.
				AS_Log.logLevel = (AS_LogLevel)((int)pair.Value.Number);
			}
			else if(string.Compare(pair.Key, "pointEventID", true) == 0)
			{
				AS_GlobalData.Instance.pointEventID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "raidEventID", true) == 0)
			{
				AS_GlobalData.Instance.raidEventID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "contentTS", true) == 0)
			{
				AS_GlobalData.Instance.contentTS = (uint)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "patchTS", true) == 0)
			{
				AS_GlobalData.Instance.patchTS = (uint)pair.Value.Number;
			}
		}
		// This is set before the result check, so failed replies still mark the data dirty.
		AS_GlobalData.Instance.isDirty = true;
		if(result)
		{
			// newMonthLoginCount comes from the monthLoginCount key. When it differs from the
			// stored monthLoginCount, AgeConfirm is set to ERROR_CODE.NOT_FEOUND_AGE, and
			// monthLoginCount itself is not updated here.
			if(AS_GlobalData.Instance.newMonthLoginCount != AS_GlobalData.Instance.monthLoginCount)
			{
				AS_GlobalData.Instance.AgeConfirm = ERROR_CODE.NOT_FEOUND_AGE;
			}
			
			// Mail, gift and friend request state is reset on each successful entry.
			AS_GlobalData.Instance.mailList.Clear();
			AS_GlobalData.Instance.giftList.Clear();
			AS_GlobalData.Instance.giftCount = 0;
			AS_GlobalData.Instance.newMailCount = 0;
			AS_GlobalData.Instance.friendRequest = 0;
			AS_GlobalData.Instance.loaded = true;
			if(isClearLog == true)
			{
				Debug.Log(">>> Clear log");
			}
		}
		
		return result;		
	}
	//백엔드 이전 파싱
	private void ParseInheritanceObject(JSONObject jsonObject)
	{
		// Applies the player data carried in backendInheritance: it copies the new UID, creation
		// time, checksum and player object, and refills questClearData and questNewData with the
		// same IDs. Unlike the outer player branch, nothing here checks result.
		foreach(KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if(string.Compare(pair.Key, "newUID", true) == 0)
			{
				AS_GlobalData.Instance.playerData.UID = (int)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "creationTime", true) == 0)
			{
				AS_GlobalData.Instance.playerData.creationTime = (uint)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "checksum", true) == 0)
			{
				AS_GlobalData.Instance.playerData.checksum = (uint)pair.Value.Number;
			}
			else if(string.Compare(pair.Key, "player", true) == 0)
			{
				AS_GlobalData.Instance.ParsePlayerJSONObject(pair.Value.Obj);
			}
			else if(string.Compare(pair.Key, "questClear", true) == 0)
			{
				if(pair.Value.Type == JSONValueType.Array)
				{
					AS_GlobalData.Instance.questClearData.Clear();
					// questNewData receives the same IDs as questClearData, so every cleared quest
					// also has an entry there.
					AS_GlobalData.Instance.questNewData.Clear(); // FIX: SERVER-1656
										
					foreach(JSONValue nextValue in pair.Value.Array)
					{
						if(nextValue.Type == JSONValueType.Number)
						{
							int questID = (int)nextValue.Number;
							AS_GlobalData.Instance.questClearData.Add(questID, questID);
							AS_GlobalData.Instance.questNewData.Add(questID, questID); // FIX: SERVER-1656
						}
					}
				}
			}
		}
				
		// Mail, gift, friend request and character lock state is cleared after the identity fields
		// have been replaced.
		AS_GlobalData.Instance.mailList.Clear();
		AS_GlobalData.Instance.giftList.Clear();
		AS_GlobalData.Instance.giftCount = 0;
		AS_GlobalData.Instance.newMailCount = 0;
		AS_GlobalData.Instance.friendRequest = 0;
		
		AS_GlobalData.Instance.charLockData.Clear();
		
			// save base file
		if(AS_GlobalData.Instance.playerData.UID != 0)
		{
			// The base data file is written only when a nonzero UID has arrived. With UID 0 an
			// error is logged instead, but baseLoaded and loaded are still set below.
			AS_GlobalData.Instance.SaveBaseData(AS_GlobalData.Instance.GetBaseDataPath());	
		}
		else
		{
			AS_Log.Error("ERROR: CHECK: AS_ClientNewPlayer with UID == 0");
		}
				
		
		AS_GlobalData.Instance.baseLoaded = true;
		AS_GlobalData.Instance.loaded = true;
		AS_GlobalData.Instance.isDirty = true;
	}
}
