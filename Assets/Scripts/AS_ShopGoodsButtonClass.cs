/*
 * Fills one shop goods button from a goods definition and sizes it to fit its bonus text. SetInfo
 * writes the name, price and icon. In a bonus period it splits the bonus text into lines, reusing
 * or cloning text objects, then grows the sliced sprites and collider by AdditionalSize, which the
 * shop list reads to push later buttons down. A click passes GoodsID to BuyButton on MainObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AS_ShopGoodsButtonClass : MonoBehaviour {
	
	public string GoodsID;
	public GameObject MainObject;
	
	/// <summary>
	/// Extra height added by bonus lines beyond the first, at 50 per line; it is 0 when no bonus
	/// text shows.
	/// </summary>
	public float AdditionalSize;
	/// <summary>
	/// Clones of the BounsDes template, kept between SetInfo calls so that refilling the button
	/// reuses them.
	/// </summary>
	List<GameObject> DesList = new List<GameObject>();
	
	private void ButtonClick() {
		MainObject.GetComponent<AS_ShopGoogleClass>().BuyButton(GoodsID);
	}

	public void SetInfo(AS_GoodsDefine data, bool inBonusTime, GameObject mainObject) {
		MainObject = mainObject;
		GoodsID = data.id;		
		
		Transform GraphicRoot = gameObject.transform.Find("ButtonGraphic");
		if(string.IsNullOrEmpty(data.Name)) {
			// Without a name, the goods count is formatted into a system string as the label.
			GraphicRoot.transform.Find("GoodsName").GetComponent<TextMesh>().text = string.Format(ST.sys(1011), data.count);
		}
		else {
			GraphicRoot.transform.Find("GoodsName").GetComponent<TextMesh>().text = data.Name;
		}		
		GraphicRoot.transform.Find("Price").GetComponent<TextMesh>().text = "￥ " + data.price.ToString();
		if(inBonusTime && !string.IsNullOrEmpty(data.BonusDes)) {
			GraphicRoot.transform.Find("BounsIcon").gameObject.SetActive(false);
			string[] lines = StringCommand.LimitMultiLine(data.BonusDes, 18).Split('\n');			
			
			GameObject desobj = GraphicRoot.transform.Find("BounsDes").gameObject;
			// The template itself stays hidden. Only clones show, each 50 units below the one
			// before.
			desobj.SetActive(false);
			for(int i = 0; i < lines.Length; i++) {
				GameObject obj;
				if(i < DesList.Count) {
					obj = DesList[i];
				}
				else {
					obj = Instantiate(desobj) as GameObject;					
					DesList.Add(obj);
				}				
					
				obj.SetActive(true);
			
				obj.GetComponent<TextMesh>().text = lines[i];
				
				obj.transform.parent = desobj.transform.parent;
				obj.transform.localScale = desobj.transform.localScale;
				Vector3 pos = desobj.transform.localPosition;
				pos.y -= i * 50;
				obj.transform.localPosition = pos;
			}
			
			// Clones left over from an earlier, longer text are hidden.
			for(int i = lines.Length; i < DesList.Count; i++) {
				DesList[i].SetActive(false);
			}
			
			// Example with three lines: AdditionalSize is 100, BounsBG becomes 170 high, BG and
			// BG2 become 275, and the collider is 275 high with its center at -50.
			AdditionalSize = (lines.Length - 1) * 50f;
			
			tk2dSlicedSprite Slice = GraphicRoot.transform.Find("BounsBG").GetComponent<tk2dSlicedSprite>();
			Slice.gameObject.SetActive(true);
			Vector2 dim = Slice.dimensions;
			dim.y = 70f + AdditionalSize;
			Slice.dimensions = dim;
			
			if(lines.Length > 1) {
				// With more than one line, the top and bottom borders are set to the left border's
				// size.
				Slice.borderBottom = Slice.borderTop = Slice.borderLeft;
			}
			
			Slice = GraphicRoot.transform.Find("BG").GetComponent<tk2dSlicedSprite>();
			dim = Slice.dimensions;
			dim.y = 175f + AdditionalSize;
			Slice.dimensions = dim;
			
			if(lines.Length > 1) {
				Slice.borderBottom = Slice.borderTop = Slice.borderLeft;
			}
			
			Slice = GraphicRoot.transform.Find("BG2").GetComponent<tk2dSlicedSprite>();			
			Slice.dimensions = dim;
			
			if(lines.Length > 1) {
				Slice.borderBottom = Slice.borderTop = Slice.borderLeft;
			}
		
			BoxCollider box = gameObject.GetComponent<BoxCollider>();
			Vector3 v = box.size;
			v.y = dim.y;
			box.size = v;
			
			v = box.center;
			// Moving the center down by half the extra height keeps the collider's top edge fixed.
			v.y = AdditionalSize * -0.5f;
			box.center = v;
		}
		else {
			GraphicRoot.transform.Find("BounsIcon").gameObject.SetActive(false);			
			GraphicRoot.transform.Find("BounsBG").gameObject.SetActive(false);
			for(int i = 0; i < DesList.Count; i++) {
				DesList[i].SetActive(false);
			}
			AdditionalSize = 0f;
			BoxCollider box = gameObject.GetComponent<BoxCollider>();
			Vector3 v = box.size;
			v.y = 175f + AdditionalSize;
			box.size = v;
			v = box.center;
			v.y = AdditionalSize * -0.5f;
			box.center = v;
		}
		
		// Type 2 shows Present; every other type shows magicstone.
		switch(data.type) {
		case 1:
			GraphicRoot.transform.Find("GoodsIcon").GetComponent<tk2dSprite>().SetSprite("magicstone");
			break;
		case 2:
			GraphicRoot.transform.Find("GoodsIcon").GetComponent<tk2dSprite>().SetSprite("Present");
			break;
		default:
			GraphicRoot.transform.Find("GoodsIcon").GetComponent<tk2dSprite>().SetSprite("magicstone");
			break;
		}
		
		GraphicRoot.transform.Find("BG").gameObject.SetActive(!data.special);
		GraphicRoot.transform.Find("BG2").gameObject.SetActive(data.special);
	}
		
}
