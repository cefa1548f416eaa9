/*
 * Reports the end of a quest battle to the server and writes the reply into the shared
 * AS_GlobalData state. Execute clears this object's reward fields, the raid and point-event
 * globals and the character list. It then posts the battle outcome, item usage, overkill list and
 * raid details to as_complete_quest.php. ParseReply, the override of the AS_Client hook, reads
 * every key of the reply JSON. It overwrites player totals, inventories and event data in
 * AS_GlobalData and fills the per-call reward fields here. Callers run Execute and then poll
 * CheckReply.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AS_ClientCompleteQuest : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public string errorMsg = "";

	public int UID = 0;

	/// <summary>
	/// These hold the amounts gained in this quest as reported by the server; the new totals
	/// (newMoney, newSoul, newExp) go straight into playerData instead.
	/// </summary>
	public int addMoney = 0;
	public int addSoul = 0;
	public int addExp = 0;

	public int rewardItemID = 0;
	public int rewardItemCount = 0;

	public int rewardExGachaTicketID = 0;
	public int rewardExGachaTicketCount = 0;

	public int rewardCharID = 0;

	/// <summary>
	/// The firstReward* fields come from the reply's "firstReward" object and are kept separate
	/// from the "reward" object's fields above.
	/// </summary>
	public int firstRewardMagicStone = 0;

	public int firstRewardItemID = 0;
	public int firstRewardItemCount = 0;

	public int firstRewardExGachaTicketID = 0;
	public int firstRewardExGachaTicketCount = 0;

	public int firstRewardCharID = 0;

	public int bossPointAdded = 0;
	public int totalBossPoint = 0;

	/// <summary>
	/// Captured before the request is sent, so it reflects the clear state from before this
	/// completion; ParseReply turns it into isFirstClear.
	/// </summary>
	public bool isAlreadyClear = false;

	/// <summary>
	/// Holds the characters parsed from "newCharacter" in the current reply; they are only copied
	/// into global storage when the reply's result is true.
	/// </summary>
	public List<AS_CharData> charList = new List<AS_CharData>();

	public void Execute(int questID, int timestamp, int success, int totalContinue, int assistPlayerUID, int moneyDrop, int soulDrop, int[] itemUsed, List<int> overkillSuccessList, int ownerUID, int raidUID, int bossDamage, int mode, float battleTime, bool timeout)
	{
		InternalExecute(questID, timestamp, success, totalContinue, assistPlayerUID, moneyDrop, soulDrop, itemUsed, overkillSuccessList, ownerUID, raidUID, bossDamage, mode, battleTime, timeout);
	}

	/// <summary>
	/// Every reset below happens before the request goes out, so each reply starts from zeroed
	/// fields. Values the server omits then read as 0 instead of carrying over from an earlier
	/// quest.
	/// </summary>
	void InternalExecute(int questID, int timestamp, int success, int totalContinue, int assistPlayerUID, int moneyDrop, int soulDrop, int[] itemUsed, List<int> overkillSuccessList, int ownerUID, int raidUID, int bossDamage, int mode, float battleTime, bool timeout)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_complete_quest.php";

		isWaiting = true;
		result = false;
		UID = 0;

		addMoney = 0;
		addSoul = 0;
		addExp = 0;

		// The raid globals are zeroed here so that a reply without raid keys leaves them at 0.
		AS_GlobalData.Instance.newRaidQuestUID = 0;
		AS_GlobalData.Instance.newRaidBossHP = 0;
		AS_GlobalData.Instance.newRaidLevel = 0;
		AS_GlobalData.Instance.raidQuestComplete = 0;

		// This must run before the reply is parsed, because the reply may update the clear data
		// this check reads.
		isAlreadyClear = AS_GlobalData.Instance.CheckQuestClear(questID);

		// The reward fields and the boss point fields are reset here, so a reply omitting them
		// does not keep earlier values.
		rewardItemID = 0;
		rewardItemCount = 0;
		rewardExGachaTicketID = 0;
		rewardExGachaTicketCount = 0;
		rewardCharID = 0;
		firstRewardMagicStone = 0;
		firstRewardItemID = 0;
		firstRewardItemCount = 0;
		firstRewardExGachaTicketID = 0;
		firstRewardExGachaTicketCount = 0;
		firstRewardCharID = 0;
		bossPointAdded = 0;
		totalBossPoint = 0;

		// Only the Get and OverKill point-event values are zeroed; PointEventPoint and
		// PointEventRank keep their last values if the reply omits them.
		AS_GlobalData.Instance.PointEventGet = 0;
		AS_GlobalData.Instance.PointEventOverKill = 0;

		charList.Clear();

		BuildData();

		AddField("questID", questID.ToString());
		AddField("timestamp", timestamp.ToString());
		AddField("success", success);
		AddField("totalContinue", totalContinue);
		AddField("assistPlayerUID", assistPlayerUID);
		AddField("moneyDrop", moneyDrop);
		AddField("soulDrop", soulDrop);
		// UnityEngine.Random.Range with int arguments excludes the upper bound, so the value is in
		// 100000–999998.
		AddField("pad", UnityEngine.Random.Range(100000,999999));

		// The IDs come from the global itemCarryID and the counts from itemUsed, paired by index.
		// For example, i = 0 sends usedItemID0 = itemCarryID[0] and usedItemCount0 = itemUsed[0].
		// itemUsed must hold at least MAX_BATTLE_ITEM_LIST entries, or the index throws.
		for (int i = 0; i < AS_Define.MAX_BATTLE_ITEM_LIST; i++)
		{
			int itemID = AS_GlobalData.Instance.itemCarryID[i];
			AddField("usedItemID" + i.ToString(), itemID);
			AddField("usedItemCount" + i.ToString(), itemUsed[i]);
		}

		AddFieldIntList("overkillSuccessList", overkillSuccessList);

		AddField("ownerUID", ownerUID);
		AddField("raidUID", raidUID);
		AddField("bossDamage", bossDamage);
		AddField("mode", mode);
		AddField("battleTime", battleTime);
		AddField("recordPlayerUID" , AS_GlobalData.Instance.recordPlayerUID);
		// The bool is sent as 1 or 0, matching how this client reads the reply's boolean keys as
		// nonzero numbers.
		AddField("timeout" , timeout == true ? 1 : 0);

		SendRequest_2();
	}

	public bool CheckReply()
	{
		// Passes true, as EnterQuest and GetQuestAssist do; the friend clients pass false.
		return InternalCheckReply(true);
	}

	/// <summary>
	/// Keys are matched case-insensitively in one if/else chain, and unknown keys are ignored.
	/// Because "result" may arrive after other keys, everything that depends on it is done after
	/// the loop.
	/// </summary>
	protected override bool ParseReply(JSONObject jsonObject)
	{
		// -1 marks "not sent"; the reply values are applied only after the loop. A server value of
		// exactly -1 is therefore never applied.
		float tempStamina = -1.0f;
		float tempEnergy = -1.0f;

		foreach (var item in jsonObject)
		{
			if (string.Compare(item.Key, "result", true) == 0)
			{
				// The number is truncated to int before the test, so 0.5 reads as false and any
				// value of 1 or more reads as true.
				result = ((int)item.Value.Number == 0 ? false : true);
			}
			else
			if (string.Compare(item.Key, "serverParseError", true) == 0)
			{
				serverParseError = ((int)item.Value.Number == 0 ? false : true);
			}
			else
			if (string.Compare(item.Key, "promptMsg", true) == 0)
			{
				promptMsg = item.Value.Str;
			}
			else
			if (string.Compare(item.Key, "versionFail", true) == 0)
			{
				versionFail = ((int)item.Value.Number == 0 ? false : true);
			}
			else	
			if (string.Compare(item.Key, "errorMsg", true) == 0)
			{
				errorMsg = item.Value.Str;
			}
			else
			if (string.Compare(item.Key, "UID", true) == 0)
			{
				UID = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "serverTS", true) == 0)
			{
				// Converted to uint before UpdateServerTime; a negative number would not keep its
				// sign.
				uint serverTS = (uint)item.Value.Number;
				AS_GlobalData.Instance.UpdateServerTime(serverTS, false);
			}
			else
			if (string.Compare(item.Key, "newMoney", true) == 0)
			{
				AS_GlobalData.Instance.playerData.playerMoney = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "newSoul", true) == 0)
			{
				AS_GlobalData.Instance.playerData.soul = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "newExp", true) == 0)
			{
				AS_GlobalData.Instance.playerData.playerExp = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "addMoney", true) == 0)
			{
				addMoney = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "addSoul", true) == 0)
			{
				addSoul = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "addExp", true) == 0)
			{
				addExp = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "newRank", true) == 0)
			{
				AS_GlobalData.Instance.playerData.playerRank = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "newMagicStone", true) == 0)
			{
				AS_GlobalData.Instance.playerData.magicStone = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "newFreeMagicStone", true) == 0)
			{
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "newFriendPoint", true) == 0)
			{
				AS_GlobalData.Instance.playerData.friendPoint = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "maxStamina", true) == 0)
			{
				AS_GlobalData.Instance.playerData.maxStamina = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "stamina", true) == 0)
			{
				tempStamina = (float)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "maxEnergy", true) == 0)
			{
				AS_GlobalData.Instance.playerData.maxEnergy = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "energy", true) == 0)
			{
				tempEnergy = (float)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "maxCost", true) == 0)
			{
				AS_GlobalData.Instance.playerData.maxCost = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "friendLimit", true) == 0)
			{
				AS_GlobalData.Instance.playerData.friendListLimit = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "reward", true) == 0)
			{
				// Only the listed keys are read; a key missing from the object keeps the 0 set in
				// InternalExecute.
				foreach (var reward in item.Value.Obj)
				{
					if (string.Compare(reward.Key, "itemID", true) == 0)
					{
						rewardItemID = (int)reward.Value.Number;
					}
					else
					if (string.Compare(reward.Key, "itemCount", true) == 0)
					{
						rewardItemCount = (int)reward.Value.Number;
					}
					else
					if (string.Compare(reward.Key, "exGachaTicketID", true) == 0)
					{
						rewardExGachaTicketID = (int)reward.Value.Number;
					}
					else
					if (string.Compare(reward.Key, "exGachaTicketCount", true) == 0)
					{
						rewardExGachaTicketCount = (int)reward.Value.Number;
					}
					else
					if (string.Compare(reward.Key, "charID", true) == 0)
					{
						rewardCharID = (int)reward.Value.Number;
					}
				}
			}
			else
			if (string.Compare(item.Key, "firstReward", true) == 0)
			{
				foreach (var firstReward in item.Value.Obj)
				{
					if (string.Compare(firstReward.Key, "magicStone", true) == 0)
					{
						firstRewardMagicStone = (int)firstReward.Value.Number;
					}
					else
					if (string.Compare(firstReward.Key, "itemID", true) == 0)
					{
						firstRewardItemID = (int)firstReward.Value.Number;
					}
					else
					if (string.Compare(firstReward.Key, "itemCount", true) == 0)
					{
						firstRewardItemCount = (int)firstReward.Value.Number;
					}
					else
					if (string.Compare(firstReward.Key, "exGachaTicketID", true) == 0)
					{
						firstRewardExGachaTicketID = (int)firstReward.Value.Number;
					}
					else
					if (string.Compare(firstReward.Key, "exGachaTicketCount", true) == 0)
					{
						firstRewardExGachaTicketCount = (int)firstReward.Value.Number;
					}
					else
					if (string.Compare(firstReward.Key, "charID", true) == 0)
					{
						firstRewardCharID = (int)firstReward.Value.Number;
					}
				}
			}
			else
			if (string.Compare(item.Key, "newCharacter", true) == 0)
			{
				// Non-array values and non-object elements are skipped. Each parsed character goes
				// into a new AS_CharData appended to charList.
				if (item.Value.Type == JSONValueType.Array)
				{
					foreach (JSONValue charValue in item.Value.Array)
					{
						if (charValue.Type == JSONValueType.Object)
						{
							AS_CharData newCharData = new AS_CharData();
							AS_GlobalData.Instance.ParseCharDataJSONObject(charValue.Obj, newCharData);
							charList.Add(newCharData);
						}
					}
				}
			}
			else
			if (string.Compare(item.Key, "charDataTS", true) == 0)
			{
				AS_GlobalData.Instance.charDataTS = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "item", true) == 0)
			{
				// The list is cleared before the type check, so an "item" key whose value is not
				// an object leaves itemData empty.
				AS_GlobalData.Instance.itemData.Clear();
				if (item.Value.Type == JSONValueType.Object)
				{
					AS_GlobalData.Instance.ParseItemList(item.Value.Obj);
				}
			}
			else
			if (string.Compare(item.Key, "exGachaTicket", true) == 0)
			{
				// Same pattern as "item": cleared first and refilled only from an object value.
				AS_GlobalData.Instance.exGachaTicket.Clear();
				if (item.Value.Type == JSONValueType.Object)
				{
					AS_GlobalData.Instance.ParseExGachaTicketList(item.Value.Obj);
				}
			}
			else
			if (string.Compare(item.Key, "exGachaTicketID", true) == 0)
			{
				AS_GlobalData.Instance.questExGachaTicketID = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "exGachaTicketAdded", true) == 0)
			{
				AS_GlobalData.Instance.questExGachaTicketAdded = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "reloadEventList", true) == 0)
			{
				AS_GlobalData.Instance.reloadEventList = ((int)item.Value.Number == 0 ? false : true);
			}
			else
			if (string.Compare(item.Key, "pointEventPoint", true) == 0)
			{
				AS_GlobalData.Instance.PointEventPoint = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "pointEventGet", true) == 0)
			{
				AS_GlobalData.Instance.PointEventGet = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "pointEventOverKill", true) == 0)
			{
				AS_GlobalData.Instance.PointEventOverKill = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "pointEventRank", true) == 0)
			{
				AS_GlobalData.Instance.PointEventRank = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "newRaidQuestUID", true) == 0)
			{
				AS_GlobalData.Instance.newRaidQuestUID = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "newRaidBossHP", true) == 0)
			{
				AS_GlobalData.Instance.newRaidBossHP = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "newRaidLevel", true) == 0)
			{
				AS_GlobalData.Instance.newRaidLevel = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "ownerUID", true) == 0)
			{
				// IGNORE
			}
			else
			if (string.Compare(item.Key, "raidUID", true) == 0)
			{
				// IGNORE
			}
			else
			if (string.Compare(item.Key, "raidQuestComplete", true) == 0)
			{
				AS_GlobalData.Instance.raidQuestComplete = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "bossPointAdded", true) == 0)
			{
				bossPointAdded = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "totalBossPoint", true) == 0)
			{
				totalBossPoint = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "raidQuest", true) == 0)
			{
				if (item.Value.Type == JSONValueType.Object)
				{
					// Reset before parsing so fields absent from this raidQuest object do not keep
					// values from an earlier raid.
					AS_GlobalData.Instance.raidQuestInfo.Reset();
					AS_RaidBossInfoTable.ParseRaidBossInfoJSONObject(item.Value.Obj, AS_GlobalData.Instance.raidQuestInfo);
				}
			}
		}

		// Doing this after the loop makes it independent of key order. A reply without a true
		// result leaves charList filled but stores nothing globally, and it leaves isFirstClear
		// unchanged.
		if (result)
		{
			foreach (AS_CharData charData in charList)
			{
				AS_GlobalData.Instance.StoreNewCharacter(charData);
			}
			// For example, a quest not cleared before this run gives isAlreadyClear false, so
			// isFirstClear becomes true.
			AS_GlobalData.Instance.isFirstClear = !isAlreadyClear;
		}

		if (tempStamina != -1.0f)
		{
			AS_GlobalData.Instance.playerData.stamina = tempStamina;
		}

		if (tempEnergy != -1.0f)
		{
			AS_GlobalData.Instance.playerData.energy = tempEnergy;
		}

		// Set on every parsed reply, whether or not result is true.
		AS_GlobalData.Instance.isDirty = true;

		return result;
	}
}
