/*
 * Runs the multi-select sell screen. Show allows up to twice MAX_SELECT picks and puts the list
 * into sell mode. Party members cannot be sold and lock state comes from global data. Each
 * selection change calls SelectComplete, which reprices the whole selection on the confirm bar.
 * The bar's sell action runs SellChar, which validates the selection and asks for confirmation.
 * ClientSellChar then sends the request in a coroutine. On success, the coroutine removes the sold
 * buttons, re-lays out the list and resets the selection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class AS_CharacterListSellClass : AS_CharacterListBaseClass
{
	public static AS_CharacterListSellClass instance = null;
		
	public static void CreateUI()
	{
		if(instance == null)
		{
			GameObject child = AS_CharacterListBaseClass.CreateUIBase();
			instance = child.AddComponent<AS_CharacterListSellClass>();
			instance.CharacterListLayer = child.transform.parent.gameObject;
			instance.CreateSort();
			instance.TitleLayer = GameObject.Instantiate(Resources.Load("UIPrefabs/TitleSell", typeof(GameObject))) as GameObject;			
			instance.InitAwake();
		}
	}
	
	public static void DestroyUI()
	{
		if(instance != null)
		{
			instance.DestroyUIBase();
		}
		
		instance = null;
	}
	
	void OnDestroy()
	{
		OnDestroyBase();
		instance = null;
	}
	
	public void Show()
	{
		SelectMax = AS_Define.MAX_SELECT*2;
		AS_BackBarClass.Show(TitleLayer);
		PopUp(null);
		Mode();
	}
	
	void Mode ()
	{
		MultiSelect = true;
		
		ValiMarkParty();
		 
		for(int i = 0; i <charButtonList.Count; i++)
		{	
			if(charButtonList[i].charID > 0)
			{
				int tmp;
				// Reads charData at the button's index, which assumes the two lists are in the
				// same order.
				if(MarkParty.TryGetValue(AS_GlobalData.Instance.charData[i].UID, out tmp))
				{
					charButtonList[i].CanSelectEnable (false);
					charButtonList[i].PartyNSelMarkEnable(true,false,false);
				}
				else
				{
					charButtonList[i].CanSelectEnable (true);
					charButtonList[i].PartyNSelMarkEnable(false);
				}
				
				bool LockState = AS_GlobalData.Instance.GetLockChar(AS_GlobalData.Instance.charData[i].UID );
				charButtonList[i].Lock(LockState);
			}
		}
		
		tk2dUIScrollableArea scrollArea = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		scrollArea.ContentLength = scrollArea.MeasureContentLength() + 0.25f;
		
		CharSelectConfirm.SetSelect(0,10);
		CharSelectConfirm.SetMoney(0);
		CharSelectConfirm.ShowSell(SellChar);
	}
	
	public override void  SelectComplete()
	{
		
		float a1 = AS_FormulaPara.instance.a1;
		float a2 = AS_FormulaPara.instance.a2;
		float a3 = AS_FormulaPara.instance.a3;
		
		int Money=0;
		// Recomputes the total from every selection slot on each call instead of adjusting a
		// running sum.
		for(int i = 0; i < SelectMax; i++)
		{
			
			if(charUIDMultiSelected[i] != 0)
			{
				AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID (charUIDMultiSelected[i]);
				
				if(CharData != null)
				{
					AS_CharacterDefine cDef =AS_CharacterTable.Instance.characterTable[CharData.ID];
					if(cDef.fixedPrice>0)
					{
						Money+=cDef.fixedPrice;
					}
					else
					{
						// Price is rare*(a1+(expTableID+1)*a2)*level*a3, truncated to int. For
						// example, rare 2, expTableID 1, level 3, a1 10, a2 5, a3 1 gives
						// 2*(10+2*5)*3*1 = 120. A positive fixedPrice overrides the formula.
						Money+=(int)((float)cDef.rare*(a1+((float)cDef.expTableID+1)*a2)*CharData.level*a3);
					}
				}
			}
		}
		
		CharSelectConfirm.SetMoney(Money);
	}
	
	public void SellChar()
	{
		int count = 0;
		for(int i = 0; i < SelectMax; i++)
		{
			if(charUIDMultiSelected[i] > 0)
			{
				count++;
			}
		}
		
		if(count == 0)
		{
			return;
		}
		
		// Refuses a sale that would leave the player with no characters.
		if((AS_GlobalData.Instance.charData.Count - count)<1)
		{
			AS_MessageClass.ShowSys(101);
			return;
		}
		
		AS_Client.NewSeqNo();
		
		for(int i = 0; i < SelectMax; i++)
		{
			if(charUIDMultiSelected[i] > 0)
			{
				AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID (charUIDMultiSelected[i]);
				
				if(CharData!=null)
				{
					AS_CharacterDefine cDef =AS_CharacterTable.Instance.characterTable[CharData.ID];
					// If any selected character has rare 3 or higher, a different confirmation
					// text is shown. Both dialogs proceed to ClientSellChar.
					if(cDef.rare>=3)
					{
						AS_MessageDialogClass.Show(ST.sys(917), ClientSellChar, null, false);
						return;
					}
				}
			}
		}
		
		AS_MessageDialogClass.Show(ST.sys(914), ClientSellChar, null, false);
	}
	
	public void ClientSellChar()
	{
		AS_ConnectingMsgClass.Show();
		StartCoroutine(SendClientSellChar());
	}
	
	IEnumerator SendClientSellChar()
	{
		AS_ClientCharSell command = new AS_ClientCharSell();
		command.Execute(charUIDMultiSelected);
			
		// Polls once per frame for the reply. On timeout, the reconnect prompt retries by calling
		// ClientSellChar again, which sends a new command.
		do
		{
			yield return null;
			
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientSellChar, null);
				yield break;
			}
				
		}while(!command.CheckReply());

		AS_ConnectingMsgClass.hide();	

		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientSellChar, null);
			yield break;
		}
		
		if(command.result)
		{
			AS_GlobalData.Instance.isDirty = true;
			
			for(int i = 0; i < SelectMax; i++)
			{
				if(charUIDMultiSelected[i] != 0)
				{
					// Each sold UID's button is taken out of charButtonList and parked, inactive,
					// in charButtonDelList. The search stops at the first match.
					for(int j = charButtonList.Count-1; j >= 0; j--)
					{
						if(charButtonList[j].charUID == charUIDMultiSelected[i])
						{
							charButtonList[j].gameObject.SetActive(false);
							charButtonDelList.Add (charButtonList[j]);
							charButtonList.Remove (charButtonList[j]);
							break;
						}
					}
				}
				
				// Every selection slot is cleared, filled or not, so the next sale starts empty.
				charUIDMultiSelected[i] = 0;
			}
			
			// Positions are rebuilt because removing buttons leaves gaps in the grid.
			BuildCharListPos();
			BuildCharCount();
			
			CharSelectConfirm.SetSelect(0,10);
			CharSelectConfirm.SetMoney(0);
			
			AS_Log.Log("AS_ClientCharSell Success");
		}
		else
		{
			AS_Log.Error("AS_ClientCharSell Fail");
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
		}
	}
}
