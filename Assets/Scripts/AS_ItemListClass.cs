/*
 * Lists the owned items in a scrolling layer under the main UI camera. CreateUI makes the layer
 * from its prefab and leaves it inactive, and Awake registers the instance and looks up the child
 * layers. Show slides the list in, rebuilds the rows and shows the owned total against the item
 * limit. SellItem keeps a single selected item ID and fills the info panel for it. Hide slides the
 * list out in a coroutine and tells the main button bar once the slide has ended.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// List of the owned items, reached from the alchemy menu. Tapping an item's sell button marks it
/// and shows its details.
/// </summary>
public class AS_ItemListClass : MonoBehaviour {
	
	public GameObject			ItemListLayer;
	GameObject					TitleLayer;
	
	tk2dUIScrollableArea		scrollAreaClass;
	UIFadeInOut					ItemListFadeInOut;
	GameObject					InfoLayer;
	tk2dTextMesh				TextMeshCount;
	
	List<AS_ItemButtonClass>	ItemButton=new List<AS_ItemButtonClass>();
	/// <summary>
	/// 0 means no item is selected.
	/// </summary>
	int							SelectItem;
	bool						WaitFade=false;
	
	public static AS_ItemListClass instance;
	
	void Awake(){
		instance=this;
		TitleLayer=ItemListLayer.transform.Find("Title").gameObject;
		
		GameObject scrollAreaObject=ItemListLayer.transform.Find("ScrollableArea").gameObject;
		scrollAreaClass=scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		ItemListFadeInOut=scrollAreaObject.GetComponent<UIFadeInOut>();
		
		InfoLayer=ItemListLayer.transform.Find("ItemInfo").gameObject;
		TextMeshCount=ItemListLayer.transform.Find("CountBox/TextCount").GetComponent<tk2dTextMesh>();
	}
	
	void OnDestroy(){
		instance=null;
	}
	
	public static void CreateUI(){
		if(instance==null){
			var Prefab=Resources.Load("UIPrefabs/ItemListLayer",typeof(GameObject)) as GameObject;
			var Layer=Instantiate(Prefab) as GameObject;
			Layer.transform.parent=GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			Layer.transform.localPosition=Prefab.transform.localPosition;
			Layer.SetActive(false);
		}
	}
	
	public static void DestroyUI(){
		if(instance!=null){
			Destroy(instance.ItemListLayer);
			instance = null;
		}
	}
	
	public void Show(){
		AS_TopBarClass.instance.gameObject.SetActive(true);
		AS_BackBarClass.Show(BackButton,TitleLayer);
		ItemListLayer.SetActive(true);
		ItemListFadeInOut.MoveEffect(-1600.0f,-500.0f,UIFadeInOut.DefSpeed,true);
		
		SelectItem=0;
		InfoLayer.SetActive(false);
		BuildList(scrollAreaClass,ItemButton,gameObject);
		// Shows the total item count against the limit, for example "35/100".
		TextMeshCount.text=AS_GlobalData.Instance.GetTotalItemCount()+"/"+AS_GlobalData.Instance.playerData.itemListLimit;
	}
	
	public void Hide(){
		// Puts the title back under ItemListLayer before hiding it, so it stays part of this
		// layer.
		TitleLayer.transform.parent=ItemListLayer.transform;
		TitleLayer.SetActive(false);
		
		AS_BackBarClass.Hide();
		// WaitFade stops a second Hide from starting another slide-out while one is still running.
		if(!WaitFade){
			WaitFade=true;
			StartCoroutine(HideEffect());
		}
	}
	
	IEnumerator HideEffect(){
		ItemListFadeInOut.MoveEffect(-500.0f,-1600.0f,UIFadeInOut.DefSpeed,true);
		do{
			yield return null;
		}while(!ItemListFadeInOut.IsMoveEnd());
		
		WaitFade=false;
		ItemListLayer.SetActive(false);
		// HideComplete is called only after the slide has ended and the layer is inactive.
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	public void BackButton(){
		AS_MainButtonBarClass.instance.ToAlchemy();
	}
	
	/// <summary>
	/// Rebuilds the rows of an item list: one clone of the content's DummyItem row for each owned
	/// item that has a definition, 0.22 apart. The rows report their clicks to mainObject.
	/// </summary>
	public static void BuildList(tk2dUIScrollableArea scrollArea,List<AS_ItemButtonClass> buttons,GameObject mainObject){
		Transform Dummy=scrollArea.contentContainer.transform.Find("DummyItem");
		// The template stays hidden, so only its clones show as rows.
		Dummy.gameObject.SetActive(false);
		// Old rows are destroyed first, so showing the list again does not stack a second set of
		// rows.
		for(int Index=0;Index<buttons.Count;Index++)
			Destroy(buttons[Index].gameObject);
		buttons.Clear();
		
		foreach(AS_ItemData Item in AS_GlobalData.Instance.itemData){
			var Data=AS_ItemDataDefine.GetInstance().Find(Item.itemID);
			// A skipped item takes no row position, so the rows stay evenly spaced. The third row
			// built (buttons.Count 2) sits 0.44 below the template.
			if(Data==null)
				continue;
			GameObject Row=Instantiate(Dummy.gameObject) as GameObject;
			Row.name="Item_"+buttons.Count;
			Row.transform.parent=Dummy.parent;
			Row.transform.localScale=Dummy.localScale;
			Vector3 V=Dummy.localPosition;
			V.y-=0.22f*buttons.Count;
			Row.transform.localPosition=V;
			Row.SetActive(true);
			AS_ItemButtonClass Button=Row.GetComponent<AS_ItemButtonClass>();
			Button.SetInfo(Data,Item.count,mainObject);
			buttons.Add(Button);
		}
		// With no rows the content length is set to 0 instead of measured.
		scrollArea.ContentLength=buttons.Count>0?scrollArea.MeasureContentLength():0;
	}
	
	/// <summary>
	/// The button toggles its own select mark first; tapping the selected item again clears the
	/// selection, tapping another moves it there.
	/// </summary>
	public void SellItem(int itemID){
		if(SelectItem==itemID){
			SelectItem=0;
			InfoLayer.SetActive(false);
			return;
		}
		// Clears the mark on the row that was selected before.
		for(int Index=0;Index<ItemButton.Count;Index++){
			if(ItemButton[Index].GetItemID()==SelectItem)
				ItemButton[Index].CloseSelect();
		}
		SelectItem=itemID;
		
		var Data=AS_ItemDataDefine.GetInstance().Find(itemID);
		GameObject Info=InfoLayer.transform.Find("BGFrame").gameObject;
		Info.transform.Find("Count").GetComponent<tk2dTextMesh>().text=AS_GlobalData.Instance.GetItemData(itemID).count.ToString();
		// Name and description come from strings 100000 and 200000 past the item ID, so item 12
		// reads 100012 and 200012. The description is wrapped at 17 characters per line.
		Info.transform.Find("Name").GetComponent<TextMesh>().text=ST.s(100000+Data.ID);
		Info.transform.Find("Icon").GetComponent<tk2dSprite>().SetSprite(string.Format("Icon{0:D4}",Data.icon));
		Info.transform.Find("Dec").GetComponent<TextMesh>().text=StringCommand.LimitMultiLine(ST.s(200000+Data.ID),17);
		InfoLayer.SetActive(true);
	}
}
