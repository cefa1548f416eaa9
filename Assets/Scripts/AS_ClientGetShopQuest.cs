/*
 * Fetches the shop's quest offers and fills QuestList with one entry for each object element of
 * the reply's "list" array that carries a quest object. Execute resets result and QuestList before
 * sending, and ParseReply reads the status keys and the list in whatever order they arrive.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Fetches the quests on sale in the shop into QuestList: each with its price in magic stones,
/// the runs bought (count) and allowed (countMax), and the quest itself.
/// </summary>
public class AS_ClientGetShopQuest : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public List<AS_ShopQuestInfo> QuestList = new List<AS_ShopQuestInfo>();

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_shop_quest.php";
		isWaiting = true;
		result = false;
		// This makes a new list rather than clearing the old one, so a reference kept from an
		// earlier call still holds its old rows.
		QuestList = new List<AS_ShopQuestInfo>();
		BuildData();
		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(false);
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare(pair.Key, "result", true) == 0)
				result = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "serverParseError", true) == 0)
				serverParseError = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "versionFail", true) == 0)
				versionFail = ((int)pair.Value.Number != 0);
			else if (string.Compare(pair.Key, "promptMsg", true) == 0)
				promptMsg = pair.Value.Str;
			else if (string.Compare(pair.Key, "list", true) == 0 && pair.Value.Type == JSONValueType.Array)
			{
				// Rows are appended in reply order.
				foreach (JSONValue infoValue in pair.Value.Array)
				{
					if (infoValue.Type != JSONValueType.Object)
						continue;
					AS_ShopQuestInfo info = new AS_ShopQuestInfo();
					// Unknown keys are skipped, and a missing count, countMax or magicStone keeps
					// whatever a new AS_ShopQuestInfo starts with.
					foreach (KeyValuePair<string, JSONValue> field in infoValue.Obj)
					{
						if (string.Compare(field.Key, "count", true) == 0)
							info.count = (int)field.Value.Number;
						else if (string.Compare(field.Key, "countMax", true) == 0)
							info.countMax = (int)field.Value.Number;
						else if (string.Compare(field.Key, "magicStone", true) == 0)
							info.magicStone = (int)field.Value.Number;
						else if (string.Compare(field.Key, "quest", true) == 0 && field.Value.Type == JSONValueType.Object)
						{
							// A repeated quest key replaces the earlier quest with a newly parsed
							// one.
							info.quest = new AS_QuestInfo();
							AS_QuestInfoTable.Instance.ParseQuestInfoJSONObject(field.Value.Obj, info.quest);
						}
					}
					// A row without its quest cannot be shown, so it is dropped.
					if (info.quest != null)
						QuestList.Add(info);
				}
			}
		}
		// QuestList is filled even when result is false, so callers must check the return value.
		return result;
	}
}
