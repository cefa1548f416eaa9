/*
 * Redeems a gift code with the server and folds the reward into the shared game state. Execute
 * resets every reward field and sends the code with a process value. ParseReply then walks the
 * reply once: it records the granted amounts on this object, overwrites balances, tickets and
 * characters in the global data, and deletes the consumed gift. A nested backendInheritance object
 * goes to ParseInheritanceObject, which replaces the whole local account. After the walk it checks
 * for debug keys and applies the item count, so those steps see every key whatever their order.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections;
using System.Security.Cryptography;
using System;

public class AS_ClientItemCode : AS_Client {

	/******** Attribute ********/
	public bool result = false;
	public string promptMsg = "";
	public int  UID = 0;
	public int  deletedGiftUID = 0;
	public int	money = 0;
	public int	magicStone = 0;
	public int	friendPoint = 0;
	public int	charID = 0;
	public int	charCount = 0;
	public int	item = 0;
	public int	itemCount = 0;
	public int	newItemCount = 0;
	public int	gachaTicket = 0;
	public int	staminaTicket = 0;
	public int	continueTicket = 0;
	public bool isBackendInheritance = false;
	public bool isBackendInheritanceProcessed = false;
	public int inheritanceUID = 0;
	public bool isBackToTitle = false;

	/******** Function ********/
	public AS_ClientItemCode() {
	}

	/// <summary>
	/// promptMsg and the inheritance and back-to-title fields are not reset here, so on a reused
	/// instance they keep values from an earlier reply.
	/// </summary>
	public void Execute( string ItemCode, int process )
	{
		url = AS_GlobalData.Instance.serverPath + "/as_use_gift_code.php";
		isWaiting = true;		
		result = false;
		UID = 0;
		deletedGiftUID = 0;
		money = 0;
		magicStone = 0;
		friendPoint = 0;
		charID = 0;
		charCount = 0;
		item = 0;
		itemCount = 0;
		newItemCount = 0;
		gachaTicket = 0;
		staminaTicket = 0;
		continueTicket = 0;
        // BuildData runs before the two AddField calls, which add the code and process fields to
        // the same request before SendRequest_2 sends it.
        BuildData();
        AddField("code", ItemCode);
		AddField( "process", process );
		SendRequest_2();
	}

	public bool CheckReply()
	{
	    return InternalCheckReply();
	}
	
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
			else if( string.Compare( shopTableItem.Key, "giftUID", true ) == 0 )
			{
				// The gift named by the server is removed from the local gift list at once, and
				// its UID is kept for the caller.
				deletedGiftUID = (int)(shopTableItem.Value.Number);
				AS_GlobalData.Instance.DeleteGift( deletedGiftUID );
			}
			else if( string.Compare( shopTableItem.Key, "money", true ) == 0 )
			{
				// The keys from money through continue record the amounts granted by this code,
				// while the new-prefixed keys carry the resulting totals that are written into the
				// global data.
				money = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "magicStone", true ) == 0 )
			{
				magicStone = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "friendPoint", true ) == 0 )
			{
				friendPoint = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "char", true ) == 0 )
			{
				charID = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "charCount", true ) == 0 )
			{
				charCount = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "item", true ) == 0 )
			{
				item = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "itemCount", true ) == 0 )
			{
				itemCount = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "newItemCount", true ) == 0 )
			{
				newItemCount = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "newMoney", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.playerMoney = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "newMagicStone", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.magicStone = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "newFreeMagicStone", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "newFriendPoint", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.friendPoint = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "newCharacter", true ) == 0 )
			{
				// Only an array value is read. Each object element becomes a fresh AS_CharData
				// that is parsed and stored, and elements of any other type are skipped.
				if( shopTableItem.Value.Type == JSONValueType.Array )
				{	
					System.Collections.Generic.IEnumerator<JSONValue> JsonArray = shopTableItem.Value.Array.GetEnumerator();
					while( JsonArray.MoveNext() ) 
					{
						if( JsonArray.Current.Type == JSONValueType.Object )
						{
							AS_CharData newChar = new AS_CharData();
							AS_GlobalData.Instance.ParseCharDataJSONObject( JsonArray.Current.Obj, newChar );
							AS_GlobalData.Instance.StoreNewCharacter( newChar );
						}
					}
				}
			}
			else if( string.Compare( shopTableItem.Key, "charDataTS", true ) == 0 )
			{
				AS_GlobalData.Instance.charDataTS = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "gacha", true ) == 0 )
			{
				gachaTicket = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "stamina", true ) == 0 )
			{
				staminaTicket = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "continue", true ) == 0 )
			{
				continueTicket = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "newGacha", true ) == 0 )
			{
				AS_GlobalData.Instance.systemItem.gachaTicket = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "newStamina", true ) == 0 )
			{
				AS_GlobalData.Instance.systemItem.staminaTicket = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "newContinue", true ) == 0 )
			{
				AS_GlobalData.Instance.systemItem.continueTicket = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "backendInheritance", true ) == 0 && shopTableItem.Value.Type == JSONValueType.Object )
			{
				// Reached only when the value is a JSON object, so a scalar backendInheritance
				// value never sets this flag.
				isBackendInheritance = true;
				JSONObject shopInnerTable = shopTableItem.Value.Obj;
				ParseInheritanceObject( shopInnerTable );
			}
		}
		// A second pass reads the debug keys from the same top-level object, and any key that
		// ParseDebugData counts sets isBackToTitle.
		if( AS_ClientUseRescueCode.ParseDebugData( jsonObject ) ) isBackToTitle = true;
		// This runs after the loop because item and newItemCount may arrive in either order. For
		// example, item 12 with newItemCount 5 sets item 12's count to 5, while item 0 skips the
		// update.
		if( item > 0 )
		{
			AS_GlobalData.Instance.UpdateItemCount( item, newItemCount );
		}
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}

	/// <summary>
	/// Replaces the local account with the one the server returned. Identity, player data and quest
	/// progress are overwritten, per-account lists and counters are emptied, and the result is
	/// saved and flagged as loaded.
	/// </summary>
	private void ParseInheritanceObject( JSONObject jsonObject )
	{	
		foreach( System.Collections.Generic.KeyValuePair<string, JSONValue> shopTableItem in jsonObject )
		{
			if( string.Compare( shopTableItem.Key, "processed", true ) == 0 )
			{
				// This compares the raw number, unlike the int-cast flags in ParseReply, so 0.5
				// counts as processed here while the same value would read as false there.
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
				// Both quest sets are cleared before refilling, and every cleared quest UID also
				// goes into questNewData, so all cleared quests show as new. Non-numeric elements
				// are skipped.
				AS_GlobalData.Instance.questClearData.Clear();
				AS_GlobalData.Instance.questNewData.Clear();
				System.Collections.Generic.IEnumerator<JSONValue> JsonArray = shopTableItem.Value.Array.GetEnumerator();
				while( JsonArray.MoveNext() ) 
				{
					if( JsonArray.Current.Type == JSONValueType.Number )
					{
						int questUID = (int)(JsonArray.Current.Number);
						AS_GlobalData.Instance.questClearData.Add( questUID, questUID );
						AS_GlobalData.Instance.questNewData.Add( questUID, questUID );
					}
				}
			}
		}
		// Mail, gifts, friend requests and character locks are emptied whether or not the
		// inheritance object carried any data.
		AS_GlobalData.Instance.mailList.Clear();
		AS_GlobalData.Instance.giftList.Clear();
		AS_GlobalData.Instance.giftCount = 0;
		AS_GlobalData.Instance.newMailCount = 0;
		AS_GlobalData.Instance.friendRequest = 0;
		AS_GlobalData.Instance.charLockData.Clear();
		// Base data is written to disk only when a nonzero player UID was set. Otherwise an error
		// is logged, yet the loaded flags below are still raised.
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
