/*
 * Asks the server to start a quest and stores the returned prediction data. Execute posts the
 * quest, mode and raid IDs along with the current party's characters and levels, the leader's
 * position and the chosen assist player. ParseReply reads the result, messages, UID and the new
 * stamina and energy, fetching each key directly and checking its type. On success it loads
 * AS_QuestPrediction from the reply. When battle snapshots are enabled, it also writes the whole
 * reply to a file under persistentDataPath.
 */
using System.IO;
using Boomlagoon.JSON;

public class AS_ClientEnterQuest : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public string errorMsg = "";
	int UID = 0;	

	public void Execute(int questID, int mode, int ownerUID, int raidUID, int energyUse)
	{
		InternalExecute(questID, mode, ownerUID, raidUID, energyUse);
	}

	void InternalExecute(int questID, int mode, int ownerUID, int raidUID, int energyUse)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_enter_quest.php";

		isWaiting = true;
		result = false;
		UID = 0;

		BuildData();

		AddField("questID", questID);
		AddField("pad", UnityEngine.Random.Range(100000,999999));
		AddField("mode", mode);

		AddField("ownerUID", ownerUID);
		AddField("raidUID", raidUID);		

		AddField("energyUse", energyUse);

		// index counts only non-empty slots, so the fields charID0, charID1 and so on are packed
		// with no gaps.
		int index = 0;

		int leaderIndex = -1;
		int leaderSlotIndex = AS_GlobalData.Instance.curParty;
		// charLeader is compared with slotIndex below, so it is used as a slot position.
		// leaderIndex becomes that slot's packed position. For example, slots 0 and 2 filled with
		// charLeader 2 gives leaderIndex 1. It stays -1 if that slot is empty.
		int leaderUID = AS_GlobalData.Instance.partyData[leaderSlotIndex].charLeader;

		for (int slotIndex = 0; slotIndex < AS_BattleDefine.MAX_BATTLE_SLOT; slotIndex++)
		{
			int charUID = AS_GlobalData.Instance.partyData[leaderSlotIndex].charUID[slotIndex];
			if (charUID > 0)
			{
				// charData is dereferenced without a check, so every UID above 0 in the party must
				// resolve through FindCharByUID.
				AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(charUID);
				if (leaderUID == slotIndex)
				{
					leaderIndex = index;
				}
				AddField("charID" + index.ToString(), charData.ID);
				AddField("charLevel" + index.ToString(), charData.level);
				index++;
			}
		}

		AddField("leaderIndex", leaderIndex);

		// Without an assist, all three friend fields are sent as 0, so the server always receives
		// the same field set.
		if (AS_GlobalData.Instance.curAssist != null)
		{
			AddField("friendPlayerUID", AS_GlobalData.Instance.curAssist.data.UID);
			AddField("friendCharID", AS_GlobalData.Instance.curAssist.data.leaderChar.ID);
			AddField("friendCharLevel", AS_GlobalData.Instance.curAssist.data.leaderChar.level);
		} else {
			AddField("friendPlayerUID", 0);
			AddField("friendCharID", 0);
			AddField("friendCharLevel", 0);
		}

		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(true);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{	
		// The prediction is cleared at the start and again before the result check. A failed reply
		// therefore always leaves AS_QuestPrediction empty.
		AS_QuestPrediction.Instance.Reset();

		JSONValue val = null;

		val = jsonObject.GetValue("result");
		// Each key is read only when present and of the expected JSON type; otherwise the field
		// keeps the value set in InternalExecute or an earlier reply.
		if (val != null && val.Type == JSONValueType.Number)
		{
			result = ((int)val.Number == 0 ? false : true);			
		}

		val = jsonObject.GetValue("versionFail");
		if (val != null && val.Type == JSONValueType.Number)
		{
			versionFail = ((int)val.Number == 0 ? false : true);
		}
	
		val = jsonObject.GetValue("promptMsg");
		if (val != null && val.Type == JSONValueType.String)
		{
			promptMsg = val.Str;
		}

		val = jsonObject.GetValue("errorMsg");
		if (val != null && val.Type == JSONValueType.String)
		{
			errorMsg = val.Str;
		}

		val = jsonObject.GetValue("UID");
		if (val != null && val.Type == JSONValueType.Number)
		{
			UID = (int)val.Number;
		}

		val = jsonObject.GetValue("newStamina");
		if (val != null && val.Type == JSONValueType.Number)
		{
			AS_GlobalData.Instance.playerData.stamina = (float)val.Number;
		}

		val = jsonObject.GetValue("newEnergy");
		if (val != null && val.Type == JSONValueType.Number)
		{
			AS_GlobalData.Instance.playerData.energy = (float)val.Number;
		}

		AS_QuestPrediction.Instance.Reset();

		if (result)
		{
			AS_QuestPrediction.Instance.ParsePredictionJSONObject(jsonObject);		

			if (AS_GlobalData.Instance.battleSnapshotEnabled)
			{
				// PREDICTION_SAVE is appended directly to persistentDataPath, so it must supply
				// its own path separator. WriteAllText replaces any earlier snapshot.
				string filePath = UnityEngine.Application.persistentDataPath + AS_QuestPrediction.PREDICTION_SAVE;

				// By default the tab-formatted reply is encrypted with the key and IV held by
				// AS_QuestPrediction, using a 256-bit key and 128-bit block size set just before
				// the call. When snapshotDecoded is true, the plain text is written instead.
				if (AS_GlobalData.Instance.snapshotDecoded == false)
				{
					AS_BattleProtect.SetKey(AS_QuestPrediction.Instance.SAVE_KEY);
					AS_BattleProtect.SetIV(AS_QuestPrediction.Instance.SAVE_IV);
					AS_BattleProtect.keySize = 256;
					AS_BattleProtect.blockSize = 128;
					string encryptContent = AS_BattleProtect.EncryptRJ256(jsonObject.ToTabString());
					File.WriteAllText(filePath, encryptContent);
				} else {
					File.WriteAllText(filePath, jsonObject.ToTabString());
				}
			}
		}

		AS_GlobalData.Instance.isDirty = true;

		return result;
	}
}
