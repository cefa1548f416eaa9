/*
 * Shows a monthly login-bonus calendar. CreateUI instantiates one inactive copy of the layer
 * prefab, whose Awake registers it in the static instance, and a caller then runs Show. Show
 * starts coShow, which clones one slot per day of the gift table, picks an icon for each gift
 * type, marks the collected days and decides whether today's stamp must be animated. StartEffect
 * then blocks input until the scale-in ends, drops the new stamp, writes the NPC text for today's
 * gift and finally enables the OK button. OkButtonClick hides and destroys the layer only once
 * that button is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_LoginBonusClass : MonoBehaviour
{
	/// <summary>
	/// Set by Awake and cleared by OnDestroy or DestroyUI; CreateUI checks it so that a second
	/// layer is never built while one exists.
	/// </summary>
	public static AS_LoginBonusClass	instance;
	
	public GameObject					LoginBonusLayer;
	private UIFadeInOut					LoginBonusFadeInOut;
	private GameObject					Button;
	private GameObject					DummySlot;
	private GameObject[]				DummyResource;
	/// <summary>
	/// True when the stored login count changed since the last showing, meaning today's stamp is
	/// new and gets the drop animation.
	/// </summary>
	private bool						TodayStamp;
	/// <summary>
	/// Stamp object of the newest day, hidden until StartEffect animates it; null when there is
	/// nothing to animate.
	/// </summary>
	private GameObject					CurStamp;
	private List<GameObject>			StampList = new List<GameObject>();
	
	void  Awake()
	{
		instance = this;
		LoginBonusFadeInOut = LoginBonusLayer.GetComponent<UIFadeInOut>();
	
		Button = LoginBonusLayer.transform.Find("OKButton").gameObject;
		
		DummySlot = LoginBonusLayer.transform.Find("Stamp/Dummy").gameObject;
		Transform DummyResourceTrans = LoginBonusLayer.transform.Find("Stamp/DummyResource");
		// coShow indexes DummyResource by the integer value of the gift type, so this order must
		// follow AS_LoginGiftType; several values share the same template.
		string[] strName = {"Special", "Money", "FriendPoint", "MagicStone", "Char", "Item", "Ticket", "Stamina", "Continue", "TicketEx", "Special", "Special", "Special"};
		DummyResource = new GameObject[strName.Length];
		for (int i = 0; i < DummyResource.Length; i++) 
		{
			DummyResource[i] = DummyResourceTrans.transform.Find(strName[i]).gameObject;
		}
		
		TextMesh text = LoginBonusLayer.transform.Find("NPC/Text").GetComponent<TextMesh>();
		// This placeholder text is replaced in StartEffect once the stamp animation has finished.
		text.text = StringCommand.LimitMultiLine(ST.sys(1208), 11);	
	}
	
	
	void OnDestroy()
	{
		instance = null;
	}
	
	
	// create and destroy this uiobject
	public static void CreateUI()
	{
		if (instance == null) 
		{
			GameObject obj = Resources.Load("UIPrefabs/LoginBonusLayer", typeof(GameObject)) as GameObject;
			GameObject objj = Instantiate(obj)as GameObject;
			objj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			objj.transform.localPosition = obj.transform.localPosition;
			objj.SetActive(false);
		}
	}
	
	
	public static void DestroyUI()
	{
		if (instance != null)
		{
			// instance is cleared here at once because Unity's Destroy is deferred until later in
			// the frame, so a CreateUI in the same frame can build a fresh layer.
			Destroy( instance.LoginBonusLayer );
			instance = null;
		}
	}
	
	public void Show()
	{
		instance.LoginBonusLayer.SetActive(true);

		// Moves the layer 10000 units up so it is out of view while coShow builds the slots over
		// several frames; coShow moves it back before starting the scale effect.
		LoginBonusLayer.transform.localPosition += new Vector3(0f, 10000f, 0f);
		StartCoroutine( coShow() );
	}
	
	private IEnumerator coShow()
	{
		
		int StampCountLast =  AS_GlobalData.Instance.monthLoginCount;
		int StampCount =  AS_GlobalData.Instance.newMonthLoginCount;
		// Copies the new count into monthLoginCount, so a later showing sees no change and plays
		// no stamp animation unless the count is updated again.
		AS_GlobalData.Instance.monthLoginCount = AS_GlobalData.Instance.newMonthLoginCount;
		
		tk2dTextMesh MonText = LoginBonusLayer.transform.Find("MonText").GetComponent<tk2dTextMesh>();
		MonText.text = AS_LoginGiftTable.Instance.loginGift.month.ToString();
		
		// stamp
		for(int i = 1; i <= AS_LoginGiftTable.Instance.loginGift.totalDay; i++)
		{
			GameObject HolderObj = GameObject.Instantiate(DummySlot)as GameObject;
			HolderObj.transform.parent = DummySlot.transform.parent;
			// Lays days out in rows of seven, 140 units apart: day 9 gives x = (8 % 7) * 140 = 140
			// and y = -140 * (8 / 7) = -140, the second cell of the second row.
			HolderObj.transform.localPosition = new Vector3((i - 1) % 7 * 140, -140.0f * ((i - 1) / 7), DummySlot.transform.localPosition.z);
			HolderObj.SetActive(true);
			
			tk2dTextMesh Num = HolderObj.transform.Find("Number").GetComponent<tk2dTextMesh>(); 
			Num.text = i.ToString();
			
			// Gift entries are read from index 1 to totalDay, one per calendar day.
			GameObject prefab = DummyResource[(int)AS_LoginGiftTable.Instance.loginGift.gift[i].type];
			GameObject Icon = GameObject.Instantiate(prefab)as GameObject;
			Icon.name = prefab.name;
			Icon.SetActive(true);
			Icon.transform.parent = HolderObj.transform;
			Icon.transform.localPosition = prefab.transform.localPosition;
			if( AS_LoginGiftTable.Instance.loginGift.gift[i].type == AS_LoginGiftType.CHAR ) 
			{
				MeshRenderer MeshIcon = Icon.transform.Find("Icon").GetComponent<MeshRenderer>();
				MeshIcon.renderer.material.shader = Shader.Find ("Unlit/Transparent");
				int charID = AS_LoginGiftTable.Instance.loginGift.gift[i].number;
				AssetsBundleObj bundle = AS_AssetsBundleManageClass.instance.LoadIcon( charID, false );
				// Waiting here pauses the whole slot loop until this character icon has loaded, so
				// later days appear only after it.
				while( !bundle.Loaded )
					yield return null;
				MeshIcon.renderer.material.mainTexture = bundle.texture;
				MeshIcon.renderer.enabled = bundle.texture != null;
				AS_CharacterDefine charDef = AS_CharacterTable.Instance.characterTable[ AS_LoginGiftTable.Instance.loginGift.gift[i].number ];
				Icon.transform.Find("element").GetComponent<tk2dSprite>().SetSprite( AS_Define.ParseElement(charDef.element1, charDef.spCard) );
			}
			else if( AS_LoginGiftTable.Instance.loginGift.gift[i].type == AS_LoginGiftType.ITEM )
			{
				AS_ItemDefine item = AS_ItemDataDefine.GetInstance().Find( AS_LoginGiftTable.Instance.loginGift.gift[i].number );
				Icon.transform.Find("Icon").GetComponent<tk2dSprite>().SetSprite( string.Format("Icon{0:D4}", item.icon) );
			}
			else if( AS_LoginGiftTable.Instance.loginGift.gift[i].type == AS_LoginGiftType.LOTTERY_TICKET )
			{
				// Ticket textures load in a separate coroutine, so the loop does not wait for
				// them.
				StartCoroutine( LoadTicket( Icon.GetComponent<MeshRenderer>(), AS_LoginGiftTable.Instance.loginGift.gift[i].number ) );
			}
			
			GameObject stampObj = HolderObj.transform.Find("Stamp").gameObject;
			// Days up to the current count show their stamp; today's stamp is hidden again below
			// when it is new.
			stampObj.SetActive( i <= StampCount );
					
			StampList.Add( HolderObj );
		}
		
		TodayStamp = StampCount != StampCountLast;
		// The range check skips the animation when the count is zero or exceeds the number of
		// slots, for example a count of 31 in a 30-day table.
		if( TodayStamp && StampCount - 1 >= 0 && StampCount <= StampList.Count )
		{
			CurStamp = StampList[StampCount-1].transform.Find("Stamp").gameObject;
			CurStamp.SetActive( false );
		}
		else
			CurStamp = null;
		
		Button.SetActive( false );
		LoginBonusLayer.transform.localPosition -= new Vector3(0f, 10000f, 0f);
		LoginBonusFadeInOut.ScaleEffect(0.3f, 1.1f, 4f, true);

		StartCoroutine( StartEffect() );
	}
	
	
	/// <summary>
	/// Reads a bundle from persistentDataPath/Other/Ticket&lt;id&gt;.unity3d and uses its main
	/// asset as the texture. The renderer stays off while loading and is enabled at the end only if
	/// a texture was set, so a load error leaves the slot blank.
	/// </summary>
	private IEnumerator LoadTicket( MeshRenderer mesh, int id )
	{
		mesh.gameObject.SetActive( true );
		
		mesh.renderer.enabled = false;
		mesh.renderer.material.shader = Shader.Find ("Unlit/Transparent");
		
		string path = Application.persistentDataPath + "/Other/";
		string url = "file://" + path + "Ticket" + id + ".unity3d";

		while (!Caching.ready)
			yield return null;
		
		WWW wwwTicket = new WWW(url);
		yield return wwwTicket;
		
		if (!string.IsNullOrEmpty(wwwTicket.error))
		{
			AS_Log.Error("Error or time out : " + wwwTicket.error);
			mesh.renderer.material.mainTexture = null;
		}
		
		else if(wwwTicket.assetBundle != null)
		{
			if(wwwTicket.assetBundle.mainAsset != null)
			{
				mesh.renderer.material.mainTexture = (Texture)wwwTicket.assetBundle.mainAsset;
			}
			// Unload(false) frees the bundle but keeps the loaded texture that the material now
			// uses.
			wwwTicket.assetBundle.Unload(false);
		}
		
		wwwTicket.Dispose();
		wwwTicket = null;
		
		mesh.renderer.enabled = mesh.renderer.material.mainTexture != null;
	}
	
	
	// public method
	
	
	public void Hide()
	{
		LoginBonusLayer.SetActive( false );
		DestroyUI();
	}
	
	
	public void OkButtonClick()
	{
		// Button is activated only at the end of StartEffect, so presses during the animations are
		// ignored.
		if( Button.activeSelf ) Hide();
		
	}
	
	
	
	IEnumerator StartEffect()
	{
		if ((bool)tk2dUIManager.Instance) {
			tk2dUIManager.Instance.InputEnabled = false;
		}
		
		// Input stays disabled until the scale-in started by coShow ends, so nothing on screen can
		// be clicked mid-effect.
		while( !LoginBonusFadeInOut.IsScaleEnd() )
			yield return null;
		
		if ((bool)tk2dUIManager.Instance) {
			tk2dUIManager.Instance.InputEnabled = true;
		}
		
		if( CurStamp != null )
		{
			yield return new WaitForSeconds(1);
			CurStamp.SetActive(true);
			// The stamp starts at eight times its size in the slot centre and shrinks to 1 below.
			CurStamp.transform.localScale  = new Vector3(8f, 8f, 1f);
			CurStamp.transform.localPosition = new Vector3(0f, 0f, -4f);
		}
		
		yield return null;

		float elapsedTime = 0;
		if( CurStamp != null )
		{
			// this animation will take at 0.5 seconds
			var scale = CurStamp.transform.localScale;
			while( TodayStamp )
			{
				// The factor is elapsedTime / 0.5 * π / 2, which reaches 1 after about 0.32 s;
				// Mathf.Lerp clamps it there, giving scale 1 and ending the loop.
				scale.x = Mathf.Lerp(8,1,elapsedTime / 0.5f * Mathf.PI * 0.5f);
				
				if(scale.x <= 1) 
					break;
				
				scale.y = scale.x;
				CurStamp.transform.localScale = scale;
				elapsedTime += Time.deltaTime;
				
				yield return null;
			}
			
			TodayStamp = false;
			CurStamp.transform.localScale  = new Vector3(1f, 1f, 1f);
			CurStamp.transform.localPosition = new Vector3(0f, 0f, -4f);
			
			GameObject StampEffect = LoginBonusLayer.transform.Find("StampEffect").gameObject;
			if( StampEffect )
			{
				// The effect is reparented to today's slot so the particles and sound play on the
				// stamp that just landed.
				StampEffect.transform.parent = CurStamp.transform.parent;
				StampEffect.transform.localPosition = new Vector3(0f, 0f, -3f);
				StampEffect.GetComponent<ParticleSystem>().Play();
				StampEffect.GetComponent<AudioSource>().Play();
			}
			
			yield return new WaitForSeconds(0.75f);
		}
		TodayStamp = false;
		
		GameObject txt = LoginBonusLayer.transform.Find("NPC/Text").gameObject;
		if( txt )
		{
			// coShow set monthLoginCount to the new count, so this indexes today's gift in the
			// same 1-based order as the slots.
			int today = AS_GlobalData.Instance.monthLoginCount;
			
			// Out-of-range or null entries leave the placeholder text from Awake.
			if( today < AS_LoginGiftTable.Instance.loginGift.gift.Length && AS_LoginGiftTable.Instance.loginGift.gift[today] != null )
			{			
				string strOut = ST.sys(1201);
				
				// Each handled case puts the ST.sys(1203) line above a type-specific line; names
				// for characters, items and tickets come from ST.s, using the gift number shifted
				// by a fixed offset for each type.
				switch(AS_LoginGiftTable.Instance.loginGift.gift[today].type)
				{
				case AS_LoginGiftType.INVALID:
					strOut = ST.sys(1202);
					AS_Log.Error("Invalid LoginGiftType encountered at " + today);
					break;
					
				case AS_LoginGiftType.MONEY:
					strOut = ST.sys(1203) + "\n" + AS_LoginGiftTable.Instance.loginGift.gift[today].number + "G！";
					break;
				
				case AS_LoginGiftType.FRIEND_POINT:
					strOut = ST.sys(1203) + "\n" + string.Format( ST.sys(1204),AS_LoginGiftTable.Instance.loginGift.gift[today].number );
					break;
				
				case AS_LoginGiftType.MAGIC_STONE:
					strOut = ST.sys(1203) + "\n" + string.Format( ST.sys(1205),AS_LoginGiftTable.Instance.loginGift.gift[today].number );
					break;
				
				case AS_LoginGiftType.CHAR:
					strOut = ST.sys(1203) + "\n" + string.Format( ST.sys(1206), ST.s(AS_LoginGiftTable.Instance.loginGift.gift[today].number+600000) );
					break;
				
				case AS_LoginGiftType.ITEM:
					strOut = ST.sys(1203) + "\n" + string.Format(ST.sys(1207), ST.s(AS_LoginGiftTable.Instance.loginGift.gift[today].number+100000), AS_LoginGiftTable.Instance.loginGift.gift[today].count );
					break;
				
				case AS_LoginGiftType.STAMINA:
					strOut = ST.sys(1203) + "\n" + string.Format(ST.sys(1014), ST.s(AS_LoginGiftTable.Instance.loginGift.gift[today].number));
					break;
				
				case AS_LoginGiftType.TIME:
					strOut = ST.sys(1203) + "\n" + string.Format(ST.sys(1012), ST.s(AS_LoginGiftTable.Instance.loginGift.gift[today].number));
					break;
				
				case AS_LoginGiftType.CONTINUE:
					strOut = ST.sys(1203) + "\n" + string.Format(ST.sys(1013), ST.s(AS_LoginGiftTable.Instance.loginGift.gift[today].number));
					break;
				
				case AS_LoginGiftType.LOTTERY_TICKET:
					strOut = ST.sys(1203) + "\n" + ST.s(1900000 + AS_LoginGiftTable.Instance.loginGift.gift[today].number) + " x" + AS_LoginGiftTable.Instance.loginGift.gift[today].count;
					break;
				}
				
				txt.GetComponent<TextMesh>().text = strOut;
			}
		}
		
		// Enabling the button last is what lets OkButtonClick close the layer.
		Button.SetActive(true);
	}
}
