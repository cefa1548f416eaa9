/*
 * Runs the new-game setup screen: the player enters a name with the touch keyboard, picks one of
 * three starter characters, confirms, and the choice is sent to the server before a story drama
 * plays and the loading scene is entered. Progress is shown by switching child layers on and off
 * in the order name edit, character choose, character confirm, story. All asset loads share one
 * AS_AssetsBundleLoaderClass on this GameObject, and each load resets it, requests an asset, waits
 * on Loaded and resets it again. The keyboard handle and isNewGame are set by the click handlers
 * and read by the KeyboardLoop coroutine.
 */
using UnityEngine;
using System.Collections;

public class AS_NewGameMainClass : MonoBehaviour {
	public GameObject NewGameMainLayer;
	private GameObject NameEditLayer;
	private TextMesh InputName;
	private UIFadeInOut NameLayerFadeInOut;
	
	private GameObject CodeEditLayer;
	private TextMesh InputCode;
	private UIFadeInOut CodeLayerFadeInOut;
	
	private GameObject TestCodeEditLayer;
	private TextMesh TestCodeName;
	private UIFadeInOut TestCodeLayerFadeInOut;
	
	private TouchScreenKeyboard keyboard;
	new private AudioSource audio;  
	
	private GameObject CharChooseLayer;
	private UIFadeInOut ChooseLayerFadeInOut;
	private GameObject BackButton;
	private UIFadeInOut[] ButtonUIFadeInOut = new UIFadeInOut[3];
	
	private GameObject CharConfirmLayer;
	private TextMesh TextMeshName;
	private TextMesh TextMeshDes;
	private GameObject CharFull;
	private tk2dSprite SpriteElement;

	/// <summary>
	/// Indexed by the integer value of a character's element1 to pick the element icon sprite name
	/// on the confirm layer.
	/// </summary>
	private string[] ele = {"ele_light","ele_fire","ele_water","ele_wind","ele_light","ele_dark",};
	private bool isNewGame;
	
	public bool DebugAVG = false;
	private GameObject StoryLayer;
	/// <summary>
	/// 1, 2 or 3 depending on the button pressed; sent to the server and also used to pick the
	/// NewChar prefab (1 gives NewChar0Prefab).
	/// </summary>
	private int SelectChar;
	/// <summary>
	/// True only while LoadChar is filling the confirm-layer portrait and its shadow;
	/// CancelButtonClick checks it.
	/// </summary>
	private bool charLoading;
	
	void Awake() { 
		NameEditLayer = NewGameMainLayer.transform.Find("NameEdit").gameObject;
		CodeEditLayer = NewGameMainLayer.transform.Find("CodeEdit").gameObject;
		InputName = NameEditLayer.transform.Find("InputName").GetComponent<TextMesh>();
		InputCode = CodeEditLayer.transform.Find("InputCode").GetComponent<TextMesh>();
		NameLayerFadeInOut = NameEditLayer.GetComponent<UIFadeInOut>();
		CodeLayerFadeInOut = CodeEditLayer.GetComponent<UIFadeInOut>();

		TestCodeEditLayer = NewGameMainLayer.transform.Find("TestCodeEdit").gameObject;
		TestCodeName = TestCodeEditLayer.transform.Find("InputTestCode").GetComponent<TextMesh>();
		TestCodeLayerFadeInOut = TestCodeEditLayer.GetComponent<UIFadeInOut>();
		
		CharChooseLayer = NewGameMainLayer.transform.Find("CharChoose").gameObject;
		ChooseLayerFadeInOut = CharChooseLayer.GetComponent<UIFadeInOut>();
		BackButton = CharChooseLayer.transform.Find("BackButton").gameObject;
		for(int i=0;i<3;i++){
			ButtonUIFadeInOut[i] = CharChooseLayer.transform.Find("Char"+i+"Button").GetComponent<UIFadeInOut>();
		}

		CharConfirmLayer = NewGameMainLayer.transform.Find("CharConfirm").gameObject;
		TextMeshName = CharConfirmLayer.transform.Find("Name").GetComponent<TextMesh>();
		TextMeshDes = CharConfirmLayer.transform.Find("Dec").GetComponent<TextMesh>();
		SpriteElement = CharConfirmLayer.transform.Find("Element").GetComponent<tk2dSprite>();	
		
		// The story layer is created from a prefab and parented here so TestAVG and the
		// post-confirm path only need to activate it.
		StoryLayer =  (GameObject)Instantiate(Resources.Load("UIPrefabs/Story"));
		StoryLayer.transform.parent = NewGameMainLayer.transform;
		StoryLayer.transform.localPosition = new Vector3(0f,0f,0f);

		audio = GameObject.Find("NewGameLayer").GetComponent<AudioSource>();
		audio.volume = AS_GlobalData.Instance.bgmVolume;
		AudioListener.volume = AS_GlobalData.Instance.mainVolume;
		AS_GlobalData.Instance.LoadFromCache = false;
	}
	
	// Use this for initialization
	void Start () {
		NameEditLayer.SetActive(true);
		// The test-code input is shown only when the closed-beta flag is set; BackButtonClick
		// applies the same rule.
		TestCodeEditLayer.SetActive(AS_Define.NEED_CLOSE_BETA_CODE);
		CharChooseLayer.SetActive(false);
		CharConfirmLayer.SetActive(false);
		StoryLayer.SetActive(false);
		if(DebugAVG)
			TestAVG();
		NameEditLayer.transform.Find("TitleName").GetComponent<TextMesh>().text = ST.sys(710);
		NameEditLayer.transform.Find("Text").GetComponent<TextMesh>().text = ST.sys(711);
		NameEditLayer.transform.Find("Text2").GetComponent<TextMesh>().text = ST.sys(715);
		InputName.text = ST.sys(716);
		// Starts the chained icon and cut-in loads for the choose layer as soon as the screen
		// opens.
		StartCoroutine(LoadAsset());
	}

	void OnDestroy(){
		AS_AssetsBundleLoaderClass scrObj = base.gameObject.GetComponent<AS_AssetsBundleLoaderClass>();
		if(scrObj!=null){
			scrObj.Reset();
		}
	}
	
	private void TestAVG(){
		StoryLayer.SetActive(true);
		NameEditLayer.SetActive(false);
		TestCodeEditLayer.SetActive(false);
		CharChooseLayer.SetActive(false);
		CharConfirmLayer.SetActive(false);
		
		StartCoroutine(WaitforData ());
	}	
	/// <summary>
	/// Polls once per second until the string table reports loaded, then starts drama 5001 with no
	/// completion callback.
	/// </summary>
	IEnumerator WaitforData ()
	{
		while (!AS_StringTable.Instance.loaded) {
			AS_Log.Log("Still Waiting");
			yield return new WaitForSeconds(1f);
		}
		GameObject.Find("DramaMain").GetComponent<AS_Drama>().StartDrama(5001,null);
	}

	
	// Update is called once per frame
	void Update () {
		// The back button stays hidden while the choose layer is moving in and appears once its
		// move effect reports it has ended.
		if(ChooseLayerFadeInOut.IsMoveEnd()){
			BackButton.SetActive(true);
		}

	}
	
	
	public void NameKeyboardClick(){
		// Every keyboard opens prefilled with the current field text; isNewGame tells KeyboardLoop
		// whether to edit the name or the code field.
		keyboard = TouchScreenKeyboard.Open(InputName.text, TouchScreenKeyboardType.Default, false, false, false, false);
		isNewGame = true;
		Input.imeCompositionMode = IMECompositionMode.On;
		StartCoroutine("KeyboardLoop");
	}
	
	public void CodeKeyboardClick(){
		keyboard = TouchScreenKeyboard.Open(InputCode.text, TouchScreenKeyboardType.Default, false, false, false, false);
		isNewGame = false;
		Input.imeCompositionMode = IMECompositionMode.On;
		StartCoroutine("KeyboardLoop");
	}

	public void TestCodeKeyboardClick(){
		keyboard = TouchScreenKeyboard.Open(TestCodeName.text, TouchScreenKeyboardType.Default, false, false, false, false);
		Input.imeCompositionMode = IMECompositionMode.On;
		StartCoroutine("KeyboardLoopTest");
	}
	
	/// <summary>
	/// Polls the keyboard every 0.1 seconds while it is open, copying changed text into the chosen
	/// field and trimming it to its length limit.
	/// </summary>
	private IEnumerator KeyboardLoop() {
		while (keyboard != null && keyboard.done == false && keyboard.active == true) {
			if( isNewGame ){
				if(InputName.text.CompareTo(keyboard.text)!=0){
					InputName.text = keyboard.text;
					ValiName();
				}
			}else{
				if(InputCode.text.CompareTo(keyboard.text)!=0){
					InputCode.text = keyboard.text;
					ValiCode();
				}
			}
			yield return new WaitForSeconds(0.1f);
		}
		// After the keyboard closes the text is copied and trimmed once more, since the last edits
		// can land between polls; IME mode is then set back to Auto.
		if( keyboard != null ){
			if( isNewGame ){
				InputName.text = keyboard.text;
				ValiName();
			}else{
				InputCode.text = keyboard.text;
				ValiCode();
			}
		}
		Input.imeCompositionMode = IMECompositionMode.Auto;
	}

	
	/// <summary>
	/// Same polling as KeyboardLoop but for the test-code field, with no length limit applied.
	/// </summary>
	private IEnumerator KeyboardLoopTest() {
		while (keyboard != null && keyboard.done == false && keyboard.active == true) {
			if(TestCodeName.text.CompareTo(keyboard.text)!=0){
				TestCodeName.text = keyboard.text;
			}
			yield return new WaitForSeconds(0.1f);
		}
		if( keyboard != null ){
			TestCodeName.text = keyboard.text;
		}
		Input.imeCompositionMode = IMECompositionMode.Auto;
	}
	
	/// <summary>
	/// Truncates the name to its first 10 characters; ValiCode does the same for the code with a
	/// limit of 25.
	/// </summary>
	void ValiName(){
		if(InputName.text.Length > 10 ){
			InputName.text = InputName.text.Substring(0, 10 );
		}
	}
	
	void ValiCode(){
		if(InputCode.text.Length > 25 ){
			InputCode.text = InputCode.text.Substring(0, 25 );
		}
	}

	public void NameOKButtonClick(){
		if(InputName.text.Length == 0){
			return ;
		}

		
		// Counts leading characters that are an ASCII space or a full-width space: IndexOf at n
		// returns n only when the character at n is that space. For "  a" the loop stops at n = 2,
		// below the length 3, so the name is accepted; for "  " n reaches 2 and the name is
		// rejected.
		int n=0;
		for(;n<InputName.text.Length;n++){
			Debug.Log(" dfdfdfd "+InputName.text.IndexOf(" ",n));
			if(InputName.text.IndexOf(" ",n)!=n && InputName.text.IndexOf("　",n)!=n){
				break;
			}
		}
		bool allSpace = (n >= InputName.text.Length);
		if(allSpace){
			AS_MessageClass.Show(1300704);//名前を入力してください
			return ;
		}
		
		NameEditLayer.SetActive(false);
		TestCodeEditLayer.SetActive(false);
		CharChooseLayer.SetActive(true);
		// The back button is hidden here and shown again by Update once the choose layer has
		// finished moving in.
		BackButton.SetActive(false);
		ButtonUIFadeInOut[0].MoveEffect(1100f, 0f, 3500f, false);
		ButtonUIFadeInOut[1].MoveEffect(1600f, 0f, 3500f, false);
		ButtonUIFadeInOut[2].MoveEffect(2100f, 0f, 3500f, false);
		
		// The choose buttons show characters 1, 5 and 9, while the confirm layer for the same
		// buttons loads 3, 7 and 11.
		int[] CharID = {1,5,9};
		for(int i=0;i<3;i++){
			AS_CharacterDefine Character = AS_CharacterTable.Instance.characterTable[CharID[i]];
			TextMesh Name = CharChooseLayer.transform.Find("Char"+i+"Button/Name").GetComponent<TextMesh>();
			TextMesh NameShd = CharChooseLayer.transform.Find("Char"+i+"Button/NameShd").GetComponent<TextMesh>();
			string Text;
			// Names come from string id 600000 plus the character id and descriptions from 700000
			// plus the id, so character 5 uses 600005 and 700005.
			string CharName = ST.s(600000+CharID[i]);
			NameShd.text = CharName;
			Name.text = CharName;
			
			try{
				// A missing description leaves Text null, so Replace throws and the catch logs it,
				// leaving that button's description unchanged.
				AS_StringTable.Instance.stringMap.TryGetValue(CharID[i]+700000,out Text);
				// Literal backslash-n sequences are removed and breaks are inserted at 14, 29 and
				// 44; each insert shifts the text by one, so every line holds 14 characters and up
				// to three breaks are added.
				Text = Text.Replace("\\n", string.Empty);
				if(Text.Length > 14){
					Text = Text.Insert(14,"\n");
				}
				if(Text.Length > 29){
					Text = Text.Insert(29,"\n");
				}
				if(Text.Length > 44){
					Text = Text.Insert(44,"\n");
				}
				TextMesh Des = CharChooseLayer.transform.Find("Char"+i+"Button/Des").GetComponent<TextMesh>();
				Des.text = Text;

			}catch(System.Exception e){
				AS_Log.Error("Exception:"+e.ToString());
			}
		}
		
		
	}
	
	public void CodeOKButtonClick(){
	}
	
	public void BackButtonClick(){
		NameEditLayer.SetActive(true);
		TestCodeEditLayer.SetActive(AS_Define.NEED_CLOSE_BETA_CODE);
		NameLayerFadeInOut.MoveEffect(1100f, 0f, 3500f, false);
		TestCodeLayerFadeInOut.MoveEffect(-1100f, 0f, 3500f, false);
		CharChooseLayer.SetActive(false);
	}

	public void Char0ButtonClick(){
		SelectChar = 1;
		LoadCharInfo(3);
	}

	public void Char1ButtonClick(){
		SelectChar = 2;
		LoadCharInfo(7);		
	}
	
	public void Char2ButtonClick(){
		SelectChar = 3;
		LoadCharInfo(11);		
	}
	
	private void LoadCharInfo(int CharID){
		CharChooseLayer.SetActive(false);
		CharConfirmLayer.SetActive(true);
		AS_CharacterDefine Character = AS_CharacterTable.Instance.characterTable[CharID];
		TextMeshName.text = ST.s(600000+CharID);
		SpriteElement.SetSprite(ele[(int)Character.element1]);
		string Text;
		try{
			AS_StringTable.Instance.stringMap.TryGetValue(CharID+700000,out Text);
			TextMeshDes.text = StringCommand.LimitMultiLine(Text,22);
		}catch(System.Exception e){
			AS_Log.Error("Exception:"+e.ToString());
		}
		
		// The confirm layer gets its own prefab instance, kept in CharFull so CancelButtonClick
		// can destroy it; passing the shadow renderer to LoadChar marks the load as the confirm
		// portrait.
		CharFull = Instantiate(Resources.Load("Prefabs/NewChar"+(SelectChar-1)+"Prefab")) as GameObject;
		CharFull.transform.parent = CharConfirmLayer.transform;
		CharFull.transform.localPosition = new Vector3(0f, 0f, 0f);
		StartCoroutine(LoadChar(CharFull.transform.Find("CharFull").GetComponent<MeshRenderer>(),CharFull.transform.Find("CharFullShd").GetComponent<MeshRenderer>(),CharID));
	}

	
	public void OKButtonClick() {
		// A new sequence number is taken on every attempt, including retries started from the
		// reconnect dialog.
		AS_ConnectingMsgClass.Show(new Vector3(0, 0, -620));
		AS_Client.NewSeqNo();
		StartCoroutine(SendClientNewGame() );
	}
	public void CancelButtonClick(){
		AS_AssetsBundleLoaderClass scrObj = base.gameObject.GetComponent<AS_AssetsBundleLoaderClass>();
		// Back is refused while the loader reports it has finished loading, or while the confirm
		// portrait is still loading.
		if( scrObj.Loaded == true || charLoading ){
			return ;
		}
		CharConfirmLayer.SetActive(false);
		CharChooseLayer.SetActive(true);
		BackButton.SetActive(false);
		ButtonUIFadeInOut[0].MoveEffect(1100f, 0f, 3500f, false);
		ButtonUIFadeInOut[1].MoveEffect(1600f, 0f, 3500f, false);
		ButtonUIFadeInOut[2].MoveEffect(2100f, 0f, 3500f, false);
		if(CharFull!=null){
			Destroy(CharFull);
		}
		CharFull = null;
		// Unloads assets left unreferenced after the confirm prefab is destroyed.
		Resources.UnloadUnusedAssets();
	}
	
	IEnumerator SendClientNewGame(){
		AS_ClientNewPlayer command = new AS_ClientNewPlayer(); 
		if(AS_Define.DEBUG_CB_ACCOUNT)
			TestCodeName.text = "BETA_CODE_PLACEHOLDER";
		AS_Statistics.SendEvent(AS_StatisticsType.BOTH,"tutorialphase3");
		AS_Statistics.SendEvent(AS_StatisticsType.BOTH,"tutorialphase4");
		command.Execute(InputName.text,SelectChar, TestCodeName.text );
		// Checks for a timeout or reply once per frame; on timeout the reconnect dialog offers
		// OKButtonClick as retry and CancelButtonClick as the way back.
		do {
			yield return null;
			if( command.IsTimeout() ){
				AS_ConnectingMsgClass.ReConnecting(OKButtonClick,CancelButtonClick);
				yield break;
			}
		} while (!command.CheckReply());
		AS_ConnectingMsgClass.hide();
		
		if( command.ParseError() ){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(OKButtonClick,CancelButtonClick);
			yield break;
		}
		// On success the story layer runs drama 5001 and goNextScene is passed as its callback; on
		// failure the server's prompt message is shown with CancelButtonClick passed as a
		// callback.
		if( command.result ){
			AS_Log.Log("SendClientNewGame Success");
			CharConfirmLayer.SetActive(false);
			StoryLayer.SetActive(true);
			GameObject.Find("DramaMain").GetComponent<AS_Drama>().StartDrama(5001,goNextScene);
		}else{
			AS_MessageDialogClass.Show(command.promptMsg, null, CancelButtonClick,false);
		}
	}
	
	void goNextScene(){
		AS_GlobalData.Instance.nextScene = AS_NextScene.MainScene;
		Application.LoadLevel ("AS_LoadingScene");
	}

	/// <summary>
	/// Each load is awaited before the next starts, so the shared loader handles one request at a
	/// time: three choose-button icons, then three cut-in sprites.
	/// </summary>
	IEnumerator LoadAsset(){
		yield return StartCoroutine(LoadChar(CharChooseLayer.transform.Find("Char0Button/Icon").GetComponent<MeshRenderer>(),null,1));
		yield return StartCoroutine(LoadChar(CharChooseLayer.transform.Find("Char1Button/Icon").GetComponent<MeshRenderer>(),null,5));
		yield return StartCoroutine(LoadChar(CharChooseLayer.transform.Find("Char2Button/Icon").GetComponent<MeshRenderer>(),null,9));
		yield return StartCoroutine(LoadCharCutIn(0,3));
		yield return StartCoroutine(LoadCharCutIn(1,7));
		yield return StartCoroutine(LoadCharCutIn(2,11));
	}

	IEnumerator LoadCharCutIn(int slot,int id){
		AS_AssetsBundleLoaderClass scrObj = base.gameObject.GetComponent<AS_AssetsBundleLoaderClass>();
		if(scrObj == null)
			scrObj = base.gameObject.AddComponent<AS_AssetsBundleLoaderClass>();
		scrObj.Reset();
		scrObj.CharCutin(id);
		while (!scrObj.Loaded) {
			yield return null;
		}
		Transform tf = CharChooseLayer.transform.Find("Char"+slot+"Button");
		// Builds the sprite name from the id padded to four digits, so id 3 gives
		// Cut-in_Monster0003; the sprite object is shown only when SetSprite reports success.
		tf.Find("Sprite").gameObject.SetActive(tf.Find("Sprite").GetComponent<tk2dSprite>().SetSprite(scrObj.Collection,"Cut-in_Monster"+string.Format("{0:D4}",id)));
		scrObj.Reset();
	}


	IEnumerator LoadChar(MeshRenderer mesh,MeshRenderer meshShd,int id){
		if(meshShd!=null){
			charLoading = true;
		}
		// Shader and texture are set on the renderer's material; the renderer stays disabled when
		// the loader returns no texture.
		mesh.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		if(meshShd!=null){
			meshShd.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		}
		AS_AssetsBundleLoaderClass scrObj = base.gameObject.GetComponent<AS_AssetsBundleLoaderClass>();
		if (scrObj == null)
			scrObj = base.gameObject.AddComponent<AS_AssetsBundleLoaderClass>();
		scrObj.Reset();
		scrObj.CharFull(id,false);
		while (!scrObj.Loaded) {
			yield return null;
		}
		mesh.renderer.material.color = new Color(1f, 1f, 1f, 1f);
		mesh.renderer.material.mainTexture = scrObj.texture;
		mesh.renderer.enabled = (mesh.renderer.material.mainTexture!=null);
		// If the mesh has a colour effect it is restarted to fade alpha from 0 to 1 over 0.3
		// seconds.
		var eff = mesh.GetComponent<UIEffectColor>();
		if(eff!=null){
			eff.ColorStart.a = 0;
			eff.ColorEnd.a = 1f;
			eff.LifeTime = 0.3f;
			eff.ReStart();
		}
		if(meshShd!=null){
			// The shadow uses the same texture at half alpha, and clearing charLoading here lets
			// CancelButtonClick work again.
			meshShd.renderer.material.color = new Color(1f, 1f, 1f, 0.5f);
			meshShd.renderer.material.mainTexture = scrObj.texture;
			meshShd.renderer.enabled = (meshShd.renderer.material.mainTexture!=null);
			charLoading = false;
		}
		scrObj.Reset();
	}	
}
