using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AS_AchievementsClass : MonoBehaviour 
{
	public GameObject AchievementLayer;
	private tk2dUIScrollableArea ScrollableArea;
	
	private GameObject DummyButton;
	private GameObject DummyIcon;
	private GameObject DummyItem;
	private GameObject DummyMagicStone;
	private GameObject DummyPoint;
	private GameObject DummyTicket;
	private GameObject DummyText;
	private List<GameObject> RewardList = new List<GameObject>();
	
	public static AS_AchievementsClass instance;
	
	
	bool isShowAll = false;
	
	
	// Use this for initialization
	void Awake () 
	{
		instance = this;
		
		ScrollableArea = AchievementLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		DummyButton = ScrollableArea.contentContainer.transform.Find("Dummy").gameObject;
		GameObject res = ScrollableArea.contentContainer.transform.Find("DummyResource").gameObject;
		DummyIcon = res.transform.Find("Icon").gameObject;
		DummyItem = res.transform.Find("Item").gameObject;
		DummyMagicStone = res.transform.Find("MagicStone").gameObject;
		DummyPoint = res.transform.Find("Point").gameObject;
		DummyTicket = res.transform.Find("Ticket").gameObject;
		DummyText = res.transform.Find("Text").gameObject;
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public static void CreateUI()
	{
		// Only one layer is built while an instance is alive; the new layer's Awake sets the
		// instance.
		if(instance == null) {
			GameObject go2 = Resources.Load("UIPrefabs/AchievementsLayer", typeof(GameObject)) as GameObject;
			GameObject go3 = Instantiate(go2) as GameObject;
			go3.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			go3.transform.localPosition = go2.transform.localPosition;
			go3.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(instance != null)
		{
			Destroy(instance.AchievementLayer);
			instance = null;
		}
	}
	
	public void Show()
	{
		AchievementLayer.SetActive(true);
		BuildList();
	}
	
	public void Hide()
	{
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	
	public void BuildList()
    {
		//テスト用
#if AS_ACHIEVEMENT_TEST
		if(AS_AchievementsTable.instance.DailyList.Count > 1)   AS_AchievementsTable.instance.DailyList[1].gain = true;
		if(AS_AchievementsTable.instance.LevelList.Count > 1)   AS_AchievementsTable.instance.LevelList[1].gain = true;
		if(AS_AchievementsTable.instance.CharList.Count > 1)   AS_AchievementsTable.instance.CharList[1].gain = true;
		if(AS_AchievementsTable.instance.QuestList.Count > 1)   AS_AchievementsTable.instance.QuestList[1].gain = true;
#endif
		
		// Rebuilding removes the old rows first, so repeat calls do not stack rows.
		for (int i = 0; i < RewardList.Count; i++) Destroy(RewardList[i]);
		RewardList.Clear();
		
		AS_AchievementValue data;
		
		//デイリーログインカウント
		int dailyCount = 10;
		for (int i = 0; i < AS_AchievementsTable.instance.DailyList.Count; i++)
		{
			data = AS_AchievementsTable.instance.DailyList[i];
			// In each category, rows run in table order and stop after the first unmet condition,
			// so at most one unreached goal shows per category.
			if(isShowAll || !data.gain)
			{
				SetGift(data, dailyCount >= data.condition);
				
				if(dailyCount < data.condition)
					break;
			}
		}
		
		//レベル
		for (int i = 0; i < AS_AchievementsTable.instance.LevelList.Count; i++)
		{
			data = AS_AchievementsTable.instance.LevelList[i];
			if(isShowAll || !data.gain)
			{
				SetGift(data, AS_GlobalData.Instance.playerData.playerRank >= data.condition);
				
				if(AS_GlobalData.Instance.playerData.playerRank < data.condition)
					break;
			}
		}
		
		
		//キャラゲット
		int charGainCount = AS_GlobalData.Instance.CharGainTotal();
		for (int i = 0; i < AS_AchievementsTable.instance.CharList.Count; i++)
		{
			data = AS_AchievementsTable.instance.CharList[i];
			if(isShowAll || !data.gain)
			{
				SetGift(data, charGainCount >= data.condition);
				
				if(charGainCount < data.condition)
					break;
			}
		}
		
		//クエストクリア
		for (int i = 0; i < AS_AchievementsTable.instance.QuestList.Count; i++)
		{
			data = AS_AchievementsTable.instance.QuestList[i];
			if(isShowAll || !data.gain)
			{
				bool clear = AS_GlobalData.Instance.CheckQuestClear(data.condition);
				SetGift(data, clear);
				
				if(!clear)
					break;
			}
		}
		
		//フレンド追加
		for (int i = 0; i < AS_AchievementsTable.instance.FriendAddList.Count; i++)
		{
		}
		
		//フレンド救出
		for (int i = 0; i < AS_AchievementsTable.instance.FriendBattleList.Count; i++)
		{
		}
		
		//クエストで敵を倒す
		for (int i = 0; i < AS_AchievementsTable.instance.KillList.Count; i++)
		{
		}
		
		for (int i = 0; i < RewardList.Count; i++)
		{
			Vector3 pos;
			pos = DummyButton.transform.localPosition;
			// Rows are stacked 0.24 apart, from y = -0.1 down; the third row sits at -0.58.
			pos.y = -0.24f * i - 0.1f;
			RewardList[i].transform.localPosition = pos;
		}
		
		// Content length is set only when rows exist; with none, the previous length stays.
		if(RewardList.Count > 0)
			ScrollableArea.ContentLength = ScrollableArea.MeasureContentLength() + 0.05f;
		
		Vector3 p;
		p = ScrollableArea.contentContainer.transform.localPosition;
		// Scrolls back to the top after each rebuild.
		p.y = 0.0f;
		ScrollableArea.contentContainer.transform.localPosition = p;
	}
	
	/// <summary>
	/// ギフトを追加する
	/// </summary>
	/// <param name="data">実績データ</param>
	/// <param name="clear">達成済みかどうか</param>
	private void SetGift(AS_AchievementValue data, bool clear)
	{
		switch(data.gift.type)
		{
		case AS_LoginGiftType.NONE:
			AS_Log.Error("error load achievement reward : ");
			return;
			
		case AS_LoginGiftType.COIN:
			Point(data, "Coin_big", " G");
			break;
						
		case AS_LoginGiftType.FRIEND_POINT:
			Point(data, "friendpoint_big", " Pt");
			break;
			
		case AS_LoginGiftType.MAGIC_STONE:
			MagicStone(data);
			break;
					
		case AS_LoginGiftType.CHARACTER:
			Char(data);
			break;
			
		case AS_LoginGiftType.ITEM:
			Item(data);
			break;
					
		case AS_LoginGiftType.TICKET:
			Ticket(data, "ticket", 1014);
			break;
			
		case AS_LoginGiftType.TICKET_HEAL:
			Ticket(data, "staminafruit", 1012);
			break;
			
		case AS_LoginGiftType.TICKET_REALLOAD:
			Ticket(data, "continueitem", 1013);
			break;
			
		default:
			return;
		}

		
		// The new row is always last in the list, so the caption and stamp are set on it.
		RewardList[RewardList.Count-1].transform.Find("Condition").GetComponent<TextMesh>().text = ST.sys(806) + string.Format(ST.s(data.conditionStr),data.condition);
		
		RewardList[RewardList.Count-1].transform.Find("Stamp").gameObject.SetActive(clear);
	}
	
	/// <summary>
	/// Clones the dummy button and a reward graphic into it, adds the button to the row list and
	/// returns the graphic. A gained reward shows BG and an unmet one shows BG2.
	/// </summary>
	private GameObject CreateButton(GameObject gObject, bool gain)
	{
		GameObject button = Instantiate(DummyButton) as GameObject;
		button.transform.parent = DummyButton.transform.parent;
		button.transform.localScale = DummyButton.transform.localScale;
		button.SetActive(true);
		
		button.transform.Find("BG").gameObject.SetActive(gain);
		button.transform.Find("BG2").gameObject.SetActive(!gain);

		GameObject graphic = Instantiate(gObject) as GameObject;
		graphic.name = gObject.name;
		graphic.transform.parent = button.transform;
		graphic.SetActive(true);
		
		RewardList.Add(button);
		
		return graphic;
	}
	
	private void MagicStone(AS_AchievementValue data)
	{
		GameObject go = CreateButton(DummyMagicStone, data.gain);
		string desc = string.Format(ST.sys(1011), data.gift.number);
		go.transform.Find("Name").GetComponent<TextMesh>().text = desc;
		go.transform.Find("NameShd").GetComponent<TextMesh>().text = desc;
	}
	
	private void Point(AS_AchievementValue data, string IconNam, string unit)
	{
		GameObject go = CreateButton(DummyPoint, data.gain);
		go.transform.Find("Count").GetComponent<tk2dTextMesh>().text = data.gift.number + unit;
		go.GetComponent<tk2dSprite>().SetSprite(IconNam);
	}
	
	private void Item(AS_AchievementValue data)
	{
		GameObject go = CreateButton(DummyItem, data.gain);
		AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find(data.gift.number);
		go.transform.Find("Name").GetComponent<TextMesh>().text = itemDefine.name + " x " + data.gift.count;
		go.transform.Find("NameShd").GetComponent<TextMesh>().text = itemDefine.name + " x " + data.gift.count;
		go.GetComponent<tk2dSlicedSprite>().SetSprite(string.Format("Icon{0:D4}", itemDefine.icon));
	}
	
	private void Ticket(AS_AchievementValue data, string iconName, int nameId)
	{
		GameObject go = CreateButton(DummyTicket, data.gain);
		go.GetComponent<tk2dSprite>().SetSprite(iconName);
		string desc = string.Format(ST.sys(nameId), data.gift.count);
		go.transform.Find("Name").GetComponent<TextMesh>().text = desc;
		go.transform.Find("NameShd").GetComponent<TextMesh>().text = desc;
	}
	
	private void Char(AS_AchievementValue data)
	{
		GameObject go = CreateButton(DummyIcon, data.gain);
		AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[data.gift.number]; 
		go.transform.Find("Name").GetComponent<TextMesh>().text = def.name + " x " + data.gift.count;
		go.transform.Find("NameShd").GetComponent<TextMesh>().text = def.name + " x " + data.gift.count;
		StartCoroutine(LoadIcon(go, data.gift.number));
	}
	
    private IEnumerator LoadIcon(GameObject go, int charID)
	{
		AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[charID]; 
		go.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
		MeshRenderer MeshIcon = go.transform.Find("Icon").GetComponent<MeshRenderer>();
		MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");
		
		var obj = AS_AssetsBundleManageClass.instance.LoadIcon(charID, false);
	    // Waits one frame at a time until the asset load finishes; the icon shows only if a
	    // texture arrived.
	    while (!obj.Loaded) {
	        yield return null;
	    }
		MeshIcon.renderer.material.mainTexture = obj.texture;
		MeshIcon.renderer.enabled = MeshIcon.renderer.material.mainTexture != null;
	}
}
