/*
 * Shows the assist picker, a scrollable list with one pooled row for each usable entry in
 * AS_GlobalData.Instance.assistData. CreateUI instantiates the prefab and fits the list to the
 * screen height. Show gives the back bar to BackButton and builds the list, and Hide slides the
 * list out before telling the main button bar. Picking an assist (Select) or none (NoAssistClick)
 * writes curAssist and moves to the party screen, while FromParty decides where the back button
 * returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_AssistsClass : MonoBehaviour
{
	public static bool FromParty = false;

	public GameObject AssistsLayer = null;
	public Action ReturnCallBack = null;
	public GameObject TitleLayer = null;
	
	private GameObject AssistsList = null;
	private UIFadeInOut AssistsFadeInOut = null;
	private tk2dUIScrollableArea ScrollAreaClass = null;
	/// <summary>
	/// Pool of list rows cloned from Dummy. Rows are reused across builds, and surplus rows are
	/// only deactivated, never destroyed.
	/// </summary>
	private List<AS_FriendButtonClass> AssistButtonClass = new List<AS_FriendButtonClass>();
	private GameObject Dummy = null;
	private GameObject Empty = null;
	/// <summary>
	/// Guards Hide so that only one HideEffect coroutine runs at a time.
	/// </summary>
	private bool WaitFade = false;
	
	public static AS_AssistsClass instance;

	void Awake()
	{
		instance = this;

		TitleLayer = AssistsLayer.transform.Find("Title").gameObject;
		AssistsList = AssistsLayer.transform.Find("ScrollableArea").gameObject;
		ScrollAreaClass = AssistsList.GetComponent<tk2dUIScrollableArea>();
		Dummy = ScrollAreaClass.contentContainer.transform.Find("Dummy").gameObject;
		Empty = ScrollAreaClass.contentContainer.transform.Find("Empty").gameObject;
		AssistsFadeInOut = ScrollAreaClass.gameObject.GetComponent<UIFadeInOut>();
	}
	
	void OnDestroy()
	{
		instance = null;
	}

	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject original = Resources.Load("UIPrefabs/AssistLayer", typeof(GameObject)) as GameObject;
			GameObject go = (GameObject)Instantiate(original);
			
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			
			go.transform.localPosition = original.transform.localPosition;
			
			// The clone's Awake assigns instance, and this call relies on that.
			instance.calcListLayerSize();
			
			go.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(instance != null)
		{
			Destroy(instance.AssistsLayer);
			instance = null;
		}
	}
	
	/// <summary>
	/// Fits the list to the UI height from ScreenCmd.HightUI(), with 1920 as the base height: the
	/// bottom mask moves 0.3 units for every 300 pixels of difference. For winSize 1620, mask y =
	/// -1.76 + 0.3 = -1.46, the visible length is 1.46, list y = 830, scrollbar y = 610 and the
	/// scrollbar length is 1.46 - 0.27 = 1.19.
	/// </summary>
	void calcListLayerSize()
	{
		int winSize = ScreenCmd.HightUI();
		
		//ScrollArea
		Transform n = AssistsLayer.transform.Find("ScrollableArea/Masks/BottomMask");
		
		Vector3 pos = n.localPosition;
		pos.y = -1.76f - ((1920 - winSize) * -0.3f / 300);
		n.localPosition = pos;
		
		ScrollAreaClass.VisibleAreaLength = Math.Abs(pos.y);
		
		//Collider
		BoxCollider collider = ScrollAreaClass.GetComponent<BoxCollider>();
		pos = collider.size;
		pos.y = ScrollAreaClass.VisibleAreaLength;
		collider.size = pos;
		
		pos = collider.center;
		// Setting the centre to minus half the height makes the collider reach from the top edge
		// down by the visible length. The scrollbar collider below uses the same approach.
		pos.y = collider.size.y * -0.5f;
		collider.center = pos;
		
		//List Position
		pos = AssistsList.transform.localPosition;
		pos.y = winSize * 0.5f + 20;
		AssistsList.transform.localPosition = pos;
		
		//Scrollbar
		if(ScrollAreaClass.scrollBar != null)
		{
			pos = ScrollAreaClass.scrollBar.transform.localPosition;
			pos.y = winSize * 0.5f - 200;
			ScrollAreaClass.scrollBar.transform.localPosition = pos;
			ScrollAreaClass.scrollBar.scrollBarLength = ScrollAreaClass.VisibleAreaLength - 0.05f - 0.22f;

			tk2dSlicedSprite bg =  ScrollAreaClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
			Vector2 dim = bg.dimensions;
			// The background height is scrollBarLength times 1000, for example 1190 for a bar of
			// length 1.19.
			dim.y = ScrollAreaClass.scrollBar.scrollBarLength * 1000;
			bg.dimensions = dim;

			//ScrollBarCialider
			collider = ScrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
			pos = collider.size;
			pos.y = ScrollAreaClass.scrollBar.scrollBarLength;
			collider.size = pos;

			pos = collider.center;
			pos.y = collider.size.y * -0.5f;
			collider.center = pos;
		}

	}
	
	public void Show()
	{
		AS_TopBarClass.instance.gameObject.SetActive(false);
		
		AS_BackBarClass.ShowBattle(BackButton, TitleLayer);
		
		AS_TutorialClass.Quest(3);
		
		AssistsLayer.SetActive(true);
		
		BuildeList();
	}
	
	public void Hide()
	{
		if(!WaitFade)
		{
			WaitFade = true;
			StartCoroutine(HideEffect());
		}
	}
	
	IEnumerator HideEffect()
	{
		// ShowBattle parented the title under the back bar's dummy. Moving it back under this
		// object takes it off the bar before it is hidden.
		TitleLayer.transform.parent = transform;
		TitleLayer.SetActive(false);
		
		AS_BackBarClass.Hide();
		
		AssistsFadeInOut.MoveEffect(-505.0f, -1605.0f, UIFadeInOut.DefSpeed, false);
		
		do
		{
			yield return null;
		}
		while(!AssistsFadeInOut.IsMoveEnd());

		WaitFade = false;

		AS_TopBarClass.instance.gameObject.SetActive(true);
				
		AssistsLayer.SetActive(false);

		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	public void BackButton()
	{
		if(FromParty)
		{
			AS_MainButtonBarClass.instance.ToBattleParty();
		}
		else
		{
			AS_MainButtonBarClass.instance.ToBattleStage();
		}
	}
	
	/// <summary>
	/// Fills rows from assistData, skipping null entries and entries with UID 0, and during the
	/// tutorial quest also skipping entries whose leader ID is 0. Row i sits at y = -0.33 - 0.21*i,
	/// so the third row (i = 2) is at -0.75. Rows past the used count are hidden, then the content
	/// length is measured again and the scroll is reset to the top.
	/// </summary>
	void BuildeList()
	{
		int i = 0;
		foreach(AS_AssistData assist in AS_GlobalData.Instance.assistData)
		{
			if(assist == null || assist.data.UID == 0)
			{
				continue;
			}
			
			if(AS_TutorialClass.Quest())
			{
				if(assist.data.leaderChar.ID == 0)
				{
					continue;
				}
			}
			
			if(i >= AssistButtonClass.Count)
			{
				GameObject DummyBarClone = (GameObject)Instantiate(Dummy);
				AssistButtonClass.Add(DummyBarClone.GetComponent<AS_FriendButtonClass>());
			}
			
			AssistButtonClass[i].gameObject.SetActive(true);
			AssistButtonClass[i].SetInfo(assist.data, assist.friend, true, assist.pointAdd, gameObject);
			AssistButtonClass[i].transform.parent = Dummy.transform.parent;
			AssistButtonClass[i].transform.localScale = Dummy.transform.localScale;
			
			Vector3 pos = Dummy.transform.localPosition;
			pos.x = 1.1f;
			pos.y = -0.33f - 0.21f * i;
			AssistButtonClass[i].transform.localPosition = pos;
			
			++i;
		}
		
		Empty.SetActive(false);
		
		for(int j = i; j < AssistButtonClass.Count;++j)
		{
			if(AssistButtonClass[j] != null)
			{
				AssistButtonClass[j].gameObject.SetActive(false);
			}
		}

		ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength() + 0.05f;
		
		Vector3 pos1 = ScrollAreaClass.contentContainer.transform.localPosition;
		pos1.y = 0.0f;
		ScrollAreaClass.contentContainer.transform.localPosition = pos1;
		
		StartCoroutine(ListFadeIn());
	}
	
	/// <summary>
	/// The first 12 rows start their move 0.07 s apart. Any later rows start at once, with no wait.
	/// </summary>
	IEnumerator ListFadeIn()
	{
		for(int i = 0; i < AssistButtonClass.Count; ++i)
		{
			if(i < 12)
			{
				AssistButtonClass[i].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0.0f, 3000f, false);
				yield return new WaitForSeconds(0.07f);
			}
			else
			{
				AssistButtonClass[i].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0.0f, 3000f, false);
			}
		}
	}

	public void Select(AS_FriendData data, bool friend)
	{
		// NoAssistClick may have cleared curAssist, so it is created again before it is written.
		if(AS_GlobalData.Instance.curAssist == null)
		{
			AS_GlobalData.Instance.curAssist = new AS_AssistData();
		}

		AS_GlobalData.Instance.curAssist.friend = friend;
		AS_GlobalData.Instance.curAssist.data = data;

		AS_MainButtonBarClass.instance.ToBattleParty();
	}

	public void NoAssistClick()
	{
		AS_GlobalData.Instance.curAssist = null;
		
		AS_MainButtonBarClass.instance.ToBattleParty();
	}
}
