/*
 * Runs the battle list screen: a paged world bar whose current page selects the world, a
 * background image for that world, and a chapter list held by AS_BattleListChapterClass. CreateUI
 * builds the prefab once and positions it for the screen height. Show fills the bar, then loads
 * the background and chapters for the current page. Scrolling to another page repeats that load.
 * While chapters load, the bar's buttons stay disabled until WaitChapterLoading sees loading
 * finish, and tutorial mode pins everything to one page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_BattleListClass : MonoBehaviour 
{	
	public GameObject		BattleListLayer;

	public GameObject		NormalQuestPrefab;
	public GameObject		EventQuestPrefab;

	GameObject				WorldBarLayer = null;
	GameObject				WorldBarDummy = null;

	/// <summary>
	/// Paging component on the WorldBar child; its current page ID picks both the background and
	/// the chapter set.
	/// </summary>
	ScrollAreaPage			WorldClass = null;

	readonly string			FILENAME = "/Data/AS_Assists.json";

	bool					SelFriend = false;

	int						curTeam = 0;

	// singletone
	public static AS_BattleListClass instance = null;

	// =======================================================================================================

	void Awake()
	{
		instance = this;

		WorldBarLayer = BattleListLayer.transform.Find("WorldBar").gameObject;
		WorldBarDummy = WorldBarLayer.transform.Find("Dummy").gameObject;
		WorldClass = WorldBarLayer.GetComponent<ScrollAreaPage>();
		// Each page change on the bar calls WorldScroll, so world switching is driven from here.
		WorldClass.ScrollCallBack = WorldScroll;
	}

	void OnDestroy()
	{
		instance = null;
	}

	public void ClearScene()
	{
		 WorldClass.ClearObject();
	}

	void calcStageSize()
	{
		int Height = ScreenCmd.HightUI();

		Vector3 _v = WorldBarLayer.transform.localPosition;
		// Moves the bar up as the UI gets shorter than 1920: y = -650 + (1920 - Height) * 130 /
		// 300, so Height 1920 gives -650 and Height 1620 gives -520.
		_v.y = (-650f - (((1920 - Height) * (-130f)) / 300f)  );
		WorldBarLayer.transform.localPosition = _v;
	}

	public static void CreateUI()
	{
		if( instance == null )
		{
			GameObject prefabObject = Resources.Load( "UIPrefabs/BattleListLayer", typeof( GameObject ) ) as GameObject;
			GameObject newPrefabObject = Instantiate( prefabObject ) as GameObject;
			newPrefabObject.transform.parent	= GameObject.Find ("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			newPrefabObject.transform.localPosition = prefabObject.transform.localPosition;

			// Relies on Awake of the new object having already set instance during Instantiate;
			// the layer is then created hidden until Show.
			instance.calcStageSize();
			newPrefabObject.SetActive( false );
		}
	}
	
	public static void DestroyUI()
	{
		if( instance != null ) 
		{
			// Destroys the whole layer rather than this component, and the chapter and map screens
			// below are torn down with it.
			Destroy( instance.BattleListLayer );
			instance = null;
		}
		
		if( AS_BattleListChapterClass.instance != null ) 
		{
			AS_BattleListChapterClass.DestroyUI();
		}
		
		if( AS_BattleListMapClass.instance != null ) 
		{
			AS_BattleListMapClass.DestroyUI();
		}

	}
	
	public void Show()
	{
		AS_TutorialClass.Quest( 0 );
		AS_BackBarClass.ShowBattle( BackButton );
		
		AS_TopBarClass.instance.gameObject.SetActive( false );
		
		BattleListLayer.SetActive( true );
		WorldBarLayer.SetActive( true );
		
		// The chapter list is created on first show, and later calls reuse the existing one.
		if( AS_BattleListChapterClass.instance == null )
			AS_BattleListChapterClass.CreateUI();
		
		LoadWroldBar();

		// Outside the tutorial the current page decides the world; in the tutorial the background
		// is fixed to 1 and chapter set 0 is loaded.
		if( !AS_TutorialClass.Quest() )
		{
			LoadWroldBG( WorldClass.GetCurPageID() );
			AS_BattleListChapterClass.instance.LoadChapter( WorldClass.GetCurPageID() );
		}else{
			LoadWroldBG( 1 );
			AS_BattleListChapterClass.instance.LoadChapter( 0 );
		}
		// Bar input stays off until WaitChapterLoading reports the chapter list loaded, so a page
		// change cannot start a second load midway.
		WorldClass.EnableButton( false );
		StartCoroutine(WaitChapterLoading( ) );
	}

	public void Show( int world )
	{
		AS_TutorialClass.Quest( 0 );
		AS_BackBarClass.ShowBattle( BackButton );
		
		AS_TopBarClass.instance.gameObject.SetActive( false );
		
		BattleListLayer.SetActive( true );
		WorldBarLayer.SetActive( true );
		
		if( AS_BattleListChapterClass.instance == null )
			AS_BattleListChapterClass.CreateUI();
		
		LoadWroldBar();
		
		if( !AS_TutorialClass.Quest() )
		{
			// Jumps the bar to the requested world page before reading the page ID back, so the
			// background and chapters match the requested world.
			WorldClass.ForceSetTargetByID( world );
			LoadWroldBG( WorldClass.GetCurPageID() );
			AS_BattleListChapterClass.instance.LoadChapter( WorldClass.GetCurPageID() );
		}else{
			LoadWroldBG( 1 );
			AS_BattleListChapterClass.instance.LoadChapter( 0 );
		}

		WorldClass.EnableButton( false );
		StartCoroutine(WaitChapterLoading( ) );
	}
	
	public void BackButton()
	{
		AS_MainButtonBarClass.instance.ToHome( );
	}
	
	public void Hide()
	{
		AS_TopBarClass.instance.gameObject.SetActive( true );
		
		AS_BackBarClass.Hide();
		
		BattleListLayer.SetActive( false );
		// Assumes the chapter list exists, which holds once Show has run; the map screen may not
		// exist yet, hence the check below.
		AS_BattleListChapterClass.instance.Hide();

		if( AS_BattleListMapClass.instance != null )
		{
			AS_BattleListMapClass.instance.Hide();
		}

		AS_MainButtonBarClass.instance.HideComplete();
	}

	void LoadWroldBG( int bg )
	{
		GameObject Bg = BattleListLayer.transform.Find("BG").gameObject;
		
		// The texture name is built from the world number, so bg 2 loads BattleUI/Quest_Bg2.
		Bg.GetComponent<MeshRenderer>().renderer.material.mainTexture = (Texture)Resources.Load("BattleUI/Quest_Bg"+bg, typeof(Texture));
		Bg.GetComponent<MeshRenderer>().renderer.material.shader = Shader.Find("Unlit/Transparent");
	}

	void LoadWroldBar()
	{
		WorldClass.ClearObject();

		if( !AS_TutorialClass.Quest() ) 
		{
				// The bar gets one page with ID 1, plus a second page with ID 2 only when the
				// event list has entries.
				if( AS_GlobalData.Instance.eventList == null || AS_GlobalData.Instance.eventList.Count == 0 )
				{
					WorldClass.SetObjectSize( 1 );
				}else{
					WorldClass.SetObjectSize( 2 );
				}

				GameObject newprefab = Instantiate( EventQuestPrefab ) as GameObject;
				WorldClass.SetObject( 0, 1, newprefab);
				newprefab.SetActive( true );

				if( AS_GlobalData.Instance.eventList != null && AS_GlobalData.Instance.eventList.Count > 0 )
				{
					newprefab = Instantiate( NormalQuestPrefab ) as GameObject;
					WorldClass.SetObject( 1, 2, newprefab);
					newprefab.SetActive( true );
				}
		}else{
			// The tutorial gets a single page with ID 0, matching LoadChapter(0) in Show.
			WorldClass.SetObjectSize( 1 );
			GameObject newprefab = Instantiate( EventQuestPrefab ) as GameObject;
			WorldClass.SetObject( 0, 0, newprefab);
			newprefab.SetActive( true );
		}
		WorldClass.ValiLoop();
	}

	public void WorldScroll()
	{
		if( AS_TutorialClass.Quest() )
		{
			return;
		}
		
		// A scroll that arrives while chapters are still loading is ignored, and the bar keeps its
		// previous world.
		if( AS_BattleListChapterClass.instance.Loaded() ) {
			
			LoadWroldBG( WorldClass.GetCurPageID() );
			AS_BattleListChapterClass.instance.LoadChapter( WorldClass.GetCurPageID() );
			
			WorldClass.EnableButton( false );
			StartCoroutine(WaitChapterLoading( ) );
		}
	}
	
	IEnumerator WaitChapterLoading()
	{
		// Polls every 0.1 s and checks at least once after a wait, so buttons come back on only
		// after Loaded() turns true.
		do {
			yield return new WaitForSeconds( 0.1f );
		} while( !AS_BattleListChapterClass.instance.Loaded() );
		
		WorldClass.EnableButton( true );
	}
	
	public void ChapterButtonClick( int charter )
	{
		// Page 0 always opens map (0, 0) and ignores the chapter argument; other pages pass their
		// page ID as the world.
		if( WorldClass.GetCurPageID() == 0 )
		{
			AS_MainButtonBarClass.instance.ToBattleMap( 0, 0 );
		}else{
			AS_MainButtonBarClass.instance.ToBattleMap( WorldClass.GetCurPageID(), charter );
		}
	}
}
