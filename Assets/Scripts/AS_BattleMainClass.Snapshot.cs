/*
 * Writes the current battle to a JSON snapshot file and reads it back. SaveSnapshot gathers quest,
 * turn, party, assist, support-skill, character, item and reward state into one JSON object. It
 * writes that object to persistent storage, encrypted through AS_BattleProtect unless isDecode is
 * true. LoadSnapshot checks that snapshots are enabled and that a file exists, then
 * LoadSnapshotJSONFile reads, decrypts and parses it, passing it to ParseSnapshotJSONObject only
 * when its timestamp matches the current quest. The fields snapshotLoaded, snapshotWait and
 * snapshotSkipSectionSkill report the outcome, and save and load must use the same key, IV and
 * sizes for the encrypted form to round-trip.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
	/// <summary>
	/// Each call overwrites the file, so only the latest battle state is kept; isDecode true writes
	/// readable JSON instead of encrypted text.
	/// </summary>
	public override void SaveSnapshot ( bool isDecode )
	{
		// When snapshots are disabled globally nothing is written, and any earlier file stays on
		// disk untouched.
		if (!AS_GlobalData.Instance.battleSnapshotEnabled) return;
		
		// The path is a plain string concatenation, so SNAPSHOT_FILENAME must carry any separator
		// it needs; LoadSnapshot builds the identical path.
		string FullPath = Application.persistentDataPath + SNAPSHOT_FILENAME;
		AS_Log.Warning ("Snapshot path:" + FullPath);
		
		Boomlagoon.JSON.JSONObject jsonObject = null;
		
		jsonObject = new Boomlagoon.JSON.JSONObject();
		jsonObject["UID"]		= AS_GlobalData.Instance.playerData.UID;
		jsonObject["checksum"]	= AS_GlobalData.Instance.playerData.checksum;
		
		// A newly saved snapshot always has complete and uploaded written as 0; nothing in this
		// method sets them to any other value.
		jsonObject["complete"]	= 0;
		jsonObject["uploaded"]	= 0;
		
		jsonObject["questID"]	  = AS_QuestPrediction.Instance.ID;
		// On load, this timestamp must equal the quest's timestamp at that moment, or the file is
		// rejected.
		jsonObject["timestamp"]	  = AS_QuestPrediction.Instance.timestamp;
		jsonObject["sectionIndex"]= curBattleSectionIndex;
		jsonObject["curSide"] 	  = (int)curSide;
		jsonObject["battleState"] = (int)battleState;
		jsonObject["turnCount"]   = AS_GlobalData.Instance.turnCount;
		jsonObject["timePass"]   = AS_GlobalData.Instance.timePass;
		jsonObject["continueCount"] = AS_GlobalData.Instance.continueCount;
		
		jsonObject["recordPlayerUID"]	= AS_GlobalData.Instance.recordPlayerUID;
		jsonObject["sectionTurnCount"]	= AS_GlobalData.Instance.sectionTurnCount;
		jsonObject["liveDefaultPlayerUID"]	= AS_GlobalData.Instance.liveDefaultPlayerUID;
		
		// Party
		jsonObject["curParty"] = AS_GlobalData.Instance.curParty;
		
		// Only the active party is stored, and partyData is indexed by curParty, so curParty must
		// be a valid index.
		int curParty = AS_GlobalData.Instance.curParty;	
		Boomlagoon.JSON.JSONObject jsonParty = new Boomlagoon.JSON.JSONObject();
		jsonParty["charLeader"]= AS_GlobalData.Instance.partyData[curParty].charLeader;
		jsonParty["friendSlot"]= AS_GlobalData.Instance.partyData[curParty].friendSlot;
		
		Boomlagoon.JSON.JSONArray jsonCharArray = new Boomlagoon.JSON.JSONArray();
		// Every slot up to MAX_BATTLE_SLOT is written, empty ones included, so array positions
		// line up with slot indices.
		for (int i = 0;i < AS_BattleDefine.MAX_BATTLE_SLOT; i ++)
		{
			jsonCharArray.Add( AS_GlobalData.Instance.partyData[curParty].charUID[i]);
		}
		jsonParty["charUID"]= jsonCharArray;
		jsonObject["party"] = jsonParty;
		
		Boomlagoon.JSON.JSONObject jsonAssist = new Boomlagoon.JSON.JSONObject();
		// With no assist, an empty object is still stored under "assist", so a reader finds the
		// key but none of its fields.
		if (AS_GlobalData.Instance.curAssist != null)
		{
			// Booleans are stored as 1 or 0 and numeric fields are cast to int throughout the
			// snapshot.
			jsonAssist.Add("friend", (AS_GlobalData.Instance.curAssist.friend ? 1:0));
			jsonAssist.Add("UID"   , (int)AS_GlobalData.Instance.curAssist.data.UID);
			
			Boomlagoon.JSON.JSONObject jsonAssistLeaderChar = new Boomlagoon.JSON.JSONObject();
			jsonAssistLeaderChar.Add("ID", (int)AS_GlobalData.Instance.curAssist.data.leaderChar.ID);
			jsonAssistLeaderChar.Add("exp", (int)AS_GlobalData.Instance.curAssist.data.leaderChar.exp);
			jsonAssistLeaderChar.Add("level", (int)AS_GlobalData.Instance.curAssist.data.leaderChar.level);
			jsonAssistLeaderChar.Add("breakMaxSync", (int)AS_GlobalData.Instance.curAssist.data.leaderChar.breakMaxSync);
			jsonAssistLeaderChar.Add("addHp", (int)AS_GlobalData.Instance.curAssist.data.leaderChar.addHp);
			jsonAssistLeaderChar.Add("addAtk", (int)AS_GlobalData.Instance.curAssist.data.leaderChar.addAtk);
			jsonAssistLeaderChar.Add("addDef", (int)AS_GlobalData.Instance.curAssist.data.leaderChar.addDef);
			jsonAssistLeaderChar.Add("addHel", (int)AS_GlobalData.Instance.curAssist.data.leaderChar.addHel);
			jsonAssistLeaderChar.Add("skillLevel", (int)AS_GlobalData.Instance.curAssist.data.leaderChar.skillLevel);
			jsonAssistLeaderChar.Add("terrainSkillID" , (int)AS_GlobalData.Instance.curAssist.data.leaderChar.terrainSkillID);
			jsonAssistLeaderChar.Add("terrainSkillLevel", (int)AS_GlobalData.Instance.curAssist.data.leaderChar.terrainSkillLevel);
			
			
			jsonAssist.Add("leaderChar", jsonAssistLeaderChar);
		}
		jsonObject.Add("assist", jsonAssist);
		
		
		// player super skill
		Boomlagoon.JSON.JSONArray jsonPlayerSkillArray = new Boomlagoon.JSON.JSONArray();
		// The cast needs the field to hold a List<AS_SupportInstance> at runtime; any other type
		// throws InvalidCastException.
		List<AS_SupportInstance> playerSkillList = (List<AS_SupportInstance>)playerSuperSkillInstanceList;
		foreach(AS_SupportInstance instance in playerSkillList)
		{
			Boomlagoon.JSON.JSONObject jsonSkill = new Boomlagoon.JSON.JSONObject();
			jsonSkill.Add("type", (int)instance.supportType);
			jsonSkill.Add("ID", (int)instance.ID);
			jsonSkill.Add("curTurn", (int)instance.curTurn);
			jsonSkill.Add("maxTurn", (int)instance.maxTurn);
			
			// find source
			bool find = false;
			// The source character is stored as a side and slot position rather than a reference,
			// found by comparing components across both sides; the outer loop stops once a match
			// is found.
			if (instance.sourceChar != null)
			{
				for (int side = 0; side < 2 && !find; side ++)
				{
					for (int i = 0;i < AS_BattleDefine.MAX_BATTLE_SLOT; i ++)
					{
						if (charObject[side, i] != null && charObject[side, i].GetComponent<AS_BattleCharacterClass>() == instance.sourceChar)
						{
							jsonSkill.Add("sourceSide", side);
							jsonSkill.Add("sourceSlot", i);
							
							find = true;
							break;
						}
					}
				}
			}
			// A side and slot of -1 mark a skill whose source is null or is no longer on the
			// field.
			if (!find)
			{
				jsonSkill.Add("sourceSide", -1);
				jsonSkill.Add("sourceSlot", -1);
			}
			
			// find target
			Boomlagoon.JSON.JSONArray jsonSkillTargetArray = new Boomlagoon.JSON.JSONArray();
			// Player skill targets are looked up only among side 0 characters: each slot whose
			// superSkillInstanceList holds this same instance by reference adds its slot index.
			// For example, an instance held by slots 0 and 3 gives targetSlot [0, 3], and an empty
			// array means no holder.
			int side2 = 0;
			for (int i = 0;i < AS_BattleDefine.MAX_BATTLE_SLOT; i ++)
			{
				if (charObject[side2, i] != null)
				{
					AS_BattleCharacterClass battleChar = charObject[side2, i].GetComponent<AS_BattleCharacterClass>();
					foreach(AS_SupportInstance tempInstance in battleChar.superSkillInstanceList)
					{
						if (tempInstance == instance)
						{						
							jsonSkillTargetArray.Add(i);
							break;
						}
					}
				}
			}
			jsonSkill.Add("targetSlot", jsonSkillTargetArray);
			
			jsonPlayerSkillArray.Add(jsonSkill);
		}
		jsonObject["playerSkill"] = jsonPlayerSkillArray;
		
		// enemy super skill
		Boomlagoon.JSON.JSONArray jsonEnemySkillArray = new Boomlagoon.JSON.JSONArray();
		// Follows the player block above step for step, with the difference that target slots are
		// collected from side 1.
		List<AS_SupportInstance> enemySkillList = (List<AS_SupportInstance>)enemySuperSkillInstanceList;
		foreach(AS_SupportInstance instance in enemySkillList)
		{
			Boomlagoon.JSON.JSONObject jsonSkill = new Boomlagoon.JSON.JSONObject();
			jsonSkill.Add("type", (int)instance.supportType);
			jsonSkill.Add("ID", (int)instance.ID);
			jsonSkill.Add("curTurn", (int)instance.curTurn);
			jsonSkill.Add("maxTurn", (int)instance.maxTurn);
			
			// find source
			bool find = false;
			if (instance.sourceChar != null)
			{
				for (int side = 0; side < 2 && !find; side ++)
				{
					for (int i = 0;i < AS_BattleDefine.MAX_BATTLE_SLOT; i ++)
					{
						if (charObject[side, i] != null && charObject[side, i].GetComponent<AS_BattleCharacterClass>() == instance.sourceChar)
						{
							jsonSkill.Add("sourceSide", side);
							jsonSkill.Add("sourceSlot", i);
							
							find = true;
							break;
						}
					}
				}
			}
			if (!find)
			{
				jsonSkill.Add("sourceSide", -1);
				jsonSkill.Add("sourceSlot", -1);
			}
			
			// find target
			Boomlagoon.JSON.JSONArray jsonSkillTargetArray = new Boomlagoon.JSON.JSONArray();
			// Enemy skill targets are searched on side 1 only.
			int side2 = 1;
			for (int i = 0;i < AS_BattleDefine.MAX_BATTLE_SLOT; i ++)
			{
				if (charObject[side2, i] != null)
				{
					AS_BattleCharacterClass battleChar = charObject[side2, i].GetComponent<AS_BattleCharacterClass>();
					foreach(AS_SupportInstance tempInstance in battleChar.superSkillInstanceList)
					{
						if (tempInstance == instance)
						{						
							jsonSkillTargetArray.Add(i);
							break;
						}
					}
				}
			}
			jsonSkill.Add("targetSlot", jsonSkillTargetArray);
			
			jsonEnemySkillArray.Add(jsonSkill);
		}
		jsonObject["enemySkill"] = jsonEnemySkillArray;

		
		Boomlagoon.JSON.JSONArray jsonTeamArray = new Boomlagoon.JSON.JSONArray();
		int teamSide = 0;
		// Empty slots are skipped, so "Slot" records each character's real position; with slots 0
		// and 2 filled the array holds two entries with Slot 0 and Slot 2.
		for (int i = 0;i < AS_BattleDefine.MAX_BATTLE_SLOT; i ++)
		{
			if (charObject[teamSide, i] != null)
			{
				AS_BattleCharacterClass battleChar = charObject[teamSide, i].GetComponent<AS_BattleCharacterClass>();
				
				Boomlagoon.JSON.JSONObject jsonChar = new Boomlagoon.JSON.JSONObject();
				jsonChar.Add("charID", (int)battleChar.charID);
				jsonChar.Add("level",  (int)battleChar.level);
				
				// isLeader and isAssist are written only when true, so a reader should treat a
				// missing key as false.
				if (battleChar == leaderBattleChar)
				{
					jsonChar.Add("isLeader", 1);
				}
				
				if (battleChar == assistBattleChar)
				{
					jsonChar.Add("isAssist", 1);
				}
				
				jsonChar.Add("Slot",	(int)i);
				jsonChar.Add("UID",	(int)battleChar.UID);
				jsonChar.Add("MaxHP",   (int)battleChar.MaxHP);
				jsonChar.Add("HP",      (int)battleChar.HP);
				jsonChar.Add("SP", 	    (int)battleChar.SP);
				jsonChar.Add("charge",    (battleChar.isCharge ? 1:0));
				jsonChar.Add("normalAction",(int)battleChar.normalAction);
				jsonChar.Add("normalSkill", (int)battleChar.normalSkill);
				jsonChar.Add("mode",		(int)battleChar.mode);
				jsonChar.Add("barrier",		(int)battleChar.barrier);
				jsonChar.Add("barrierEffect", (int)battleChar.barrierEffect);
				
				jsonTeamArray.Add(jsonChar);
			}
		}
		jsonObject["team"] = jsonTeamArray;

		// Enemy entries drop the leader and assist markers but add turnActionCount, turnActionMax
		// and nextMove for their pending action.
		Boomlagoon.JSON.JSONArray jsonEnemyArray = new Boomlagoon.JSON.JSONArray();
		for (int i = 0;i < AS_BattleDefine.MAX_BATTLE_SLOT; i ++)
		{
			if (charObject[1, i] != null)
			{
				AS_BattleCharacterClass battleChar = charObject[1, i].GetComponent<AS_BattleCharacterClass>();
				
				Boomlagoon.JSON.JSONObject jsonChar = new Boomlagoon.JSON.JSONObject();
				jsonChar.Add("charID", (int)battleChar.charID);
				jsonChar.Add("level",  (int)battleChar.level);
				jsonChar.Add("Slot",   (int)i);
				jsonChar.Add("UID",	(int)battleChar.UID);
				jsonChar.Add("MaxHP",   (int)battleChar.MaxHP);
				jsonChar.Add("HP",      (int)battleChar.HP);
				jsonChar.Add("SP", 	    (int)battleChar.SP);
				jsonChar.Add("charge",    (battleChar.isCharge ? 1:0));
				jsonChar.Add("normalAction",(int)battleChar.normalAction);
				jsonChar.Add("normalSkill", (int)battleChar.normalSkill);
				jsonChar.Add("mode",		(int)battleChar.mode);
				jsonChar.Add("barrier",		(int)battleChar.barrier);
				jsonChar.Add("barrierEffect", (int)battleChar.barrierEffect);
				jsonChar.Add("turnActionCount", (int)battleChar.turnActionCount);
				jsonChar.Add("turnActionMax", (int)battleChar.turnActionMax);
				jsonChar.Add("nextMove", (int)battleChar.nextMove);
				
				jsonEnemyArray.Add(jsonChar);
			}
		}
		jsonObject["enemy"] = jsonEnemyArray;
		
		// Item
		Boomlagoon.JSON.JSONArray jsonItemCarryArary = new Boomlagoon.JSON.JSONArray();
		// All MAX_BATTLE_ITEM_LIST carry entries are written, empty ones included, so itemCarry
		// and itemUsed must each have at least that many elements.
		for (int i = 0;i < AS_Define.MAX_BATTLE_ITEM_LIST; i ++)
		{
			Boomlagoon.JSON.JSONObject jsonItem = new Boomlagoon.JSON.JSONObject();
			jsonItem.Add("itemID", itemCarry[i].itemID);
			jsonItem.Add("count", itemCarry[i].count);
			
			jsonItemCarryArary.Add(jsonItem);
		}
		jsonObject["itemCarry"] = jsonItemCarryArary;
		
		Boomlagoon.JSON.JSONArray jsonItemUsedArary = new Boomlagoon.JSON.JSONArray();
		for (int i = 0;i < AS_Define.MAX_BATTLE_ITEM_LIST; i ++)
		{
			jsonItemUsedArary.Add(itemUsed[i]);
		}
		jsonObject["itemUsed"] = jsonItemUsedArary;
		
		// reward
		jsonObject["rewardMoney"] = battleReward[AS_RewardType.MONEY];
		jsonObject["rewardSoul"]  = battleReward[AS_RewardType.SOUL];
		jsonObject["rewardExp"]   = battleReward[AS_RewardType.EXP];
		jsonObject["eggGet"]   = eggGet;
		jsonObject["coinGet"]   = coinGet;
		jsonObject["exTicketGet"]   = exTicketGet;
		
		Boomlagoon.JSON.JSONArray jsonTypeEggArary = new Boomlagoon.JSON.JSONArray();
		// The drop and reward lists are written at their current length, so an empty list becomes
		// an empty array.
		for (int i = 0; i < typeEggGet.Count; i ++)
		{
			jsonTypeEggArary.Add(typeEggGet[i]);
		}
		jsonObject["typeEggGet"] = jsonTypeEggArary;
		
		
		Boomlagoon.JSON.JSONArray jsonEggDropArary = new Boomlagoon.JSON.JSONArray();
		for (int i = 0; i < eggDropList.Count; i ++)
		{
			Boomlagoon.JSON.JSONObject jsonEgg = new Boomlagoon.JSON.JSONObject();
			jsonEgg.Add("UID", (int)eggDropList[i].UID);
			jsonEgg.Add("eggID", (int)eggDropList[i].eggID);
			jsonEgg.Add("eggLevel", (int)eggDropList[i].eggLevel);
			jsonEgg.Add("eggSync", (int)eggDropList[i].eggSync);
			jsonEggDropArary.Add(jsonEgg);
		}
		jsonObject["eggDrop"] = jsonEggDropArary;
		
		
		Boomlagoon.JSON.JSONArray jsonItemDropArary = new Boomlagoon.JSON.JSONArray();
		for (int i = 0; i < itemDropList.Count; i ++)
		{
			Boomlagoon.JSON.JSONObject jsonItem = new Boomlagoon.JSON.JSONObject();
			jsonItem.Add("itemID", (int)itemDropList[i].itemID);
			jsonItem.Add("count", (int)itemDropList[i].count);
			jsonItemDropArary.Add(jsonItem);
		}
		jsonObject["itemDrop"] = jsonItemDropArary;
		
		
		Boomlagoon.JSON.JSONArray jsonOverkillArary = new Boomlagoon.JSON.JSONArray();
		for (int i = 0; i < overkillSuccessList.Count; i ++)
		{
			jsonOverkillArary.Add(overkillSuccessList[i]);
		}
		jsonObject["overkillSuccess"] = jsonOverkillArary;
		
				
		// isDecode chooses the output form: true writes the tab-formatted JSON as is, false
		// encrypts it first.
		if (!isDecode)
		{
			// The key, IV and sizes are static settings on AS_BattleProtect and are set again
			// before each use, here and in LoadSnapshotJSONFile, so both places must use identical
			// values for a saved file to decrypt.
			AS_BattleProtect.SetKey(this.debug3);
			AS_BattleProtect.SetIV (this.debug4);
			AS_BattleProtect.keySize = 256;
			AS_BattleProtect.blockSize = 128;
			
			
			string encodeString = AS_BattleProtect.EncryptRJ256(jsonObject.ToTabString());
			
			System.IO.File.WriteAllText(FullPath, encodeString);
		}
		else
		{			
			System.IO.File.WriteAllText(FullPath, jsonObject.ToTabString());
		}
	}

	/// <summary>
	/// Returns true only when a matching snapshot was read and parsed during this call; the load
	/// runs synchronously, so the result is settled on return.
	/// </summary>
	public override bool LoadSnapshot ()
	{					
		// The flags are reset first so a skipped or failed load carries no state over from an
		// earlier attempt.
		snapshotLoaded = false;
		snapshotWait = false;
		snapshotSkipSectionSkill = false;
		
		// Loading needs both the global switch and the quest's isSnapshot flag; without either,
		// the method returns false and leaves the file alone.
		if (AS_GlobalData.Instance.battleSnapshotEnabled && AS_QuestPrediction.Instance.isSnapshot)
		{
			string FullPath = Application.persistentDataPath + SNAPSHOT_FILENAME;
			if (System.IO.File.Exists(FullPath))
			{
				// snapshotWait stays true while the file is processed; LoadSnapshotJSONFile clears
				// it on both of its return paths.
				snapshotWait = true;
				// snapshotDecoded says whether the file is expected as plain or encrypted text and
				// must match the isDecode used when saving.
				LoadSnapshotJSONFile(FullPath, AS_GlobalData.Instance.snapshotDecoded);
			}
		}
		
		return snapshotLoaded;
	}

	/// <summary>
	/// Reads and decodes the file at path, checks its timestamp, then applies it through
	/// ParseSnapshotJSONObject.
	/// </summary>
	private void LoadSnapshotJSONFile (string path, bool isDecode)
	{
		AS_Log.Warning("Load snapshot file:" + path);
		
		StreamReader sr = null;
		// A file that cannot be opened is logged and abandoned, leaving snapshotLoaded false.
		try
		{
			sr = File.OpenText(path);
		}
		catch (Exception ex)
		{
			AS_Log.Error("ERROR: Load file Fail:" + path);
			DebugConsole.Log("ERROR: Load file Fail:" + path);
			DebugConsole.Log("Exception:" + ex.ToString());
			snapshotWait = false;
			return;
		}
		
		string jsonString = sr.ReadToEnd();
		sr.Close();
		sr.Dispose();
		
		string decodeString = String.Empty;
		if (!isDecode)
		{
			AS_BattleProtect.SetKey(this.debug3);
			AS_BattleProtect.SetIV (this.debug4);
			AS_BattleProtect.keySize = 256;
			AS_BattleProtect.blockSize = 128;
			
			decodeString = AS_BattleProtect.DecryptRJ256(jsonString);
		}
		else
		{
			decodeString = jsonString;
		}
		
		Boomlagoon.JSON.JSONObject jsonObject = null;
		
		// Parsing is skipped when decryption yields an empty string.
		if (decodeString != String.Empty)
		{
			jsonObject = Boomlagoon.JSON.JSONObject.Parse(decodeString);
		}
		
		// When the decrypted text is empty or does not parse, the raw file text is parsed instead,
		// so a plain JSON file still loads even when encrypted input was expected.
		if (jsonObject == null)
		{
			jsonObject = Boomlagoon.JSON.JSONObject.Parse(jsonString);	
		}
		
		if (jsonObject != null)
		{
			try
			{
				snapshotLoaded = false;
				Boomlagoon.JSON.JSONValue valueTimestamp = jsonObject.GetValue("timestamp");
				// A missing or non-numeric timestamp leaves snapshotLoaded false, and no error is
				// logged for it.
				if (valueTimestamp != null && valueTimestamp.Type == Boomlagoon.JSON.JSONValueType.Number)
				{
					// The stored number is truncated to int before comparing, and a snapshot with
					// any other timestamp is rejected here.
					if ((int)valueTimestamp.Number == AS_QuestPrediction.Instance.timestamp)
					{
						// snapshotLoaded and snapshotSkipSectionSkill are set only after
						// ParseSnapshotJSONObject returns, so an exception during parsing leaves
						// snapshotLoaded false.
						ParseSnapshotJSONObject(jsonObject);
						snapshotLoaded = true;
						snapshotSkipSectionSkill = true;
					}
					else
					{
						AS_Log.Error("Error : snapshot is not valid");
					}
				}
			}
			catch (Exception e)
			{
				// Exceptions from reading the snapshot are logged and not rethrown, so the caller
				// only sees the false result.
				AS_Log.Error("Exception : Fail to load save file : " + path + "Exception:" + e.ToString());
			}
		}
		else
		{
			AS_Log.Error("ERROR: Fail to load save file: " + path);
		}
		
		// Cleared on success and failure alike so that code waiting on the load can continue.
		snapshotWait = false;
	}
}
