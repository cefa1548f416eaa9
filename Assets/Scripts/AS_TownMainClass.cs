/*
 * Runs the town layer and opens its sub-screens. Awake finds the alchemy, button bar and battle
 * list components by object name, Start hides the layer, and Show and Hide toggle it. Each button
 * first hides the screen the button bar holds as current, then registers the new screen's Hide as
 * current before showing it, so the next switch closes it.
 */
using UnityEngine;

public class AS_TownMainClass : MonoBehaviour {

	public GameObject TownLayer;
	
	private AS_MainButtonBarClass MainButtonBarClass;
	private AS_AlchemyClass AlchemyClass;
	private AS_BattleListClass BattleListClass;
	

	void Awake(){
		GameObject element = GameObject.Find("AlchemyMain");
		if(element != null){
			this.AlchemyClass = element.GetComponent<AS_AlchemyClass>();
		}
		
		element = GameObject.Find("MainButtonBar");
		if(element != null){
			this.MainButtonBarClass = element.GetComponent<AS_MainButtonBarClass>();
		}

		element = GameObject.Find("BattleListMain");
		if(element != null){
			this.BattleListClass = element.GetComponent<AS_BattleListClass>();
		}
	}

	// Use this for initialization
	void Start () {
		this.TownLayer.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void Show(){
		this.TownLayer.SetActive(true);
	}

	public void Hide(){
		this.TownLayer.SetActive(false);
	}


	/// <summary>
	/// If AlchemyMain was not found, the current screen is still hidden and nothing replaces it;
	/// the battle button behaves the same way.
	/// </summary>
	public void AlchemyButtonClick(){
		this.MainButtonBarClass.CurrentHide();
		
		if(this.AlchemyClass != null){
			this.MainButtonBarClass.SetCurrentHide(this.AlchemyClass.Hide);
			this.AlchemyClass.Show();
		}
	}
	
	public void BattleButtonClick(){
		this.MainButtonBarClass.CurrentHide();
		
		if(this.BattleListClass != null){
			this.MainButtonBarClass.SetCurrentHide(this.BattleListClass.Hide);
			this.BattleListClass.Show();
		}
	}
}
