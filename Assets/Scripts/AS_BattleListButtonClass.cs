/*
 * Fills one quest entry in a battle list with its localized name, stamina cost, section count,
 * clear or new badge and icon, and turns a tap into either a blocking message or a battle
 * selection. SetInfo runs first. It resolves the quest either by ID from AS_QuestInfoTable or from
 * a supplied AS_QuestInfo, and stores BattleID, MainObject and the displayed stamina cost. Start
 * points the tk2dUIItem click at ButtonClick, which later reads those stored values and passes the
 * choice to the AS_BattleListStageClass on MainObject. The icon loads in a coroutine, so the
 * button appears before its texture arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_BattleListButtonClass : MonoBehaviour
{
	public int BattleID;
	/// <summary>
	/// Cost shown on the button, already halved when a half-stamina period applies. ButtonClick
	/// compares the player's stamina against this value, so SetInfo must run before a click.
	/// </summary>
	public int stamina;
	private GameObject MainObject;
	
	//---------------------------------------------------------------------------------------//
	void Start()
	{
		// Routes tk2dUIItem clicks by message name to ButtonClick on this same object, so renaming
		// that method silently disconnects the button.
		gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ButtonClick";
	}
	//---------------------------------------------------------------------------------------//
	public void SetInfo(int battleID, GameObject mainObject)
	{
		MainObject = mainObject;
		BattleID = battleID;
		
		Transform graphObj = transform.Find("ButtonGraphic");		
		AS_QuestInfo info;
		AS_QuestInfoTable.Instance.questMap.TryGetValue(battleID, out info);
		TextMesh shdName = graphObj.Find("Name").GetComponent<TextMesh>();		
		TextMesh mainName = graphObj.Find("NameShd").GetComponent<TextMesh>();
		// Quest names are string-table entries offset by 500000 from the quest ID; for example, ID
		// 12 reads entry 500012.
		string QuestName = ST.s(500000 + info.ID);
		mainName.text = QuestName;
		shdName.text = QuestName;

		//----- Stamina -----//
		DateTime dt = new DateTime();
		// Builds the current time shifted back by serverTSOffset seconds so it can be compared
		// with the quest's up-period bounds; for example, an offset of 30 gives a time 30 seconds
		// behind the local clock.
		dt = dt.AddSeconds((DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);
		
		Color StaminaColor;
		if(info.staminaHalf > 0 && info.upStartTime <= dt && dt <= info.upEndTime)
		{
			// Halves the cost, rounding up: 5 becomes 2 + 1 = 3, and 4 becomes 2 + 0 = 2.
			stamina = info.stamina/2 + info.stamina%2;
			StaminaColor = new Color(0f,1f,0.5f,1f);
		}
		else
		{
			stamina = info.stamina;
			StaminaColor = new Color(1f,1f,1f,1f);
		}
		
		graphObj.Find("Point").GetComponent<tk2dTextMesh>().text = stamina.ToString();
		graphObj.Find("Point").GetComponent<tk2dTextMesh>().color = StaminaColor;
		//----- End Stamina -----//
		
		StartCoroutine(LoadQuestIcon(info.icon));
		
		graphObj.Find("War").GetComponent<tk2dTextMesh>().text = (info.maxSection).ToString();
		// A cleared quest always hides the New badge; otherwise the badge follows CheckQuestNew.
		if(AS_GlobalData.Instance.CheckQuestClear(info.ID))
		{
			graphObj.Find("Clear").gameObject.SetActive(true);
			graphObj.Find("New").gameObject.SetActive(false);
		}
		else
		{
			graphObj.Find("Clear").gameObject.SetActive(false);
			graphObj.Find("New").gameObject.SetActive(AS_GlobalData.Instance.CheckQuestNew(info.ID));
		}
	}
	//---------------------------------------------------------------------------------------//
	public void SetInfo(AS_QuestInfo info, GameObject mainObject)
	{
		MainObject = mainObject;
		BattleID = info.ID;
		
		Transform graphObj = transform.Find("ButtonGraphic");		
		TextMesh shdName = graphObj.Find("Name").GetComponent<TextMesh>();		
		TextMesh mainName = graphObj.Find("NameShd").GetComponent<TextMesh>();
		string QuestName = ST.s(500000 + info.ID);
		mainName.text = QuestName;
		shdName.text = QuestName;

		//----- Stamina -----//
		DateTime dt = new DateTime();
		dt = dt.AddSeconds((DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);

		Color StaminaColor;
		if(info.staminaHalf > 0 && info.upStartTime <= dt && dt <= info.upEndTime)
		{
			stamina = info.stamina/2 + info.stamina%2;
			StaminaColor = new Color(0f,1f,0.5f,1f);
		}
		else
		{
			stamina = info.stamina;
			StaminaColor = new Color(1f,1f,1f,1f);
		}
		
		graphObj.Find("Point").GetComponent<tk2dTextMesh>().text = stamina.ToString();
		graphObj.Find("Point").GetComponent<tk2dTextMesh>().color = StaminaColor;
		//----- End Stamina -----//
		
		StartCoroutine(LoadQuestIcon(info.icon));
		
		graphObj.Find("War").GetComponent<tk2dTextMesh>().text = (info.maxSection).ToString();
		if(AS_GlobalData.Instance.CheckQuestClear(info.ID))
		{
			graphObj.Find("Clear").gameObject.SetActive(true);
			graphObj.Find("New").gameObject.SetActive(false);
		}
		else
		{
			graphObj.Find("Clear").gameObject.SetActive(false);
			graphObj.Find("New").gameObject.SetActive(AS_GlobalData.Instance.CheckQuestNew(info.ID));
		}
	}
	//---------------------------------------------------------------------------------------//
	public void ButtonClick()
	{
		// Checks run in a fixed order and the first failing one ends the click: too many
		// characters, too many items, cost above the stamina cap, then too little current stamina.
		// The comparisons are strict, so a count equal to its limit still passes.
		if(AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit)
		{
			AS_MessageDialog2Class.CreateUI();
			AS_MessageDialog2Class.instance.Show();
			return;
		}
		
		if(AS_GlobalData.Instance.GetTotalItemCount() > AS_GlobalData.Instance.playerData.itemListLimit)
		{
			AS_MessageClass.ShowSys(130);
			return;
		}
		
		if(AS_GlobalData.Instance.playerData.maxStamina < stamina)
		{
			AS_MessageClass.ShowSys(7);
			return ;
		}
		
		// Too little current stamina opens the stage's item dialog instead of starting the battle.
		if(AS_GlobalData.Instance.playerData.stamina < stamina)
		{
			AS_BattleListStageClass BLClass = MainObject.GetComponent<AS_BattleListStageClass>();
			if(BLClass != null)
			{
				BLClass.ShowUseItemDialog();
			}
			return ;
		}

		if(MainObject != null)
		{
			AS_BattleListStageClass BLClass = MainObject.GetComponent<AS_BattleListStageClass>();
			if(BLClass != null)
			{
				BLClass.SelectBattle(BattleID);
			}
		}
	}
	//---------------------------------------------------------------------------------------//
	static bool IconLoading = false;
	private IEnumerator LoadQuestIcon(int icon)
	{
		// Keeps the icon hidden until a texture is found, trying the asset bundle first and the
		// Resources copy second; if neither exists the icon stays hidden.
		Transform IconQuest = transform.Find("ButtonGraphic/Icon");
		MeshRenderer MeshIcon = IconQuest.GetComponent<MeshRenderer>();
		MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");
		MeshIcon.renderer.enabled = false;
		
		AssetsBundleObj aObj = AS_AssetsBundleManageClass.instance.LoadQuestIcon(icon, false);
		// Polls once per frame until the bundle manager marks the request done.
		while(!aObj.Loaded)
		{
			yield return null;
		}
		
		MeshIcon.renderer.material.mainTexture = aObj.texture;
		
		if(MeshIcon.renderer.material.mainTexture == null)
		{
			MeshIcon.renderer.material.mainTexture = Resources.Load("QuestIcon/QuestIcon_" + icon,typeof(Texture)) as Texture;
		}

		if(MeshIcon.renderer.material.mainTexture != null)
		{
			MeshIcon.renderer.enabled = true;
			// Scales the quad to the texture's pixel size times 1.7; for example, a 64x64 texture
			// gives a local scale of 108.8 by 108.8.
			float w = MeshIcon.renderer.material.mainTexture.width*1.7f;
			float h = MeshIcon.renderer.material.mainTexture.height*1.7f;
			IconQuest.transform.localScale = new Vector3(w,h,1f);
		}
	}
}
