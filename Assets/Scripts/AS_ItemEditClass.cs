/*
 * Runs the battle-item loadout screen: a row of carry slots backed by
 * AS_GlobalData.Instance.itemCarryID and a scrollable list of item buttons built by
 * AS_ItemListClass. Selection lives in SelectSlot (-1 for none) and SelectItem (0 for none).
 * Tapping two slots swaps them, while holding a slot and an item at once assigns the item to the
 * slot in ValiEquip and clears both. ItemInfo fills a detail panel for whichever is selected, and
 * the panel slides vertically, with an auto-hide after 3.5 seconds. Layout is scaled to screen
 * height once, when the singleton is created.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class AS_ItemEditClass : MonoBehaviour {
	
	public GameObject			ItemEditLayer;
	GameObject					TitleLayer;
	
	GameObject					scrollAreaObject;
	tk2dUIScrollableArea		scrollAreaClass;
	UIFadeInOut					ItemListFadeInOut;

	GameObject					SlotLayer;
	UIFadeInOut					SlotFadeInOut;
	/// <summary>
	/// One select highlight per carry slot, found in Awake as "Slot{n}/Select".
	/// </summary>
	GameObject[]				SelectLayer=new GameObject[AS_Define.MAX_BATTLE_ITEM_LIST];
	int							SelectSlot=-1;

	GameObject					InfoLayer;
	List<AS_ItemButtonClass>	ItemButton=new List<AS_ItemButtonClass>();
	/// <summary>
	/// Item ID of the selected list button; 0 means none.
	/// </summary>
	int							SelectItem;

	/// <summary>
	/// Set by ShowFromBattle so BackButton returns to the battle party screen instead of alchemy.
	/// </summary>
	bool						FromeBattle=false;
	/// <summary>
	/// Keeps Hide from starting a second HideEffect while one runs.
	/// </summary>
	bool						WaitFade=false;
	
	public static AS_ItemEditClass instance;
	
	void Awake(){
		instance=this;
		TitleLayer=ItemEditLayer.transform.Find("Title").gameObject;
		
		scrollAreaObject=ItemEditLayer.transform.Find("ScrollableArea").gameObject;
		scrollAreaClass=scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		ItemListFadeInOut=scrollAreaObject.GetComponent<UIFadeInOut>();
		
		SlotLayer=ItemEditLayer.transform.Find("Equip").gameObject;
		SlotFadeInOut=SlotLayer.GetComponent<UIFadeInOut>();
		for(int Index=0;Index< AS_Define.MAX_BATTLE_ITEM_LIST;Index++){
			SelectLayer[Index]=SlotLayer.transform.Find("Slot"+Index+"/Select").gameObject;
			SelectLayer[Index].SetActive(false);
		}
		
		InfoLayer=ItemEditLayer.transform.Find("ItemInfo").gameObject;
		
		scrollAreaClass.scrollBar.gameObject.SetActive(false);
	}
	
	void OnDestroy(){
		instance=null;
	}
	
	public static void CreateUI(){
		if(instance==null){
			var Prefab=Resources.Load("UIPrefabs/ItemEditLayer",typeof(GameObject)) as GameObject;
			var Layer=Instantiate(Prefab) as GameObject;
			Layer.transform.parent=GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			Layer.transform.localPosition=Prefab.transform.localPosition;	//適切な座標があれば不要
			// Instantiate runs Awake on the new layer, which sets instance, so this call reaches
			// the fresh copy.
			instance.calcListLayerSize();
			Layer.SetActive(false);
		}
	}
	
	public static void DestroyUI(){
		if(instance!=null){
			Destroy(instance.ItemEditLayer);
			instance = null;
		}
	}
	
	void calcListLayerSize(){
		int Hight=ScreenCmd.HightUI();
		
		Transform S;
		S=scrollAreaObject.transform.Find("Masks/BottomMask");
		Vector3 V=S.localPosition;
		// Each 300 units of height below 1920 raises the mask by 0.3. Height 1920 gives y -0.93;
		// 1620 gives -0.93+0.3 = -0.63, which becomes the visible length.
		V.y=-0.93f-((1920-Hight)*-0.3f/300.0f);
		S.transform.localPosition=V;
		// The visible area and its collider follow the mask; the collider's center sits half its
		// height below the origin so it spans from 0 down to the mask.
		scrollAreaClass.VisibleAreaLength=Math.Abs(V.y);
		BoxCollider Zone=scrollAreaClass.GetComponent<BoxCollider>();
		V=Zone.size;
		V.y=scrollAreaClass.VisibleAreaLength;
		Zone.size=V;
		V=Zone.center;
		V.y=Zone.size.y*-.5f;
		Zone.center=V;
		
		S=InfoLayer.transform.Find("CountBox");
		V=S.localPosition;
		// Same scaling at one unit per unit of height: 1920 gives -1640, 1620 gives -1970+300+330
		// = -1340.
		V.y=-1970.0f-((1920-Hight)*-300.0f/300.0f)+330.0f;
		S.localPosition=V;
		InfoLayer.transform.Find("BGFrame").localPosition=V;

		V=InfoLayer.transform.localPosition;
		// The info panel starts at y -310, the hidden position the slide effects move to and from
		// 0.
		V.y=-310;
		InfoLayer.transform.localPosition=V;
		
		if(scrollAreaClass.scrollBar!=null){
			// Bar length is the visible length less 0.05; the gutter sprite's height is that
			// length times 1000.
			scrollAreaClass.scrollBar.scrollBarLength=scrollAreaClass.VisibleAreaLength-0.05f;
			tk2dSlicedSprite Gutter=scrollAreaClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
			V=Gutter.dimensions;
			V.y=(scrollAreaClass.scrollBar.scrollBarLength * 1000.0f);
			Gutter.dimensions=(Vector2)V;
			Zone=scrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
			V=Zone.size;
			V.y=scrollAreaClass.scrollBar.scrollBarLength;
			Zone.size=V;
			V=Zone.center;
			V.y=Zone.size.y*-.5f;
			Zone.center=V;
		}
	}
	
	public void Show(){
		FromeBattle=false;
		AS_TopBarClass.instance.gameObject.SetActive(true);
		AS_BackBarClass.Show(BackButton,TitleLayer);
		ItemEditLayer.SetActive(true);
		SlotFadeInOut.MoveEffect(1100.0f,0.0f,UIFadeInOut.DefSpeed,true);
		ItemListFadeInOut.MoveEffect(-1600.0f,-500.0f,UIFadeInOut.DefSpeed,true);
		
		// Both selections are cleared and slots reloaded, so state from an earlier visit is
		// dropped.
		SelectSlot=-1;
		SelectItem=0;
		for(int Index=0;Index<5;Index++){
			SelectLayer[Index].SetActive(false);
			LoadSlot(Index);
		}
		BuildList();
	}
	
	void BuildList(){
		AS_ItemListClass.BuildList(scrollAreaClass,ItemButton,gameObject);
	}
	
	public void ShowFromBattle(){
		Show();
		// Set after Show, since Show resets it to false.
		FromeBattle=true;
	}
	
	public void Hide(){
		TitleLayer.transform.parent=ItemEditLayer.transform;
		TitleLayer.SetActive(false);
		
		AS_BackBarClass.Hide();
		if(!WaitFade){
			WaitFade=true;
			StartCoroutine(HideEffect());
		}
	}
	
	IEnumerator HideEffect(){
		SlotFadeInOut.MoveEffect(0.0f,-1100.0f,UIFadeInOut.DefSpeed,true);
		ItemListFadeInOut.MoveEffect(-500.0f,-1600.0f,UIFadeInOut.DefSpeed,true);
		// Slides the info panel down only if it sits at y 0, that is, shown.
		if(InfoLayer.transform.localPosition.y==0.0f)
			InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(0.0f,-310.0f,UIFadeInOut.DefSpeed,false);
		
		// Only the slot row's move is waited on before the layer is deactivated and
		// AS_MainButtonBarClass is notified.
		do{
			yield return null;
		}while(!SlotFadeInOut.IsMoveEnd());
		
		WaitFade=false;
		
		ItemEditLayer.SetActive(false);
		
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	public void BackButton(){
		if(FromeBattle)
			AS_MainButtonBarClass.instance.ToBattleParty();
		else
			AS_MainButtonBarClass.instance.ToAlchemy();
	}
	
	void LoadSlot(int slot){
		Transform S=SlotLayer.transform.Find("Slot"+slot);
		Transform Controls=S.Find("ButtonGraphic");

		bool Empty=true;
		// An ID of 0 or less, or one with no definition, leaves the slot shown as Empty.
		if(AS_GlobalData.Instance.itemCarryID[slot]>0){
			var Data = AS_ItemDataDefine.GetInstance().Find(AS_GlobalData.Instance.itemCarryID[slot]);
			if(Data!=null){
				Empty=false;
				Controls.gameObject.SetActive(true);
				S.Find("Empty").gameObject.SetActive(false);
				TextMesh Name=S.Find("Name").GetComponent<TextMesh>();
				// Names come from string entry 100000 plus the item ID; ItemInfo reads
				// descriptions at 200000 plus the ID.
				Name.text=ST.s(100000+Data.ID);
				Controls.Find("Icon").GetComponent<tk2dSprite>().SetSprite(string.Format("Icon{0:D4}",Data.icon));
				
				AS_ItemData	Item=AS_GlobalData.Instance.GetItemData(AS_GlobalData.Instance.itemCarryID[slot]);

				tk2dTextMesh Count=Controls.Find("Count").GetComponent<tk2dTextMesh>();
				// Shown count is capped at maxCarry, e.g. 12 owned with maxCarry 5 shows 5; a
				// count of 0 tints name and number red.
				if(Item.count>Data.maxCarry)
					Count.text=Data.maxCarry.ToString();
				else
					Count.text=Item.count.ToString();
				if(Item.count==0){
					Count.color=new Color(1.0f,0.3f,0.3f);
					Name.color=new Color(1.0f,0.3f,0.3f);
				}else{
					Count.color=new Color(1.0f,1.0f,1.0f);
					Name.color=new Color(1.0f,1.0f,1.0f);
				}
			}
		}
		if(Empty){
			Controls.gameObject.SetActive(false);
			S.Find("Empty").gameObject.SetActive(true);
			S.Find("Name").GetComponent<TextMesh>().text=string.Empty;
		}
	}
	

	void SlotSelect(int slot){
		// Three cases. Tapping the selected slot again deselects it and hides the info. Tapping
		// another slot while one is selected swaps their IDs in itemCarryID and reloads both.
		// Otherwise the slot becomes selected, and ValiEquip assigns any item already selected.
		if(SelectSlot==slot){
			SelectLayer[slot].SetActive(false);
			SelectSlot=-1;
			ItemInfo();
			InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(0.0f,-310.0f,UIFadeInOut.DefSpeed,false);
		}else if(SelectSlot!=-1){
			SelectLayer[SelectSlot].SetActive(false);
		
			SelectLayer[slot].SetActive(false);
			int id=AS_GlobalData.Instance.itemCarryID[slot];
			AS_GlobalData.Instance.itemCarryID[slot]=AS_GlobalData.Instance.itemCarryID[SelectSlot];
			AS_GlobalData.Instance.itemCarryID[SelectSlot]=id;
			LoadSlot(SelectSlot);
			LoadSlot(slot);
			
			SelectSlot=-1;
			ItemInfo();
			StartCoroutine("ItemInfoHide");
		}else{
			SelectLayer[slot].SetActive(true);
			SelectSlot=slot;
			ValiEquip();
			ItemInfo();
			// ValiEquip clears both selections after assigning, so an assignment takes the
			// auto-hide path.
			if(SelectSlot<0 && SelectItem<=0)
				StartCoroutine("ItemInfoHide");
			else
				InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-310.0f,0.0f,UIFadeInOut.DefSpeed,false);
		}
	}

	/// <summary>
	/// Parameterless entry points, one per slot, for button events.
	/// </summary>
	public void SlotSelect0(){
		SlotSelect(0);
	}
	public void SlotSelect1(){
		SlotSelect(1);
	}
	public void SlotSelect2(){
		SlotSelect(2);
	}
	public void SlotSelect3(){
		SlotSelect(3);
	}
	public void SlotSelect4(){
		SlotSelect(4);
	}
	
	public void SelectCallback(int id){
		// Mirrors SlotSelect for list buttons: the same ID toggles off, a different ID moves the
		// highlight from the old button, and a first pick runs ValiEquip in case a slot is
		// waiting.
		if(SelectItem==id){
			SelectItem=0;
			ItemInfo();
			InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(0.0f,-310.0f,UIFadeInOut.DefSpeed,false);
		}else if(SelectItem>0){
			for(int Index=0;Index<ItemButton.Count;Index++){
				if(ItemButton[Index].GetItemID()==SelectItem){
					ItemButton[Index].CloseSelect();
					break;
				}
			}
			SelectItem=id;
			ItemInfo();
			InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-310.0f,0.0f,UIFadeInOut.DefSpeed,false);
		}else{
			SelectItem=id;
			ValiEquip();
			ItemInfo();
			if(SelectSlot<0 && SelectItem<=0)
				StartCoroutine("ItemInfoHide");
			else
				InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(-310.0f,0.0f,UIFadeInOut.DefSpeed,false);
		}
	}
	
	void ValiEquip(){
		if(SelectSlot>=0 && SelectItem>0){
			for(int Index=0;Index<AS_Define.MAX_BATTLE_ITEM_LIST;Index++){
				// Another slot already holding SelectItem receives the selected slot's old ID, so
				// one item never sits in two slots; e.g. slots [3,7] with slot 0 selected and item
				// 7 chosen become [7,3].
				if(Index!=SelectSlot && AS_GlobalData.Instance.itemCarryID[Index]==SelectItem){
					AS_GlobalData.Instance.itemCarryID[Index]=AS_GlobalData.Instance.itemCarryID[SelectSlot];
					LoadSlot(Index);
				}
			}
			AS_GlobalData.Instance.itemCarryID[SelectSlot]=SelectItem;
			// Rebuilds every button's equip mark from the new carry list.
			for(int Index=0;Index<ItemButton.Count;Index++){
				ItemButton[Index].SetEquip(false);
				for(int Slot=0;Slot<AS_Define.MAX_BATTLE_ITEM_LIST;Slot++){
					if(ItemButton[Index].GetItemID()==AS_GlobalData.Instance.itemCarryID[Slot]){
						ItemButton[Index].SetEquip(true);
						break;
					}
				}
			}
			
			
			SelectLayer[SelectSlot].SetActive(false);
			for(int Index=0;Index<ItemButton.Count;Index++){
				if(ItemButton[Index].GetItemID()==SelectItem){
					ItemButton[Index].CloseSelect();
					break;
				}
			}
			LoadSlot(SelectSlot);
			SelectSlot=-1;
			SelectItem=0;
		}
	}
	
	void ItemInfo(){
		// Cancels a pending auto-hide so fresh info is not hidden early.
		StopCoroutine("ItemInfoHide");
		int id = 0;
		if(SelectSlot>=0){
			id = AS_GlobalData.Instance.itemCarryID[SelectSlot];
		}
		// A selected item takes precedence over the selected slot's item when both are set.
		if(SelectItem>0){
			id = SelectItem;
		}
		
		if(id!=0){
			var Data = AS_ItemDataDefine.GetInstance().Find(id);
			if(Data!=null){
				AS_ItemData Item=AS_GlobalData.Instance.GetItemData(id);
				GameObject Info=InfoLayer.transform.Find("BGFrame").gameObject;
				Info.transform.Find("Count").GetComponent<tk2dTextMesh>().text=Item.count.ToString();
				Info.transform.Find("Name").GetComponent<TextMesh>().text=ST.s(100000+Data.ID);
				Info.transform.Find("Icon").GetComponent<tk2dSprite>().SetSprite(string.Format("Icon{0:D4}",Data.icon));
				Info.transform.Find("Dec").GetComponent<TextMesh>().text=StringCommand.LimitMultiLine(ST.s(200000+Data.ID),17);
			}
		}
	}
	
	IEnumerator ItemInfoHide(){
		// Counts down frame time; after 3.5 seconds the panel slides to -310 unless ItemInfo
		// stopped this coroutine first.
		float Count=3.5f;
		do{
			Count-=Time.deltaTime;
			yield return null;
		}while(Count>0.0f);
		InfoLayer.GetComponent<UIFadeInOut>().MoveEffectV(0.0f,-310.0f,UIFadeInOut.DefSpeed,false);
	}
}
