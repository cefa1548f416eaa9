/*
 * Shows an album of every character in the character table that has a nonzero ID and AlbumFlag
 * set, whether or not it is owned. The album is a grid five icons wide. Show resets the base
 * selection state, rebuilds the grid, and slides the list in from the right after a short delay.
 * Icons load lazily: ScrollCheck runs for the life of the component, watches the scroll position,
 * and loads or frees icons a whole row at a time. Selecting an entry opens a status view built
 * from the table ID at level 1.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class AS_CharacterListOmakeClass : AS_CharacterListBaseClass
{
	public static AS_CharacterListOmakeClass instance = null;
	
	public static void CreateUI()
	{
		if(instance == null)
		{
			GameObject child = AS_CharacterListBaseClass.CreateUIBase();
			instance = child.AddComponent<AS_CharacterListOmakeClass>();
			instance.CharacterListLayer = child.transform.parent.gameObject;
			// Unlike the other list variants, this one creates no sort control.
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
		instance = null;
	}
	
	public void Show()
	{
		WaitFade = false;
		CancelSelect = false;
		charUIDSelected = 0;
		SelectCallBack = null;
		
		CharacterListLayer.SetActive(true);
		CharListBottomBar.SetActive(false);
		TitleLayer.SetActive(true);
		AS_BackBarClass.Show(TitleLayer);
		
		for(int i = 0 ; i < charButtonList.Count; i++)
		{
			if(charButtonList[i] != null)
			{
				charButtonList[i].gameObject.SetActive(false);
				charButtonList[i].charID = charButtonList[i].charUID = 0;
			}
		}
		
		BuildCharList();
		
		// Moves the fade container 1100 units to the right. After a 0.5 second wait, ShowEffect
		// starts a MoveEffect with that same distance.
		CharListFadeInOut.transform.localPosition+=new Vector3(1100,0,0);
		StartCoroutine(ShowEffect());
	}
	
	IEnumerator ShowEffect()
	{
		yield return new WaitForSeconds(0.5f);
		CharListFadeInOut.MoveEffect(1100,0,UIFadeInOut.DefSpeed, true);
	}
	
	public override void Selected(int UID)
	{
		if(UID!=0)
		{
			// The UID here is the character table index assigned in BuildCharList. A temporary
			// AS_CharData is built from it, so an unowned character can still be viewed.
			AS_CharStatusClass.Show(new AS_CharData(){ID = UID, level = 1, skillLevel = 1} );
		}
	}
	
	protected override void BuildCharList()
	{
		tk2dUIScrollableArea scrollArea = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		
		int count = 0;
		GameObject charIcon;
		// Existing buttons are reused by position and new ones are created only when the list runs
		// out, so repeated builds do not keep adding objects.
		for(int i = 0; i < AS_CharacterTable.Instance.characterTable.Length; i++)
		{	
			if(AS_CharacterTable.Instance.characterTable[i].ID == 0 || AS_CharacterTable.Instance.characterTable[i].AlbumFlag==false)
			{
				continue;
			}
			 
			// In this list the button's UID is the table index rather than an owned character's
			// UID.
			int charUID = i;
			
			if(count >= charButtonList.Count)
			{	
				charIcon = (GameObject)GameObject.Instantiate(charIconPrefab);
				charButtonList.Add(charIcon.GetComponent<AS_CharacterBoxButtonClass>());
			}
			else
			{
				charIcon = charButtonList[count].gameObject;
			}
			
			charIcon.SetActive(true);
			charIcon.transform.parent = scrollArea.contentContainer.transform;
			
			int verticleCount = 5;
			
			// count%5 gives the column and count/5 the row. For count 7: column 2, row 1, x =
			// 0.0732 + 0.2016*2 = 0.4764, y = -0.23 - 0.2069 = -0.4369.
			int currentRowIndex = count%verticleCount;
			int currentColumnIndex = count/verticleCount;
			
			charIcon.transform.localPosition = new Vector3(0.0732f + 0.2016f * currentRowIndex, -0.23f - 0.2069f * currentColumnIndex, -10f);
			charIcon.transform.localScale = new Vector3(0.001f, 0.001f, 1);	
			charIcon.name = "CharButton_"+charUID;
			
			charButtonList[count].SetInfo(charUID, AS_GlobalData.Instance.FindCharGain(charUID), gameObject);
			count++;
		}
		
		scrollArea.ContentLength = scrollArea.MeasureContentLength() + 0.07f;
		
		// Hides and zeroes leftover buttons from an earlier, larger build.
		for(int j = count; j < charButtonList.Count; j++)
		{
			if(charButtonList[j] != null)
			{
				charButtonList[j].gameObject.SetActive(false);
				charButtonList[j].charID = charButtonList[j].charUID = 0;
			}
		}
		
		scrollArea.ContentLength = scrollArea.MeasureContentLength() + 0.07f;
		
		StartCoroutine(ScrollCheck());
	}
	
	IEnumerator ScrollCheck()
	{
		tk2dUIScrollableArea scrollArea = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();		
		Transform HiddenAnchor = scrollArea.contentContainer.transform;
		float HiddenTop = 0f;
		// With visible length L, icons load when a row's y is between -1.65L and 0.65L, and are
		// freed when y is above 0.8L or below -1.8L. The gap between the two bands stops rows near
		// an edge from loading and freeing again on every frame.
		float HiddenBottom = -Mathf.Abs(scrollArea.VisibleAreaLength);
		float range = HiddenBottom - HiddenTop;
	
		float rangeShow = Mathf.Abs(range * 0.65f);
		float rangeHide = Mathf.Abs(range * 0.8f);
		
		float Top2 = HiddenTop+rangeHide;
		float Top = HiddenTop+rangeShow;
		float Bottom = HiddenBottom-rangeShow;
		float Bottom2 = HiddenBottom-rangeHide;
		
		tk2dUIItem tk2duit = gameObject.GetComponent<tk2dUIItem>();
		tk2dUISoundItem tk2dsit = gameObject.GetComponent<tk2dUISoundItem>();
		BoxCollider bc = gameObject.GetComponent<BoxCollider>();
		
		float y = 0;
		// Starting at 10000 makes sure the first frame always runs a pass.
		float y2 = 10000;
		
		for(int i = 0; i< charButtonList.Count; i++)
		{
			// Deactivates every button first, so the first pass finds visible rows inactive and
			// starts loading them.
			charButtonList[i].gameObject.SetActive(false);
		}
		
		
		while(true)
		{
			// Skips the work on frames where the content container has not moved.
			if(y2 == HiddenAnchor.localPosition.y)
			{
				yield return null;
			}
			else
			{
				y2 = HiddenAnchor.localPosition.y;
				// Looks only at the first button of each row of five. Its activeSelf decides
				// whether the whole row is freed or loaded.
				for(int i = 0; i< charButtonList.Count; i+=5)
				{
					y = y2 + charButtonList[i].transform.localPosition.y;
					
					if(charButtonList[i].gameObject.activeSelf)
					{
						if(y > Top2 || y < Bottom2)
						{
							for(int j = 0; j < 5; j++)
							{
								if((i+j)<charButtonList.Count)
								{
									charButtonList[i+j].FreeOmakeIcon();
								}
							}
						}
					}
					else if(!charButtonList[i].gameObject.activeSelf &&
					y < Top && y > Bottom)
					{
						for(int j = 0; j < 5; j++)
						{
							if((i+j)<charButtonList.Count)
							{
								charButtonList[i+j].StartLoadOmakeIcon();
							}
						}
					}
				}
				
				yield return null;
			}
		}
	}
}
