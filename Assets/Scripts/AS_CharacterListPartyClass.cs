/*
 * Sets up the shared character list for filling one party slot. The list is created once through
 * CreateUI, and the static instance keeps it a single copy. Mode turns off multi-select and marks
 * every member of the given party. Only the member already in the slot being edited stays
 * selectable.
 */
using UnityEngine;

public class AS_CharacterListPartyClass : AS_CharacterListBaseClass
{
	public static AS_CharacterListPartyClass instance = null;
	
	public static void CreateUI()
	{
		if(instance == null)
		{
			GameObject child = AS_CharacterListBaseClass.CreateUIBase();
			instance = child.AddComponent<AS_CharacterListPartyClass>();
			instance.CharacterListLayer = child.transform.parent.gameObject;
			instance.CreateSort();
			instance.TitleLayer = GameObject.Instantiate(Resources.Load("UIPrefabs/TitleParty", typeof(GameObject))) as GameObject;
			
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
	
	public void Mode (int party, int slot)
	{	
		MultiSelect = false;
		
		tk2dUIScrollableArea scrollArea = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		
		// For each filled party slot, a linear search over charData finds the matching button,
		// which shares that index. The third argument marks the button as shown in party-edit
		// context, and the second marks the slot being edited.
		for(int i = 0; i < AS_Define.MAX_PARTY_SLOT; i++)
		{
			if(AS_GlobalData.Instance.partyData[party].charUID[i] != 0)
			{
				for(int j = 0; j < AS_GlobalData.Instance.charData.Count; j++)
				{
					if(AS_GlobalData.Instance.charData[j].UID == AS_GlobalData.Instance.partyData[party].charUID[i])
					{
						charButtonList[j].CanSelectEnable(i == slot);
						charButtonList[j].PartyNSelMarkEnable(true,i == slot, true);
						break;
					}
				}
			}
		}
	}
}
