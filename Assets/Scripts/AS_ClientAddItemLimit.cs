/*
 * Asks the server to raise the player's item-list limit and applies the reply. Execute resets the
 * outcome fields and sends the request. When the reply arrives, ParseReply writes the returned
 * limit and magic stone balances straight into the shared player data, and CheckReply returns the
 * base-class reply status.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Security.Cryptography;
using System;

public class AS_ClientAddItemLimit : AS_Client {

	/******** Attribute ********/
	public bool result = false;
	public string promptMsg = "";
	public int  UID = 0;
	
	/******** Function ********/
	public AS_ClientAddItemLimit() {
	}

	/// <summary>
	/// Clears result and UID before sending, so a reply lacking those keys leaves them at false and
	/// 0 rather than at an earlier call's values.
	/// </summary>
	public void Execute()
	{
		url = AS_GlobalData.Instance.serverPath + "/as_add_item_limit.php";
		isWaiting = true;		
		result = false;
		UID = 0;
        BuildData();
		SendRequest_2();
	}

	public bool CheckReply()
	{
	    return InternalCheckReply();
	}
	
	/// <summary>
	/// Keys match case-insensitively and unknown keys are skipped. A numeric flag is true only when
	/// its integer part is nonzero.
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
			else if( string.Compare( shopTableItem.Key, "magicStone", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.magicStone = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "freeMagicStone", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.freeMagicStone = (int)(shopTableItem.Value.Number);
			}
			else if( string.Compare( shopTableItem.Key, "itemLimit", true ) == 0 )
			{
				AS_GlobalData.Instance.playerData.itemListLimit = (int)(shopTableItem.Value.Number);
			}
			
		}
		// The global data is marked dirty even when result is false.
		AS_GlobalData.Instance.isDirty = true;
		return result;
	}
}
