/*
 * Runs the present (gift) box screen: it fetches the player's gifts from the server, shows them as
 * a scrolling list of rows cloned from a template, and claims them one at a time or all at once.
 * Show starts a fetch coroutine that waits for a reply, loads the item icon sprite collection,
 * then builds the list and slides the layer in. ReceiveAllPresent picks gifts by the current
 * filter and by storage limits, and coSendReceiveAllPresent sends one receive request per picked
 * gift. ShowResult then removes the confirmed rows and re-stacks the rest. Hide slides the layer
 * out, and Update finishes hiding once that move ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class AS_PresentClass : MonoBehaviour {

    public GameObject	PresentLayer;
    UIFadeInOut	PresentFadeInOut;
    public GameObject TitleLayer;

    /// <summary>
    /// Box that shows the gift count; it stays hidden while a fetch is pending and is shown once
    /// the fetch finishes.
    /// </summary>
    GameObject CountBox;
    tk2dTextMesh TextMeshCount;

    GameObject			PresentListLayer;
    /// <summary>
    /// Row objects cloned from DummyPresent. They are reused across BuildList calls, and the ones
    /// past the gift count are deactivated rather than destroyed.
    /// </summary>
    List<GameObject>	PresentList = new List<GameObject>();
    tk2dUIScrollableArea	ScrollAreaClass;
    GameObject DummyPresent;
    AS_FriendData		SelectData;

    public static AS_PresentClass	Instance;

    /// <summary>
    /// Number of entries in ReceiveList confirmed by the server so far, which is also the index of
    /// the next gift to send. It is a field so that a retry after a timeout goes on from here
    /// instead of starting over.
    /// </summary>
    int							ReceiveCount;
    List<AS_Gift>				ReceiveList = new List<AS_Gift>();

    /// <summary>
    /// Filter selected in FilterMenu: 0 all, 1 item, 2 character, 3 other, as set by the CheckBox
    /// methods.
    /// </summary>
    int							filter;

    WWW wwwItem;
    /// <summary>
    /// Stays null until LoadItemCollectionData succeeds, and is handed to every row in BuildList.
    /// </summary>
    tk2dSpriteCollectionData itemSpriteCollection;

#region UI
    /// <summary>
    /// Registers the singleton and caches child objects by their fixed hierarchy paths, so the
    /// prefab must contain every path used here. Each label is written to both its Text and its
    /// TextShd mesh so the shadow matches the text.
    /// </summary>
    void    Awake()
	{
		Instance			= this;
        TitleLayer = PresentLayer.transform.Find("Title").gameObject;
		PresentFadeInOut	= PresentLayer.GetComponent<UIFadeInOut>();

        CountBox = PresentLayer.transform.Find("CountBox").gameObject;
        TextMeshCount = CountBox.transform.Find("TextCount").GetComponent<tk2dTextMesh>();
  
        //setup first list
        PresentListLayer = PresentLayer.transform.Find("ScrollableArea").gameObject;
        ScrollAreaClass = PresentListLayer.GetComponent<tk2dUIScrollableArea>();
        DummyPresent = ScrollAreaClass.contentContainer.transform.Find("DummyPresent").gameObject;

        //setup Text
        TextMesh AllButton = PresentLayer.transform.Find("ScrollableArea/GetAllButton/ButtonGraphic/Text").GetComponent<TextMesh>();
        string txt = ST.sys(972);
        PresentLayer.transform.Find("FilterMenu/GetAllButton/ButtonGraphic/TextShd").GetComponent<TextMesh>().text = txt;
		PresentLayer.transform.Find("FilterMenu/GetAllButton/ButtonGraphic/Text").GetComponent<TextMesh>().text = txt;
		PresentLayer.transform.Find("ScrollableArea/GetAllButton/ButtonGraphic/TextShd").GetComponent<TextMesh>().text = txt;
		AllButton.text = txt;

        TextMesh AllText = PresentLayer.transform.Find("FilterMenu/BG/Text1").GetComponent<TextMesh>();
        txt = ST.sys(973);
        PresentLayer.transform.Find("FilterMenu/BG/Text1/TextShd").GetComponent<TextMesh>().text = txt;
        AllText.text = txt;

        TextMesh ItemText = PresentLayer.transform.Find("FilterMenu/BG/Text2").GetComponent<TextMesh>();
		txt = ST.sys(974);
		PresentLayer.transform.Find("FilterMenu/BG/Text2/TextShd").GetComponent<TextMesh>().text = txt;
        ItemText.text = txt;

        TextMesh CharText = PresentLayer.transform.Find("FilterMenu/BG/Text3").GetComponent<TextMesh>();
		txt = ST.sys(975);
		PresentLayer.transform.Find("FilterMenu/BG/Text3/TextShd").GetComponent<TextMesh>().text = txt;
        CharText.text = txt;

        TextMesh OtherText = PresentLayer.transform.Find("FilterMenu/BG/Text4").GetComponent<TextMesh>();
		txt = ST.sys(976);
		PresentLayer.transform.Find("FilterMenu/BG/Text4/TextShd").GetComponent<TextMesh>().text = txt;
        OtherText.text = txt;
    }

    void    OnDestroy()
	{
        // LoadItemCollectionData nulls wwwItem after it disposes it, so this only catches a load
        // still in progress when the object is destroyed.
        if(wwwItem != null)
            wwwItem.Dispose();

        Instance			= null;
	}

    bool WaitFadeOut;
    void Update()
    {
        // WaitFadeOut is set by Hide, so the layer is deactivated only after the slide-out
        // animation has ended.
        if (WaitFadeOut && PresentFadeInOut.IsMoveEnd())
        {
            WaitFadeOut = false;
            TitleLayer.transform.parent = PresentLayer.transform;
            PresentLayer.SetActive(false);
            AS_MainButtonBarClass.instance.HideComplete();
        }
    }

    /// <summary>
    /// Fits the scroll area, its colliders, the count box and the filter menu to the UI height. For
    /// the bottom mask, y = -1.25 + (1920 - resy) * 0.001: a height of 1920 gives -1.25 and 1620
    /// gives -0.95. The absolute value becomes the visible length.
    /// </summary>
    void calcListLayerSize()
    {
        int resy = ScreenCmd.HightUI();

        Transform tr = PresentLayer.transform.Find("ScrollableArea/Masks/BottomMask");
        Vector3 pos = tr.localPosition;
        pos.y = -1.25f - ((1920 - resy) * (-0.3f / 300.0f));
        tr.localPosition = pos;
        ScrollAreaClass.VisibleAreaLength = System.Math.Abs(pos.y);

        //adjustColider
        BoxCollider bc = ScrollAreaClass.GetComponent<BoxCollider>();
        pos = bc.size;
        pos.y = ScrollAreaClass.VisibleAreaLength;
        bc.size = pos;
        pos = bc.center;
        // Centering at minus half the height makes the collider extend downward from the area's
        // top edge.
        pos.y = bc.size.y * -0.5f;
        bc.center = pos;

        //move counter
        pos = CountBox.transform.localPosition;
        // The factor 1000 turns the collider height into the same pixel units used for local
        // positions, which puts the counter just under the visible list.
        pos.y = PresentListLayer.transform.localPosition.y - bc.size.y * 1000;
        CountBox.transform.localPosition = pos;

        if (ScrollAreaClass.scrollBar != null)
        {
            //adjust scroll bar
            ScrollAreaClass.scrollBar.scrollBarLength = ScrollAreaClass.VisibleAreaLength - 0.05f;
            tk2dSlicedSprite bg = ScrollAreaClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
            Vector2 size = bg.dimensions;
            size.y = ScrollAreaClass.scrollBar.scrollBarLength * 1000; // meter to pixel
            bg.dimensions = size;
            //adjust scrollbar colider
            bc = ScrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
            pos = bc.size;
            pos.y = ScrollAreaClass.scrollBar.scrollBarLength;
            bc.size = pos;
            pos = bc.center;
            pos.y = bc.size.y * -0.5f;
            bc.center = pos;
        }

        //Submenu
        tr = PresentLayer.transform.Find("FilterMenu");
        pos = tr.localPosition;
        // y = -900 + (1620 - resy) / 3: a height of 1620 gives -900 and 1920 gives -1000.
        pos.y = -900.0f + (((1620 - resy) * 100.0f) / 300.0f);
        tr.localPosition = pos;

    }

    /// <summary>
    /// Does nothing if a screen already exists. Instance is set by the new object's Awake during
    /// Instantiate, which calcListLayerSize depends on. The layer is then left inactive until Show.
    /// </summary>
    public static void CreateUI()
    {
        if (Instance == null)
        {
			GameObject prefab		= Resources.Load("UIPrefabs/PresentLayer",typeof(GameObject)) as GameObject;
			GameObject go			= Object.Instantiate(prefab) as GameObject;

			go.transform.parent		= GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			go.transform.localPosition	= prefab.transform.localPosition;

            Instance.calcListLayerSize();
            go.SetActive(false);
        }
    }
    public static void  DestroyUI()
    {
        if (Instance != null)
        {
            Destroy(Instance.PresentLayer);
            Instance	        = null;
        } 
    }

    public void    Show()
    {
        SelectData		= null;

        WaitFadeOut = false;
        PresentLayer.SetActive(true);
        // The back bar is handed TitleLayer. Update later puts the title back under PresentLayer
        // before it deactivates the layer.
        AS_BackBarClass.Show(TitleLayer);
        CountBox.SetActive(false);
        AS_ConnectingMsgClass.Show();
        // Starts a new request sequence number before the fetch command is sent.
        AS_Client.NewSeqNo();
        ClientGetAllPresent();
    }

    public void    Hide()
    {
        CloseFilter();
        WaitFadeOut = true;
        AS_BackBarClass.Hide();
        PresentFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, false);
        PresentLayer.transform.Find("FilterMenu").gameObject.SetActive(false);

    }

    public void CloseFilter()
    {
        PresentLayer.transform.Find("FilterMenu").gameObject.SetActive(false);
    }

    public void FilterButton()
    {
        RefSelect();
        PresentLayer.transform.Find("FilterMenu").gameObject.SetActive(true);
        PresentLayer.transform.Find("FilterMenu").GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
 
    }

    /// <summary>
    /// Shows the dot only on the button that matches the current filter value.
    /// </summary>
    public void RefSelect()
    {
        PresentLayer.transform.Find("FilterMenu/AllButton/ButtonGraphic/Dot").gameObject.SetActive(filter == 0);
        PresentLayer.transform.Find("FilterMenu/ItemButton/ButtonGraphic/Dot").gameObject.SetActive(filter == 1);
        PresentLayer.transform.Find("FilterMenu/CharButton/ButtonGraphic/Dot").gameObject.SetActive(filter == 2);
        PresentLayer.transform.Find("FilterMenu/OtherButton/ButtonGraphic/Dot").gameObject.SetActive(filter == 3);

    }

    public void    CheckBoxAll()
    {
        filter = 0;
        RefSelect();
    }

    public void    CheckBoxItem()
    {
        filter = 1;
        RefSelect();
    }

    public void    CheckBoxChar()
    {
        filter = 2;
        RefSelect();
    }

    public void    CheckBoxOther()
    {
        filter = 3;
        RefSelect();
    }

    /// <summary>
    /// Reuses or clones one row per entry in giftList, stacked with y = -0.12 - 0.2 * (count - i -
    /// 1). With 3 gifts, rows 0, 1 and 2 sit at -0.52, -0.32 and -0.12, so the last gift is at the
    /// top.
    /// </summary>
    public void    BuildList()
    {
        Vector3 pos;
        GameObject go;
        for (int i = 0; i < AS_GlobalData.Instance.giftList.Count; i++)
        {
            if (i >= PresentList.Count)
            {
                go = Object.Instantiate(DummyPresent) as GameObject;
                PresentList.Add(go);
            }
            else
                go = PresentList[i];

            go.SetActive(true);
            // Rows get itemSpriteCollection, so it must already be loaded. SendGetAllPresent waits
            // for the load before it calls this method.
            go.GetComponent<AS_PresentButtonClass>().SetInfo(AS_GlobalData.Instance.giftList[i], itemSpriteCollection, gameObject);

            go.name = "Present_" + i;
            go.transform.parent = DummyPresent.transform.parent;
            go.transform.localScale = DummyPresent.transform.localScale;
            pos = DummyPresent.transform.localPosition;
            pos.y = -0.12f - (0.2f * (AS_GlobalData.Instance.giftList.Count - i - 1));
            go.transform.localPosition = pos;
        }

        for(int i = AS_GlobalData.Instance.giftList.Count; i < PresentList.Count; i++)
            PresentList[i].SetActive(false);

        if (AS_GlobalData.Instance.giftList.Count > 0)
            ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength() + 0.06f;
        else
        {
            ScrollAreaClass.ContentLength = 0;
            ScrollAreaClass.scrollBar.gameObject.SetActive(false);
        }

        TextMeshCount.text = AS_GlobalData.Instance.giftList.Count.ToString();

        AS_GlobalData.Instance.giftCount = AS_GlobalData.Instance.giftList.Count;
    }

    /// <summary>
    /// Drops one row from PresentList and re-stacks the remaining rows with the same formula as
    /// BuildList, so no gap is left.
    /// </summary>
    public void ReceivePresent(GameObject go)
    {
        PresentList.Remove(go);
        Vector3 pos;
        for (int i = 0; i < PresentList.Count; i++)
        {
            pos = DummyPresent.transform.localPosition;
            pos.y = -0.12f - (0.2f * (PresentList.Count - i - 1));
            PresentList[i].transform.localPosition = pos;
        }

        if (AS_GlobalData.Instance.giftList.Count > 0)
            ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength() + 0.06f;
        else
        {
            ScrollAreaClass.ContentLength = 0;
            ScrollAreaClass.scrollBar.gameObject.SetActive(false);
        }

        TextMeshCount.text = AS_GlobalData.Instance.giftList.Count.ToString();
    }
#endregion

    void	ClientGetAllPresent()
    {
        StartCoroutine(SendGetAllPresent());

    }

	/// <summary>
	/// Polls once per frame until the server replies. On a timeout or parse error it hands
	/// ClientGetAllPresent to the reconnect prompt as the retry and ends. Otherwise it builds the
	/// list if the server reports success, then slides the layer in either way.
	/// </summary>
	IEnumerator SendGetAllPresent()
	{
		AS_ClientGetGiftAfterID	command	= new AS_ClientGetGiftAfterID();
		command.Execute(0);
        while (true)
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientGetAllPresent, null);
                yield break;
            }

            if (command.CheckReply())
                break;
        }

        AS_ConnectingMsgClass.hide();
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientGetAllPresent, null);
            yield break;
        }

		if(command.result)
        {
            // The sprite collection is loaded before BuildList runs, because every row needs it.
            yield return StartCoroutine(LoadItemCollectionData());
            BuildList();
        }
		else
		{
            AS_MessageClass.Show(command.promptMsg);
            AS_Log.Error("Fail SendGetAllPresent");
		}
        CountBox.SetActive(true);
        PresentFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);

        // Receive all is offered only when more than one gift is listed.
        PresentLayer.transform.Find("ScrollableArea/GetAllButton").gameObject.SetActive(AS_GlobalData.Instance.giftList.Count > 1 ? true : false);
        
		yield break;
	}

    /// <summary>
    /// Picks gifts into ReceiveList. With a filter set, 1 keeps item-only gifts, 2 keeps
    /// character-only gifts, and 3 keeps gifts with neither an item nor a character. Gifts with any
    /// currency or ticket field above zero are also dropped for filters 1 and 2.
    /// </summary>
    public void ReceiveAllPresent()
    {
        int charCount = 0;
        ReceiveCount = 0;
        ReceiveList.Clear();
        int itemCount = 0;
        int itemCountMax = AS_GlobalData.Instance.GetTotalItemCount();
        //charlist check
        for (int i = 0; i < AS_GlobalData.Instance.giftList.Count; i++)
        {
            // filter
            int count = 0;
            if (filter != 0)
            {
                if (AS_GlobalData.Instance.giftList[i].itemID > 0)
                {
                    if (filter == 2 || filter == 3)
                        continue;
                }
                else
                {
                    if (filter == 1)
                        continue;
                }

                if (AS_GlobalData.Instance.giftList[i].charID > 0)
                {
                    if (filter == 1 || filter == 3)
                        continue;
                }
                else
                {
                    if (filter == 2)
                        continue;
                }
                count = AS_GlobalData.Instance.giftList[i].friendPoint > 0 ? count + 1 : count;
                count = AS_GlobalData.Instance.giftList[i].money > 0 ? count + 1 : count;
                count = AS_GlobalData.Instance.giftList[i].exTicketID > 0 ? count + 1 : count;
                count = AS_GlobalData.Instance.giftList[i].gachaTicket > 0 ? count + 1 : count;
                count = AS_GlobalData.Instance.giftList[i].magicStone > 0 ? count + 1 : count;
                count = AS_GlobalData.Instance.giftList[i].staminaTicket > 0 ? count + 1 : count;
                count = AS_GlobalData.Instance.giftList[i].continueTicket > 0 ? count + 1 : count;
                
                    
                if((filter == 1 || filter == 2) && count > 0)
                    continue;
                
            }
             
            // Skips a character gift that would push owned characters past the limit. With limit
            // 100 and 98 owned, a gift of 3 gives 101 and is skipped, while a later gift of 2
            // gives exactly 100 and is kept.
            if ((filter == 0 || filter == 2) &&
                AS_GlobalData.Instance.giftList[i].charID > 0 &&
                charCount + AS_GlobalData.Instance.giftList[i].charCount + AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit)
            {
                continue;
            }
            // The same capacity check for items, against GetTotalItemCount and itemListLimit.
            if ((filter == 0 ||filter == 1) &&
                AS_GlobalData.Instance.giftList[i].itemID > 0 &&
                itemCount + AS_GlobalData.Instance.giftList[i].itemCount + itemCountMax > AS_GlobalData.Instance.playerData.itemListLimit)
            {
                continue;
            }

            // Only gifts that were kept add to the running totals, so one skipped large gift still
            // lets smaller later gifts fit.
            charCount += AS_GlobalData.Instance.giftList[i].charCount;
            itemCount += AS_GlobalData.Instance.giftList[i].itemCount;
            ReceiveList.Add(CloneGift(AS_GlobalData.Instance.giftList[i]));
   				
        }

        PresentLayer.transform.Find("FilterMenu").gameObject.SetActive(false);

		// When nothing passes the filter and limits, system message 969 is shown and no request is
		// sent.
		if (ReceiveList.Count > 0)
		{
            AS_ConnectingMsgClass.Show();
            SendReceiveAllPresent();
		}
        else
            AS_MessageClass.ShowSys(969);

            
	}		

    /// <summary>
    /// Copies every listed field into a new AS_Gift, so ReceiveList keeps its own entries apart
    /// from giftList.
    /// </summary>
    AS_Gift CloneGift(AS_Gift data)
    {
        return (new AS_Gift {
		giftUID				= data.giftUID,
		subject				= data.subject,
		time				= data.time,
		content				= data.content,
        charCount				= data.charCount,
		charID				= data.charID,
        itemCount = data.itemCount,
        itemID = data.itemID,
        magicStone = data.magicStone,
        money = data.money,
        friendPoint = data.friendPoint,
        continueTicket = data.continueTicket,
        staminaTicket = data.staminaTicket,
        gachaTicket = data.gachaTicket,
        exTicketID = data.exTicketID,
        exTicketCount = data.exTicketCount,
        });
    }

    public void SendReceiveAllPresent()
    {
        StartCoroutine(coSendReceiveAllPresent());
    }

    /// <summary>
    /// Sends one receive request per gift, in order, and reuses the same command object.
    /// ReceiveCount advances only on success. A timeout or parse error passes this method as the
    /// retry and ShowResult as the other choice, and a server refusal shows its message and then
    /// the partial result.
    /// </summary>
    IEnumerator coSendReceiveAllPresent()
    {
        AS_ClientReceiveGift command = new AS_ClientReceiveGift();
        while( ReceiveCount < ReceiveList.Count )
        {
	        AS_Client.NewSeqNo();	
	        command.Execute(ReceiveList[ReceiveCount].giftUID);
            while (true)
            {
                yield return null;
                if (command.IsTimeout())
                {
                    AS_ConnectingMsgClass.ReConnecting(SendReceiveAllPresent, ShowResult);
                    yield break;
                }

                if (command.CheckReply())
                    break;
            }

            if (command.ParseError())
            {
                AS_Log.Error("Parse Reply Fail");
                AS_ConnectingMsgClass.ReConnecting(SendReceiveAllPresent, ShowResult);
                yield break;
            }

            if (command.result)
            {
                ReceiveCount += 1;
            }
            else
            {
                AS_MessageClass.Show(command.promptMsg);
                ShowResult();
                yield break;
            }
        }

        ShowResult();
    }

    /// <summary>
    /// Can run after full success, after a refusal, or from the reconnect prompt, so it trims
    /// ReceiveList to the confirmed gifts before doing anything else.
    /// </summary>
    public void ShowResult()
    {
        PresentLayer.transform.Find("ScrollableArea/GetAllButton").gameObject.SetActive(AS_GlobalData.Instance.giftList.Count > 1 ? true : false);

        AS_ConnectingMsgClass.hide();

        // Drops the entries from ReceiveCount on, the gifts that were not confirmed, so they are
        // not shown as received.
        if (ReceiveCount < ReceiveList.Count)
            ReceiveList.RemoveRange(ReceiveCount, ReceiveList.Count - ReceiveCount);

        if (ReceiveList.Count == 0)
            return;

        // Remove received entries
        for (int j = 0; j < ReceiveList.Count; j++)
        {
            // Matches rows by giftUID. The break stops after the first match, so each received
            // gift removes at most one row.
            for (int i = 0; i < PresentList.Count; i++)
            {
                if (ReceiveList[j].giftUID == PresentList[i].GetComponent<AS_PresentButtonClass>().GiftData.giftUID)
                {
                    Destroy(PresentList[i]);
                    PresentList.Remove(PresentList[i]);
                    break;
                }
            }
        }
        // The result dialog gets ReceiveList after the unconfirmed entries are removed.
        AS_PresentDialogClass.Show(ReceiveList);

        Vector3 pos;
        // Re-stacks the rows left after removal, from the bottom up, as in BuildList.
        for (int i = 0; i < PresentList.Count; i++)
        {
            pos = DummyPresent.transform.localPosition;
            pos.y = -0.12f - (0.2f * (PresentList.Count - i - 1));
            PresentList[i].transform.localPosition = pos;
        }

        if (AS_GlobalData.Instance.giftList.Count > 0)
            ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength() + 0.06f;
        else
        {
            ScrollAreaClass.ContentLength = 0;
            ScrollAreaClass.scrollBar.gameObject.SetActive(false);
        }

        TextMeshCount.text = AS_GlobalData.Instance.giftList.Count.ToString();

        AS_GlobalData.Instance.giftCount = AS_GlobalData.Instance.giftList.Count;

    }

    /// <summary>
    /// Loads the item icon sprite collection from an asset bundle under persistentDataPath. Through
    /// the cache (version 1) it first waits for Caching.ready, and otherwise it reads the file
    /// directly. On error only a log entry is written and itemSpriteCollection keeps its earlier
    /// value.
    /// </summary>
    IEnumerator LoadItemCollectionData()
    {
        string url = "file://" + Application.persistentDataPath + "/Other/ItemIconSpriteCollection.unity3d";

        // Wait for the caching system to be ready
        if(AS_GlobalData.Instance.LoadFromCache)
            while (!Caching.ready)
                yield return null;
    
        // Load the Asset Bundle's content from the cache or from the file.
        wwwItem = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1):
            new WWW(url);
        yield return wwwItem;
    
        if(!string.IsNullOrEmpty(wwwItem.error))
            AS_Log.Error("Error or time out : " + wwwItem.error);
    
        else if (wwwItem.assetBundle != null)
        {
            // Load the object from the asset bundle.
            itemSpriteCollection = ((GameObject)wwwItem.assetBundle.mainAsset).GetComponent<tk2dSpriteCollectionData>();
            // Unload(false) releases the bundle but keeps the sprite collection that was loaded
            // from it.
            wwwItem.assetBundle.Unload(false);
        }

        // Release any resources associated with the WWW class
        // after the assets or the asset bundles are loaded.
        wwwItem.Dispose();
        // Clearing the reference keeps OnDestroy from disposing it a second time.
        wwwItem = null;
    }
}
