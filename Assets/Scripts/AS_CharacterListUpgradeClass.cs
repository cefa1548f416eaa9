/*
 * Runs the upgrade screen over the shared character list. Mode(false) picks the base character in
 * single-select mode. Mode(true) picks material in multi-select mode, shows the confirm bar, and
 * restores material already held in AS_GlobalData.CharUIDsSelect. Each later selection change
 * calls SelectComplete, which asks AS_CharacterUpgrade.Exp for the experience gain of the current
 * base and materials.
 */
using UnityEngine;

public class AS_CharacterListUpgradeClass : AS_CharacterListBaseClass
{
	public static AS_CharacterListUpgradeClass instance = null;
	
	public static void CreateUI()
	{
		if(instance == null)
		{
			GameObject child = AS_CharacterListBaseClass.CreateUIBase();
			instance = child.AddComponent<AS_CharacterListUpgradeClass>();
			instance.CharacterListLayer = child.transform.parent.gameObject;
			instance.CreateSort();
			instance.TitleLayer = GameObject.Instantiate(Resources.Load("UIPrefabs/TitleUpgrade", typeof(GameObject))) as GameObject;
			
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
	
	public override void  SelectComplete()
	{
		if(MultiSelect)
		{
			int count = 0;
			for(int i = 0; i < AS_Define.MAX_SELECT; i++)
			{
				if(charUIDMultiSelected[i] != 0)
				{
					count++;
				}
			}
			
			// Exp is requested only when there is a base character and at least one material;
			// otherwise the bar shows 0.
			if(AS_GlobalData.Instance.CharUIDSelect > 0 && count>0)
			{
				CharSelectConfirm.SetExp(AS_CharacterUpgrade.Exp(AS_GlobalData.Instance.CharUIDSelect,charUIDMultiSelected));
			}
			else
			{
				CharSelectConfirm.SetExp(0);
			}
		}
	}
	
	public void Mode (bool IsStuff)
	{	
		ValiMarkParty();
		
		charUIDMultiSelected = new int[AS_Define.MAX_SELECT];
		
		int count = 0;
		for(int i = 0; i < AS_GlobalData.Instance.charData.Count; i++)
		{	
			int charUID = AS_GlobalData.Instance.charData[i].UID;
			int slot;
			
			 
			// Party members can be the base but not material.
			if(MarkParty.TryGetValue(charUID, out slot ))
			{
				charButtonList[i].CanSelectEnable(!IsStuff);
				charButtonList[i].PartyNSelMarkEnable(true,false,false);		
			}
			
			if(AS_GlobalData.Instance.CharUIDSelect>0 && charUID == AS_GlobalData.Instance.CharUIDSelect)
			{
				charButtonList[i].CanSelectEnable(false);
				charButtonList[i].PartyNSelMarkEnable(true,true,false);
			}
			
			charButtonList[i].Lock(IsStuff && charButtonList[i].GetLockIcon());
			
			// Restored material is packed into the front of charUIDMultiSelected in charData
			// order, not in its original slot order. For example, if CharUIDsSelect is {0, 42, 0,
			// 17, 0} and 17 comes before 42 in charData, the result is {17, 42, 0, 0, 0} with
			// marks 1 and 2.
			for(int j = 0; j < AS_Define.MAX_SELECT; j++)
			{
				int uid = AS_GlobalData.Instance.CharUIDsSelect[j];
				
				if(uid>0)
				{
					if(charUID == uid)
					{	
						charUIDMultiSelected[count] = charUID;
						count++;
					
						charButtonList[i].SelectMarkEnable(true, count);
						break;
					}
				}
			}
		}
		
		tk2dUIScrollableArea scrollArea = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();

		if(!IsStuff)
		{
			MultiSelect = false;
			scrollArea.ContentLength = scrollArea.MeasureContentLength() + 0.07f;
			CharSelectConfirm.HideImmid();
		}
		else
		{
			MultiSelect = true;
			scrollArea.ContentLength = scrollArea.MeasureContentLength() + 0.25f;
			CharSelectConfirm.Show(ConfirmCallBack);
			
			int selectCount = 0;
			for(int i = 0; i < AS_Define.MAX_SELECT; i++)
			{
				if(charUIDMultiSelected[i] != 0)
				{
					selectCount++;
				}
			}
			
			// The confirm bar shows how many materials are selected, out of 5.
			CharSelectConfirm.SetSelect(selectCount,5);
			CharSelectConfirm.SetExp(0);
		}
	}
}
