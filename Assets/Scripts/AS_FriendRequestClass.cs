 /*
  * Lists pending friend requests in a scrollable panel. CreateUI instantiates the prefab, Awake
  * caches its parts and registers Instance, and calcListLayerSize fits the scroll area, its
  * collider, the count box, the empty message and the scroll bar to the screen height. Show parks
  * the panel off screen and asks the server for all requests. SendGetAllFriendRequest then fills a
  * pool of buttons cloned from DummyFriend before sliding the panel in. DeleteObj removes one
  * entry and restacks the rest, and Hide slides the panel out while Update waits for the move to
  * end before deactivating it.
  */
 using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_FriendRequestClass : MonoBehaviour {
	
	public GameObject			FriendRequestLayer;
	private UIFadeInOut			FriendRequestFadeInOut;
	private GameObject			TitleLayer;
	
	private GameObject 			CountBox;
	private tk2dTextMesh		TextMeshCount;
	
	private GameObject			EmptyMsg;
	private TextMesh			TextMeshEmptyMsg;
	
	private GameObject			RequestListLayer;
	private tk2dUIScrollableArea	ScrollAreaClass;
	private GameObject			DummyFriend;
	
	/// <summary>
	/// Pool of confirm buttons that are reused between refreshes and only ever grows; the active
	/// buttons are kept at the front of the list.
	/// </summary>
	private List<AS_FriendConfirmButtonClass> FdButtonClass = new List<AS_FriendConfirmButtonClass>();

	
	private AS_FriendData	SelectData;
	
	/// <summary>
	/// Set by Hide and cleared by Update once the slide-out has finished.
	/// </summary>
	private bool	WaitFadeOut	= false;
	
	public static AS_FriendRequestClass Instance;
	
	private void Awake() {
		Instance = this;
		
		TitleLayer = FriendRequestLayer.transform.Find("Title").gameObject;
		FriendRequestFadeInOut = FriendRequestLayer.GetComponent<UIFadeInOut>();
		
		CountBox = FriendRequestLayer.transform.Find("CountBox").gameObject;
		TextMeshCount = CountBox.transform.Find("TextCount").GetComponent<tk2dTextMesh>();
 		
		EmptyMsg = FriendRequestLayer.transform.Find("EmptyMsg").gameObject;
		TextMeshEmptyMsg = EmptyMsg.GetComponent<TextMesh>();
		
		RequestListLayer = FriendRequestLayer.transform.Find("ScrollableArea").gameObject;
		ScrollAreaClass = RequestListLayer.GetComponent<tk2dUIScrollableArea>();
		
		DummyFriend = ScrollAreaClass.contentContainer.transform.Find("DummyFriend").gameObject;	
	}

	
	private void Start () {
	}
	
	private void OnDestroy(){
		Instance = null;
	}
	
	/// <summary>
	/// Polls each frame for the end of the slide-out started by Hide. It then returns TitleLayer
	/// under the panel, deactivates the panel and tells the main button bar.
	/// </summary>
	private void Update () {
		if(WaitFadeOut==true && FriendRequestFadeInOut.IsMoveEnd()){
			WaitFadeOut = false;
			
			TitleLayer.transform.parent = FriendRequestLayer.transform;
			FriendRequestLayer.SetActive(false);
			
			AS_MainButtonBarClass.instance.HideComplete();
		}		
	}
	
	public static void CreateUI(){
		if(Instance==null)
		{
			GameObject Template = Resources.Load("UIPrefabs/FriendsInviteLayer", typeof(GameObject)) as GameObject;
			GameObject newObj = Instantiate(Template) as GameObject;			
			newObj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			newObj.transform.localPosition = Template.transform.localPosition;
			
			// Relies on the new object's Awake having already set Instance during Instantiate,
			// since the size calculation runs through Instance before the object is deactivated.
			Instance.calcListLayerSize();
			
			newObj.SetActive(false);
		}
	}
	
	public static void DestroyUI(){
		if(Instance!=null)
		{
			Destroy(Instance.FriendRequestLayer);
			Instance = null;
		}
	}

	public void Show(){
		SelectData = null;
		WaitFadeOut = false;
		
		FriendRequestLayer.SetActive(true);
		
		// Moves the panel to x 1100, off screen, so it only slides in after the request list has
		// loaded.
		Vector3 _v = FriendRequestLayer.transform.localPosition;
		_v.x = 1100f;
		FriendRequestLayer.transform.localPosition = _v;
		
		EmptyMsg.SetActive(false);
		
		AS_BackBarClass.Show(TitleLayer);
		
		AS_ConnectingMsgClass.Show();
		
		AS_Client.NewSeqNo();
		
		ClientGetAllFriendRequest();	
	}
	
	public  void Hide(){
		WaitFadeOut = true;
		
		AS_BackBarClass.Hide();
		
		// Starts the slide to x -1100; Update finishes hiding once the move ends.
		FriendRequestFadeInOut.MoveEffect(0f, -1100f, UIFadeInOut.DefSpeed, false);
	}
	public void BackButton(){
		AS_MainButtonBarClass.instance.ToHome();
	}
	
	/// <summary>
	/// Fits the list to the UI height. The bottom mask's y is -1.25 + (1920 - height) * 0.001, so a
	/// 1920-high UI gives -1.25 and a 1620-high one gives -0.95. The absolute value of that y
	/// becomes the visible length.
	/// </summary>
	private void calcListLayerSize(){
		int sizeH = ScreenCmd.HightUI(); 

		//將下mask移動到正確的位置
		Transform AreaMask = FriendRequestLayer.transform.Find ("ScrollableArea/Masks/BottomMask");
		Vector3 _bv = AreaMask.localPosition;
		_bv.y = (-1.25f-((1920 - sizeH)*-0.3f/300.0f));
		AreaMask.localPosition = _bv;
		
		//ScrollArea Height
		ScrollAreaClass.VisibleAreaLength = Mathf.Abs(_bv.y);
		
		// The collider is as tall as the visible area and centered at minus half its height, so it
		// hangs down from the area's origin.
		BoxCollider BC = ScrollAreaClass.GetComponent<BoxCollider>();
		Vector3 _v = BC.size;
		
		_v.y = ScrollAreaClass.VisibleAreaLength;
		BC.size = _v;
		_v = BC.center;
		_v.y = BC.size.y*-0.5f;
		BC.center = _v;
		
		//Count and Msg Layer
		_v = CountBox.transform.localPosition;
		_v.y = RequestListLayer.transform.localPosition.y-BC.size.y*1000f;
		CountBox.transform.localPosition = _v;
		
		_v = EmptyMsg.transform.localPosition;
		_v.y = RequestListLayer.transform.localPosition.y + BC.center.y*1000 + 50f;
		EmptyMsg.transform.localPosition = _v;
		
		//ScrollBar
		if(ScrollAreaClass.scrollBar!=null){
			ScrollAreaClass.scrollBar.scrollBarLength = ScrollAreaClass.VisibleAreaLength-0.05f;
			
			tk2dSlicedSprite AreaBackground = ScrollAreaClass.scrollBar.transform.Find ("Background").GetComponent<tk2dSlicedSprite>();
		
			Vector2 _bd = AreaBackground.dimensions ;
			_bd.y = ScrollAreaClass.scrollBar.scrollBarLength*1000f;
			
			AreaBackground.dimensions = _bd;
			
			BC = ScrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
			_v = BC.size;
		
			_v.y = ScrollAreaClass.scrollBar.scrollBarLength;
			BC.size = _v;
			_v = BC.center;
			_v.y = BC.size.y*-0.5f;
			BC.center = _v;
		}
	}		
	
	/// <summary>
	/// Destroys the first button whose UID matches, counts the active buttons left and restacks
	/// that many from the front of the pool, where the active ones sit. The count label and the
	/// global request count are set to the new total.
	/// </summary>
	public void DeleteObj(int FrinedID)
	{
		for(int i = 0 ; i < FdButtonClass.Count ; i ++)
		{
			if(FdButtonClass[i].UID == FrinedID)
			{
				Destroy(FdButtonClass[i].gameObject);
				FdButtonClass.Remove(FdButtonClass[i]);
				break;
			}
		}
		
		int visibleCount = 0;
		for(int i = 0 ; i < FdButtonClass.Count ; i ++)
		{
			if(FdButtonClass[i] != null && FdButtonClass[i].gameObject.activeSelf)
				visibleCount ++;
		}
		
		for(int i = 0 ; i < visibleCount ; i ++)
		{
			Vector3 _v = DummyFriend.transform.localPosition;
			// Stacks upward from the end of the list. With 3 visible, indexes 0, 1 and 2 get y
			// -0.56, -0.34 and -0.12, so the last button is on top.
			_v.y = -0.12f - 0.22f*((visibleCount-i)-1);
			FdButtonClass[i].transform.localPosition = _v;
		}
		
		TextMeshCount.text = visibleCount.ToString();
		
		AS_GlobalData.Instance.friendRequest = visibleCount;
	}

	private void ClientGetAllFriendRequest(){
		StartCoroutine( SendGetAllFriendRequest() );
	}
	
	/// <summary>
	/// Waits for the reply with the same timeout and parse-error retry path as the other requests.
	/// The panel slides in only after a reply has been parsed, whether or not it held any requests.
	/// </summary>
	private IEnumerator SendGetAllFriendRequest(){
		AS_ClientGetAllFriendRequest AS_Cmd = new AS_ClientGetAllFriendRequest();
		AS_Cmd.Execute();

		do{
			yield return null;
			if(AS_Cmd.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriendRequest, null);
				yield break;
			}
		}while(!AS_Cmd.CheckReply());

		AS_ConnectingMsgClass.hide();
		if( AS_Cmd.ParseError() ){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriendRequest, null);
			yield break;
		}
		if(AS_Cmd.result){
			if(AS_Cmd.requestList.Count>0){
				EmptyMsg.SetActive(false);
				
				TextMeshCount.text = AS_Cmd.requestList.Count.ToString();
				
				for(int i = 0 ; i < FdButtonClass.Count ; i ++)//隱藏所有按鈕
				{
					FdButtonClass[i].gameObject.SetActive(false);
				}
				
				// Reuses pooled buttons and clones DummyFriend only when the list is longer than
				// the pool. Each button is parented, named, filled with its request and this
				// panel's object, and stacked with the same formula as DeleteObj.
				for(int i = 0 ; i < AS_Cmd.requestList.Count ; i ++)
				{
					if(i >= FdButtonClass.Count)
					{
						GameObject DummyFriendClone = Instantiate(DummyFriend) as GameObject;
						FdButtonClass.Add(DummyFriendClone.GetComponent<AS_FriendConfirmButtonClass>());
					}
					
					FdButtonClass[i].gameObject.SetActive(true);
					FdButtonClass[i].name = "Confirm_"+i;
					FdButtonClass[i].transform.parent = DummyFriend.transform.parent;
					FdButtonClass[i].SetInfo(AS_Cmd.requestList[i],gameObject);
					FdButtonClass[i].transform.localScale = DummyFriend.transform.localScale;
					
					Vector3 _v = DummyFriend.transform.localPosition;
					_v.y = -0.12f - 0.22f*((AS_Cmd.requestList.Count-i)-1);
					FdButtonClass[i].transform.localPosition = _v;
										
				}
				
				for(int i = AS_Cmd.requestList.Count ; i < FdButtonClass.Count ; i ++)//隱藏剩下的按鈕
				{
					if(FdButtonClass[i] != null)
						FdButtonClass[i].gameObject.SetActive(false);
				}
				
			 	// Remeasures the content so scrolling covers the new list.
			 	ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength();
				
				// This stores the number of requests shown.
				AS_GlobalData.Instance.friendRequest = AS_Cmd.requestList.Count;
			}
			else{								
				// With no requests, the scroll bar and all buttons are hidden and the server's
				// prompt is shown as the empty message.
				ScrollAreaClass.scrollBar.gameObject.SetActive(false);
				
				TextMeshCount.text = "0";
				
				for(int i = 0 ; i < FdButtonClass.Count ; i ++)
				{
					if(FdButtonClass[i] != null)
						FdButtonClass[i].gameObject.SetActive(false);
				}
				
				AS_GlobalData.Instance.friendRequest = 0;
				
				EmptyMsg.SetActive(true);
				TextMeshEmptyMsg.text = AS_Cmd.promptMsg;
			}
		}
		else{
			// A failed request shows the server's prompt and leaves the list as it was.
			AS_MessageClass.Show(AS_Cmd.promptMsg);
		}
		
		FriendRequestFadeInOut.MoveEffect(1100f, 0f, UIFadeInOut.DefSpeed);
	}
	
	/// <summary>
	/// Only records the selection; Show clears it again.
	/// </summary>
	public void Select(AS_FriendData data){
		SelectData = data;
	}
	
	public void MailButtonClick(){
	}
	
	public void DeleteButtonClick(){
	}
}
