/*
 * Fetches the open event quests and puts them into AS_GlobalData.eventList, parsing each one with
 * AS_QuestInfoTable.ParseQuestInfoJSONObject. Execute remembers afterID; ParseReply uses it to
 * decide between replacing the list and appending to it. A patchTS in the reply is stored as well.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

/// <summary>
/// Fetches the event quests that are open now into AS_GlobalData.eventList (afterID 0 replaces
/// the list). The reply may also carry a new patchTS; backTitle is read by the base.
/// </summary>
public class AS_ClientGetAllEventInfo : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	int afterID = 0;

	public void Execute(int afterID)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_all_event_info.php";
		isWaiting = true;
		result = false;
		// Kept so that ParseReply can tell a full reload from an incremental one.
		this.afterID = afterID;
		BuildData();
		AddField("afterID", afterID);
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
			else if (string.Compare(pair.Key, "patchTS", true) == 0)
				AS_GlobalData.Instance.patchTS = (uint)pair.Value.Number;
			else if (string.Compare(pair.Key, "event", true) == 0 && pair.Value.Type == JSONValueType.Array)
			{
				// The clear happens only when an event array arrives, so a reply without one
				// leaves the old list in place. With a nonzero afterID the quests are appended to
				// the existing ones.
				if (afterID == 0)
					AS_GlobalData.Instance.eventList.Clear();
				foreach (JSONValue questValue in pair.Value.Array)
				{
					// Elements that are not objects are skipped.
					if (questValue.Type == JSONValueType.Object)
					{
						AS_QuestInfo quest = new AS_QuestInfo();
						AS_QuestInfoTable.Instance.ParseQuestInfoJSONObject(questValue.Obj, quest);
						AS_GlobalData.Instance.eventList.Add(quest);
					}
				}
			}
		}
		return result;
	}
}
