/*
 * Shows one alchemy formula on a button: name, description, count and up to four rarity stars. It
 * keeps the formula id and, on Awake, looks up the AS_AlchemyClass on the object named
 * AlchemyMain.
 */
using UnityEngine;

public class AS_AlchemyButtonClass : MonoBehaviour 
{
	int FormulaID;
	AS_AlchemyClass AlchemyClass;
	
	void Awake()
	{
		AlchemyClass = GameObject.Find("AlchemyMain").GetComponent<AS_AlchemyClass>();
	}
	
	public void SetInfo(int formulaID, string name, string dec, int count, int rare)
	{
		FormulaID = formulaID;

		Transform GraphicTR = transform.Find("ButtonGraphic");
		
		GraphicTR.Find("Name").GetComponent<TextMesh>().text = name;
		GraphicTR.Find("Des").GetComponent<TextMesh>().text = dec;
		GraphicTR.Find("Count").GetComponent<tk2dTextMesh>().text = count.ToString();
		
		// Star0 to Star3 show only when their index is below rare. For example, rare 2 shows Star0
		// and Star1, and rare 4 or more shows all four.
		for(int i = 0;i < 4;++i)
			GraphicTR.Find("Star"+i).gameObject.SetActive(i < rare);
	}
		
	public void SetCount(int count)
	{
	}
	
	public void ButtonClick()
	{

	}
}
