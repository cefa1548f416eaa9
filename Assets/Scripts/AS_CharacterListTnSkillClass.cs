/*
 * Uses the shared character list to choose a character for a skill or terrain exchange.
 * Mode(false) picks the base character. Mode(true) picks material, which must have an entry in
 * AS_SkillTerrainExchangeTable. In both modes the character in AS_GlobalData.CharUIDSelect is
 * marked and disabled. Selection is single only: choosing a character stores its UID, runs
 * SelectCallBack, and hides the list.
 */
using UnityEngine;

public class AS_CharacterListTnSkillClass : AS_CharacterListBaseClass
{
	public static AS_CharacterListTnSkillClass instance = null;
	
	public static void CreateUI()
	{
		if(instance == null)
		{
			GameObject child = AS_CharacterListBaseClass.CreateUIBase();
			instance = child.AddComponent<AS_CharacterListTnSkillClass>();
			instance.CharacterListLayer = child.transform.parent.gameObject;
			instance.CreateSort();
			instance.TitleLayer = GameObject.Instantiate(Resources.Load("UIPrefabs/TitleOmake", typeof(GameObject))) as GameObject;
			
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
	
	public override void Selected(int UID)
	{
		if(!MultiSelect)
		{
			// The UID is stored before the callback runs, so the callback can read
			// charUIDSelected.
			charUIDSelected = UID;
			if(SelectCallBack!=null)
			{
				SelectCallBack();
			}
			
			CharacterListLayer.SetActive(false);
			CharListBottomBar.SetActive(false);
		}
	}
	
	public void Mode (bool IsStuff)
	{	
		ValiMarkParty();
		
		charUIDSelected = 0;
		MultiSelect = false;
		
		if(IsStuff)
		{
			// ChangeLockState is only ever set here, never cleared.
			ChangeLockState = true;
		}
		
		for(int i = 0; i < AS_GlobalData.Instance.charData.Count; i++)
		{	
			int charUID = AS_GlobalData.Instance.charData[i].UID;
			int slot;
			
			 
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
			else if(IsStuff && charButtonList[i].CanSelect)
			{		
				AS_SkillTerrainExchangeDefine targetData = null;
				charButtonList[i].CanSelectEnable(
					AS_SkillTerrainExchangeTable.instance.dataList.TryGetValue( AS_GlobalData.Instance.charData[i].ID,out targetData));
			}
			
			charButtonList[i].Lock(IsStuff && charButtonList[i].GetLockIcon());
		}
		
		tk2dUIScrollableArea scrollArea = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		scrollArea.ContentLength = scrollArea.MeasureContentLength() + 0.07f;
	}
}
