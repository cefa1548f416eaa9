/*
 * Redeems a rescue code with the server and may replace the local account with one returned under
 * backendInheritance. ParseReply reads the outcome keys, hands an inheritance object to
 * ParseInheritanceObject, then runs ParseDebugData over the same reply. ParseDebugData is public
 * and static and is also called by AS_ClientItemCode. It rewrites the global server, event and
 * patch paths, the notice and the battle debug panel flag from debug keys, and reports whether any
 * counted key was present.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections;
using System.Security.Cryptography;
using System;

public class AS_ClientUseRescueCode : AS_Client {

	/******** Attribute ********/
	public bool result = false;
	public string promptMsg = "";
	public int  UID = 0;
	public bool isBackendInheritance = false;
	public bool isBackendInheritanceProcessed = false;
	public int inheritanceUID = 0;
	public bool isBackToTitle = false;
	
	/******** Function ********/
	public AS_ClientUseRescueCode() {
	}

	/// <summary>
	/// Only result and UID are reset, so the inheritance fields and isBackToTitle keep any value
	/// from an earlier reply on this instance. BuildData precedes the AddField calls that attach
	/// the code and process.
	/// </summary>
	public void Execute( string ItemCode, int process )
	{
		url = AS_GlobalData.Instance.serverPath + "/as_use_rescue_code.php";
		isWaiting = true;		
		result = false;
		UID = 0;
        BuildData();
        AddField("code", ItemCode);
		AddField( "process", process );
		SendRequest_2();
	}

	public bool CheckReply()
	{
	    return InternalCheckReply();
	}
	
	/// <summary>
	/// Keys match case-insensitively and unknown keys are ignored. backendInheritance is acted on
	/// only when its value is a JSON object.
	/// </summary>
	protected override bool ParseReply( JSONObject jsonObject )
	{
		foreach( System.Collections.Generic.KeyValuePair<string, JSONValue> shopTableItem in jsonObject )
		{
			if( string.Compare( shopTableItem.Key, "result", true ) == 0 )
			{
				result = ((int)(shopTableItem.Value.Number)==0) ? false : true;
			}
			else if( string.Compare( shopTableItem.Key, "serverParseError", true ) == 0 )
			{
				serverParseError = ((int)(shopTableItem.Value.Number)==0) ? false : true;
			}
			else if( string.Compare( shopTableItem.Key, "versionFail", true ) == 0 )
			{
				versionFail = ((int)(shopTableItem.Value.Number)==0) ? false : true;
			}
			else if( string.Compare( shopTableItem.Key, "promptMsg", true ) == 0 )
			{
				promptMsg = shopTableItem.Value.Str;
			}
			else if( string.Compare( shopTableItem.Key, "UID", true ) == 0 )
			{
				UID = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "backendInheritance", true ) == 0 && shopTableItem.Value.Type == JSONValueType.Object )
			{
				isBackendInheritance = true;
				JSONObject shopInnerTable = shopTableItem.Value.Obj;
				ParseInheritanceObject( shopInnerTable );
			}
		}
		if( ParseDebugData( jsonObject ) ) isBackToTitle = true;
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}

	/// <summary>
	/// Matching keys are applied in reply order, so a later key can undo an earlier one. For
	/// example, debugReset after debugServer clears the debug paths just set and calls
	/// InitServerPath.
	/// </summary>
	public static bool ParseDebugData( JSONObject jsonObject )
	{
		bool haveDebugData = false;
		foreach( System.Collections.Generic.KeyValuePair<string, JSONValue> debugTableItem in jsonObject )
		{
			if( string.Compare( debugTableItem.Key, "debugServer", true ) == 0 )
			{
				haveDebugData = true;
				string debugPath = debugTableItem.Value.Str;
				// A non-empty value is used as a host name. The server path becomes the http
				// scheme, that host and /asserver, and the event path the same with /asevent; both
				// also replace the live paths. An empty value clears them and calls InitServerPath
				// instead.
				if( debugPath != "" )
				{
					AS_GlobalData.Instance.debugServerPath = "http://" + debugPath + "/asserver";
					AS_GlobalData.Instance.debugEventDataPath = "http://" + debugPath + "/asevent";
					AS_GlobalData.Instance.serverPath = AS_GlobalData.Instance.debugServerPath;
					AS_GlobalData.Instance.eventDataPath = AS_GlobalData.Instance.debugEventDataPath;
				}
				else
				{
					AS_GlobalData.Instance.debugServerPath = "";
					AS_GlobalData.Instance.debugEventDataPath = "";
					AS_GlobalData.Instance.InitServerPath();
				}
			}
			else if( string.Compare( debugTableItem.Key, "debugAndroidPatchPath", true ) == 0 )
			{
				// Applied only on builds that are not the iPhone player and do not have
				// isDebugIPhoneAssetBundle set. Elsewhere the key is ignored and does not count
				// toward the return value.
				if( ( AS_GlobalData.Instance.isDebugIPhoneAssetBundle == false ) && ( Application.platform != RuntimePlatform.IPhonePlayer ) )
				{
					haveDebugData = true;
					string debugPath = debugTableItem.Value.Str;
					if( debugPath != "" )
					{
						// Regex.Unescape turns escape sequences in the value back into plain
						// characters before it becomes the live patchPath. An empty value clears
						// only debugPatchPath and leaves patchPath unchanged.
						AS_GlobalData.Instance.debugPatchPath = System.Text.RegularExpressions.Regex.Unescape( debugPath );
						AS_GlobalData.Instance.patchPath = AS_GlobalData.Instance.debugPatchPath;
					}
					else
					{
						AS_GlobalData.Instance.debugPatchPath = "";
					}
				}
			}
			else if( string.Compare( debugTableItem.Key, "debugIOSPatchPath", true ) == 0 )
			{
				// This mirrors the Android branch and is taken on the iPhone player or when
				// isDebugIPhoneAssetBundle is set, so exactly one of the two patch keys is
				// honoured on any build.
				if( ( Application.platform == RuntimePlatform.IPhonePlayer ) || ( AS_GlobalData.Instance.isDebugIPhoneAssetBundle == true ) ) 
				{
					haveDebugData = true;
					string debugPath = debugTableItem.Value.Str;
					if( debugPath != "" )
					{
						AS_GlobalData.Instance.debugPatchPath = System.Text.RegularExpressions.Regex.Unescape( debugPath );
						AS_GlobalData.Instance.patchPath = AS_GlobalData.Instance.debugPatchPath;
					}
					else
					{
						AS_GlobalData.Instance.debugPatchPath = "";
					}
				}
			}
			else if( string.Compare( debugTableItem.Key, "debugResetPatchPath", true ) == 0 )
			{
				haveDebugData = true;
				AS_GlobalData.Instance.debugPatchPath = "";
				// InitServerPath runs before the check, so a debug server chosen earlier is put
				// back as the live server and event path afterwards.
				AS_GlobalData.Instance.InitServerPath();
				if( !string.IsNullOrEmpty( AS_GlobalData.Instance.debugServerPath ) )
				{
					AS_GlobalData.Instance.serverPath = AS_GlobalData.Instance.debugServerPath;
					AS_GlobalData.Instance.eventDataPath = AS_GlobalData.Instance.debugEventDataPath;
				}
			}
			else if( string.Compare( debugTableItem.Key, "debugNotice", true ) == 0 )
			{
				haveDebugData = true;
				string debugPath = debugTableItem.Value.Str;
				AS_GlobalData.Instance.debugNotice = debugPath;
			}
			else if( string.Compare( debugTableItem.Key, "debugPanel", true ) == 0 )
			{
				// Any nonzero number sets the flag, but haveDebugData stays unset, so on its own
				// this key leaves the return value false.
				AS_GlobalData.Instance.isShowBattleDebugPanel = !(debugTableItem.Value.Number==0);
			}
			else if( string.Compare( debugTableItem.Key, "debugReset", true ) == 0 )
			{
				haveDebugData = true;
				AS_GlobalData.Instance.debugServerPath = "";
				AS_GlobalData.Instance.debugEventDataPath = "";
				AS_GlobalData.Instance.debugPatchPath = "";
				AS_GlobalData.Instance.debugNotice = "";
				AS_GlobalData.Instance.InitServerPath();
				AS_GlobalData.Instance.isShowBattleDebugPanel = false;
			}
			else if( string.Compare( debugTableItem.Key, "clearQuestNew", true ) == 0 )
			{
				haveDebugData = true;
				AS_GlobalData.Instance.questNewData.Clear();
			}
		}
		return haveDebugData;
	}
	
	/// <summary>
	/// Overwrites identity, player data and quest sets, and empties per-account lists and counters.
	/// It saves only for a nonzero UID, then marks the data loaded and dirty.
	/// </summary>
	private void ParseInheritanceObject( JSONObject jsonObject )
	{	
		foreach( System.Collections.Generic.KeyValuePair<string, JSONValue> shopTableItem in jsonObject )
		{
			if( string.Compare( shopTableItem.Key, "processed", true ) == 0 )
			{
				isBackendInheritanceProcessed = (shopTableItem.Value.Number==0)?false:true;
			}
			else if( string.Compare( shopTableItem.Key, "inheritanceUID", true ) == 0 )
			{
				inheritanceUID = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "newUID", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.UID = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "creationTime", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.creationTime = (uint)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "checksum", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.checksum = (uint)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "player", true ) == 0 )
			{
				AS_GlobalData.Instance.ParsePlayerJSONObject( shopTableItem.Value.Obj );
			}
			else if( string.Compare( shopTableItem.Key, "questClear", true ) == 0 && shopTableItem.Value.Type == JSONValueType.Array )
			{	
				AS_GlobalData.Instance.questClearData.Clear();
				AS_GlobalData.Instance.questNewData.Clear();
				System.Collections.Generic.IEnumerator<JSONValue> JsonArray = shopTableItem.Value.Array.GetEnumerator();
				while( JsonArray.MoveNext() ) 
				{
					if( JsonArray.Current.Type == JSONValueType.Number )
					{
						int questUID = (int)(JsonArray.Current.Number);
						// Each cleared quest UID goes into both sets, so after inheritance every
						// cleared quest is also flagged as new.
						AS_GlobalData.Instance.questClearData.Add( questUID, questUID );
						AS_GlobalData.Instance.questNewData.Add( questUID, questUID );
					}
				}
			}
		}
		AS_GlobalData.Instance.mailList.Clear();
		AS_GlobalData.Instance.giftList.Clear();
		AS_GlobalData.Instance.giftCount = 0;
		AS_GlobalData.Instance.newMailCount = 0;
		AS_GlobalData.Instance.friendRequest = 0;
		AS_GlobalData.Instance.charLockData.Clear();
		if( AS_GlobalData.Instance.playerData.UID != 0 )
		{
			AS_GlobalData.Instance.SaveBaseData( AS_GlobalData.Instance.GetBaseDataPath() );
		}
		else
		{
			AS_Log.Error( "ERROR: CHECK: AS_ClientNewPlayer with UID == 0" );
		}
		AS_GlobalData.Instance.baseLoaded = true;
		AS_GlobalData.Instance.loaded = true;
		AS_GlobalData.Instance.isDirty = true;
	}
}
