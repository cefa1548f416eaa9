/*
 * Builds and runs a scrollable character list screen that pops up from other screens, lets the
 * player pick one character or several, and returns the result through a callback. InitAwake wires
 * up the scene objects and an optional sort menu, PopUp resets selection state and rebuilds the
 * icon grid, then slides the list in; Hide or a selection slides it out again. The button pool in
 * charButtonList is kept index-aligned with AS_GlobalData.Instance.charData, so sorting, layout
 * and selection all look buttons up by that index or by charUID. WaitFade and the loading
 * animation gate most input while a move or icon load is running.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;

public class AS_CharacterListBaseClass : MonoBehaviour
{
	public GameObject CharacterListLayer;
	/// <summary>
	/// Not assigned here; a derived class must set it, and CharacterListLayer, before calling
	/// InitAwake, which reparents and hides it.
	/// </summary>
	protected GameObject TitleLayer;
	protected UIFadeInOut CharListFadeInOut;

	/// <summary>
	/// Pool of icon buttons reused across PopUp calls; entry i shows charData[i] while i is below
	/// charData.Count, and entries past that are hidden with charUID set to 0.
	/// </summary>
	protected List<AS_CharacterBoxButtonClass> charButtonList = new List<AS_CharacterBoxButtonClass>();
	protected List<AS_CharacterBoxButtonClass> charButtonDelList = new List<AS_CharacterBoxButtonClass>();
	public  GameObject charIconPrefab;
	protected GameObject scrollAreaObject;
	protected tk2dUIScrollableArea scrollAreaClass;
	protected GameObject CharListBottomBar; 
	protected AS_CharSelectConfirm CharSelectConfirm;
	GameObject CountBox;
	tk2dTextMesh CharCount;
	GameObject LoadingAni;
	GameObject SortTitle;
	GameObject SortMenu;
	UIFadeInOut SortMenuFadeInOut;
	tk2dSprite SpriteSortTitle;
	AS_BackButtonClass SortBackButton;
	/// <summary>
	/// When true the grid is laid out from the last character backwards; flipped by
	/// OrderButtonClick.
	/// </summary>
	bool SortOrder = false;
	/// <summary>
	/// Index into SortType chosen in the sort menu, read by BuildCharListBySort.
	/// </summary>
	int SelectFilter = 0;
	/// <summary>
	/// Eleven sort keys, one per sort menu button Button00 to Button10; null when no sort menu
	/// exists.
	/// </summary>
	int[] SortType;
	public tk2dSpriteCollectionData RaceSpriteCollection;
	/// <summary>
	/// Number of slots of charUIDMultiSelected that the multi-select code reads and fills.
	/// </summary>
	protected int SelectMax = 5;	
	/// <summary>
	/// Set of charUIDs placed in any party slot, filled by ValiMarkParty; the value is always 1.
	/// </summary>
	protected Dictionary<int, int> MarkParty = new Dictionary<int, int>();
	int MemberSelect = 0;
	protected bool MultiSelect = false;
	public bool CancelSelect = false;
	public int charUIDSelected = 0;
	/// <summary>
	/// Multi-select results in pick order, with 0 meaning an empty slot; filled slots are kept
	/// packed at the front.
	/// </summary>
	public int[] charUIDMultiSelected = new int[AS_Define.MAX_SELECT*2];
	/// <summary>
	/// True while the list is sliding in or out; Hide, Update, the sort title and filter buttons do
	/// nothing while it is set.
	/// </summary>
	protected bool WaitFade = false;
	public bool ChangeLockState = false;

	/// <summary>
	/// Requires a CharListSettingClass on the same GameObject and a CharListScrollableArea child;
	/// the sort members are only set up when a SortLayer child already exists, so CreateSort has to
	/// run first for sorting to work.
	/// </summary>
	protected void InitAwake()
	{
		MemberSelect = 0;
		charIconPrefab = base.GetComponent<CharListSettingClass>().charIconPrefab;

		// Title
		TitleLayer.transform.parent = CharacterListLayer.transform;
		TitleLayer.SetActive( false );

		CharListFadeInOut = CharacterListLayer.GetComponent<UIFadeInOut>();

		//キャラクターリスト初期化
		scrollAreaObject = CharacterListLayer.transform.Find ("CharListScrollableArea").gameObject;
		scrollAreaClass = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();

		//キャラリストのみの場合、ダミーのキャラアイコンのみ表示される
		//CharBoxListクラスを使用する場合は、削除しても良い
		GameObject charIconPrefabDummy = scrollAreaClass.contentContainer.transform.Find("DummyButton").gameObject;
		charIconPrefabDummy.SetActive(false);

		//キャラリストの下部分のバー作成
		GameObject barResource = (GameObject)Resources.Load( "UIPrefabs/CharListBottomBar", typeof(GameObject) );
		// The bottom bar lives under the lower-center anchor rather than the list layer, so it has
		// to be shown and hidden alongside the list everywhere.
		CharListBottomBar = (GameObject)GameObject.Instantiate(barResource);
		CharListBottomBar.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (LowerCenter)").transform;
		CharListBottomBar.transform.localPosition = barResource.transform.localPosition;
		CountBox = CharListBottomBar.transform.Find("CountBox").gameObject;
		CountBox.SetActive(false);
		CharCount = CharListBottomBar.transform.Find("CountBox/TextCount").GetComponent<tk2dTextMesh>();
		LoadingAni = CharListBottomBar.transform.Find("CountBox/LoadingUIPrefab").gameObject;
		CharSelectConfirm = CharListBottomBar.transform.Find("CharSelectConfirmLayer/CharSelectConfirm").GetComponent<AS_CharSelectConfirm>();
		CharSelectConfirm.HideImmid();

		if( CharacterListLayer.transform.Find("SortLayer") != null ){
			SortMenu = CharacterListLayer.transform.Find("SortLayer").gameObject;
			SortMenuFadeInOut = SortMenu.GetComponent<UIFadeInOut>();
			SortBackButton = SortMenu.GetComponent<AS_BackButtonClass>();
			SpriteSortTitle = CharacterListLayer.transform.Find("SortTitle/Text").GetComponent<tk2dSprite>();
			SortTitle = CharacterListLayer.transform.Find("SortTitle").gameObject;
			SortType = new int[11];
			SortType[0] = AS_Define.SORT_DEFAULT;
			SortType[1] = AS_Define.SORT_LV;
			SortType[2] = AS_Define.SORT_RARE;
			SortType[3] = AS_Define.SORT_COST;
			SortType[4] = AS_Define.SORT_ELE;
			SortType[5] = AS_Define.SORT_HP;
			SortType[6] = AS_Define.SORT_ATK;
			SortType[7] = AS_Define.SORT_DEF;
			SortType[8] = AS_Define.SORT_HEL;
			SortType[9] = AS_Define.SORT_TYPE;
			SortType[10] = AS_Define.SORT_RACE;
			// The sort title starts grey and turns white in WaitLoadIcon once every icon has
			// loaded.
			SpriteSortTitle.color = new Color(0.4f, 0.4f, 0.4f, 1f);
		}
		calcListLayerSize();
	}

	void Update()
	{
		// Closes only the sort menu on back, and only when no back bar callback is pending, so the
		// back press is not also handled as leaving the list.
		if( !WaitFade && SortMenu != null && SortMenu.activeSelf && !AS_BackBarClass.instance.HaveCallBack() && SortBackButton.IsBackButtonClick() ){
			SortMenuFadeInOut.ScaleHideEffect (10f);
		}
	}

	protected void OnDestroyBase(){
		if( wwwRace != null ){
			wwwRace.Dispose();
		}
	}

	/// <summary>
	/// The root is returned inactive; the caller gets its CharListMain child, not the instantiated
	/// root.
	/// </summary>
	public static GameObject CreateUIBase()
	{
		GameObject resource = (GameObject)Resources.Load( "UIPrefabs/CharListBaseLayer", typeof(GameObject) );
		GameObject charListBase = (GameObject)GameObject.Instantiate(resource);
		charListBase.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
		charListBase.transform.localPosition = resource.transform.localPosition;
		charListBase.SetActive(false);
		return charListBase.transform.Find("CharListMain").gameObject;
	}

	public void CreateSort()
	{
		// No sort UI is created during the gacha tutorial, which also leaves SortMenu null in
		// InitAwake.
		if( AS_TutorialClass.Gacha() )	return;
		GameObject resource = (GameObject)Resources.Load( "UIPrefabs/SortTitle", typeof(GameObject) );
		GameObject target = (GameObject)GameObject.Instantiate(resource);
		target.transform.parent = transform.parent;
		target.transform.localPosition = resource.transform.localPosition;
		// The names must stay SortTitle and SortLayer because InitAwake and OrderButtonClick find
		// these objects by name.
		target.name = "SortTitle";
		tk2dUIItem ClickTarget = target.transform.Find("TitleButton").GetComponent<tk2dUIItem>();
		ClickTarget.sendMessageTarget = gameObject;
		ClickTarget.SendMessageOnClickMethodName = "SortTitleButtonClick";
		ClickTarget = target.transform.Find("OrderButton").GetComponent<tk2dUIItem>();
		ClickTarget.sendMessageTarget = gameObject;
		ClickTarget.SendMessageOnClickMethodName = "OrderButtonClick";

		resource = (GameObject)Resources.Load( "UIPrefabs/SortLayer", typeof(GameObject) );
		target = (GameObject)GameObject.Instantiate(resource);
		target.transform.parent = transform.parent;
		target.transform.localPosition = resource.transform.localPosition;
		target.name = "SortLayer";
		target.SetActive( false );
		ClickTarget = target.transform.Find("BGButton").GetComponent<tk2dUIItem>();
		ClickTarget.sendMessageTarget = gameObject;
		ClickTarget.SendMessageOnClickMethodName = "SortBGButtonClick";
		// Wires Button00 to Button10 by SendMessage name to Filter00ButtonClick to
		// Filter10ButtonClick; the count of 11 must match SortType.
		for( int index = 0; index <= 10; ++index )
		{
			ClickTarget = target.transform.Find( string.Format("Button{0:D2}",index) ).GetComponent<tk2dUIItem>();
			ClickTarget.sendMessageTarget = gameObject;
			ClickTarget.SendMessageOnClickMethodName = string.Format("Filter{0:D2}ButtonClick",index);
		}
	}



	//※アプリの終了に伴うUI破棄のために必要
	//　UIFadeInOutに直接Destoryを指定した場合、アプリケーション終了時にエラーで落ちます。
	public void DestroyUIBase()
	{
		UnityEngine.Object.Destroy( CharacterListLayer );
		UnityEngine.Object.Destroy( CharListBottomBar );
	}

	//レイヤーサイズを再設定
	void calcListLayerSize()
	{

		int layerHigh = ScreenCmd.HightUI ();
		
		//キャラクターリストのメッシュ 下部分の調整
		Transform maskTransform = scrollAreaObject.transform.Find("Masks/BottomMask");
		Vector3 maskLocalPos = maskTransform.localPosition;
		maskLocalPos.y = -1.38f - (1920 - layerHigh) * -0.3f/300;	//今まで-1.4f
		maskTransform.transform.localPosition = maskLocalPos;
		//スクロールエリアの大きさ調整
		scrollAreaClass.VisibleAreaLength = Math.Abs (maskLocalPos.y);
		
		BoxCollider scrollCol = scrollAreaClass.GetComponent<BoxCollider>();
		Vector3 colSize = scrollCol.size;
		colSize.y = scrollAreaClass.VisibleAreaLength;	//--1.8f + mask16 or -1.5 + mask13 (19.5f~21好ましいスクロールエリアの大きさ)
		scrollCol.size = colSize;
		Vector3 center = scrollCol.center;
		// Centers the collider half its height below the origin so it spans from the top of the
		// area downwards.
		center.y = scrollCol.size.y * -0.5f;
		scrollCol.center = center;
		
		//スクロールバーの場合
		if( scrollAreaClass.scrollBar != null )
		{
			// For a visible length of 1.38 the bar is 1.38 - 0.175 = 1.205 long, and its
			// background sprite is sized 1205 in sprite units.
			scrollAreaClass.scrollBar.scrollBarLength = scrollAreaClass.VisibleAreaLength - 0.05f - 0.125f;
		    tk2dSlicedSprite scrollBgSprite = scrollAreaClass.scrollBar.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
		    Vector2 dimensionsSize = scrollBgSprite.dimensions;
			dimensionsSize.y = scrollAreaClass.scrollBar.scrollBarLength * 1000;
			scrollBgSprite.dimensions = dimensionsSize;
			
			BoxCollider scrollBarCol = scrollAreaClass.scrollBar.gameObject.GetComponent<BoxCollider>();
			colSize = scrollBarCol.size;
			colSize.y = scrollAreaClass.scrollBar.scrollBarLength;
			scrollBarCol.size = colSize;
			center = scrollBarCol.center;
			center.y = scrollBarCol.size.y * -0.5f;
			scrollBarCol.center = center;
		}
		if( SortMenu != null ){
			Vector3 topPos = SortMenu.transform.localPosition;
			// At a height of 1920 this gives (1620 - 1920) / 2 = -150.
			topPos.y = (1620f-layerHigh)/2f;
			SortMenu.transform.localPosition = topPos;
		}
	}

	/// <summary>
	/// Rebuilds MarkParty from every party and slot; empty slots with UID 0 are skipped and a
	/// character in several parties is added once.
	/// </summary>
	public void ValiMarkParty()
	{
		MarkParty.Clear ();
		int charUID = 0, temp;
		for (int index = 0; index < AS_Define.MAX_PARTY; index++) {
			for (int index2 = 0; index2 < AS_Define.MAX_PARTY_SLOT; index2++) {
				charUID = AS_GlobalData.Instance.partyData [index].charUID[index2];
				if (charUID != 0 && MarkParty.TryGetValue (charUID, out temp) == false) {
					MarkParty.Add (charUID, 1);
				}
			}
		}
	}

	protected Action SelectCallBack;
	/// <summary>
	/// Starts one list session; the callback fires on a single pick, on confirm and on back, and
	/// the caller tells them apart through CancelSelect, charUIDSelected and charUIDMultiSelected.
	/// </summary>
	public void PopUp( Action CallBack )
	{
		WaitFade = false;
		CancelSelect = false;
		charUIDSelected = 0;
		charUIDMultiSelected = new int[AS_Define.MAX_SELECT * 2];
		SelectCallBack = CallBack;
		CharacterListLayer.SetActive(true);
		CharListBottomBar.SetActive(true);
		CountBox.SetActive(true);
		for( int i=0; i<charButtonList.Count; i++ ){
			charButtonList[i].CanSelectEnable( true );
			charButtonList[i].PartyNSelMarkEnable( false, false, false );
			charButtonList[i].SelectMarkEnable( false, 0 );
			// Clears marks and locks left on pooled buttons by an earlier session before they are
			// reused.
			charButtonList[i].Lock ( false );
		}

		if( AS_TutorialClass.Gacha() == false ){
			if( AS_GlobalData.Instance.FindHimts (AS_Define.UI_HIMTS_CHAR) ){
				AS_GlobalData.Instance.CharSorting (AS_GlobalData.Instance.charSortType, true);
			}
			if( CharacterListLayer.transform.Find("SortLayer") != null ){
				// The race sprite bundle is loaded only when a sort menu exists and the gacha
				// tutorial is not running.
				StartCoroutine( LoadRace() );
			}
		}
		if( SortMenu != null ){
			SortMenu.SetActive(false);
			SortTitle.SetActive(!AS_TutorialClass.Gacha());
			for (int index = 0; index < SortType.Length; index++) {
				if( AS_GlobalData.Instance.charSortType == SortType[index] ){
					SpriteSortTitle.SetSprite (SortMenu.transform.Find(string.Format("Button{0:D2}/ButtonGraphic/Text", index)).GetComponent<tk2dSprite>().GetCurrentSpriteDef().name);
					for (int index2 = 0; index2 < SortType.Length; index2++) {
						SortMenu.transform.Find(string.Format("Button{0:D2}/ButtonGraphic", index2)).GetComponent<tk2dSlicedSprite>().SetSprite (index2 == index ? "bu_raregacha_blue" : "bu_shop-ye");
					}
					break;
				}
			}
		}
		// Pushes the list 1100 units to the right so StartFadeIn can slide it back from 1100 to 0.
		CharListFadeInOut.transform.localPosition += new Vector3( 1100f, 0f, 0f );
		BuildCharList();
		StartCoroutine( StartFadeIn() );
		AS_GlobalData.Instance.ClearHimts( AS_Define.UI_HIMTS_CHAR );
	}
	
	public void Hide()
	{
		// Repeated calls during a running move are ignored; HideEffect clears the flag when the
		// slide ends.
		if( WaitFade ) return;
		WaitFade = true;
		if( SortMenu != null )	SortMenu.SetActive(false);
		CharListBottomBar.SetActive(false);
		CharListFadeInOut.MoveEffect( 0f, -1100f, UIFadeInOut.DefSpeed, false );
		AS_BackBarClass.Hide();

		if( CharSelectConfirm != null )	CharSelectConfirm.Hide();

		StartCoroutine( HideEffect() );
	}
	
	//エフェクトが終了したら非アクティベート
	IEnumerator HideEffect()
	{
		while( !CharListFadeInOut.IsMoveEnd() ){
			yield return null;
		}
		WaitFade = false;
		TitleLayer.transform.parent = CharacterListLayer.transform;
		TitleLayer.SetActive( false );
		CharacterListLayer.SetActive(false);
		CharListBottomBar.SetActive(false);
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	/// <summary>
	/// Positions buttons on a five-column grid; for i = 7 the button goes to column 2, row 1, at x
	/// = 0.0732 + 0.4032 = 0.4764 and y = -0.23 - 0.2069 = -0.4369.
	/// </summary>
	protected virtual void BuildCharList()
	{
		tk2dUIScrollableArea scrollArea = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
		Vector3 vector = scrollArea.contentContainer.transform.localPosition;
		vector.y = 0f;
		// Scrolls back to the top each time the list is rebuilt.
		scrollArea.contentContainer.transform.localPosition = vector;

		int i = 0;
		for( i=0; i<AS_GlobalData.Instance.charData.Count; i++ )
		{
			GameObject buttonObject;
			if(i >= charButtonList.Count){
				buttonObject = (GameObject)UnityEngine.Object.Instantiate( charIconPrefab );
				charButtonList.Add( buttonObject.GetComponent<AS_CharacterBoxButtonClass>() );
			}
			else{
				buttonObject = charButtonList[i].gameObject;
			}
			buttonObject.SetActive(true);
			charButtonList[i].SetInfo( AS_GlobalData.Instance.charData[i], gameObject, LockCharCallback );
			charButtonList[i].SelectMarkEnable( false,0 );
			charButtonList[i].ShowStatus(AS_GlobalData.Instance.charSortType);
			buttonObject.name = "CharButton_" + i;
			buttonObject.transform.parent = scrollArea.contentContainer.transform;
			if( SortOrder ){
				// Reversed order uses the mirrored index; with 12 characters, i = 0 takes slot 11,
				// which is column 1, row 2.
				buttonObject.transform.localPosition = new Vector3( 0.0732f + 0.2016f * ((AS_GlobalData.Instance.charData.Count-i-1)%5), -0.2300f - 0.2069f * ((AS_GlobalData.Instance.charData.Count-i-1)/5), -10.0f);
			}else{
				buttonObject.transform.localPosition = new Vector3( 0.0732f + 0.2016f * (i%5), -0.2300f - 0.2069f * (i/5), -10.0f);
			}
			buttonObject.transform.localScale = new Vector3(0.001f, 0.001f, 1f);
		}
		for( int j=i; j<charButtonList.Count; j++ ){
			if( charButtonList[j] != null ){
				charButtonList[j].gameObject.SetActive(false);
				// Zeroing the IDs keeps hidden pool entries from matching UID searches in the
				// selection and lock code.
				charButtonList[j].charID = charButtonList[j].charUID = 0;
			}
		}
		BuildCharCount();
		// Adds 0.07 of padding below the last row so it can scroll fully into view.
		scrollArea.ContentLength = scrollArea.MeasureContentLength() + 0.07f;
		if( SortMenu != null ){
			for (int index = 0; index < SortType.Length; index++) {
				if( AS_GlobalData.Instance.charSortType == SortType[index] ){
					SortMenu.transform.Find(string.Format("Button{0:D2}/ButtonGraphic", index)).GetComponent<tk2dSlicedSprite>().SetSprite ("bu_raregacha_blue");
					SpriteSortTitle.SetSprite (SortMenu.transform.Find(string.Format("Button{0:D2}/ButtonGraphic/Text", index)).GetComponent<tk2dSprite>().GetCurrentSpriteDef().name);
				}else{
					SortMenu.transform.Find(string.Format("Button{0:D2}/ButtonGraphic", index)).GetComponent<tk2dSlicedSprite>().SetSprite ("bu_shop-ye");
				}
			}
		}
		StartCoroutine( WaitLoadIcon() );
	}
	/// <summary>
	/// Moves existing buttons only, without touching their contents; used after a sort or order
	/// change once charButtonList has been realigned to charData.
	/// </summary>
	protected void BuildCharListPos()
	{
		int i = 0;
		for( i=0; i<AS_GlobalData.Instance.charData.Count; i++ ){
			if( SortOrder ){
				charButtonList[i].transform.localPosition = new Vector3( 0.0732f + 0.2016f * ((AS_GlobalData.Instance.charData.Count-i-1)%5), -0.2300f - 0.2069f * ((AS_GlobalData.Instance.charData.Count-i-1)/5), -10.0f);
			}else{
				charButtonList[i].transform.localPosition = new Vector3( 0.0732f + 0.2016f * (i%5), -0.2300f - 0.2069f * (i/5), -10.0f);
			}
			charButtonList[i].transform.localScale = new Vector3(0.001f, 0.001f, 1f);
		}
		CharCount.text = AS_GlobalData.Instance.charData.Count + "/" + AS_GlobalData.Instance.playerData.characterListLimit;
	}
	protected void BuildCharCount()
	{
		CharCount.text = AS_GlobalData.Instance.charData.Count + "/" + AS_GlobalData.Instance.playerData.characterListLimit;
		// For example, 105 characters against a limit of 100 shows 105/100 in red.
		if( AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit ){
			CharCount.color = new Color( 1,0,0, 1 );
		}
		else{
			CharCount.color = new Color( 1,1,1, 1 );
		}
	}

	/// <summary>
	/// Keeps the loading animation up until every button with a charID above 0 reports its icon
	/// loaded; the sort title and filter buttons refuse input while it shows.
	/// </summary>
	IEnumerator WaitLoadIcon()
	{
		LoadingAni.SetActive( true );
		for( int i=0; i<AS_GlobalData.Instance.charData.Count; i++ ){
			if( charButtonList[i].charID > 0 ){
				while( !charButtonList[i].IsLoadedIcon() ){
					yield return null;
				}
			}
		}
		if( SpriteSortTitle != null )	SpriteSortTitle.color = new Color(1f, 1f, 1f, 1f);
		LoadingAni.SetActive(false);
	}

	IEnumerator StartFadeIn()
	{
		WaitFade = true;
		// Lists of more than 50 characters wait longer before sliding in, giving the icons more
		// time to appear.
		if( AS_GlobalData.Instance.charData.Count <= 50){
			yield return new WaitForSeconds(0.5f);
		}else{
			yield return new WaitForSeconds(0.75f);
		}
		CharListFadeInOut.MoveEffect(1100f,0f, UIFadeInOut.DefSpeed , true );
		while( !CharListFadeInOut.IsMoveEnd() ){
			yield return null;
		}
		WaitFade = false;
	}
	public virtual void Selected( int UID )
	{
		if( MultiSelect ){
			MultiSelected( UID );
		}else{
			SingleSelected( UID );
		}
	}

	/// <summary>
	/// The UID is stored before the callback runs so the callback can read charUIDSelected.
	/// </summary>
	public virtual void SingleSelected( int UID )
	{
		charUIDSelected = UID;
		if( SelectCallBack != null ){
			SelectCallBack();
		}
		CharacterListLayer.SetActive(false);
		CharListBottomBar.SetActive(false);
	}

	/// <summary>
	/// Toggles a character in the multi-select list. With slots A, B, C, picking B again clears it
	/// and packs the list to A, C, with marks renumbered 1 and 2; picking a new character fills the
	/// first empty slot unless it is locked, and nothing changes when all SelectMax slots are full.
	/// </summary>
	public virtual void MultiSelected( int UID )
	{
		//既にアクティブなら解除、
		int counter = SelectMax;
		bool select = false;
		for( int i=0; i<counter; i++ ){
			if( charUIDMultiSelected[i] != 0 && charUIDMultiSelected[i] == UID ){
				for( int j=0; j<charButtonList.Count; j++ ){
					if( charButtonList[j].charUID != 0 && charButtonList[j].charUID == charUIDMultiSelected[i] ){
						charButtonList[j].SelectMarkEnable (false, 0);
						break;
					}
				}
				charUIDMultiSelected[i] = 0;
				select = true;
				break;
			}
		}

		if( select ){
			// Moves each later non-zero entry into an earlier empty slot so the filled slots stay
			// at the front and keep their pick order.
			for( int i=0; i<counter-1; i++ ){	//for 1つ詰めにする
				if( charUIDMultiSelected[i] == 0 ){
					for( int j=i+1; j<counter; j++ ){		//次のボタンを探す
						if( charUIDMultiSelected[j] != 0 ){
							charUIDMultiSelected[i] = charUIDMultiSelected[j];
							charUIDMultiSelected[j] = 0;
							break;
						}
					}
				}
			}
		} else {
			for( int i=0; i<counter; i++ ){
				if( charUIDMultiSelected[i] == 0 ){
					if(
						AS_GlobalData.Instance.GetLockChar(UID) == false
					){
						charUIDMultiSelected[i] = UID;
						select = true;
					}
					break;
				}
			}
		}

		// Renumbers the selection marks from 1 in slot order and reports the count to the confirm
		// bar.
		if( select ){
			int j = 0;
			for( int i=0; i<counter; i++ ){
				if( charUIDMultiSelected[i] != 0 ){
					for( int k=0; k<charButtonList.Count; k++ ){
						if( charButtonList[k].charUID != 0 && charButtonList[k].charUID == charUIDMultiSelected[i] ){
							j++;
							charButtonList[k].SelectMarkEnable (true, j);
							break;
						}
					}
				}
			}

			CharSelectConfirm.SetSelect( j, counter );
			//キャラ選択の処理の終了
			SelectComplete();
		}
	}
	public virtual void SelectComplete(){}

	public void ButtonBack()
	{
		// With the sort menu open, back only closes the menu and the list stays up.
		if( SortMenu != null && SortMenu.activeSelf ){
			SortMenuFadeInOut.ScaleHideEffect (10f);
			return;
		}

		// Marks the session as cancelled before the callback runs; without a callback the player
		// is sent to the home screen instead.
		CancelSelect = true;
		charUIDSelected = 0;
		charUIDMultiSelected = new int[AS_Define.MAX_SELECT];
		if( SelectCallBack != null ){
			SelectCallBack();
			CharacterListLayer.SetActive(false);
			CharListBottomBar.SetActive(false);
			if( CharSelectConfirm != null )	CharSelectConfirm.Hide();
		}else{
			AS_MainButtonBarClass.instance.ToHome();
		}
	}

	public void SortBGButtonClick()
	{
		SortMenuFadeInOut.ScaleHideEffect (10f);
	}

	public void SortTitleButtonClick()
	{
		if( WaitFade )	return;
		if( LoadingAni.activeSelf )	return;
		SortMenu.SetActive(true);
		SortMenuFadeInOut.ScaleEffect (0.2f);
	}

	public void OrderButtonClick()
	{
		SortOrder = !SortOrder;
		Transform graphicTransform = CharacterListLayer.transform.Find("SortTitle/OrderButton/ButtonGraphic/Sprite0");
		graphicTransform.localScale = new Vector3( 1, SortOrder ? -1 : 1, 1 );
		BuildCharListPos();
	}

	void FilterButtonClick(int index)
	{
		if( WaitFade )	return;
		if( LoadingAni.activeSelf )	return;
		// Highlights the chosen button, copies its label sprite onto the sort title, then closes
		// the menu and re-sorts.
		for( int i = 0; i < SortType.Length; ++i ) 
			SortMenu.transform.Find( string.Format("Button{0:D2}/ButtonGraphic",i) ).GetComponent<tk2dSlicedSprite>().SetSprite( i == index ? "bu_raregacha_blue" : "bu_shop-ye" );
		SpriteSortTitle.SetSprite (SortMenu.transform.Find(string.Format("Button{0:D2}/ButtonGraphic/Text", index)).GetComponent<tk2dSprite>().GetCurrentSpriteDef().name);
		SelectFilter = index;
		SortMenuFadeInOut.ScaleHideEffect (10f);
		BuildCharListBySort();
	}
	public void Filter00ButtonClick(){ FilterButtonClick (0); }
	public void Filter01ButtonClick(){ FilterButtonClick (1); }
	public void Filter02ButtonClick(){ FilterButtonClick (2); }
	public void Filter03ButtonClick(){ FilterButtonClick (3); }
	public void Filter04ButtonClick(){ FilterButtonClick (4); }
	public void Filter05ButtonClick(){ FilterButtonClick (5); }
	public void Filter06ButtonClick(){ FilterButtonClick (6); }
	public void Filter07ButtonClick(){ FilterButtonClick (7); }
	public void Filter08ButtonClick(){ FilterButtonClick (8); }
	public void Filter09ButtonClick(){ FilterButtonClick (9); }
	public void Filter10ButtonClick(){ FilterButtonClick (10); }

	/// <summary>
	/// Does nothing when the chosen key is already the current sort. Otherwise, after charData is
	/// re-sorted, buttons are swapped so charButtonList[i] holds the button whose charUID matches
	/// charData[i], since positions depend only on that index.
	/// </summary>
	public void BuildCharListBySort()
	{
		if( AS_GlobalData.Instance.charSortType == SortType[SelectFilter] )	return;
		AS_GlobalData.Instance.CharSorting( SortType[SelectFilter], false );
		AS_CharacterBoxButtonClass temp;
		for( int i=0; i<AS_GlobalData.Instance.charData.Count; i++ ){
			for( int j=0; j<charButtonList.Count; j++ ){
				if( AS_GlobalData.Instance.charData[i].UID == charButtonList[j].charUID ){
					if( i != j ){
						temp = charButtonList[i];
						charButtonList[i] = charButtonList[j];
						charButtonList[j] = temp; 
					}
					break;
				}
			}
		}
		// Refreshes the stat shown on each button for the new sort key.
		for( int i=0; i<charButtonList.Count; i++ ){
			charButtonList[i].ShowStatus(AS_GlobalData.Instance.charSortType);
		}
		BuildCharListPos();
	}

	/// <summary>
	/// Called by a button when its lock state changes; UIDs of 0 or below are ignored.
	/// </summary>
	public void LockCharCallback( int UID )
	{
		if( UID <= 0 )	return;

		//キャラ選択モードの場合
		if( MultiSelect ){
			bool select = false;
			for( int i=0; i<charButtonList.Count; i++ ){
				if( charButtonList[i].charUID == UID ){
					bool isLock = AS_GlobalData.Instance.GetLockChar(UID);
					charButtonList[i].LockIcon( isLock );
					charButtonList[i].Lock( isLock );
					// A character that becomes locked while selected is dropped from the
					// selection, and the remaining marks are renumbered and reported again.
					if( isLock ){
						for( int j=0; j<SelectMax; j++ ){
							if( charUIDMultiSelected[j] != 0 && charUIDMultiSelected[j] == UID ){
								charUIDMultiSelected[j] = 0;
								charButtonList[i].SelectMarkEnable (false, 0);
								select = true;
								break;
							}
						}
					}
					break;
				}
			}

			if( select ){
				int counter = 0;
				for( int k=0; k<SelectMax; k++ ){
					if( charUIDMultiSelected[k] != 0 ){
						for( int i=0; i<charButtonList.Count; i++ ){
							if( charButtonList[i].charUID == charUIDMultiSelected[k] ){
								counter++;
								charButtonList[i].SelectMarkEnable (true, counter);
								break;
							}
						}
					}
				}
				CharSelectConfirm.SetSelect( counter, SelectMax );
				//キャラ選択の処理の終了
				SelectComplete();
			}
		}
		//それ以外
		else{
			for( int i=0; i<charButtonList.Count; i++ ){
				if( charButtonList[i].charUID == UID ){
					bool isLock = AS_GlobalData.Instance.GetLockChar(UID);
					charButtonList[i].LockIcon( isLock );
					// Outside multi-select the button is only disabled by the lock when
					// ChangeLockState is set; a locked character always loses its selection mark.
					if( ChangeLockState ){
						charButtonList[i].Lock( isLock );
					}
					if( isLock ){
						charButtonList[i].SelectMarkEnable (false, 0);
					}
					break;
				}
			}
		}
	}
	/// <summary>
	/// Hides the list before calling back, so the callback sees the final charUIDMultiSelected.
	/// </summary>
	public void ConfirmCallBack()
	{
		CharacterListLayer.SetActive(false);
		CharListBottomBar.SetActive(false);
		AS_BackBarClass.Hide();
		if( SelectCallBack != null ){
			SelectCallBack();
		}
		if( CharSelectConfirm != null )	CharSelectConfirm.Hide();
	}

	/// <summary>
	/// Held as a field so OnDestroyBase can dispose a load that is still running when the object is
	/// destroyed.
	/// </summary>
	WWW wwwRace;
	IEnumerator LoadRace()
	{
		string url = "file://" + Application.persistentDataPath + "/Other/RaceSpriteCollection.unity3d";
		if( AS_GlobalData.Instance.LoadFromCache ){
			while (!Caching.ready){
				yield return null;
			}
			// Caching is requested with version 1, so a cached copy of this bundle is reused.
			wwwRace = WWW.LoadFromCacheOrDownload(url,1);
		}else{
			wwwRace = new WWW(url);
		}
		yield return wwwRace;
		if( !string.IsNullOrEmpty(wwwRace.error)){
			AS_Log.Error ("Error or time out : "+ wwwRace.error);
			// On a load error the race collection is left null.
			RaceSpriteCollection = null;
		}
		else if( wwwRace.assetBundle != null ){
			RaceSpriteCollection = ((GameObject) wwwRace.assetBundle.mainAsset).GetComponent<tk2dSpriteCollectionData>();
			//※テクスチャ本体の破棄は、UI終了時行う
			wwwRace.assetBundle.Unload(false);
		}
		wwwRace.Dispose();
		wwwRace = null;
	}
}
