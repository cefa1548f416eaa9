using System.Collections;
using UnityEngine;

/// <summary>
/// Evolve screen: pick a base character from the evolve list, fill each material slot its evolve
/// path asks for, then evolve it on the server and play the evolve effect.
/// </summary>
public class AS_CharEvolveClass : MonoBehaviour
{
	public GameObject CharEvolveLayer;
	
	private GameObject TitleLayer;
	private AS_CharacterListEvolveClass CharListMain;
	private UIFadeInOut InfoFadeInOut;
	private UIFadeInOut StuffFadeInOut;
	private Transform InfoTrans;
	private Transform[] StuffSlot = new Transform[AS_Define.MAX_SELECT];
	
	/// <summary>
	/// Evolve path used for the base; the evolve list looks up the same path.
	/// </summary>
	private const int EVOLVE_PATH = 1;
	private AS_EvolveDefine EvolveDefine;
	private int TargetSlot;
	private bool WaitFadeOut;
	
	public static AS_CharEvolveClass Instance;
	
	void Awake()
	{
		Instance = this;
		
		CharListMain = AS_CharacterListEvolveClass.instance;
		TitleLayer = CharEvolveLayer.transform.Find("Title").gameObject;
		InfoTrans = CharEvolveLayer.transform.Find("Info");
		InfoFadeInOut = InfoTrans.GetComponent<UIFadeInOut>();
		Transform slot = CharEvolveLayer.transform.Find("Slot");
		StuffFadeInOut = slot.GetComponent<UIFadeInOut>();
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
		{
			StuffSlot[i] = slot.Find("Slot" + i);
			StuffSlot[i].Find("Icon").GetComponent<MeshRenderer>().renderer.material.shader = Shader.Find("Unlit/Transparent");
		}
	}
	
	void OnDestroy()
	{
		Instance = null;
	}
	
	public static void CreateUI()
	{
		// The list is created first, since Awake keeps a reference to it.
		AS_CharacterListEvolveClass.CreateUI();
		
		if(Instance == null)
		{
			GameObject prefab = Resources.Load("UIPrefabs/CharEvolveLayer", typeof(GameObject)) as GameObject;
			GameObject layer = (GameObject)Object.Instantiate(prefab);
			layer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			layer.transform.localPosition = prefab.transform.localPosition;
			layer.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(Instance != null)
		{
			Object.Destroy(Instance.CharEvolveLayer);
			Instance = null;
		}
		
		AS_CharacterListEvolveClass.DestroyUI();
	}
	
	public void Show()
	{
		WaitFadeOut = false;
		ClearSelect();
		OpenBaseList();
	}
	
	public void Hide()
	{
		if(CharEvolveLayer.activeSelf)
		{
			if(WaitFadeOut)
				return;
			WaitFadeOut = true;
			StartCoroutine(HideEffect());
		}
		else
		{
			// The title goes back under this layer, since the back bar may have reparented it.
			TitleLayer.transform.parent = CharEvolveLayer.transform;
			CharListMain.Hide();
		}
	}
	
	IEnumerator HideEffect()
	{
		AS_BackBarClass.Hide();
		InfoFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed);
		StuffFadeInOut.MoveEffect(0, 1100, UIFadeInOut.DefSpeed);
		
		while(!InfoFadeInOut.IsMoveEnd())
			yield return null;
		
		TitleLayer.transform.parent = CharEvolveLayer.transform;
		CharEvolveLayer.SetActive(false);
		WaitFadeOut = false;
		
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	void ClearSelect()
	{
		AS_GlobalData.Instance.CharUIDSelect = 0;
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
			AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
	}
	
	void OpenBaseList()
	{
		CharListMain.PopUp(UIDSelectCallBack);
		AS_BackBarClass.Show(TitleLayer);
		CharListMain.Mode(false);
		CharEvolveLayer.SetActive(false);
	}
	
	void ShowLayer()
	{
		CharEvolveLayer.SetActive(true);
		AS_BackBarClass.Show(BackButton, TitleLayer);
		InfoFadeInOut.MoveEffect(-1100, 0, UIFadeInOut.DefSpeed, true);
		StuffFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
	}
	
	//Callback
	public void UIDSelectCallBack()
	{
		if(CharListMain.CancelSelect)
		{
			AS_MainButtonBarClass.instance.ToHome();
			return;
		}
		AS_GlobalData.Instance.CharUIDSelect = CharListMain.charUIDSelected;
		LoadInfo();
		ShowLayer();
		AS_TutorialClass.Evolve(1);
	}
	
	public void StuffUIDSelectCallBack()
	{
		// The layer is shown first, since LoadStuff starts the icon load on it. On cancel the slot
		// keeps its material.
		ShowLayer();
		if(!CharListMain.CancelSelect)
		{
			AS_GlobalData.Instance.CharUIDsSelect[TargetSlot] = CharListMain.charUIDSelected;
			LoadStuff(TargetSlot);
		}
	}
	
	public void EffectCallBack()
	{
		// The evolved character keeps its UID, so the screen shows it as the new base.
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
			AS_GlobalData.Instance.CharUIDsSelect[i] = 0;
		LoadInfo();
		ShowLayer();
		AS_TutorialClass.Home(0);
	}
	
	public void BackButton()
	{
		ClearSelect();
		OpenBaseList();
	}
	
	/// <summary>
	/// Shows the base character, the character it evolves into and the material each slot needs;
	/// every slot starts empty.
	/// </summary>
	void LoadInfo()
	{
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect);
		AS_CharacterDefine CharDef = AS_CharacterTable.Instance.characterTable[CharData.ID];
		EvolveDefine = AS_EvolveTable.instance.Find(CharData.ID, EVOLVE_PATH);
		
		InfoTrans.Find("Name").GetComponent<TextMesh>().text = ST.s(600000 + CharData.ID);
		InfoTrans.Find("NameShd").GetComponent<TextMesh>().text = ST.s(600000 + CharData.ID);
		InfoTrans.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(CharDef.element1, CharDef.spCard));
		InfoTrans.Find("Level").GetComponent<tk2dTextMesh>().text = CharData.level + "/" + CharDef.maxLevel;
		for(int i=0; i<8; i++)
			InfoTrans.Find("Star/Star_" + i).gameObject.SetActive(i < CharDef.rare);
		// An id of 0 means the character has no further evolve.
		InfoTrans.Find("NextName").GetComponent<TextMesh>().text = EvolveDefine.id > 0 ? ST.s(600000 + EvolveDefine.id) : string.Empty;
		
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
		{
			StuffSlot[i].gameObject.SetActive(EvolveDefine.stuff[i] > 0);
			StuffSlot[i].Find("Need").GetComponent<TextMesh>().text = EvolveDefine.stuff[i] > 0 ? ST.s(600000 + EvolveDefine.stuff[i]) : string.Empty;
			LoadStuff(i);
		}
	}
	
	void LoadStuff(int slot)
	{
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDsSelect[slot]);
		MeshRenderer MeshIcon = StuffSlot[slot].Find("Icon").GetComponent<MeshRenderer>();
		tk2dSprite Cover = StuffSlot[slot].Find("Cover").GetComponent<tk2dSprite>();
		MeshIcon.renderer.enabled = false;
		Cover.gameObject.SetActive(CharData != null);
		if(CharData != null)
		{
			AS_CharacterDefine CharDef = AS_CharacterTable.Instance.characterTable[CharData.ID];
			Cover.SetSprite(AS_Define.ParseElement(CharDef.element1, CharDef.spCard));
			StartCoroutine(LoadStuffIcon(MeshIcon, CharData.ID));
		}
	}
	
	IEnumerator LoadStuffIcon(MeshRenderer MeshIcon, int CharID)
	{
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIcon(CharID, true);
		while(!obj.Loaded)
			yield return null;
		MeshIcon.renderer.material.mainTexture = obj.texture;
		MeshIcon.renderer.enabled = obj.texture != null;
	}
	
	void SlotButton(int slot)
	{
		// Only slots the evolve path asks a material for can be filled.
		if(EvolveDefine == null || EvolveDefine.stuff[slot] <= 0)
			return;
		TargetSlot = slot;
		CharListMain.PopUp(StuffUIDSelectCallBack);
		AS_BackBarClass.Show(CharListMain.ButtonBack, TitleLayer);
		CharListMain.Mode(true, slot);
		CharEvolveLayer.SetActive(false);
	}
	public void SlotButton0() { SlotButton(0); }
	public void SlotButton1() { SlotButton(1); }
	public void SlotButton2() { SlotButton(2); }
	public void SlotButton3() { SlotButton(3); }
	public void SlotButton4() { SlotButton(4); }
	
	public void ExecuteCharEvolve()
	{
		// During the tutorial, execution is deferred and reenters this method through EvolveEnd.
		if(AS_TutorialClass.Evolve())
		{
			AS_TutorialClass.instance.EvolveEnd(ExecuteCharEvolve);
			return;
		}
		
		if(EvolveDefine == null || EvolveDefine.id <= 0)
			return;
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
		{
			if(EvolveDefine.stuff[i] > 0 && AS_GlobalData.Instance.CharUIDsSelect[i] <= 0)
			{
				AS_MessageClass.ShowSys(401);
				return;
			}
		}
		
		AS_ConnectingMsgClass.Show();
		// One sequence number per press; retries through ClientCharEvo reuse it.
		AS_Client.NewSeqNo();
		ClientCharEvo();
	}
	
	public void ClientCharEvo()
	{
		StartCoroutine(SendClientCharEvo());
	}
	
	IEnumerator SendClientCharEvo()
	{
		// The IDs are read before the request, because the server consumes the materials.
		int charID = AS_GlobalData.Instance.FindCharByUID(AS_GlobalData.Instance.CharUIDSelect).ID;
		int[] foodUID = new int[AS_Define.MAX_SELECT];
		int[] stuffID = new int[AS_Define.MAX_SELECT];
		for(int i=0; i<AS_Define.MAX_SELECT; i++)
		{
			foodUID[i] = AS_GlobalData.Instance.CharUIDsSelect[i];
			AS_CharData stuff = AS_GlobalData.Instance.FindCharByUID(foodUID[i]);
			stuffID[i] = stuff != null ? stuff.ID : 0;
		}
		
		AS_ClientCharEvo command = new AS_ClientCharEvo();
		command.Execute(AS_GlobalData.Instance.CharUIDSelect, EVOLVE_PATH, foodUID);
		do {
			yield return null;
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientCharEvo);
				yield break;
			}
		} while(!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		if(command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientCharEvo);
			yield break;
		}
		
		if(command.result)
		{
			AS_BackBarClass.HideImmid();
			CharEvolveLayer.SetActive(false);
			int newCharID = command.newChar != null ? command.newChar.ID : EvolveDefine.id;
			AS_CharEffectEvolveClass.ShowEvolveEff(charID, stuffID, newCharID, EffectCallBack);
		}
		else
		{
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
			AS_Log.Error("Fail");
		}
	}
}
