/*
 * Switches the shared character list into one of two evolve-screen states by setting, for each
 * button, whether it can be selected, its party and selection marks, and its lock icon. CreateUI
 * builds the list once from the base prefab and attaches this component, and the static instance
 * guards against a second copy. Mode(false) is the pick-the-character-to-evolve state. Mode(true,
 * target) is the material state for the character in AS_GlobalData.CharUIDSelect, where only owned
 * characters matching that character's evolve material slot can be picked. The per-character loop
 * assumes charButtonList is in the same order as AS_GlobalData.charData.
 */
using UnityEngine;

public class AS_CharacterListEvolveClass : AS_CharacterListBaseClass
{
	public static AS_CharacterListEvolveClass instance = null;
	
	public static void CreateUI()
	{
		if(instance == null)
		{
			GameObject child = AS_CharacterListBaseClass.CreateUIBase();
			instance = child.AddComponent<AS_CharacterListEvolveClass>();
			instance.CharacterListLayer = child.transform.parent.gameObject;
			instance.CreateSort();
			instance.TitleLayer = GameObject.Instantiate(Resources.Load("UIPrefabs/TitleEvolve", typeof(GameObject))) as GameObject;
			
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
	
	public void Mode (bool IsStuff, int target = 0)
	{	
		ValiMarkParty();
		
		MultiSelect = false;
		ChangeLockState = IsStuff;
		// Starts each call with an empty multi-select buffer sized to the global maximum.
		charUIDMultiSelected = new int[AS_Define.MAX_SELECT];
		
		int count = 0;
		AS_EvolveDefine evolveDefine = null;
		
		if(IsStuff)
		{
			// In material mode the evolve definition is looked up once, at level index 1, for the
			// character being evolved; the loop below compares every button against it.
			AS_CharData charData = AS_GlobalData.Instance.FindCharByUID (AS_GlobalData.Instance.CharUIDSelect);
			int lvIndex = 1;
			evolveDefine = AS_EvolveTable.instance.Find(charData.ID,lvIndex);
		}
		else
		{
			AS_TutorialClass.Evolve(0);
		}
		
		bool canSelectPet = AS_TutorialClass.Evolve();
		
		for(int i = 0; i < AS_GlobalData.Instance.charData.Count; i++)
		{	
			int charUID = AS_GlobalData.Instance.charData[i].UID;
			int slot;
			
			// Party members can be picked as the evolve target but not used as material. Later
			// checks in the loop can still switch selection off again.
			if(MarkParty.TryGetValue(charUID, out slot ))
			{
				charButtonList[i].CanSelectEnable(!IsStuff);
				charButtonList[i].PartyNSelMarkEnable(true,false,false);		
			}
			
			if(!IsStuff)
			{
				int lvIndex = 1;
				 AS_EvolveDefine evolveDefine2 = AS_EvolveTable.instance.Find(AS_GlobalData.Instance.charData[i].ID,lvIndex);
				
				if(evolveDefine2.id == 0)
				{
					charButtonList[i].CanSelectEnable(false);
				}
				
				// When AS_TutorialClass.Evolve() returns true, characters below their table
				// maxLevel are also disabled.
				if(canSelectPet && AS_GlobalData.Instance.charData[i].level < 
					AS_CharacterTable.Instance.characterTable[AS_GlobalData.Instance.charData[i].ID].maxLevel)
				{
					charButtonList[i].CanSelectEnable(false);
				}	
				
				charButtonList[i].Lock(IsStuff && charButtonList[i].GetLockIcon());
			}
			else
			{
				if(evolveDefine !=null)
				{
					// Starts every button disabled and re-enables only the one that has the
					// material ID and is not in a party. The character being evolved is then
					// disabled again, so it cannot be its own material.
					charButtonList[i].CanSelectEnable(false);
					
					if(evolveDefine.stuff[target]==charButtonList[i].charID && !MarkParty.TryGetValue(charUID, out slot))
					{
						charButtonList[i].CanSelectEnable(true);
					}
					
					if(AS_GlobalData.Instance.CharUIDSelect == charUID)
					{
						charButtonList[i].CanSelectEnable(false);
					}
				}
				
				// Characters already chosen as material keep a numbered mark, with slot j shown as
				// j+1, and cannot be chosen a second time.
				for(int j = 0; j < AS_Define.MAX_SELECT; j++)
				{
					int uid = AS_GlobalData.Instance.CharUIDsSelect[j];
					
					if(uid>0)
					{
						if(charUID == uid)
						{
							charButtonList[i].CanSelectEnable(false);
							charButtonList[i].SelectMarkEnable(true, j+1);
							break;
						}
					}
				}
			}
			
			// The lock icon is shown only in material mode.
			charButtonList[i].Lock(IsStuff && charButtonList[i].GetLockIcon());
		}
		
		tk2dUIScrollableArea scrollArea = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		
		if(!IsStuff)
		{
			// Pads the measured content length by a different amount in each mode.
			scrollArea.ContentLength = scrollArea.MeasureContentLength() + 0.07f;
		}
		else
		{
			scrollArea.ContentLength = scrollArea.MeasureContentLength() + 0.25f;
		}
		
		CharSelectConfirm.HideImmid();
	}
}
