/*
 * A reusable modal message dialog. Static Show creates it on demand and calls Set. Set forces tk2d
 * UI input on, picks the buttons from the callbacks and reveals the text only after the scale-in
 * ends. OK and Close hide the dialog, run their callback and restore the input state that Set
 * saved.
 */
using UnityEngine;
using System.Collections;
using System;

public class AS_MessageDialogClass : MonoBehaviour
{
	public static AS_MessageDialogClass instance;

	UIFadeInOut DlgFadeInOut;
	TextMesh TextMeshMsg;

	string MSG;
	GameObject ButtonOK;
	GameObject ButtonCancel;
	GameObject ButtonClose;
	GameObject ButtonCloseOK;
	GameObject go;
	AS_BackButtonClass BackButtonChecker;
	
	System.Action CallBack;
	System.Action CloseCallBack;

	bool OldUIManageState = true;

	void Awake()
	{
		instance = this;
		
		DlgFadeInOut = gameObject.GetComponent<UIFadeInOut>();
		TextMeshMsg = transform.Find("Text").GetComponent<TextMesh>();
		ButtonOK = transform.Find("OKButton").gameObject;
		ButtonCancel = transform.Find("CancelButton").gameObject;
		ButtonClose = transform.Find("CloseButton").gameObject;
		ButtonCloseOK = transform.Find("CloseOKButton").gameObject;
		BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
	}

	void OnDestroy()
	{
		instance = null;
	}	
	
	void Update () 
	{
		// The back button counts only while the dialog is active, and it takes the close path.
		if (BackButtonChecker.IsBackButtonClick(true) == true && IsEnable())
		{
			CloseButtonClick();
		}
	}

	public static void CreateUI()
	{
		if (instance == null) {
			GameObject p = (GameObject) Resources.Load("UIPrefabs/MessageDialog", typeof(GameObject));
			GameObject go = Instantiate(p)  as GameObject;
			go.name = "MessageDialog";
			
			go.transform.parent = GameObject.Find("Anchor (MiddleCenter)").transform;
			go.transform.localPosition = p.transform.localPosition;
			go.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if (instance != null) {
			Destroy (instance.gameObject);
			instance = null;
		}
	}
	
	public static void Show(string msg, Vector3 pos, System.Action okCallback, System.Action closeCallback, bool closeOK=false)
	{
		AS_MessageDialogClass.Show(msg, okCallback, closeCallback, closeOK);
		// The position is applied after Set, overriding the prefab's placement.
		instance.transform.localPosition = pos;
	}
	
	public static void Show(string msg, System.Action okCallback = null, System.Action closeCallback = null, bool closeOK=false)
	{
		if (instance == null) {
			AS_MessageDialogClass.CreateUI();
		}

		instance.gameObject.SetActive(true);
		instance.Set(msg, okCallback , closeCallback, closeOK);
	}
		
	public void Set(string msg, System.Action callback, System.Action closeCallback = null, bool closeOK=false)
	{
		// Saves the input state so OK or Close can restore it. Calling Show again before closing
		// overwrites the saved value with the current one.
		OldUIManageState = tk2dUIManager.Instance.InputEnabled;
		tk2dUIManager.Instance.InputEnabled = true;

		gameObject.SetActive(true);
		DlgFadeInOut.ScaleEffect(0.2f, 1.15f, 5.0f, true);
		CallBack = callback;
		CloseCallBack = closeCallback;

		// With an OK callback, OK and Cancel appear and both close buttons are hidden. Without
		// one, only Close or CloseOK appears, chosen by closeOK.
		ButtonOK.SetActive(callback != null);
		ButtonCancel.SetActive(callback != null);
		if ( callback == null ) {
			ButtonClose.SetActive(!closeOK);
			ButtonCloseOK.SetActive(closeOK);
		} else {
			ButtonClose.SetActive( false );
			ButtonCloseOK.SetActive(false);
		}

		MSG = StringCommand.LimitMultiLine(msg, 16);
		// The text stays empty during the scale-in. Restarting the coroutine by name drops any
		// earlier wait, so only the latest message is shown.
		TextMeshMsg.text = string.Empty;
		StopCoroutine("SetMsgText");
		StartCoroutine("SetMsgText");
	}
	
	IEnumerator SetMsgText()
	{
		while (!DlgFadeInOut.IsScaleEnd())
		{
			yield return null;
		}
		TextMeshMsg.text = MSG;
	}
	
	public void OKButtonClick()
	{
		// The dialog is hidden before the callback runs, so a callback that calls Show again
		// leaves it visible.
		gameObject.SetActive(false);
		
		if (CallBack != null) {
			CallBack();
		}

		tk2dUIManager.Instance.InputEnabled = OldUIManageState;
	}
	
	public void CloseButtonClick()
	{
		gameObject.SetActive(false);
		
		if ( CloseCallBack != null ){
			CloseCallBack();
		}

		tk2dUIManager.Instance.InputEnabled = OldUIManageState;
	}
	
	public bool IsEnable()
	{
		return gameObject.activeSelf;
	}
	
	public void SetPos(Vector3 pos)
	{
		transform.localPosition = pos;
	}
	
	public static void ShowServerError(string promptMsg, bool backTitle)
	{
		// With backTitle set, the close callback returns to the title scene.
		if (backTitle == true) {
			AS_MessageDialogClass.Show(promptMsg, null, BackTitleFunc, true);
		} else {
			AS_MessageDialogClass.Show(promptMsg, null, null, true);
		}
	}

	public static void BackTitleFunc()
	{
		Application.LoadLevel("AS_TitleScene");
	}
}
