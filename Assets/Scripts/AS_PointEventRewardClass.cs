/*
 * Displays a point-event reward panel with two tabs. One tab lists rewards unlocked at point
 * thresholds and the other lists rewards granted by final rank. Show stores the gift list and
 * close callback, fills the point and rank header, then starts ShowReward, which waits for the
 * scale-in effect and opens the point tab. Each tab's rows are cloned from hidden templates under
 * the scroll content and cached in RewardList or RewardRankList, so they are built only once.
 * Switching tabs hides the other list, re-shows and positions its own rows, and scrolls back to
 * the top; character and ticket icons load asynchronously after the rows appear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AS_PointEventRewardClass : MonoBehaviour
{
#region Member Var
	tk2dUIScrollableArea ScrollableArea;
	GameObject DummyButton;
	GameObject DummyButton2;

	GameObject DummyChar;
	GameObject DummyText;
	GameObject DummyItem;
	GameObject DummyIcon;
	GameObject DummyTicketEx;

	GameObject ButtonPoint,ButtonPoint2,ButtonRank,ButtonRank2;
	
	/// <summary>
	/// Wrapper rows of the point tab, one per gift in giftList order; built on first use and reused
	/// by later calls.
	/// </summary>
	List<GameObject> RewardList = new List<GameObject>();
	/// <summary>
	/// Wrapper rows of the rank tab, one per entry of the rank gift table in table order; built on
	/// first use.
	/// </summary>
	List<GameObject> RewardRankList = new List<GameObject>();

	/// <summary>
	/// Gift list passed to Show; BuildRewardList indexes it in parallel with RewardList.
	/// </summary>
	List<AS_PointEventGift> giftList;
	/// <summary>
	/// Invoked by CloseButton after the panel hides; may be null.
	/// </summary>
	Action Callback;
#endregion
	
#region Init
	/// <summary>
	/// Resolves every template and tab button by child path once; if a child is renamed, Find
	/// returns null and the .gameObject access throws here.
	/// </summary>
	void Awake()
	{
		this.ScrollableArea = (tk2dUIScrollableArea)this.gameObject.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		this.DummyButton = (GameObject)ScrollableArea.contentContainer.transform.Find("Dummy").gameObject;
		this.DummyButton2 = (GameObject)ScrollableArea.contentContainer.transform.Find("Dummy2").gameObject;

		GameObject ResourceMulti = (GameObject)ScrollableArea.contentContainer.transform.Find("DummyResource").gameObject;
		this.DummyChar =  (GameObject)ResourceMulti.transform.Find("Char").gameObject;
		this.DummyItem =  (GameObject)ResourceMulti.transform.Find("Item").gameObject;
		this.DummyText =  (GameObject)ResourceMulti.transform.Find("Text").gameObject;
		this.DummyIcon =  (GameObject)ResourceMulti.transform.Find("Icon").gameObject;
		this.DummyTicketEx = (GameObject)ResourceMulti.transform.Find("TicketEx").gameObject;

		this.ButtonPoint =  (GameObject)this.gameObject.transform.Find("PointButton").gameObject;
		this.ButtonPoint2 =  (GameObject)this.gameObject.transform.Find("PointButton2").gameObject;
		this.ButtonRank =  (GameObject)this.gameObject.transform.Find("RankButton").gameObject;
		this.ButtonRank2 =  (GameObject)this.gameObject.transform.Find("RankButton2").gameObject;
	}
#endregion
#region Param

	/// <summary>
	/// Relies on Awake having resolved the templates. The scroll area and scrollbar stay hidden
	/// until ShowReward finishes the scale effect.
	/// </summary>
	public void Show(List<AS_PointEventGift> giftlist,Action callback)
	{
		this.giftList = giftlist;
		this.Callback = callback;
		gameObject.SetActive(true);

		this.ScrollableArea.gameObject.SetActive(false);
		this.gameObject.transform.Find("Scrollbar").gameObject.SetActive(false);

		this.gameObject.transform.Find("Info/Total").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.PointEventPoint.ToString();
		// The rank reads "-" unless both the rank and the point total are positive.
		this.gameObject.transform.Find("Info/Rank").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.PointEventRank > 0 & AS_GlobalData.Instance.PointEventPoint > 0 ? AS_GlobalData.Instance.PointEventRank.ToString() : "-";

		UnityEngine.Vector3 pos = transform.Find("Info/TextRank1").localPosition;
		// Shifts the rank label left by 25 units per extra digit: rank 7 gives x = 150, and rank
		// 123 gives 150 - 25 * 2 = 100.
		pos.x = 150 - (25 * (AS_GlobalData.Instance.PointEventRank.ToString().Length-1));
		transform.Find("Info/TextRank1").localPosition = pos;

		// Only ranks 1 and 2 with a positive score get a crown, whose sprite name ends in the rank
		// (ranking_crown1); otherwise the crown object is hidden.
		if(AS_GlobalData.Instance.PointEventPoint > 0 && AS_GlobalData.Instance.PointEventRank >= 1 && AS_GlobalData.Instance.PointEventRank < 3)
		{
			transform.Find("Info/TextRank1/Crown").GetComponent<tk2dSprite>().SetSprite("ranking_crown"+AS_GlobalData.Instance.PointEventRank);
		}else{
			transform.Find("Info/TextRank1/Crown").gameObject.SetActive(false);
		}
		StartCoroutine(ShowReward());
	}
	/// <summary>
	/// Set while ShowReward waits for the scale effect, so a second Show during the animation does
	/// not start a second wait and a second RewardButton call.
	/// </summary>
	bool WaitFade = false;
	System.Collections.IEnumerator ShowReward()
	{
		if(WaitFade)
			yield break;
		WaitFade = true;

		this.gameObject.SetActive(true);

		ScrollableArea.gameObject.SetActive(false);
		this.gameObject.transform.Find("Scrollbar").gameObject.SetActive(false);

		// Starts the scale effect and polls it once per frame until it reports completion; only
		// then is the point tab built.
		UIFadeInOut fade = this.gameObject.GetComponent<UIFadeInOut>();
		fade.ScaleEffect(0.2f,false);
		do
		{
			yield return null;
		}
		while(!fade.IsScaleEnd());
		WaitFade = false;

		RewardButton();
	}
	
	void OnDestroy()
	{}

	/// <summary>
	/// Unity stops coroutines when the object is deactivated, so a ShowReward cut off mid-wait
	/// would leave WaitFade true and make every later ShowReward return at once; clearing it here
	/// prevents that.
	/// </summary>
	void OnDisable()
	{
		WaitFade = false;
	}
#endregion
#region Button

	/// <summary>
	/// Hides the panel before invoking the callback, so the callback sees it inactive.
	/// </summary>
	public void CloseButton()
	{
		this.gameObject.SetActive(false);

		if(this.Callback != null)
		{
			this.Callback();
		}
	}

	/// <summary>
	/// Selects the point tab: ButtonPoint and ButtonRank2 are the visible pair in this state, and
	/// RewardRankButton shows the opposite pair.
	/// </summary>
	public void RewardButton()
	{


		this.ButtonPoint.SetActive(true);
		this.ButtonPoint2.SetActive(false);
		this.ButtonRank.SetActive(false);
		this.ButtonRank2.SetActive(true);

		BuildRewardList();
	}
	
	public void RewardRankButton()
	{
		this.ButtonPoint.SetActive(false);
		this.ButtonPoint2.SetActive(true);
		this.ButtonRank.SetActive(true);
		this.ButtonRank2.SetActive(false);

		BuildRewardRankList();
	}
	

	/// <summary>
	/// Creates rows only while RewardRankList is empty; later calls just hide the point rows and
	/// re-show and position the cached rank rows.
	/// </summary>
	void BuildRewardRankList()
	{
		ScrollableArea.gameObject.SetActive(true);

		for(int i=0;i<RewardList.Count;i++)
		{
			RewardList[i].SetActive(false);
		}

		if(RewardRankList.Count == 0)
		{
			List<string> nameList = new List<string>();
			for(int i=0;i<AS_PointEventTableClass.instance.GiftRankList.Count;i++)
			{
				AS_PointEventGiftRank prewardRank = AS_PointEventTableClass.instance.GiftRankList[i];
				AS_Gift award = prewardRank.Gift;

				// nameList is reused for each entry; every positive reward field adds one display
				// string in this fixed order.
				nameList.Clear();
				if(award.charID > 0)
				{
					nameList.Add(AS_CharacterTable.Instance.characterTable[award.charID].name + " x" + award.charCount);
				}
				if(award.gachaTicket > 0)
				{
					nameList.Add(string.Format(ST.sys(1014),award.gachaTicket));
				}
				if(award.magicStone > 0)
				{
					nameList.Add(string.Format(ST.sys(1011),award.magicStone));
				}
				if(award.staminaTicket > 0)
				{
					nameList.Add(string.Format(ST.sys(1012),award.staminaTicket));
				}
				if(award.continueTicket > 0)
				{
					nameList.Add(string.Format(ST.sys(1013),award.continueTicket));
				}
				if(award.itemID > 0)
				{
					AS_ItemDefine item = AS_ItemDataDefine.GetInstance().Find(award.itemID);
					nameList.Add( (item==null? "item no exist":item.name) + " x" + award.itemCount);
				}

				if(award.friendPoint > 0)
				{
					nameList.Add(string.Format(ST.sys(1204),award.friendPoint));
				}
				if(award.money > 0)
				{
					nameList.Add(award.money + " G");
				}
				
				if(award.exTicketID > 0)
				{
					nameList.Add(ST.s(1900000 + award.exTicketID) + " x" + award.exTicketCount);
				}

				// Picks the row icon number: 1 for the first entry, 2 for a single-rank entry
				// (RangeBegin equals RangeEnd, e.g. 5 to 5), 3 for a range; CreateButton2 turns 2
				// into Icon_present_02.
				int type = 3;
				if(i==0)
					type = 1;
				else if(prewardRank.RangeBegin == prewardRank.RangeEnd)
					type = 2;
				
				// CreateButton2 appends the wrapper to RewardRankList, so RewardRankList[i] below
				// is the row just made; this holds because exactly one row is created per
				// iteration.
				GameObject text = CreateButton2(this.DummyText,type);

				// Spreads the strings over the text lines: one goes to Name1, two or four are
				// split across Name2 and Name3, and with three any string longer than 14
				// characters gets a line to itself. Five or more strings leave the name lines as
				// the template had them.
				if(nameList.Count == 1)
				{
					text.transform.Find("Name1").GetComponent<TextMesh>().text = nameList[0];
				}
				else if(nameList.Count == 2)
				{
					text.transform.Find("Name2").GetComponent<TextMesh>().text = nameList[0];
					text.transform.Find("Name3").GetComponent<TextMesh>().text = nameList[1];
				}
				else if(nameList.Count == 4)
				{
					text.transform.Find("Name2").GetComponent<TextMesh>().text = nameList[0] +" , "+nameList[1];
					text.transform.Find("Name3").GetComponent<TextMesh>().text = nameList[2] +" , "+nameList[3];
				}
				else if(nameList.Count == 3)
				{
					if(nameList[0].Length > 14)
					{	
						text.transform.Find("Name2").GetComponent<TextMesh>().text = nameList[0];
						text.transform.Find("Name3").GetComponent<TextMesh>().text = nameList[1]+" , "+nameList[2];
					}
					else if(nameList[1].Length > 14)
					{
						text.transform.Find("Name2").GetComponent<TextMesh>().text = nameList[1];
						text.transform.Find("Name3").GetComponent<TextMesh>().text = nameList[0]+" , "+nameList[2];
					}
					else
					{
						text.transform.Find("Name2").GetComponent<TextMesh>().text = nameList[0] +" , "+nameList[1];
						text.transform.Find("Name3").GetComponent<TextMesh>().text = nameList[2];	
					}
				}

				string tex;
				// Uses the entry's own format string when it is set, otherwise a shared system
				// one; both receive RangeBegin and RangeEnd as {0} and {1}.
				if(prewardRank.ConditionString > 0)
				{
					tex = ST.s(prewardRank.ConditionString);
				}
				else
				{
					tex= ST.sys(807);
				}
				RewardRankList[i].transform.Find("Condition").GetComponent<tk2dTextMesh>().text = string.Format(tex,prewardRank.RangeBegin,prewardRank.RangeEnd);

				if(prewardRank.RangeBegin == prewardRank.RangeEnd)
				{
					TextMesh text2 = RewardRankList[i].transform.Find("TextWarning").GetComponent<TextMesh>();
					text2.text = ST.sys(822);
					text2.gameObject.SetActive(true);

					RewardRankList[i].transform.Find("BG").GetComponent<tk2dSlicedSprite>().SetSprite("common_f10_bg");
				}

				// Runs after the single-rank background is set, so the first row always ends with
				// common_f8_bg even when it covers one rank.
				if(i==0)
					RewardRankList[i].transform.Find("BG").GetComponent<tk2dSlicedSprite>().SetSprite("common_f8_bg");
			}
		}

		// Keeps the template's x and z and sets y to -0.21 per row: row 0 at 0, row 2 at -0.42.
		for(int i=0;i<RewardRankList.Count;i++)
		{
			RewardRankList[i].SetActive(true);
			
			Vector3 pos = DummyButton2.transform.localPosition;
			pos.y = i * -.21f;
			RewardRankList[i].transform.localPosition = pos;
		}
		
		// Remeasures after the rows are activated so the scroll range fits this tab, adds 0.05 of
		// padding, then resets the content to y 0 to show the top.
		ScrollableArea.ContentLength = ScrollableArea.MeasureContentLength() + .05f;
		
		Vector3 localPos = ScrollableArea.contentContainer.transform.localPosition;
		localPos.y = 0.0f;
		ScrollableArea.contentContainer.transform.localPosition = localPos;
	}

	/// <summary>
	/// Point-tab counterpart of BuildRewardRankList. Rows come from giftList and are built once,
	/// while the stamps below are refreshed on every call so they follow the current point total.
	/// </summary>
	void BuildRewardList()
	{
		ScrollableArea.gameObject.SetActive(true);

		for(int i=0;i<RewardRankList.Count;i++)
		{
			RewardRankList[i].SetActive(false);
		}

		if(RewardList.Count == 0)
		{
			for(int i=0;i<giftList.Count;i++)
			{
				AS_LoginGiftInfo info = giftList[i].Gift;
				
				// Each case must call exactly one of Point, Icon, Char or Item so that a row is
				// created for index i. type_noSet creates no row, so
				// RewardList[i] below would be misaligned or out of range.
				switch(info.type)
				{
				case AS_LoginGiftType.type_noSet:
					AS_Log.Error("error load event reward : "+i);
					break;
				case AS_LoginGiftType.type_coin:
					Point("Coin_big",info.number," G");
					break;
				case AS_LoginGiftType.type_friendPoints:
					Point("friendpoint_big",info.number," Pt");
					break;
				case AS_LoginGiftType.type_magicStone:
					Icon("magicstone_big",1017,info.number);
					break;
				case AS_LoginGiftType.type_charactor1:
					Char(info.number,info.count);
					break;
				case AS_LoginGiftType.type_item:
					Item(info.number,info.count);
					break;
				case AS_LoginGiftType.type_ticket_1_resurrection:
					Icon("ticket_big",1020,info.number);
					break;
				case AS_LoginGiftType.type_ticket_2_stamina:
					Icon("staminafruit_big",1018,info.number);
					break;
				case AS_LoginGiftType.type_ticket_3_continue:
					Icon("continueitem_big",1019,info.number);
					break;
				case AS_LoginGiftType.type_ticket_4_ex:
					LoadTicket(info.number,info.count);
					break;
				}
				
				// An entry whose ConditionString is not positive borrows the first gift's; if ST.s
				// yields null, the literal fallback is used, with the entry's Condition as {0}.
				string tex =  ST.s(giftList[i].ConditionString > 0 ? giftList[i].ConditionString : giftList[0].ConditionString);
				if(tex == null)
					tex = "Event {0} AP";
				RewardList[i].transform.Find("Condition").GetComponent<TextMesh>().text = string.Format(tex,giftList[i].Condition.ToString());
				
				// Odd-indexed rows get the alternate background, which stripes the list.
				if(i%2 != 0)
				{
					RewardList[i].transform.Find("BG").GetComponent<tk2dSlicedSprite>().SetSprite("common_f10_bg");
				}
			}
		}


		for(int i=0;i<RewardList.Count;i++)
		{
			RewardList[i].SetActive(true);

			// Exactly one of Stamp and StampBG is active: with 500 points, a 300-point gift shows
			// Stamp and an 800-point gift shows StampBG.
			RewardList[i].transform.Find("Stamp").gameObject.SetActive(AS_GlobalData.Instance.PointEventPoint >= giftList[i].Condition);
			RewardList[i].transform.Find("StampBG").gameObject.SetActive(AS_GlobalData.Instance.PointEventPoint < giftList[i].Condition);
			
			Vector3 pos = DummyButton.transform.localPosition;
			// Point rows are 0.17 apart, closer than the 0.21 spacing of rank rows.
			pos.y = i * -.17f;
			RewardList[i].transform.localPosition = pos;
		}

		ScrollableArea.ContentLength = ScrollableArea.MeasureContentLength() + .05f;
		
		Vector3 localPos = ScrollableArea.contentContainer.transform.localPosition;
		localPos.y = 0.0f;
		ScrollableArea.contentContainer.transform.localPosition = localPos;

	}
	
	/// <summary>
	/// Clones DummyButton as a row wrapper with the same parent and scale, then clones the given
	/// template into it. It registers the wrapper in RewardList and returns the inner clone for the
	/// caller to fill; the wrapper holds the Condition, BG and Stamp children that BuildRewardList
	/// reads.
	/// </summary>
	GameObject CreateButton(GameObject gObject)
	{
		GameObject w_go = (GameObject)GameObject.Instantiate(DummyButton);
		w_go.transform.parent = DummyButton.transform.parent;
		w_go.transform.localScale = DummyButton.transform.localScale;
		w_go.SetActive(true);
		
		GameObject go = (GameObject)GameObject.Instantiate(gObject);
		// Restores the template's name, because Instantiate appends (Clone) to the copy's name.
		go.name = gObject.name;
		go.transform.parent = w_go.transform;
		go.SetActive(true);

		RewardList.Add(w_go);
		
		return go;
	}

	/// <summary>
	/// Rank-tab version of CreateButton, using DummyButton2 and RewardRankList; it also sets the
	/// wrapper's icon sprite from the icon number.
	/// </summary>
	GameObject CreateButton2(GameObject gObject,int icon=0)
	{
		GameObject w_go = (GameObject)GameObject.Instantiate(DummyButton2);
		w_go.transform.parent = DummyButton2.transform.parent;
		w_go.transform.localScale = DummyButton2.transform.localScale;
		w_go.SetActive(true);
		w_go.transform.Find("Icon").GetComponent<tk2dSprite>().SetSprite("Icon_present_0"+icon);
		
		GameObject go = (GameObject)GameObject.Instantiate(gObject);
		go.name = gObject.name;
		go.transform.parent = w_go.transform;
		go.SetActive(true);

		RewardRankList.Add(w_go);
		
		return go;
	}

	void Icon(string iconName, int nameId, int count)
	{
		GameObject go = CreateButton(DummyIcon);
		go.GetComponent<tk2dSprite>().SetSprite(iconName);
		// A nameId of zero or less leaves the name empty.
		go.transform.Find("Name").GetComponent<TextMesh>().text = nameId > 0 ? ST.sys(nameId):string.Empty;
		go.transform.Find("Count").GetComponent<tk2dTextMesh>().text = "x" + count;
	}

	void Point(string iconName,int count,string unit )
	{
		GameObject go = CreateButton(DummyIcon);
		go.GetComponent<tk2dSprite>().SetSprite(iconName);
		// Shows the amount followed by the unit, so 1000 and " G" give "1000 G"; no name line is
		// set.
		go.transform.Find("Count").GetComponent<tk2dTextMesh>().text = count + unit;
	}

	void Item(int itemID,int count)
	{
		GameObject go = CreateButton(DummyItem);
		AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find(itemID);
		if(itemDefine != null)
		{
			// Item icons are named by a zero-padded four-digit number, so icon 7 becomes Icon0007;
			// an unknown item keeps the template sprite and a placeholder name.
			string icon = string.Format("Icon{0:D4}",itemDefine.icon);
			go.GetComponent<tk2dSlicedSprite>().SetSprite(icon);
		}
		go.transform.Find("Name").GetComponent<TextMesh>().text = itemDefine == null ? "item no exist":itemDefine.name;
		go.transform.Find("Count").GetComponent<tk2dTextMesh>().text = "x" + count;
	}
	
	void Char(int charID,int count)
	{
		GameObject go = CreateButton(DummyChar);
		// The character table is indexed directly, so charID must be present in it.
		AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[charID];
		go.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(600000 + charID);
		
		go.transform.Find("Count").GetComponent<tk2dTextMesh>().text = "x" + count;
		
		go.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(def.element1,def.spCard));
		
		// The text and element show at once; the portrait arrives later through LoadIcon.
		StartCoroutine(LoadIcon(go,charID));
	}
	
	/// <summary>
	/// Polls the asset-bundle manager's load each frame, then puts the texture on the row's Icon
	/// renderer with an unlit transparent shader, hiding the renderer when no texture came back.
	/// </summary>
	System.Collections.IEnumerator LoadIcon(GameObject go,int charID)
	{
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIcon(charID,false);
		while(!obj.Loaded)
		{
			yield return null;
		}
		
		MeshRenderer MeshIcon = go.transform.Find("Icon").GetComponent<MeshRenderer>();
		MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");
		MeshIcon.renderer.material.mainTexture = obj.texture;
		MeshIcon.renderer.enabled = MeshIcon.renderer.material.mainTexture != null;
	}

	void LoadTicket(int id , int count)
	{
		GameObject go = CreateButton(DummyTicketEx);
		go.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(1900000 + id);
		go.transform.Find("Count").GetComponent<tk2dTextMesh>().text = "x" + count;
		
		// Passes the new row's Icon renderer; the coroutine fills it once the bundle file is read.
		StartCoroutine(LoadTicket(go.transform.Find("Icon").GetComponent<MeshRenderer>(),id));
	}

	/// <summary>
	/// Reads the ticket bundle from local storage (id 5 gives
	/// persistentDataPath/Other/Ticket5.unity3d) after waiting for the cache system to be ready,
	/// and keeps the renderer hidden until a texture is set.
	/// </summary>
	System.Collections.IEnumerator LoadTicket(MeshRenderer mesh,int id)
	{
		mesh.gameObject.SetActive(true);
		mesh.renderer.enabled = false;
		mesh.renderer.material.shader = Shader.Find("Unlit/Transparent");
		
		string url = "file://" + Application.persistentDataPath+"/Other/Ticket"+id+".unity3d";
		
		while (!Caching.ready)
		{
			yield return null;
		}
		WWW wwwTicket = new UnityEngine.WWW(url);
		yield return wwwTicket;
		
		if (!string.IsNullOrEmpty(wwwTicket.error))
		{
			AS_Log.Log("Error or time out : "+ wwwTicket.error);
			mesh.renderer.material.mainTexture = null;
		}
		else
		{
			if(wwwTicket.assetBundle != null)
			{
				if(wwwTicket.assetBundle.mainAsset != null)
				{
					mesh.renderer.material.mainTexture = (Texture)wwwTicket.assetBundle.mainAsset;
				}
				// Unload(false) releases the bundle but leaves the loaded texture in use by the
				// material.
				wwwTicket.assetBundle.Unload(false);	
			}
		}
		wwwTicket.Dispose();
		wwwTicket = null;
		
		// A failed read, a missing bundle or an empty main asset leaves the renderer hidden.
		mesh.renderer.enabled = mesh.renderer.material.mainTexture != null;
	}

	#endregion
}
