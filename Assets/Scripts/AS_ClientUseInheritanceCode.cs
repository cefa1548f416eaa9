/*
 * Redeems an inheritance code by sending the new UID, the code and the password, and on success
 * replaces the local player state with what the server returns. ParseReply writes UID, creation
 * time, checksum and quest lists into AS_GlobalData as it reads them. It applies the player object
 * and clears mail, gifts, counters and lock data only when result is true. It then saves base data
 * when the UID is non-zero and marks the global data loaded and dirty.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections;
using System.Collections.Generic;
using System;

public class AS_ClientUseInheritanceCode : AS_Client
{
	public bool result = false;
	public string promptMsg = "";
	public int UID = 0;
	public int deletedGiftUID = 0;
	public int money = 0;
	public int magicStone = 0;
	public int friendPoint = 0;
	public int charID = 0;
	public int charCount = 0;
	public int item = 0;
	public int itemCount = 0;
	public int gachaTicket = 0;
	public int staminaTicket = 0;
	public int continueTicket = 0;

	public void Execute (int newUID, int inheritanceCode, int password)
	{
		url = AS_GlobalData.Instance.serverPath + "/as_use_inheritance_code.php";
		isWaiting = true;
		result = false;
		UID = 0;
		BuildData();
		AddField("newUID", newUID);
		AddField("code", inheritanceCode);
		AddField("password", password);
		SendRequest_2();
	}
	
	public bool CheckReply()
	{
		return base.InternalCheckReply();
	}
	
	override protected bool ParseReply(JSONObject jsonObject)
	{
		JSONObject playerObj = null;
		foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
		{
			if (string.Compare (pair.Key, "result", true) == 0) {
		        result = (((int)pair.Value.Number)==0?false:true);
		      } else if (string.Compare (pair.Key, "serverParseError", true) == 0) {
		        serverParseError = (((int)pair.Value.Number)==0?false:true);
		      } else if (string.Compare (pair.Key, "versionFail", true) == 0) {
		        versionFail = (((int)pair.Value.Number)==0?false:true);
		      } else if (string.Compare (pair.Key, "promptMsg", true) == 0) {
		        promptMsg = pair.Value.Str;
		      } else if (string.Compare (pair.Key, "newUID", true) == 0) {
		        AS_GlobalData.Instance.playerData.UID = (int)pair.Value.Number;
		      } else if (string.Compare (pair.Key, "creationTime", true) == 0) {
		        AS_GlobalData.Instance.playerData.creationTime = (uint)pair.Value.Number;
		      } else if (string.Compare (pair.Key, "checksum", true) == 0) {
		        AS_GlobalData.Instance.playerData.checksum = (uint)pair.Value.Number;
		      } else if (string.Compare (pair.Key, "player", true) == 0) {
		        // Player data is kept here and applied after all keys are read, only if "result" is true.
		        playerObj = pair.Value.Obj;
		      } else if (string.Compare (pair.Key, "questClear", true) == 0 && pair.Value.Type == JSONValueType.Array) {
		        // Both quest collections are rebuilt from the array, with each numeric id stored
		        // as key and value in each; entries that are not numbers are skipped.
		        AS_GlobalData.Instance.questClearData.Clear ();
		        AS_GlobalData.Instance.questNewData.Clear ();
		        
		        IEnumerator<JSONValue> it = pair.Value.Array.GetEnumerator ();
		        while (it.MoveNext ()) {
		          if (it.Current.Type == JSONValueType.Number) {
		            int qid = (int)it.Current.Number;
		            AS_GlobalData.Instance.questClearData.Add (qid, qid);
		            AS_GlobalData.Instance.questNewData.Add (qid, qid);
		          }
		        }
		      }
		}
	
		// Running this after the loop means the outcome does not depend on whether "player" comes
		// before or after "result" in the reply.
		if (result && playerObj != null) {
			AS_GlobalData.Instance.ParsePlayerJSONObject (playerObj);
		}

		if (result)
		{
			// clear database
			AS_GlobalData.Instance.mailList.Clear();
			AS_GlobalData.Instance.giftList.Clear();
			AS_GlobalData.Instance.giftCount = 0;
			AS_GlobalData.Instance.newMailCount = 0;
			AS_GlobalData.Instance.friendRequest = 0;
			AS_GlobalData.Instance.charLockData.Clear();
			
			// save
			if (AS_GlobalData.Instance.playerData.UID != 0)
			{
				AS_GlobalData.Instance.SaveBaseData(AS_GlobalData.Instance.GetBaseDataPath());
			}
			else
			{
				AS_Log.Error("ERROR: CHECK: AS_ClientNewPlayer with UID == 0");
			}		
			
			// loaded
			AS_GlobalData.Instance.baseLoaded = true;
			AS_GlobalData.Instance.loaded = true;
			AS_GlobalData.Instance.isDirty = true;
		}
		
		return result;	
	}
}
