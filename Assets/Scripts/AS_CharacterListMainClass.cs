/*
 * Puts the shared character list into plain browsing mode, where party members are marked and
 * tapping a character opens its status screen. Show pops the list up, then Mode clears
 * multi-select, shows the normal title bar with a back bar and marks party members. Selected
 * passes LockCharCallback to the status screen, which lets the status screen hand lock changes
 * back to the list.
 */
using UnityEngine;

public class AS_CharacterListMainClass : AS_CharacterListBaseClass
{
	public static AS_CharacterListMainClass instance = null;
	
	public static void CreateUI()
	{
		if(instance == null)
		{
			GameObject child = AS_CharacterListBaseClass.CreateUIBase();
			instance = child.AddComponent<AS_CharacterListMainClass>();
			instance.CharacterListLayer = child.transform.parent.gameObject;
			instance.CreateSort();
			instance.TitleLayer = GameObject.Instantiate(Resources.Load("UIPrefabs/TitleNormal", typeof(GameObject))) as GameObject;
			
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
		PopUp(null);
		Mode();
	}
	
	public void Mode()
	{
		MultiSelect = false;
		
		TitleLayer.SetActive(true);
		AS_BackBarClass.Show(TitleLayer);
		
		ValiMarkParty();
		
		for(int i = 0; i < AS_GlobalData.Instance.charData.Count; i++)
		{
			int charUID = AS_GlobalData.Instance.charData[i].UID;
			int slot;
			 
			// Marks only party membership. The button index matches the charData index.
			if(MarkParty.TryGetValue(charUID, out slot))
			{
				charButtonList[i].PartyNSelMarkEnable(true,false,false);
			}
		}
	}
	
	public override void Selected(int UID)
	{
		// Taps are ignored while multi-select is on.
		if(!MultiSelect)
		{
			AS_CharStatusClass.Show(UID, LockCharCallback);
		}
	}
}
