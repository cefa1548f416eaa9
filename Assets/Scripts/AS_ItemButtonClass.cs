/*
 * Fills one item button from an item definition and its count, and passes clicks to
 * AS_ItemListClass (sell) or AS_ItemEditClass (edit) on the stored main object, giving it the item
 * ID. The Select child works as a toggled highlight, and the Equip child marks items that are in a
 * carry slot.
 */
using UnityEngine;

public class AS_ItemButtonClass : MonoBehaviour {
	
	private AS_ItemDefine Data;
	
	private GameObject MainObject;

	public void SetInfo(AS_ItemDefine data,int count,GameObject mainObject){
		Data=data;
		MainObject=mainObject;
		Transform Controls=transform.Find("ButtonGraphic");
		Transform Control;
		
		Control=Controls.Find("Count");
		if(Control!=null){
			Control.GetComponent<tk2dTextMesh>().text=count.ToString();
			// A count of zero or less turns the number red, so empty stock stands out.
			if(count>0)
				Control.GetComponent<tk2dTextMesh>().color=new Color(1.0f,1.0f,1.0f);
			else
				Control.GetComponent<tk2dTextMesh>().color=new Color(1.0f,0.2f,0.2f);
		}
		Control=Controls.Find("Icon");
		if(Control!=null){
			// Sprite names are zero-padded to four digits, so icon 7 looks up "Icon0007".
			Control.GetComponent<tk2dSprite>().SetSprite(string.Format("Icon{0:D4}",data.icon));
		}
		Control=transform.Find("Equip");
		if(Control!=null){
			// Equip is cleared first so a reused button doesn't keep an old mark, then shown if
			// the ID appears in any carry slot.
			Control.gameObject.SetActive(false);
			for(int Index=0;Index<AS_GlobalData.Instance.itemCarryID.Length;Index++){
				if(AS_GlobalData.Instance.itemCarryID[Index]==Data.ID){
					Control.gameObject.SetActive(true);
					break;
				}
			}
		}
	}
	
	public void SellButtonClick(){
		Transform Control=transform.Find("Select");
		if(Control!=null){
			Control.gameObject.SetActive(!Control.gameObject.activeSelf);
		}

		// SetInfo must have run first, since MainObject and Data are only set there.
		MainObject.GetComponent<AS_ItemListClass>().SellItem(Data.ID);
	}

	public void EditButtonClick(){
		Transform Control=transform.Find("Select");
		if(Control!=null){
			Control.gameObject.SetActive(!Control.gameObject.activeSelf);
		}

		MainObject.GetComponent<AS_ItemEditClass>().SelectCallback(Data.ID);
	}
	
	public int GetItemID(){
		return Data.ID;
	}
	
	public void CloseSelect(){
		Transform Control=transform.Find("Select");
		if(Control!=null){
			Control.gameObject.SetActive(false);
		}
	}
	
	public void SetEquip(bool equip){
		transform.Find("Equip").gameObject.SetActive(equip);
	}
	
}
