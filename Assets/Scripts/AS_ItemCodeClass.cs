/*
 * Runs the item-code entry screen. It is a singleton built from a prefab and shown with a slide-in
 * effect. Text comes from the on-screen keyboard, is capped at 40 characters, and is sent to the
 * server through AS_ClientItemCode. Sending polls the command each frame, retries through the
 * reconnect dialog on timeout or parse failure, then shows a dialog chosen by the reply flags. An
 * inheritance reply that is not yet processed offers a second request in mode 1 with the same
 * typed code. Hide ends by calling AS_MainButtonBarClass so the menu bar learns the transition is
 * done.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AS_ItemCodeClass : MonoBehaviour {
	
	public GameObject	ItemCodeLayer;
	UIFadeInOut			ItemCodeUIFadeInOut;
	GameObject			TitleLayer;
	
	/// <summary>
	/// Guards Hide so a second call during the slide-out starts no second coroutine.
	/// </summary>
	bool			WaitFadeOut=false;
	
	private const int 	CodeLimit=40;
	TextMesh			InputCode;
	
	TouchScreenKeyboard keyboard;
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy or DestroyUI; CreateUI checks it so only one layer is
	/// made.
	/// </summary>
	public static AS_ItemCodeClass instance;
	
	void Awake(){
		instance=this;
		ItemCodeUIFadeInOut=ItemCodeLayer.GetComponent<UIFadeInOut>();
		InputCode=ItemCodeLayer.transform.Find("InputCode").GetComponent<TextMesh>();
		TitleLayer=ItemCodeLayer.transform.Find("Title").gameObject;
		ItemCodeLayer.transform.Find("TitleName").GetComponent<TextMesh>().text=ST.sys(712);
	}
	
	void OnDestroy(){
		instance=null;
	}
	
	public static void CreateUI(){
		if(instance==null){
			var Prefab=Resources.Load("UIPrefabs/ItemCodeLayer",typeof(GameObject)) as GameObject;
			var Layer=Instantiate(Prefab) as GameObject;
			Layer.transform.parent=GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			Layer.transform.localPosition=Prefab.transform.localPosition;	//適切な座標があれば不要
			// The layer starts inactive; Show activates it.
			Layer.SetActive(false);
		}
	}
	
	public static void DestroyUI(){
		if(instance!=null){
			Destroy(instance.ItemCodeLayer);
			instance = null;
		}
	}
	
	public void Show(){
		WaitFadeOut=false;
		InputCode.text=string.Empty;
		AS_BackBarClass.Show(TitleLayer);
		ItemCodeLayer.SetActive(true);
		ItemCodeUIFadeInOut.MoveEffect(1100.0f,0.0f,UIFadeInOut.DefSpeed,true);
	}
	
	public void Hide(){
		if(WaitFadeOut) return;
		WaitFadeOut=true;
		StartCoroutine(HideEffect());
	}
	
	IEnumerator HideEffect(){
		AS_BackBarClass.Hide();
		ItemCodeUIFadeInOut.MoveEffect(0.0f,-1100.0f,UIFadeInOut.DefSpeed,false);
		AS_BackBarClass.Hide();
		// Waits one frame at a time until the move ends; only then is the layer deactivated, so
		// the slide-out stays visible.
		while(!ItemCodeUIFadeInOut.IsMoveEnd()){
			yield return null;
		}
		// Puts TitleLayer back under ItemCodeLayer so it goes inactive with the layer.
		TitleLayer.transform.parent=ItemCodeLayer.transform;
		ItemCodeLayer.SetActive(false);
		WaitFadeOut=false;
		
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	public void BackButton(){
		AS_MainButtonBarClass.instance.ToHome();
	}


	public void CodeKeyboardClick(){
		keyboard=TouchScreenKeyboard.Open(InputCode.text,TouchScreenKeyboardType.Default);
		// Started by name. The loop polls every 0.1 seconds while the keyboard is open, copies any
		// change into InputCode and trims it through ValiCode.
		StartCoroutine("KeyboardLoop");
	}

	IEnumerator KeyboardLoop(){
		while(keyboard!=null && !keyboard.done && keyboard.active){
			if(InputCode.text.CompareTo(keyboard.text) !=0){
				InputCode.text=keyboard.text;
				ValiCode();
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		//最後に反映させる
		if(keyboard!=null){
			InputCode.text=keyboard.text;
			ValiCode();
		}
	}

	void ValiCode(){
		// Example: a 45-character entry is cut to its first 40 characters.
		if(InputCode.text.Length > CodeLimit)
			InputCode.text=InputCode.text.Substring(0,CodeLimit);
	}

	
	public void OKButtonClick(){
		// Empty input shows system message 701 and sends nothing.
		if(InputCode.text.Length==0){
			AS_MessageClass.ShowSys(701);
			return;
		}
		AS_ConnectingMsgClass.Show();
		// A new sequence number is taken per fresh send; retries through ReConnecting call
		// ClientItemCode directly and don't take a new one.
		AS_Client.NewSeqNo();
		ClientItemCode();
	}


	void ClientItemCode(){
		StartCoroutine(SendClientItemCode());
	}

	IEnumerator SendClientItemCode(){
		AS_ClientItemCode Command=new AS_ClientItemCode();
		// Second argument is 0 here and 1 in SendClientInheritanceCode; both send the same
		// InputCode text.
		Command.Execute(InputCode.text,0);
		while(true){
			// Yields before each check so the reply is polled once per frame; a timeout hands
			// ClientItemCode to the reconnect dialog, which restarts this whole coroutine.
			yield return null;
			if(Command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientItemCode);
				yield break;
			}
			if(Command.CheckReply())
				break;
		}
		
		AS_ConnectingMsgClass.hide();
		
		if(Command.ParseError()){
			AS_Log.Error("Parse Reply Fail");
			// The connecting message is shown again before ReConnecting, since it was hidden just
			// above.
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientItemCode);
			yield break;
		}
		// Flags are checked in order. Inheritance comes first: if processed, a dialog returns to
		// title; if not, a confirmation offers ClientInheritanceCode. Then isBackToTitle, then a
		// plain success message. A false result shows the server's promptMsg.
		if(Command.result){
			if(Command.isBackendInheritance){
				if(Command.isBackendInheritanceProcessed){
					AS_MessageDialogClass.Show(ST.s(1302000),new Vector3(0,0,-615),null,BackTitleButtonClick,true);
				}else{
					AS_Log.Log("inheritanceUID:"+Command.inheritanceUID);
					// The UID fills both placeholders in system string 2051.
					string msg=string.Format(ST.sys(2051),Command.inheritanceUID,Command.inheritanceUID);
					// The follow-up inheritance request gets its own sequence number before the
					// dialog can trigger it.
					AS_Client.NewSeqNo();
					AS_MessageDialogClass.Show(msg,new Vector3(0,0,-615),ClientInheritanceCode,null,true);
				}
			}else if(Command.isBackToTitle){
				AS_MessageDialogClass.Show(ST.s(1302050),new Vector3(0,0,-615),null,BackTitleButtonClick,true);
			}else{
				AS_MessageDialogClass.Show(ST.sys(702),null,null,true);
			}
		}else{
			AS_MessageDialogClass.Show(Command.promptMsg,null,null,true);
		}
	}

	public void BackTitleButtonClick () {
		Application.LoadLevel("AS_TitleScene");
	}


	void ClientInheritanceCode(){
		StartCoroutine(SendClientInheritanceCode());
	}

	IEnumerator SendClientInheritanceCode(){
		AS_ClientItemCode Command=new AS_ClientItemCode();
		// Reads InputCode again, so it must still hold the typed code when the dialog confirms.
		Command.Execute(InputCode.text,1);
		while(true){
			yield return null;
			if(Command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientInheritanceCode);
				yield break;
			}
			if(Command.CheckReply())
				break;
		}
		
		AS_ConnectingMsgClass.hide();
		
		if(Command.ParseError()){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientInheritanceCode);
			yield break;
		}
		// Unlike the first request, an unprocessed inheritance reply shows nothing here, and
		// isBackToTitle is not checked.
		if(Command.result){
			if(Command.isBackendInheritance){
				if(Command.isBackendInheritanceProcessed){
					AS_MessageDialogClass.Show(ST.s(1302000),new Vector3(0,0,-615),null,BackTitleButtonClick,true);
				}
			}else{
				AS_MessageDialogClass.Show(ST.sys(702),null,null,true);
			}
		}else{
			AS_MessageDialogClass.Show(Command.promptMsg,null,null,true);
		}
	}

}
