/*
 * Drives a find-a-friend-by-ID panel. CreateUI instantiates the prefab, whose Awake caches the
 * child layers and registers the static Instance, and Show then slides the info and ID-input
 * layers in. The ID is typed on a number-pad keyboard that a coroutine polls; FindButtonClick
 * screens it locally and SendClientFriendFind asks the server, then fills and pops up the result
 * layer on a hit. From the result the player can mail, inspect the leader character or send a
 * friend request, and a successful request returns to the input view through Show. Hide runs a
 * guarded slide-out coroutine and tells the main button bar when it ends.
 */
using UnityEngine;

using Facebook;


using System.Collections.Generic;

public class AS_FriendFindClass : MonoBehaviour {
	public GameObject FriendFindLayer;
	private GameObject TitleLayer;
	public GameObject InfoLayer;
	private UIFadeInOut InfoFadeInOut;
	private tk2dTextMesh PlayerID;
	private GameObject IDInputLayer;
	private UIFadeInOut InputIDFadeInOut;
	private tk2dTextMesh InputID;
	
	private GameObject ResultLayer;
	private UIFadeInOut ResultFadeInOut;
	
	private tk2dSprite		SpriteElement;
	
	private tk2dTextMesh	TextMeshID;
	private tk2dTextMesh	TextMeshLevel;
	private TextMesh		TextMeshName;
	private tk2dTextMesh	TextMeshRank;
	private GameObject		Star;
	private TextMesh		TextMeshTime;	
	
	private AS_FriendData	FriendData;
	
	/// <summary>
	/// True while HideEffect runs. Hide ignores calls while it is set, so only one slide-out runs
	/// at a time, and Show clears it.
	/// </summary>
	private bool WaitFadeOut = false;
	
	private TouchScreenKeyboard keyboard;

	public static AS_FriendFindClass Instance;
	
	/// <summary>
	/// Runs when the prefab is instantiated. Every Find path here must exist in the prefab, or the
	/// chained GetComponent or gameObject access throws. It also sets two static labels from the
	/// system string table.
	/// </summary>
	private void Awake() {
		Instance = this;
		
		TitleLayer = FriendFindLayer.transform.Find("Title").gameObject;
		
		InfoLayer = FriendFindLayer.transform.Find("Info").gameObject;		
		InfoFadeInOut = InfoLayer.GetComponent<UIFadeInOut>();
		PlayerID = InfoLayer.transform.Find("PlayerID").GetComponent<tk2dTextMesh>();
		
		IDInputLayer = FriendFindLayer.transform.Find("IDInput").gameObject;
		InputIDFadeInOut = IDInputLayer.GetComponent<UIFadeInOut>();
		InputID = IDInputLayer.transform.Find("InputID").GetComponent<tk2dTextMesh>();
		IDInputLayer.transform.Find("TitleName").GetComponent<TextMesh>().text = ST.sys(502);
		
		ResultLayer = FriendFindLayer.transform.Find("Result").gameObject;
		ResultFadeInOut = ResultLayer.GetComponent<UIFadeInOut>();
		
		Transform FindLayer = ResultLayer.transform;
		SpriteElement	= FindLayer.Find("CharButton/ButtonGraphic/Element").GetComponent<tk2dSprite>();
		TextMeshID		= FindLayer.Find("ID").GetComponent<tk2dTextMesh>();
		TextMeshLevel	= FindLayer.Find("Level").GetComponent<tk2dTextMesh>();
		TextMeshName	= FindLayer.Find("Name").GetComponent<TextMesh>();
		TextMeshRank	= FindLayer.Find("Rank").GetComponent<tk2dTextMesh>();
		Star			= FindLayer.Find("Star").gameObject;
		TextMeshTime	= FindLayer.Find("Time").GetComponent<TextMesh>();

		ResultLayer.transform.Find("Msg").GetComponent<TextMesh>().text = ST.sys(532);
	}
	
	private void OnDestroy(){
		Instance = null;
	}
	
	/// <summary>
	/// Does nothing if a panel already exists. Otherwise it instantiates the prefab under the main
	/// UI camera's middle-center anchor, keeps the prefab's local position and leaves the panel
	/// inactive until Show.
	/// </summary>
	public static void CreateUI(){
		if(Instance==null)
		{
			GameObject Template = Resources.Load("UIPrefabs/FriendFindLayer", typeof(GameObject)) as GameObject;
			GameObject newObj = Instantiate(Template) as GameObject;			
			newObj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			newObj.transform.localPosition = Template.transform.localPosition;			
			newObj.SetActive(false);
		}
	}
	
	public static void DestroyUI(){
		if(Instance!=null)
		{
			// Clears Instance at once rather than waiting for OnDestroy, so a later CreateUI
			// builds a new panel.
			Destroy(Instance.FriendFindLayer);
			Instance = null;
		}
	}

	/// <summary>
	/// Clears the typed ID, shows the player's own UID and hides any earlier result. It then slides
	/// the input layer in from x 1100 and the info layer in from x -1100, both ending at 0.
	/// </summary>
	public void Show(){
		WaitFadeOut = false;
		
		InputID.text = string.Empty;
		PlayerID.text = "ID: "+AS_GlobalData.Instance.playerData.UID;
		
		AS_BackBarClass.Show(TitleLayer);
		ResultLayer.SetActive(false);
		FriendFindLayer.SetActive(true);
		InfoLayer.SetActive(true);
		IDInputLayer.SetActive(true);
		
		InputIDFadeInOut.MoveEffect(1100f, 0f, UIFadeInOut.DefSpeed);
		InfoFadeInOut.MoveEffect(-1100f, 0f, UIFadeInOut.DefSpeed);
	}
	
	public void Hide(){
		if(WaitFadeOut)
			return;
		WaitFadeOut = true;
		
		StartCoroutine(HideEffect());
	}
	
	/// <summary>
	/// Slides both layers off in opposite directions and waits until both moves report finished. It
	/// then puts TitleLayer back under FriendFindLayer before deactivating the panel, so the title
	/// is hidden with it, and only after that notifies the main button bar.
	/// </summary>
	private System.Collections.IEnumerator HideEffect(){
		AS_BackBarClass.Hide();

		InfoLayer.SetActive(true);
		IDInputLayer.SetActive(true);
		ResultLayer.SetActive(false);
		
		InputIDFadeInOut.MoveEffect(0f, -1100f, UIFadeInOut.DefSpeed, false);
		InfoFadeInOut.MoveEffect(0f, 1100f, UIFadeInOut.DefSpeed, false);
		
		while(!InputIDFadeInOut.IsMoveEnd() || !InfoFadeInOut.IsMoveEnd()){
			yield return null;
		}
		TitleLayer.transform.parent = FriendFindLayer.transform;
		
		FriendFindLayer.SetActive(false);
		WaitFadeOut = false;
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	public void BackButton(){
		AS_MainButtonBarClass.instance.ToHome();
	}
	
	public void IDKeyboardClick(){		
		// Opens the native number pad seeded with the current text and starts polling it.
		keyboard = TouchScreenKeyboard.Open(InputID.text, TouchScreenKeyboardType.NumberPad, false, false, false);
		StartCoroutine("KeyboardLoop");
	}
	
	/// <summary>
	/// Every 0.1 seconds this copies the keyboard text into InputID when it differs, then truncates
	/// it. Once the keyboard is done or closed, one last copy picks up the final text.
	/// </summary>
	private System.Collections.IEnumerator KeyboardLoop(){
		while(keyboard!=null && !keyboard.done && keyboard.active){
			if(InputID.text.CompareTo(keyboard.text)!=0)
			{
				InputID.text = keyboard.text;
				ValiCode();
			}
			yield return new WaitForSeconds(0.1f);
		}
		if(keyboard!=null)
		{
			InputID.text = keyboard.text;
			ValiCode();
		}
	}
	
	/// <summary>
	/// Caps the ID at 30 characters, so a 35-character entry keeps only its first 30.
	/// </summary>
	private void ValiCode(){
		if(InputID.text.Length>30)
			InputID.text = InputID.text.Substring(0,30);
	}
	
	/// <summary>
	/// The checks run in order: empty text, the player's own UID, someone already a friend, then
	/// zero. int.TryParse also leaves zero for non-numeric or out-of-range text such as "12a". Each
	/// failed check shows a system message and returns before any request is sent.
	/// </summary>
	public void FindButtonClick(){
		if(InputID.text.Length==0)
		{
			AS_MessageClass.ShowSys(502);
			return;
		}
		
		int UID=0;
		int.TryParse(InputID.text, out UID);
		
		if(UID==AS_GlobalData.Instance.playerData.UID)
		{
			AS_MessageClass.ShowSys(516);
			return;
		}
		
		if(AS_GlobalData.Instance.CheckFriend(UID))
		{
			AS_MessageClass.ShowSys(521);
			return;
		}
		
		if(UID==0)
		{
			AS_MessageClass.ShowSys(504);
			return;
		}
		
		AS_ConnectingMsgClass.Show();
		
		// Starts a new request sequence number before the query.
		AS_Client.NewSeqNo();
		
		ClientFriendFind();
	}
	
	private void ClientFriendFind(){
		//find friend
		StartCoroutine( SendClientFriendFind() );
	}
	
	/// <summary>
	/// Parses the ID again from InputID because the reconnect prompt reruns this through
	/// ClientFriendFind without going back through FindButtonClick.
	/// </summary>
	private System.Collections.IEnumerator SendClientFriendFind(){
		AS_ClientFindPlayerByID AS_Cmd = new AS_ClientFindPlayerByID();
		
		var UID=0;
		int.TryParse(InputID.text, out UID);
			
		AS_Cmd.Execute( UID );
		
		// Polls one frame at a time until a reply arrives. On timeout, the reconnect prompt gets
		// ClientFriendFind as its retry action and this run ends.
		do{
			yield return null;
			if(AS_Cmd.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientFriendFind, null);
				yield break;
			}
		}while(!AS_Cmd.CheckReply());

		AS_ConnectingMsgClass.hide();
		// A reply that fails to parse is treated like a lost connection: the connecting message is
		// shown again and the retry prompt is offered.
		if( AS_Cmd.ParseError() ){			
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientFriendFind, null);
			yield break;
		}		
		// A UID of 0 in the reply counts as not found, the same as a false result.
		if(AS_Cmd.result&&AS_Cmd.playerData.UID!=0){
			FriendData = AS_Cmd.playerData;
			AS_CharacterDefine Char = AS_CharacterTable.Instance.characterTable[FriendData.leaderChar.ID];
			SpriteElement.SetSprite( AS_Define.ParseElement( Char.element1, Char.spCard ) );
			MeshRenderer MeshIcon = ResultLayer.transform.Find("CharButton/ButtonGraphic/Icon").GetComponent<MeshRenderer>();
			MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");
			// The icon stays hidden while its asset bundle loads, and it is shown only if a
			// texture actually came back.
			MeshIcon.renderer.enabled = false;
			AssetsBundleObj IconObj = AS_AssetsBundleManageClass.instance.LoadIcon(Char.ID, false);
			while(!IconObj.Loaded)
				yield return null;
			
			MeshIcon.renderer.material.mainTexture = IconObj.texture;
			MeshIcon.renderer.enabled = IconObj.texture!=null;
			
			TextMeshID.text		= FriendData.UID.ToString();			
			TextMeshLevel.text	= FriendData.leaderChar.level.ToString();
			TextMeshName.text	= FriendData.playerName;
			TextMeshRank.text	= FriendData.playerRank.ToString();
			
			// Swaps the input and info layers for the result layer and plays its scale-in effect.
			InfoLayer.SetActive(false);
			IDInputLayer.SetActive(false);
			ResultLayer.SetActive(true);
			ResultFadeInOut.ScaleEffect(0.2f, false);

		}
		else{
			AS_MessageClass.ShowSys(504);
		}		
	}
	
	public void CancelButtonClick(){
		InputID.text = string.Empty;
		
		InfoLayer.SetActive(true);
		IDInputLayer.SetActive(true);
		ResultLayer.SetActive(false);
		
		InputIDFadeInOut.MoveEffect(1100f, 0f, UIFadeInOut.DefSpeed, false);
		InfoFadeInOut.MoveEffect(-1100f, 0f, UIFadeInOut.DefSpeed, false);
	}
	
	/// <summary>
	/// Looks up the mail title and body in the string table; if a key is missing, TryGetValue
	/// leaves that string null. The mail goes to the player found by the last search.
	/// </summary>
	public void MailButtonClick(){
		
		string ContentTitle;
		AS_StringTable.Instance.stringMap.TryGetValue(1300512,out ContentTitle);
		
		string ContentText;
		AS_StringTable.Instance.stringMap.TryGetValue(1300513,out ContentText);
		
		 AS_MailDialogClass.Send(FriendData, ContentTitle, ContentText);
	}
	
	/// <summary>
	/// Shows the connecting message before the request. The retry path calls this method again, so
	/// the message is shown on every attempt.
	/// </summary>
	public void InviteButtonClick(){
		AS_ConnectingMsgClass.Show();
		StartCoroutine( SendClientFriendInvite() );
	}	
		
	public void CharInfoButtonClick(){
		AS_CharStatusClass.Show( FriendData.leaderChar );
	}

		
	/// <summary>
	/// Posts straight away when already logged in. Otherwise it logs in with email, publishing and
	/// friends permissions, and LoginCallback posts once the login succeeds.
	/// </summary>
	public void FBClick(){
		//check login		
		if(FB.IsLoggedIn){
			postFeed();	

		}
		else{
			AS_ConnectingMsgClass.Show();
			FB.Login("email,publish_actions,user_friends", LoginCallback);			
		}			
	}

	public void TwtClick(){
		// Opens a tweet page whose text is a system-string template formatted with the player's
		// UID and then URL-escaped.
		Application.OpenURL( "http://twitter.com/intent/tweet?text=" + WWW.EscapeURL(string.Format(ST.sys(534),AS_GlobalData.Instance.playerData.UID)) );
	}

	private void postFeed(){
		string ContentTitle	= ST.sys(537);
		string ContentText	= ST.sys(538);
		AS_Log.Log("Posting Feed");
		string ContentLink	= ContentTitle;
		string MediaSource 	= ST.sys(529)+AS_GlobalData.Instance.playerData.UID;
		FB.Feed(
			linkCaption: ST.sys(530)+AS_GlobalData.Instance.playerData.UID,
			linkDescription: MediaSource,
			picture: ContentLink,
			link: ContentText
		);
	}

	/// <summary>
	/// Hides the connecting message whatever the outcome; a cancelled or failed login ends here
	/// without posting.
	/// </summary>
	private void LoginCallback(FBResult result) {
		AS_Log.Log("LoginCallback "+result.Text);
		AS_ConnectingMsgClass.hide();
		if (FB.IsLoggedIn) {
			OnLoggedIn();
			postFeed();			
		}
	}

	private void FBInvites() {
		var query = new WWWForm();
		FB.API("/me/friends?access_token=" + FB.AccessToken + "&fields=id,installed", Facebook.HttpMethod.GET, FBInvitesCallback, query);
	}

	/// <summary>
	/// Reads the "data" array from the friends reply and keeps the id of each row that has an
	/// "installed" field, whatever its value. All kept ids then receive one app request.
	/// </summary>
	public void FBInvitesCallback(FBResult cb)
	{
		var dict = Facebook.MiniJSON.Json.Deserialize(cb.Text) as Dictionary<string, object>;
		var friends = dict["data"] as List<object>;
		var ks = new List<string>();
		foreach (Dictionary<string, object> row in friends)
        {
			object skey = string.Empty;
			if (row.TryGetValue("installed", out skey)) {
				ks.Add(row["id"].ToString());
			}
        }
		FB.AppRequest("Play AS!", ks.ToArray(), null, null, null, string.Empty, "Play AS with ME!", null);
	}
	
	private void OnLoggedIn() {
		AS_Log.Log("Logged in. ID: " + FB.UserId);
	}
	
	private void ShareToTwitter(){
		Application.OpenURL( "http://twitter.com/intent/tweet?text=" + WWW.EscapeURL(string.Format(ST.sys(534),AS_GlobalData.Instance.playerData.UID)) );
	}
	
	/// <summary>
	/// Sends a friend request to the player found by the last search, with the same polling,
	/// timeout and parse-error handling as the search. On success it shows a confirmation and calls
	/// Show, which clears the result and returns to an empty input view. On refusal it shows the
	/// server's prompt.
	/// </summary>
	private System.Collections.IEnumerator SendClientFriendInvite(){
		AS_ClientRequestFriend AS_Cmd = new AS_ClientRequestFriend();
		AS_Cmd.Execute( FriendData.UID );
		
		do{
			yield return null;
			if(AS_Cmd.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(InviteButtonClick, null);
				yield break;
			}			
		}while(!AS_Cmd.CheckReply());
	
		AS_ConnectingMsgClass.hide();
		if( AS_Cmd.ParseError() ){
			AS_Log.Error("Parse Reply Fail");			
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(InviteButtonClick, null);
			yield break;
		}		
		if(AS_Cmd.result){
			AS_MessageClass.ShowSys(503);
			ResultLayer.SetActive(false);
			Show();
		}
		else{
			AS_MessageClass.Show( AS_Cmd.promptMsg );
		}
	}
}
