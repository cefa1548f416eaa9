/*
 * Shows the player's friend list as a sliding layer. Show slides the layer in and asks the server
 * for every friend, and a successful reply makes BuildeList rebuild the rows from AS_GlobalData.
 * Rows are pooled AS_FriendButtonClass copies of a hidden Dummy template; later builds reuse them
 * and hide any that are not needed. Selecting a row stores SelectData and opens the Command panel,
 * whose mail and delete buttons act on that selection. Delete asks for confirmation, then sends a
 * request and removes the row locally on success, while Hide starts a slide-out that Update
 * finishes once the move ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_FriendsClass : MonoBehaviour {
	/// <summary>
	/// Root of the friends UI. Awake finds every other object under it by a fixed child path, so it
	/// must be assigned before Awake runs.
	/// </summary>
	public GameObject FriendsLayer;
	
	private UIFadeInOut FriendsFadeInOut;
	private GameObject TitleLayer;
	private GameObject FriendsList;
	private tk2dUIScrollableArea ScrollAreaClass;
	private GameObject Dummy;
	private GameObject CountBox;
	private tk2dTextMesh TextMeshCount;
	private GameObject EmptyMsg;
	private GameObject Command;
	private UIFadeInOut CommandFadeInOut;
	
	/// <summary>
	/// Friend whose row was last selected. Show clears it, and the mail and delete actions read it.
	/// </summary>
	private AS_FriendData SelectData = null;
	/// <summary>
	/// Set by Hide and polled in Update, which completes the hide once the slide-out has ended.
	/// </summary>
	private bool WaitFadeOut;
	
	#region 繧､繝ｳ繝壹・繧ｿ繝輔ぅ繝ｼ繝ｫ繝・
	/// <summary>
	/// Single live instance, set in Awake and cleared in OnDestroy or DestroyUI. CreateUI only
	/// builds the layer while it is null.
	/// </summary>
	public static AS_FriendsClass Instance;
	
	/// <summary>
	/// Pool of row buttons in display order. BuildeList reuses these entries and only instantiates
	/// a new row when there are more friends than entries.
	/// </summary>
	private List<AS_FriendButtonClass> FriendButtonClass = new List<AS_FriendButtonClass>();
	#endregion

	void Awake() {
		Instance = this;
			
		// Transform.Find returns null for a missing child, so any renamed child makes the
		// following .gameObject or GetComponent access throw.
		TitleLayer = FriendsLayer.transform.Find("Title").gameObject;
		FriendsFadeInOut = FriendsLayer.GetComponent<UIFadeInOut>();
		FriendsList = FriendsLayer.transform.Find("ScrollableArea").gameObject;
		ScrollAreaClass = FriendsList.GetComponent<tk2dUIScrollableArea>();
		Dummy = ScrollAreaClass.contentContainer.transform.Find("Dummy").gameObject;
		CountBox = FriendsLayer.transform.Find("CountBox").gameObject;
		TextMeshCount = CountBox.transform.Find("TextCount").GetComponent<tk2dTextMesh>();
		EmptyMsg = FriendsLayer.transform.Find("EmptyMsg").gameObject;
		Command = FriendsLayer.transform.Find("Command").gameObject;
		CommandFadeInOut = Command.GetComponent<UIFadeInOut>();
	}
	// Use this for initialization
	void Start () {
	}
	
	void OnDestroy() {
		Instance = null;
	}
	
	// Update is called once per frame
	void Update () {
		// The fade started in Hide runs over several frames. The layer is deactivated only after
		// the move reports its end, so it does not vanish mid-slide.
		if(WaitFadeOut == true) {
			if(FriendsFadeInOut.IsMoveEnd() == true) {
				WaitFadeOut = false;
				
				// TitleLayer is put back under FriendsLayer so that deactivating the layer hides
				// the title with it.
				TitleLayer.transform.parent = FriendsLayer.transform;
				FriendsLayer.SetActive(false);
				AS_MainButtonBarClass.instance.HideComplete();
			}
		}
	}

	/// <summary>
	/// Fits the list to the screen height. The bottom mask's position sets the visible length, and
	/// the collider, count box, empty message, command panel and scroll bar are all placed from
	/// that length.
	/// </summary>
	private void calcListLayerSize(){
		int hight = ScreenCmd.HightUI();

		Transform bottonsMask = FriendsLayer.transform.Find("ScrollableArea/Masks/BottomMask");
		Vector3 position = bottonsMask.localPosition;
		// Worked values: at a height of 1920 the mask sits at y = -1.3. At 1620, (1920 - 1620) *
		// -0.31 / 300 = -0.31, so y = -1.3 + 0.31 = -0.99, giving a shorter visible area.
		position.y = -1.3f - (1920 - hight) * -0.31f / 300;
		bottonsMask.localPosition = position;
		
		// The visible length is the mask's distance below the area's origin, for example 1.3 at a
		// height of 1920.
		ScrollAreaClass.VisibleAreaLength = Mathf.Abs(position.y); // 縺薙ｌ繧帝＃縺・＆縺ｪ驕ｨ蛻・↓辷薙ｉ縺・1037

		BoxCollider collid = ScrollAreaClass.GetComponent<BoxCollider>();
		position = collid.size;
		position.y = ScrollAreaClass.VisibleAreaLength;
		collid.size = position;
		
		position = collid.center;
		// Putting the centre at minus half the height makes the collider hang down from the area's
		// top edge, matching a list that grows downward.
		position.y = collid.size.y * -0.5f;
		collid.center = position;
		
		position = CountBox.transform.localPosition;
		// Lengths are multiplied by 1000 here. With a length of 1.3 the count box sits 1300 - 10 =
		// 1290 below the list's y.
		position.y = FriendsList.transform.localPosition.y - (collid.size.y * 1000) + 10; // 繝ｪ繧ｹ繝医・荳ｭ蠖ｱ + (182.0/2)
		CountBox.transform.localPosition = position;
		
		position = EmptyMsg.transform.localPosition;
		// The centre y is minus half the length, so this puts the message at the middle of the
		// visible area, raised by 50.
		position.y = FriendsList.transform.localPosition.y + (collid.center.y * 1000) + 50; // 1/2 + 縺シ縺後＠縺ｮ蜿ｳ隧ｰ縺セ繧頑コ・ｺｦ
		EmptyMsg.transform.localPosition = position;

		position = Command.transform.localPosition;
		// Uses the same middle-plus-50 position as the empty message.
		position.y = FriendsList.transform.localPosition.y + (collid.center.y * 1000) + 50; // 1/2 + 縺シ縺後＠縺ｮ蜿ｳ隧ｰ縺セ繧頑コ・ｺｦ
		Command.transform.localPosition = position;

		if(ScrollAreaClass.scrollBar != null) {
			// 繧ｹ繧ｯ繝ｭ繝ｼ繝ｫ繝舌・
			ScrollAreaClass.scrollBar.scrollBarLength = ScrollAreaClass.VisibleAreaLength - 0.05f;

			tk2dSlicedSprite sprite = ScrollAreaClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
			Vector2 dim = sprite.dimensions;
			dim.y = (ScrollAreaClass.scrollBar.scrollBarLength) * 1000;
			sprite.dimensions = dim;

			collid = ScrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
			position = collid.size;
			position.y = ScrollAreaClass.scrollBar.scrollBarLength;
			collid.size = position;

			position = collid.center;
			position.y = collid.size.y * -0.5f;
			collid.center = position;
		}
	}
	
	public static void CreateUI() {
		// Builds the layer only when no instance exists, so a second call does nothing.
		if(Instance == null) {
			GameObject pref = Resources.Load("UIPrefabs/FriendsLayer", typeof(GameObject)) as GameObject;
			GameObject go = Instantiate(pref) as GameObject;
			GameObject gAnchor = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)");
			go.transform.parent = gAnchor.transform;
			go.transform.localPosition = pref.transform.localPosition;
			// Relies on Awake of an AS_FriendsClass inside the new object having set Instance
			// during Instantiate.
			Instance.calcListLayerSize();
			// The layer is built inactive, and Show activates it.
			go.SetActive(false);
		}
	}
	
	public static void DestroyUI() {
		if(Instance != null) {
			// Destroys only the layer object. Instance is cleared here as well as in OnDestroy
			// because Destroy completes later in the frame.
			Destroy(Instance.FriendsLayer);
			Instance = null;
		}
	}
	
	public void Show() {
		// Cancels any pending hide so that Update does not deactivate the layer after it has been
		// shown again.
		WaitFadeOut = false;

		SelectData = null;
		Command.SetActive(false);
		FriendsLayer.SetActive(true);
		AS_BackBarClass.Show(TitleLayer);
		// Slides the layer in from x 1100 to 0, then fetches a fresh list from the server, which
		// rebuilds the rows on success.
		FriendsFadeInOut.MoveEffect(1100, 0, UIFadeInOut.DefSpeed, true);
		ClientGetAllFriend();
	}
	
	public void Hide() {
		AS_BackBarClass.Hide();
		Command.SetActive(false);
		// Update waits for this slide-out to finish before deactivating the layer.
		WaitFadeOut = true;
		
		FriendsFadeInOut.MoveEffect(0, -1100, UIFadeInOut.DefSpeed, false);
	}
	
	public void BackButton() {
		AS_MainButtonBarClass.instance.ToHome();
	}
	
	/// <summary>
	/// Lays rows out in friend order and skips entries with UID 0. The index counts only rows that
	/// are shown, so a skipped entry leaves no gap.
	/// </summary>
	private void BuildeList() {
		int index = 0;
		Vector3 pos = new Vector3();
		
		foreach(AS_FriendData playerData in AS_GlobalData.Instance.friendData) {
			if(playerData.UID == 0) continue;
			
			GameObject go;
			AS_FriendButtonClass fButton;
			// More friends than pooled rows: clone the inactive Dummy template and add the clone
			// to the pool.
			if(index >= FriendButtonClass.Count) {
				go = Instantiate(Dummy) as GameObject;
				go.SetActive(true);
				fButton = go.GetComponent<AS_FriendButtonClass>();
				FriendButtonClass.Add(fButton);
			}else {
				fButton = FriendButtonClass[index];
				fButton.gameObject.SetActive(true);
			}
			
			// Every build reassigns the row's parent, scale and position, so a reused row takes
			// none of these from its last use.
			fButton.SetInfo(playerData, true, false, 0, gameObject);
			fButton.transform.parent = Dummy.transform.parent;
			fButton.transform.localScale = Dummy.transform.localScale;
			
			pos = Dummy.transform.localPosition;
			// Rows are 0.22 apart, starting at -0.13: index 0 sits at -0.13 and index 2 at -0.57.
			pos.y = -0.13f - (0.22f * index);

			fButton.transform.localPosition = pos;
			
			index++;
		}
		
		// Surplus pooled rows are hidden and have their UID zeroed rather than being destroyed, so
		// a later, longer list can reuse them.
		for(int i = index;i < FriendButtonClass.Count;i++) {
			if(FriendButtonClass[i] != null) {
				FriendButtonClass[i].UID = 0;
				FriendButtonClass[i].gameObject.SetActive(false);
			}
		}
		
		if(index > 0) {
			// Adds 0.1 of extra length below the last row. An empty list gets a length of 0 and a
			// hidden scroll bar.
			ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength() + 0.1f;
		}else {
			ScrollAreaClass.ContentLength = 0;
			ScrollAreaClass.scrollBar.gameObject.SetActive(false);
		}
		
		int maxNum = AS_GlobalData.Instance.playerData.friendListLimit + AS_GlobalData.Instance.playerData.shopFriendLimit;

		// Shows the count of displayed rows over the sum of the two limits. For example, 12
		// friends with limits of 30 and 20 reads 12/50.
		TextMeshCount.text = index + "/" + (maxNum);
		EmptyMsg.SetActive(index == 0);
	}
	
	/// <summary>
	/// Destroys the first row whose friend UID matches, then repacks the remaining rows with
	/// BuildeList's spacing and refreshes the content length and the count.
	/// </summary>
	private void DeleteFriend(int uid) {
		// 縺ｾ縺壼炎髯､縺吶ｋ
		for(int i = 0;i < FriendButtonClass.Count;i++) {
			if(FriendButtonClass[i].FriendData.UID == uid) {
				GameObject go = FriendButtonClass[i].gameObject;
				// Breaks right after the removal, so the loop never reads an index shifted by it.
				FriendButtonClass.Remove(FriendButtonClass[i]);
				Destroy(go);
				go = null;
				break;
			}
		}
		
		// 譛・が蜀埼・ｽ・
		int index = 0;
		Vector3 pos;
		
		for(int i = 0;i < FriendButtonClass.Count;i++) {
			// Rows whose friend UID is 0 take no slot.
			if(FriendButtonClass[i].FriendData.UID == 0) continue;
			
			pos = Dummy.transform.localPosition;
			pos.y = -0.13f - (0.22f * index);

			FriendButtonClass[i].transform.localPosition = pos;
			
			index++;
		}
		
		if(index > 0) {
			ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength() + 0.1f;
		}else {
			ScrollAreaClass.ContentLength = 0;
			ScrollAreaClass.scrollBar.gameObject.SetActive(false);
		}
		int maxNum = AS_GlobalData.Instance.playerData.friendListLimit + AS_GlobalData.Instance.playerData.shopFriendLimit;

		TextMeshCount.text = index + "/" + (maxNum);
	}
	
	public void Select(AS_FriendData data) {
			// Kept until another row is selected or Show runs. The mail and delete actions use it.
			SelectData = data;
			
			Command.SetActive(true);
			// The command panel pops in with a scale effect.
			CommandFadeInOut.ScaleEffect(0.2f, false);
	}
	
	public void MailButtonClick() {
		AS_MailDialogClass.Send(SelectData);
		Command.SetActive(false);
	}
	public void CancelButtonClick() {
		Command.SetActive(false);
	}
	
	public void DeleteButtonClick() {
		Command.SetActive(false);
		
		// String table entry holding the confirmation format. The friend's name fills its
		// placeholder, and ClientDeleteFriend is passed as the dialog's first callback.
		int id = 1300520;
		string s;
		AS_StringTable.Instance.stringMap.TryGetValue(id, out s);
		var text = string.Format(s, SelectData.playerName);
		AS_MessageDialogClass.Show(text, ClientDeleteFriend, null, false);
	}
	
	#region 繧ｵ繝ｼ繝舌・騾壻ｿ｡蜃ｦ逅・
	// ------------------------------------------------
	// 繝輔Ξ繝ｳ繝牙炎髯､
	// ------------------------------------------------
	void ClientDeleteFriend() {
		// Only the first attempt shows the connecting message and takes a new sequence number.
		// Retries go through RedoClientDeleteFriend, which skips both.
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientDeleteFriend());
	}
	
	void RedoClientDeleteFriend() {
		StartCoroutine(SendClientDeleteFriend());
	}
	
	/// <summary>
	/// Polls once per frame until a reply arrives. On a timeout or an unparsable reply it hands
	/// RedoClientDeleteFriend to the reconnect prompt and stops, so each retry runs in a fresh
	/// coroutine.
	/// </summary>
	IEnumerator SendClientDeleteFriend() {
		AS_ClientDeleteFriend command = new AS_ClientDeleteFriend();
		command.Execute(SelectData.UID);
		
		do {
			yield return null;
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(RedoClientDeleteFriend, null);
				yield break;
			}
		}while(!command.CheckReply());
		
		// Hidden before the parse check. A parse error shows it again for the reconnect prompt.
		AS_ConnectingMsgClass.hide();
		
		if(command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(RedoClientDeleteFriend, null);
			yield break;
		}
		
		if(command.result == true) {
			// 謌仙粥
			AS_MessageClass.ShowSys(517);
			// SelectData still holds the friend chosen before the dialog, so the matching row is
			// removed locally without fetching the list again.
			DeleteFriend(SelectData.UID);
		}else {
			AS_Log.Error("SendClientDeleteFriend Fail");
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
		}
	}
	
	public void ClientGetAllFriend() {
		StartCoroutine(SendClientGetAllFriend());
	}
		
	/// <summary>
	/// Follows the same poll-and-retry pattern as the delete request, with ClientGetAllFriend as
	/// the retry and CancelButtonClick as the second reconnect callback. No connecting message is
	/// shown at the start.
	/// </summary>
	IEnumerator SendClientGetAllFriend() {
		AS_ClientGetAllFriend command = new AS_ClientGetAllFriend();
		command.Execute();
		
		do {
			yield return null;
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriend, CancelButtonClick);
				yield break;
			}
		}while(!command.CheckReply());
		
		if(command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientGetAllFriend, CancelButtonClick);
			yield break;
		}
			// On success, BuildeList reads the friend list from AS_GlobalData and rebuilds the
			// rows.
			if(command.result == true) {
				// 謌仙粥
				AS_Log.Log("AS_ClientGetAllFriend Success");
				
				// 繝ｪ繧ｹ繝域ｧ狗ｯ・
					BuildeList();
			}else{
				AS_Log.Error("AS_ClientGetAllFriend Fail");
				AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
			}
	}
	
	// ----------------------------------------------------
	#endregion
}
