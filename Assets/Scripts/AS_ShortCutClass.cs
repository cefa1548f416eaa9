/*
 * Drives the home screen's shortcut buttons: notice, friend, present, login bonus, achievement and
 * an optional event button. They slide in and out with UIFadeInOut, send taps to other menus and
 * show badge counts. Start fetches gifts and friend requests from the server into AS_GlobalData.
 * The present badge refreshes when gifts arrive, and the friend badge refreshes on OnEnable. Show
 * lights the notice hint when a new notice started within the last two days, and shows the event
 * button only once the point-event table reports an event ID above zero.
 */
using UnityEngine;
using System.Collections;

public class AS_ShortCutClass : MonoBehaviour {
	
	public tk2dSlicedSprite PresentCountBG;
	
	UIFadeInOut NoticeFadeInOut;
	UIFadeInOut FriendFadeInOut;
	UIFadeInOut PresentFadeInOut;
	UIFadeInOut LoginBonusFadeInOut;
	UIFadeInOut QuestFadeInOut;
	UIFadeInOut AchievementFadeInOut;
	
	UIFadeInOut EventFadeInOut;
	
	void Awake()
	{
		// Each child must exist and carry a UIFadeInOut, because later methods use these fields
		// without null checks.
		PresentFadeInOut = transform.Find("Present").GetComponent<UIFadeInOut>();
		FriendFadeInOut = transform.Find("Friend").GetComponent<UIFadeInOut>();
		NoticeFadeInOut = transform.Find("Notice").GetComponent<UIFadeInOut>();
		EventFadeInOut = transform.Find("Event").GetComponent<UIFadeInOut>();
		LoginBonusFadeInOut = transform.Find("LoginBonus").GetComponent<UIFadeInOut>();
		AchievementFadeInOut = transform.Find("Achievement").GetComponent<UIFadeInOut>();
	}
	
	// Use this for initialization
	void Start () {
		ClientGetAllPresent();
		// The two requests started in Start run independently; neither waits for the other.
		AS_Client.NewSeqNo();
		UpdateFriendRequest();
	}
	
	public void Show(){
		Vector3 pos = FriendFadeInOut.transform.localPosition;
		// Right-side buttons are parked at x 1100 and left-side ones at -1100, so each Show slides
		// them in from off screen.
		pos.x = 1100;
		FriendFadeInOut.transform.localPosition = pos;
		
		pos = PresentFadeInOut.transform.localPosition;
		pos.x = 1100;
		PresentFadeInOut.transform.localPosition = pos;
		
		pos = NoticeFadeInOut.transform.localPosition;
		pos.x = 1100;
		NoticeFadeInOut.transform.localPosition = pos;
		
		pos = LoginBonusFadeInOut.transform.localPosition;
		pos.x = 1100;
		LoginBonusFadeInOut.transform.localPosition = pos;
		
		pos = AchievementFadeInOut.transform.localPosition;
		pos.x = -1100;
		AchievementFadeInOut.transform.localPosition = pos;
		
		pos = EventFadeInOut.transform.localPosition;
		pos.x = -1100;
		EventFadeInOut.transform.localPosition = pos;
		// The event button stays hidden until LoadPointEvent confirms an active event.
		EventFadeInOut.gameObject.SetActive(false);
		
		StartCoroutine(LoadPointEvent());
		
		StartCoroutine(ShortCut());
		
		transform.Find("Notice/Himts").gameObject.SetActive(false);
		System.DateTime tsNow = new System.DateTime();
		// new DateTime() and default(DateTime) are both tick 0, so tsNow is the local clock minus
		// serverTSOffset seconds. With an offset of 60, it reads one minute behind DateTime.Now.
		tsNow = tsNow.AddSeconds((System.DateTime.Now - default(System.DateTime)).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);
		for (int i = 0; i < AS_NoticeTable.Instance.noticeMap.Count; i++){
			AS_Notice data = AS_NoticeTable.Instance.noticeMap[i];
			if(!data.IsNew){
				continue;
			}
			System.DateTime startTime;
			// A failed parse yields DateTime.MinValue; for endTime that lies before now, so such a
			// notice is skipped.
			System.DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s" , System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out startTime);
			if(startTime > tsNow){
				continue;
			}
			System.DateTime endTime;
			System.DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s" , System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out endTime);
			if(endTime < tsNow){
				continue;
			}
			// A notice lights the hint only if it is flagged new, is inside its window and started
			// no more than two days ago. The first match is enough.
			if((tsNow - startTime).TotalDays <= 2 ){
				transform.Find("Notice/Himts").gameObject.SetActive(true);
				break;
			}
		}
	}
	
	IEnumerator ShortCut()
	{
		// Notice and Achievement move together, and the others follow at 0.2 s intervals.
		NoticeFadeInOut.MoveEffect(800, 475, UIFadeInOut.DefSpeed, true);
		AchievementFadeInOut.MoveEffect(-800, -475, UIFadeInOut.DefSpeed, true);
		yield return new WaitForSeconds(0.2f);
		FriendFadeInOut.MoveEffect(800, 475, UIFadeInOut.DefSpeed, true);
		yield return new WaitForSeconds(0.2f);
		PresentFadeInOut.MoveEffect(800, 475, UIFadeInOut.DefSpeed, true);
		yield return new WaitForSeconds(0.2f);
		LoginBonusFadeInOut.MoveEffect(800, 475, UIFadeInOut.DefSpeed, true);
		yield return new WaitForSeconds(0.2f);
	}
	
	public void Hide(){
		// Hiding moves every button straight out at speed 5000 instead of UIFadeInOut.DefSpeed.
		// The event button moves only if it was activated.
		PresentFadeInOut.MoveEffect(475, 1000, 5000, false);
		FriendFadeInOut.MoveEffect(475, 1000, 5000, false);
		NoticeFadeInOut.MoveEffect(475, 1000, 5000, false);
		AchievementFadeInOut.MoveEffect(-475, -1000, 5000, false);
		LoginBonusFadeInOut.MoveEffect(475, 1000, 5000, false);
		if(EventFadeInOut.gameObject.activeSelf)
			EventFadeInOut.MoveEffect(-475, -1000, 5000, false);
	}
	
	public bool IsEffectEnd(){
		// Reports completion from the friend button's motion alone.
		return FriendFadeInOut.IsMoveEnd();
	}
	
	public void FriendClick()
	{
		AS_MainButtonBarClass.instance.ToFriendRequest();
	}
	
	public void MailClick()
	{
	}
	
	public void PresentClick()
	{
		AS_MainButtonBarClass.instance.ToPresent();
	}
	
	public void NotictClick()
	{
		// An open notice menu blocks opening a second one.
		if (AS_NoticeMenuClass.instance != null)
			return;
		
		AS_NoticeMenuClass.CreateUI();
		AS_NoticeMenuClass.instance.Show();
	}
	
	public void AchievementsClick()
	{
		AS_MainButtonBarClass.instance.ToAchievementLocal();
	}
	
	public void EventClick()
	{
		// Taps do nothing unless the point-event table has an event ID above zero.
		if (AS_PointEventTableClass.instance.EventID > 0)
			AS_MainButtonBarClass.instance.ToEvent();
	}
	
	public void LoginBonusClick()
	{
		AS_LoginBonusClass.CreateUI();
		AS_LoginBonusClass.instance.Show();
	}
	
	void OnEnable(){
		UpdateFriendRequestCount();
	}
	
	void UpdatePresentCount(){
		PresentCountBG.transform.Find("TextMesh").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.giftCount.ToString();
		PresentCountBG.gameObject.SetActive(AS_GlobalData.Instance.giftCount > 0);
	}
	
	void UpdateNewMailCount(){
		Transform bg = this.transform.Find("Mail/CountBG");
		bg.gameObject.SetActive(AS_GlobalData.Instance.newMailCount > 0);
		bg.Find("TextMesh").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.newMailCount.ToString();
	}
	
	void UpdateFriendRequestCount(){
		Transform bg = this.transform.Find("Friend/CountBG");
		bg.gameObject.SetActive(AS_GlobalData.Instance.friendRequest > 0);
		bg.Find("TextMesh").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.friendRequest.ToString();
	}

	void UpdateFriendRequest(){
		StartCoroutine(SendGetAllFriendRequest());

	}

	IEnumerator SendGetAllFriendRequest(){
		AS_ClientGetAllFriendRequest command = new AS_ClientGetAllFriendRequest();
		command.Execute();
		do {
			yield return null;
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(UpdateFriendRequest, null);
				yield break;
			}
		} while(command.CheckReply() == false);
		
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(UpdateFriendRequest, null);
			yield break;
		}

		if (command.result)
		{
			// Only the count is stored; the badge shows it the next time OnEnable runs
			// UpdateFriendRequestCount.
			AS_GlobalData.Instance.friendRequest = command.requestList.Count;
		}
	}

	void ClientGetAllPresent(){
		StartCoroutine(SendGetAllPresent());
	}

	IEnumerator SendGetAllPresent(){
		AS_ClientGetGiftAfterID command = new AS_ClientGetGiftAfterID();
		command.Execute(0);
		do {
			yield return null;
			if (command.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientGetAllPresent, null);
				yield break;
			}
		} while(command.CheckReply() == false);
		
		// The gift count is read from AS_GlobalData.Instance.giftList after the reply, not from
		// the command object.
		AS_GlobalData.Instance.giftCount = AS_GlobalData.Instance.giftList.Count;
		UpdatePresentCount();
	}
	IEnumerator LoadPointEvent()
	{
		// The point-event table is loaded only if not yet loaded, then polled each frame until it
		// reports loaded.
		if (AS_PointEventTableClass.instance.loaded == false)
		{
			AS_PointEventTableClass.instance.LoadData();
			while (AS_PointEventTableClass.instance.loaded == false)
				yield return null;
		}
		
		if (AS_PointEventTableClass.instance.EventID > 0)
		{
			StartCoroutine(LoadEventTexture());
			EventFadeInOut.gameObject.SetActive(true);
			EventFadeInOut.MoveEffect(-800, -475, UIFadeInOut.DefSpeed, true);
		}
	}
	
	IEnumerator LoadEventTexture(){
		// The bundle file is read from the persistent data path and named after the table's
		// EventButton value.
		string url = "file:///" + Application.persistentDataPath + "/Event/" + AS_PointEventTableClass.instance.EventButton + ".unity3d";
		while (!Caching.ready)
		{
			yield return null;
		}
		// With LoadFromCache set, Unity's cache is used with version 1; otherwise the file is read
		// directly. Either way Caching.ready must be true first, which is why the loop above
		// waits.
		WWW w = AS_GlobalData.Instance.LoadFromCache ?
				WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
		
		yield return w;
		
		MeshRenderer MeshEvent = EventFadeInOut.transform.Find("ButtonGraphic/Texture").GetComponent<MeshRenderer>();
		MeshEvent.renderer.material.shader = Shader.Find("Unlit/Transparent");
		
		if (!string.IsNullOrEmpty(w.error))
		{
			MeshEvent.renderer.material.mainTexture = null;
		}
		else
		{
			if (w.assetBundle != null)
			{
				if (w.assetBundle.mainAsset != null)
				{
					MeshEvent.renderer.material.mainTexture = w.assetBundle.mainAsset as Texture;
				}
				// Unload(false) frees the bundle but keeps the texture already assigned to the
				// material.
				w.assetBundle.Unload(false);
			}
		}
		w.Dispose();
		if(MeshEvent.renderer.material.mainTexture != null){
			MeshEvent.renderer.enabled = true;
			// The quad is scaled to the texture's pixel size, so a 200×80 texture gives a 200 by
			// 80 quad. On an error or missing texture, the renderer's enabled state is left
			// unchanged.
			MeshEvent.transform.localScale = new Vector3(MeshEvent.renderer.material.mainTexture.width, 
				MeshEvent.renderer.material.mainTexture.height, 1);
		}
	}
}
