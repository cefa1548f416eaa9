/*
 * Fetches the candidate assist players for a quest from as_get_quest_assist.php. ParseReply
 * refills the fixed AS_GlobalData.assistData array from the reply's "assist" array. It then
 * reorders that array so friends come first and, within the same friend status, lower leader
 * element1 values come first.
 */
using Boomlagoon.JSON;

public class AS_ClientGetQuestAssist : AS_Client
{
	public bool result = false;
	public string promptMsg = "";

	public int UID = 0;

	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_get_quest_assist.php";

		isWaiting = true;
		result = false;
		UID = 0;

		BuildData();

		AddField("pad", UnityEngine.Random.Range(100000,999999));

		SendRequest_2();
	}

	public bool CheckReply()
	{
		return InternalCheckReply(true);		
	}

	protected override bool ParseReply(JSONObject jsonObject)
	{
		foreach (var item in jsonObject)
		{
			if (string.Compare(item.Key, "result", true) == 0)
			{
				result = ((int)item.Value.Number == 0 ? false : true);
			}
			else
			if (string.Compare(item.Key, "serverParseError", true) == 0)
			{
				serverParseError = ((int)item.Value.Number == 0 ? false : true);
			}
			else
			if (string.Compare(item.Key, "versionFail", true) == 0)
			{
				versionFail = ((int)item.Value.Number == 0 ? false : true);
			}
			else
			if (string.Compare(item.Key, "promptMsg", true) == 0)
			{
				promptMsg = item.Value.Str;
			}
			else
			if (string.Compare(item.Key, "UID", true) == 0)
			{
				UID = (int)item.Value.Number;
			}
			else
			if (string.Compare(item.Key, "serverTS", true) == 0)
			{
				uint serverTS = (uint)item.Value.Number;
				AS_GlobalData.Instance.UpdateServerTime(serverTS, false);
			}
			else
			if (string.Compare(item.Key, "assist", true) == 0)
			{
				// ResetAllAssist runs before the array check, so an "assist" value that is not an
				// array leaves every slot reset and skips the sort.
				AS_GlobalData.Instance.ResetAllAssist();
				int count = 0;
				if (item.Value.Type == JSONValueType.Array)
				{
					foreach (JSONValue assistValue in item.Value.Array)
					{
						// At most MAX_ASSIST_LIST entries are filled, in reply order. Non-object
						// elements do not use up a slot.
						if (count >= AS_Define.MAX_ASSIST_LIST)
						{
							break;
						}
												
						if (assistValue.Type == JSONValueType.Object)
						{
							AS_GlobalData.Instance.ParseAssistDataJSONObject(assistValue.Obj, AS_GlobalData.Instance.assistData[count]);
							count++;
						}
					}

					// Sort 'Friend First and Element based'
					for (int i = 0; i < AS_GlobalData.Instance.assistData.Length; i++)
					{
						for (int j = i+1; j < AS_GlobalData.Instance.assistData.Length; j++)
						{
							int CharID_i = AS_GlobalData.Instance.assistData[i].data.leaderChar.ID;
							int CharID_j = AS_GlobalData.Instance.assistData[j].data.leaderChar.ID;

							if ((AS_GlobalData.Instance.assistData[i].friend == true  && AS_GlobalData.Instance.assistData[j].friend == false) ||
							    (CharID_j == 0))
							{
								continue;
							}

							bool SwapFlag = false;

							if (AS_GlobalData.Instance.assistData[i].friend == false && AS_GlobalData.Instance.assistData[j].friend == true)
							{
								SwapFlag = true;
							}
							else
							{
								if (AS_CharacterTable.Instance.characterTable[CharID_i].element1 > AS_CharacterTable.Instance.characterTable[CharID_j].element1)
								{
									SwapFlag = true;
								}
							}

							if (SwapFlag == true)
							{
								AS_AssistData tempData = AS_GlobalData.Instance.assistData[i];
								AS_GlobalData.Instance.assistData[i] = AS_GlobalData.Instance.assistData[j];
								AS_GlobalData.Instance.assistData[j] = tempData;
							}
						}
					}
				}				
			}
		}
		return result;
	}
}
