/*
 * Runs the mail screen. CreateUI instantiates the layer once, sizes the scroll area for the screen
 * height and leaves it inactive. Show places the layer off to the right, shows the back bar and
 * connecting message, and asks the server for mail after the last one held in AS_GlobalData. When
 * the reply arrives, BuildList fills pooled row objects from AS_GlobalData.Instance.mailList and
 * the layer slides in. Hide slides it out to the left and sets WaitFadeOut, which Update polls
 * before it deactivates the layer and reports the finished hide to AS_MainButtonBarClass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_MailClass : MonoBehaviour {

	public static AS_MailClass		Instance;
	
	public GameObject				MailLayer;
	private UIFadeInOut				MailFadeInOut;

	public GameObject				TitleLayer;
	
	private GameObject				CountBox;
	private tk2dTextMesh			TextMeshCount;
	
	private GameObject				EmptyMsg;
	private TextMesh				TextMeshEmptyMsg;
	
	private GameObject				MailListLayer;
	private tk2dUIScrollableArea	ScrollAreaClass;
	private GameObject				DummyMail;
	
	List<GameObject>				MailList = new List<GameObject>();
	
	AS_FriendData 						SelectData = null;
	
	/// <summary>
	/// Set by Hide and cleared by Show, so a Show during the slide-out cancels the deferred
	/// deactivation in Update.
	/// </summary>
	bool WaitFadeOut = false;

	void  Awake() {
		Instance = this;
		MailFadeInOut = MailLayer.GetComponent<UIFadeInOut>();
		
		TitleLayer = MailLayer.transform.Find("Title").gameObject;
	
		CountBox = MailLayer.transform.Find("CountBox").gameObject;
		TextMeshCount = CountBox.transform.Find("TextCount").GetComponent<tk2dTextMesh>();
		
		EmptyMsg = MailLayer.transform.Find("EmptyMsg").gameObject;
		TextMeshEmptyMsg = EmptyMsg.GetComponent<TextMesh>();
		
		MailListLayer = MailLayer.transform.Find("ScrollableArea").gameObject;
		ScrollAreaClass = MailListLayer.GetComponent<tk2dUIScrollableArea>();
		DummyMail = ScrollAreaClass.contentContainer.transform.Find("DummyMail").gameObject;
	}
	
	// Use this for initialization
	void  Start () {
	}
	
	void  OnDestroy() {
		Instance = null;
	}
	
	// Update is called once per frame
	void  Update () {
		if( WaitFadeOut && MailFadeInOut.IsMoveEnd() ) 
		{
			WaitFadeOut = false;
			// Puts TitleLayer back under MailLayer so it is deactivated together with the layer.
			TitleLayer.transform.parent = MailLayer.transform;
			MailLayer.SetActive(false);
			AS_MainButtonBarClass.instance.HideComplete();
		}
	}
	
	/// <summary>
	/// Fits the list to the UI height h from ScreenCmd.HightUI, with 1920 as reference. The bottom
	/// mask goes to y = -1.25 + (1920 - h) * 0.001, so h = 1620 gives -0.95 and a visible length of
	/// 0.95. The collider, count box, empty message and scroll bar are then sized from that length,
	/// and the factor 1000 converts it to the units of their local positions and sprite dimensions.
	/// </summary>
	void  calcListLayerSize()
	{
		int nHight = ScreenCmd.HightUI();
		
		Transform btm = MailLayer.transform.Find("ScrollableArea/Masks/BottomMask");
		Vector3 pos = btm.localPosition;
		pos.y = (-1.25f) - (1920.0f - nHight) * (-0.3f/300);
		btm.localPosition = pos;

		ScrollAreaClass.VisibleAreaLength = System.Math.Abs(pos.y);

		BoxCollider bc = ScrollAreaClass.GetComponent<BoxCollider>();
		pos = bc.size;
		pos.y = ScrollAreaClass.VisibleAreaLength;
		bc.size = pos;	

		pos = bc.center;
		// Centring the box at minus half its height makes it extend downward from the area's
		// origin.
		pos.y = bc.size.y * -0.5f;
		bc.center = pos;

		pos = CountBox.transform.localPosition;
		pos.y = MailListLayer.transform.localPosition.y - bc.size.y * 1000f;
		CountBox.transform.localPosition = pos;
		
		pos = EmptyMsg.transform.localPosition;
		pos.y = MailListLayer.transform.localPosition.y + bc.center.y * 1000f + 50f;
		EmptyMsg.transform.localPosition = pos;

		if (ScrollAreaClass.scrollBar != null)
		{
			ScrollAreaClass.scrollBar.scrollBarLength = ScrollAreaClass.VisibleAreaLength - 0.05f;
			
			tk2dSlicedSprite BarBg = ScrollAreaClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
			Vector2 v = BarBg.dimensions;
			v.y = ScrollAreaClass.scrollBar.scrollBarLength * 1000f;
			BarBg.dimensions = v;
			
			bc = ScrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
			pos = bc.size;
			pos.y = ScrollAreaClass.scrollBar.scrollBarLength;
			bc.size = pos;	

			pos = bc.center;
			pos.y = bc.size.y * -0.5f;
			bc.center = pos;
		}
	}
	
	// public method
	
	public static void  CreateUI()
	{
		if (Instance == null) {
			GameObject obj = Resources.Load("UIPrefabs/MailLayer", typeof(GameObject)) as GameObject;
			GameObject objj = Instantiate(obj)as GameObject;
			objj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			objj.transform.localPosition = obj.transform.localPosition;

			// Relies on Awake of the new copy having set Instance during Instantiate.
			Instance.calcListLayerSize();
			
			objj.SetActive(false);
		}
	}
	
	public static void  DestroyUI()
	{
		if (Instance != null)
		{
			Destroy( Instance.MailLayer );
			Instance = null;
		}
	}
	
	public void		Show() {
		SelectData = null;
		WaitFadeOut = false;
		
		MailLayer.SetActive(true);
		EmptyMsg.SetActive(false);
				
		AS_BackBarClass.Show(TitleLayer);
		AS_ConnectingMsgClass.Show();
		
		Vector3 pos = MailLayer.transform.localPosition;
		// Starts off-screen at x = 1100; SendGetAllMail slides it to 0 once the reply is handled.
		pos.x = 1100;
		MailLayer.transform.localPosition = pos;
		
		AS_Client.NewSeqNo();
		ClientGetAllMail ();
	}
	
	public void		Hide() {
		WaitFadeOut = true;
		AS_BackBarClass.Hide();
		
		MailFadeInOut.MoveEffect(0f, -1100f, UIFadeInOut.DefSpeed);
	}
	
	public void		BackButton() {
		AS_MainButtonBarClass.instance.ToHome();
	}
	
	public void		BuildList() {
		// newMailCount is reset here and incremented once per row, ending equal to the number of
		// mails shown.
		AS_GlobalData.Instance.newMailCount = 0;
		
		int i;
		GameObject obj;
		for( i = 0; i < AS_GlobalData.Instance.mailList.Count; ++i)
		{
			// Row objects are pooled: new copies of DummyMail are made only when the list has
			// grown, and extra rows are hidden below instead of destroyed.
			if( i >= MailList.Count ) {
				obj = Instantiate(DummyMail)as GameObject;
				MailList.Add( obj );
			} else {
				obj = MailList[i];
			}
			obj.SetActive(true);
			obj.GetComponent<AS_MailButtonClass>().SetInfo( AS_GlobalData.Instance.mailList[i], gameObject );
			obj.name = "Mail_" + i;
			obj.transform.parent = DummyMail.transform.parent;
			obj.transform.localScale = DummyMail.transform.localScale;
			Vector3 pos = DummyMail.transform.localPosition;
			// Rows sit 0.22 apart starting at -0.12, so the third mail (i = 2) goes to y = -0.56.
			pos.y = -0.12f - 0.22f * i;
			obj.transform.localPosition = pos;
			AS_GlobalData.Instance.newMailCount++;
		}
		for( i = AS_GlobalData.Instance.mailList.Count; i < MailList.Count; ++i)
		{
			MailList[i].SetActive(false);
		}
		
		if( AS_GlobalData.Instance.mailList.Count > 0 )
		{
			ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength();
		}
		else
			ScrollAreaClass.ContentLength = 0;
		
		EmptyMsg.SetActive( AS_GlobalData.Instance.mailList.Count == 0 );
		string msg;
		AS_StringTable.Instance.stringMap.TryGetValue(1300507, out msg);
        TextMeshEmptyMsg.text = msg;
		
		TextMeshCount.text = AS_GlobalData.Instance.mailList.Count.ToString();
	}
	
	
	// private method
	void  ClientGetAllMail() {
		StartCoroutine(SendGetAllMail());
	}
	
	// private method
	IEnumerator SendGetAllMail() {
		AS_ClientGetMailAfterID command = new AS_ClientGetMailAfterID();
		if( AS_GlobalData.Instance.mailList.Count > 0 )
		{
			// Asks only for mail after the UID of the last stored mail, or from 0 when none is
			// stored.
			command.Execute(AS_GlobalData.Instance.mailList[AS_GlobalData.Instance.mailList.Count - 1].mailUID);
		}
		else
		{
			command.Execute(0);
		}
		
		// Polls once per frame; on timeout the reconnect prompt is handed ClientGetAllMail, so a
		// retry starts this coroutine again.
		while(true)
		{
			yield return null;
			if(command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllMail, null);
				yield break;
        	}
			if(command.CheckReply())
			{
				break;
			}
		}
		
		AS_ConnectingMsgClass.hide();

		if( command.ParseError() ) 
		{
			AS_Log.Error("Parse Reply Fail");
			// The connecting message is shown again because it was hidden just above, before the
			// parse check.
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllMail, null);
			yield break;
		}
				
		if( command.result ) 
		{
			BuildList();
		}
		else
		{
			AS_MessageClass.Show(command.promptMsg);
			AS_Log.Error("Fail SendGetAllMail");
		}
		
		// The slide-in runs whether or not the request succeeded, so the screen appears once any
		// reply has been parsed.
		MailFadeInOut.MoveEffect(1100, 0, 2500, true);
	}
	
	
	public void Select(AS_FriendData data) {
		SelectData = data;
	}
	
	public void		MailButtonClick() {
	}
	
	public void		DeleteButtonClick() {
	}
	
	public void		CancelButtonClick() {
	}
}
