/*
 * Shows one entry of the present list and claims it from the server. SetInfo keeps the owning list
 * object and starts coSetInfo, which copies the gift into GiftData, fills the subject and date,
 * and picks the entry's picture by counting the kinds of reward it holds. ReceiveButtonClick
 * checks the character roster limit, then SendReceivePresent sends the claim and polls for the
 * reply. On success it updates global state, shows the result dialog, hides this row and reports
 * it to AS_PresentClass through the stored main object. Timeouts and unreadable replies go through
 * the reconnect prompt, which retries with RedoReceivePresent.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_PresentButtonClass : MonoBehaviour
{
	#region Member Var

	TextMesh TextMeshSubject;
	TextMesh TextMeshTime;
	TextMesh TextMeshInfo;
	/// <summary>
	/// Holds the picture templates that CreadResource clones by child name.
	/// </summary>
	public GameObject ResourceMulti;

	/// <summary>
	/// Copy of the gift filled in by coSetInfo; the buttons read it, so coSetInfo must have run
	/// first.
	/// </summary>
	public AS_Gift GiftData;
	
	#endregion
	
	#region Init

	void Awake()
	{
		TextMeshSubject = transform.Find("Subject").GetComponent<TextMesh>();
		TextMeshTime = transform.Find("Time").GetComponent<TextMesh>();
		TextMeshInfo = transform.Find("TextInfo").GetComponent<TextMesh>();
	}
	
	void OnDestroy()
	{}
	#endregion

	#region Param
	/// <summary>
	/// List object whose AS_PresentClass is told when this gift is claimed.
	/// </summary>
	GameObject MainObject;
	public void SetInfo(AS_Gift Data,tk2dSpriteCollectionData collectionData,GameObject mainObject)
	{
		MainObject = mainObject;
		StartCoroutine(coSetInfo(Data,collectionData));
	}

	System.Collections.IEnumerator coSetInfo(AS_Gift Data,tk2dSpriteCollectionData collectionData)
	{
		// Copies the gift field by field, so later changes to the caller's object do not alter
		// this row.
		GiftData = new AS_Gift();
		GiftData.giftUID = Data.giftUID;
		GiftData.subject = Data.subject;
		GiftData.time = Data.time;
		GiftData.content = Data.content;
		GiftData.charCount = Data.charCount;
		GiftData.charID = Data.charID;
		GiftData.itemCount = Data.itemCount;
		GiftData.itemID = Data.itemID;
		GiftData.magicStone = Data.magicStone;
		GiftData.money = Data.money;
		GiftData.friendPoint = Data.friendPoint;
		GiftData.continueTicket = Data.continueTicket;
		GiftData.staminaTicket = Data.staminaTicket;
		GiftData.gachaTicket = Data.gachaTicket;
		GiftData.exTicketID = Data.exTicketID;
		GiftData.exTicketCount = Data.exTicketCount;
		
		TextMeshSubject.text = Data.subject;
		
		// The time is seconds since 1970-01-01 with no time zone adjustment: 86400 gives
		// 1970-01-02 00:00.
		DateTime dt= new DateTime(1970, 1, 1, 0, 0, 0);
		dt = dt.AddSeconds(GiftData.time);
		
		TextMeshTime.text = string.Format("{0: yyyy-MM-dd HH:mm}",dt);
		
		//choose present type
		int count = 0;
		// Counts the kinds of reward in the gift; money 100 plus itemID 3 gives 2, which selects
		// the Box picture.
		count = GiftData.money > 0 ? count+1: count;
		count = GiftData.friendPoint > 0 ? count+1: count;
		count = GiftData.magicStone > 0 ? count+1: count;
		count = GiftData.charID > 0 ? count+1: count;
		count = GiftData.itemID > 0 ? count+1: count;
		count = GiftData.continueTicket > 0 ? count+1: count;
		count = GiftData.gachaTicket > 0 ? count+1: count;
		count = GiftData.staminaTicket > 0 ? count+1: count;
		count = GiftData.exTicketID > 0 ? count+1: count;
		
		GameObject go;
		if(count > 1)
		{
			go = CreadResource("Box");
			TextMeshInfo.text = !string.IsNullOrEmpty(Data.content) ?ST.sys(901) : string.Empty;
		}
		else if(!string.IsNullOrEmpty(Data.content))
		{
			go = CreadResource("Box");
			TextMeshInfo.text = ST.sys(901);
		}
		else if(GiftData.money > 0)
		{
			go = CreadResource("Point");
			go.GetComponent<tk2dSprite>().SetSprite("Coin_big");
			TextMeshInfo.text = GiftData.money + " G";
		}
		else if(GiftData.friendPoint > 0)
		{
			go = CreadResource("Point");
			go.GetComponent<tk2dSprite>().SetSprite("friendpoint_big");
			TextMeshInfo.text = GiftData.friendPoint + " PT";
		}
		else if(GiftData.charID > 0)
		{
			go = CreadResource("Icon");
			// Waits for the portrait to load before writing the info line.
			yield return StartCoroutine(LoadIcon(go,GiftData.charID));
			
			TextMeshInfo.text = ST.s(600000 + GiftData.charID) + " x " + GiftData.charCount;
		}
		else if(GiftData.magicStone > 0)
		{
			go = CreadResource("MagicStone");
			TextMeshInfo.text = string.Format(ST.sys(1011),GiftData.magicStone);
		}
		else if(GiftData.itemID > 0)
		{
			go = CreadResource("Item");
			
			AS_ItemDefine itemDefine = AS_ItemDataDefine.GetInstance().Find(GiftData.itemID);
			go.GetComponent<tk2dSprite>().SetSprite(string.Format("Icon{0:D4}",itemDefine.icon));
			
			TextMeshInfo.text = ST.s(100000 + itemDefine.ID) + " x " + GiftData.itemCount;
		}
		else if(GiftData.continueTicket > 0)
		{
			go = CreadResource("Ticket");
			go.GetComponent<tk2dSprite>().SetSprite("continueitem_big");
			TextMeshInfo.text = string.Format(ST.sys(1013),GiftData.continueTicket);
		}
		else if(GiftData.gachaTicket > 0)
		{
			go = CreadResource("Ticket");
			go.GetComponent<tk2dSprite>().SetSprite("ticket_big");
			TextMeshInfo.text = string.Format(ST.sys(1014),GiftData.gachaTicket);
		}
		else if(GiftData.staminaTicket > 0)
		{
			go = CreadResource("Ticket");
			go.GetComponent<tk2dSprite>().SetSprite("staminafruit_big");
			TextMeshInfo.text = string.Format(ST.sys(1012),GiftData.staminaTicket);
		}
		else if(GiftData.exTicketID > 0)
		{
			go = CreadResource("TicketEx");
			
			// The ticket picture loads in the background; the text is set without waiting.
			StartCoroutine(LoadTicket(go.transform.Find("Icon").GetComponent<MeshRenderer>(),GiftData.exTicketID));
			TextMeshInfo.text = ST.s(1900000 + GiftData.exTicketID)+ " x" + GiftData.exTicketCount;
		}
		else
		{
			// A gift with no reward field and no message shows an empty Box.
			go = CreadResource("Box");
			TextMeshInfo.text = string.Empty;
		}
		
		TextMeshInfo.gameObject.SetActive(true);
	}

	/// <summary>
	/// Clones the named template from ResourceMulti under this row, copies its local position and
	/// scale, and activates the copy.
	/// </summary>
	GameObject CreadResource(string name)
	{
		GameObject ResourceGao = ResourceMulti.transform.Find(name).gameObject;
		GameObject go = (GameObject)GameObject.Instantiate(ResourceGao);
		go.transform.parent = transform;
		go.transform.localPosition = ResourceGao.transform.localPosition;
		go.transform.localScale = ResourceGao.transform.localScale;
		go.SetActive(true);
		return go;
	}
#endregion


#region Button
	public void DetailButtonClick()
	{
		// Only gifts with a message open a detail, shown as a mail with UID 0 and no sender.
		if(!string.IsNullOrEmpty(GiftData.content))
		{
			AS_Mail mail = new AS_Mail();
			mail.mailUID = 0;
			mail.fromPlayerName = string.Empty;
			mail.subject = GiftData.subject;
			mail.content = GiftData.content;
			AS_MailDialogClass.Show(mail, null);
		}
	}
	
	public void ReceiveButtonClick()
	{
		//check
		if(GiftData.charID > 0 && AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit)
		{
			AS_MessageDialog2Class.CreateUI();
			AS_MessageDialog2Class.instance.Show();
			return;
		}
		
		AS_ConnectingMsgClass.Show();
		// Each click takes a new sequence number; RedoReceivePresent retries without taking one,
		// so a retry keeps the number of the attempt it repeats.
		AS_Client.NewSeqNo();
		StartCoroutine(SendReceivePresent());
	}

	public void RedoReceivePresent()
	{
		StartCoroutine(SendReceivePresent());
	}
	
	/// <summary>
	/// Polls each frame until the reply arrives; a timeout hands control to the reconnect prompt
	/// with RedoReceivePresent as the retry and ends this attempt.
	/// </summary>
	IEnumerator SendReceivePresent()
	{
		AS_ClientReceiveGift command = new AS_ClientReceiveGift();	
		command.Execute(GiftData.giftUID);
		
		do
		{
			yield return null;
			
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(RedoReceivePresent, null);
				yield break;
			}
		}while(!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		
		// A reply that cannot be parsed shows the connecting message again and offers the same
		// retry.
		if(command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoReceivePresent, null);
		}
		else
		{
			// A false result means the server refused the claim; its prompt is shown and the row
			// stays in place.
			if(command.result)
			{
				if(GiftData.charID > 0)
				{
					AS_GlobalData.Instance.AddCharGain(GiftData.charID);
				}
				
				if(GiftData.charID > 0)
				{
					AS_GlobalData.Instance.AddHimts(AS_Define.UI_HIMTS_CHAR);
				}
				
				AS_PresentDialogClass.Show(GiftData);
				
				// After the result dialog opens, marks global data dirty, hides this row and hands
				// it to the list owner.
				AS_GlobalData.Instance.isDirty = true;
				gameObject.SetActive(false);
				this.MainObject.GetComponent<AS_PresentClass>().ReceivePresent(this.gameObject);
			}
			else
			{
				// show error message
				AS_MessageClass.Show(command.promptMsg);
			}
		}
	}
	
	/// <summary>
	/// Sets the element sprite at once, then waits for the portrait and hides the Icon renderer if
	/// no texture was loaded.
	/// </summary>
	System.Collections.IEnumerator LoadIcon(GameObject go,int charID)
	{
		AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[charID];
		go.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(def.element1,def.spCard));
		
		MeshRenderer MeshIcon = go.transform.Find("Icon").GetComponent<MeshRenderer>();
		MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");
		
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIcon(charID,false);
		while(!obj.Loaded)
		{
			yield return null;
		}
		
		MeshIcon.renderer.material.mainTexture = obj.texture;
		MeshIcon.renderer.enabled = MeshIcon.renderer.material.mainTexture != null;
	}
	
	/// <summary>
	/// Reads persistentDataPath/Other/Ticket{id}.unity3d once the cache is ready, keeps the
	/// renderer hidden until a texture is set, and logs a read failure as an error.
	/// </summary>
	System.Collections.IEnumerator LoadTicket(MeshRenderer mesh,int id)
	{
		mesh.gameObject.SetActive(true);
		mesh.renderer.enabled = false;
		mesh.renderer.material.shader = Shader.Find("Unlit/Transparent");
		
		string url = "file://" + Application.persistentDataPath+"/Other/Ticket"+id+".unity3d";
		
		while (!Caching.ready)
		{
			yield return null;
		}
		WWW wwwTicket = new UnityEngine.WWW(url);
		yield return wwwTicket;
		
		if (!string.IsNullOrEmpty(wwwTicket.error))
		{
			AS_Log.Error("Error or time out : "+ wwwTicket.error);
			mesh.renderer.material.mainTexture = null;
		}
		else
		{
			if(wwwTicket.assetBundle != null)
			{
				if(wwwTicket.assetBundle.mainAsset != null)
				{
					mesh.renderer.material.mainTexture = (Texture)wwwTicket.assetBundle.mainAsset;
				}
				wwwTicket.assetBundle.Unload(false);
			}
		}
		wwwTicket.Dispose();
		wwwTicket = null;
		
		mesh.renderer.enabled = mesh.renderer.material.mainTexture != null;
	}
#endregion
}
