/*
 * Shows the event map screen for one world and chapter. It loads a zone map prefab from an asset
 * bundle file, or from Resources if that fails, and marks which of its seven zone buttons have
 * events. Beside it sits a scrolling list with one button per distinct event chapter and zone.
 * Show starts the prefab load as a coroutine and builds the list at once, so the list does not
 * wait for the map. List buttons are pooled in buttonList and reused across shows, and any surplus
 * is hidden.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AS_BattleListMap2Class : MonoBehaviour 
{	
	public GameObject		BattleMapLayer;
	
	/// <summary>
	/// Background renderer; Awake sets its shader once, and each Show sets its texture.
	/// </summary>
	MeshRenderer			MeshBG = null;
	
	/// <summary>
	/// Pool of list buttons; it only grows, and entries past the current count are hidden instead
	/// of destroyed.
	/// </summary>
	List<AS_BattleListMapButtonClass> buttonList = new List<AS_BattleListMapButtonClass>();
	
	GameObject				ZoneLayer = null;
	GameObject				StageListLayer = null;
	UIFadeInOut				StageFadeInOut = null;
	
	GameObject				MaskLayer = null;
	
	tk2dUIScrollableArea	ZoneListClass = null;
	
	GameObject				DummyButton = null;
	
	bool					SelFriend = false;
	
	/// <summary>
	/// World and chapter from the last Show; they name the zone map to load and the world that
	/// BackButton returns to.
	/// </summary>
	int						World;
	int						Chapter;
	
	// singletone
	public static AS_BattleListMap2Class instance = null;
	
	// =======================================================================================================
	
	void Awake()
	{
		instance = this;
		
		MeshBG = BattleMapLayer.transform.Find("BG").GetComponent<MeshRenderer>();
		MeshBG.renderer.material.shader = Shader.Find("Unlit/Transparent");
		
		StageListLayer = BattleMapLayer.transform.Find("BattleScrollableArea").gameObject;
		StageFadeInOut = StageListLayer.GetComponent<UIFadeInOut>();
		
		MaskLayer = StageListLayer.transform.Find("Masks/BottomMask").gameObject;
		ZoneListClass = StageListLayer.GetComponent<tk2dUIScrollableArea>();
		
		DummyButton = ZoneListClass.contentContainer.transform.Find("Dummy").gameObject;
	}
	
	/// <summary>
	/// Held as a field so OnDestroy can dispose a request that is still in flight.
	/// </summary>
	private WWW wwwZone;
	
	void OnDestroy()
	{
		if( wwwZone != null ) {
			wwwZone.Dispose();
		}
		
		instance = null;
	}
	
	public static void CreateUI()
	{
		if( instance == null )
		{
			GameObject prefabObject = Resources.Load( "UIPrefabs/BattleListMap2", typeof( GameObject ) ) as GameObject;
			GameObject newPrefabObject = Instantiate( prefabObject ) as GameObject;
			newPrefabObject.transform.parent	= GameObject.Find ("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			newPrefabObject.transform.localPosition = prefabObject.transform.localPosition;
			
			// Relies on Awake of the new instance having run during Instantiate; the screen stays
			// hidden until Show.
			instance.calcStageSize();
			newPrefabObject.SetActive( false );
		}
	}
	
	public static void DestroyUI()
	{
		if( instance != null ) 
		{
			Destroy( instance.BattleMapLayer );
			instance = null;
		}
	}
	
	void calcStageSize()
	{
		int Height = ScreenCmd.HightUI();
		
		Vector3 _v = StageListLayer.transform.localPosition;
		// Places the list's top edge relative to the UI height: Height 1920 gives y = 740.
		_v.y = ((float)Height) * 0.5f  - 220f;
		StageListLayer.transform.localPosition = _v;
		
		// bottom mask
		_v = MaskLayer.transform.localPosition;
		// Simplifies to -1.54 + (1920 - Height) * 0.001, so Height 1920 gives -1.54 and Height
		// 1620 gives -1.24; its absolute value becomes the visible scroll length.
		_v.y = -1.76f - (((1920 - Height) * (-0.3f)) / 300f  )  + 0.22f;
		MaskLayer.transform.localPosition = _v;
		ZoneListClass.VisibleAreaLength = Math.Abs( _v.y);
		
		// set scroll collider area
		BoxCollider box = StageListLayer.GetComponent<BoxCollider>();
		_v = box.size;
		_v.y = ZoneListClass.VisibleAreaLength;
		box.size = _v;
		_v = box.center;
		// A negative half-height center makes the touch collider reach down from the layer origin
		// over the full visible length.
		_v.y = box.size.y * -0.5f;
		box.center = _v;
	}
	
	public void Show( int world, int chapter )
	{
		World = world;
		Chapter = chapter;
		
		AS_TutorialClass.Quest( 1 );
		AS_BackBarClass.ShowBattle( BackButton );
		
		AS_TopBarClass.instance.gameObject.SetActive( false );
		
		MeshBG.renderer.material.mainTexture = (Texture)Resources.Load("BattleUI/MapA_bg", typeof(Texture));
		
		BattleMapLayer.SetActive( true );

		// Cleared before the coroutine starts; it is set again only once the zone prefab has been
		// placed.
		ZoneLoaded = false;
		StartCoroutine( LoadMapPerfab() );
		LoadMapState();
	}
	
	public void Hide()
	{
		AS_BackBarClass.Hide();
		
		BattleMapLayer.SetActive( false );
		
		AS_TopBarClass.instance.gameObject.SetActive( true );
		
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	public void BackButton()
	{
		AS_MainButtonBarClass.instance.ToBattleMain( World );
	}

	IEnumerator LoadMapPerfab()
	{
		if( ZoneLayer != null ) 
		{
			// Any map from an earlier show is destroyed, so only one zone prefab exists at a time.
			Destroy( ZoneLayer );
		}

		string url = string.Empty;
		
		// World 2, chapter 3 gives .../ZoneMap/Zone02_03Prefab.unity3d under persistentDataPath.
		url = "file://" + Application.persistentDataPath + string.Format( "/ZoneMap/Zone{0:D2}_", World ) + string.Format( "{0:D2}Prefab.unity3d", Chapter );
		
		// Waits for Unity's cache to be ready, since LoadFromCacheOrDownload may use it.
		while( !Caching.ready ) {
			yield return null;
		}
		
		wwwZone = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW( url );
		GameObject charPrefab = null;
		if( url != string.Empty )
		{
			yield return wwwZone;
			
			if (string.IsNullOrEmpty(wwwZone.error))
			{
				if (wwwZone.assetBundle != null)
				{
					if( wwwZone.assetBundle.mainAsset != null )
						charPrefab = (GameObject)wwwZone.assetBundle.mainAsset;
					
					// Unload(false) frees the bundle but keeps the prefab already taken from it,
					// so it can still be instantiated below.
					wwwZone.assetBundle.Unload(false);
				}
			}
			else
			{
				AS_Log.Error( "www error: "+wwwZone.error+" url: "+ url);
			}
			
			wwwZone.Dispose();
		}
		wwwZone = null;
		if( charPrefab == null ) 
		{
			// Fallback when the bundle is missing, fails or has no main asset: Resources path
			// Prefabs/Zone02_03Prefab for world 2, chapter 3.
			charPrefab = (GameObject)Resources.Load( "Prefabs/Zone" + string.Format( "{0:D2}", World ) + "_" + string.Format( "{0:D2}", Chapter ) + "Prefab", typeof( GameObject ) );
			if( charPrefab == null ) {
				AS_Log.Error( "No find map : world " + World + " charper " + Chapter );
				yield break;
			}
		}
		ZoneLayer = Instantiate( charPrefab ) as GameObject;
		ZoneLayer.transform.parent				= BattleMapLayer.transform;
		ZoneLayer.transform.localPosition		= BattleMapLayer.transform.Find("Zone").transform.localPosition;
		ZoneLayer.SetActive( true );
		
		Transform tf = ZoneLayer.transform.Find( "Chapter" );
		Vector3 _v = tf.localPosition;
		// Puts the zone's Chapter child at half the UI height minus 120, e.g. 840 for Height 1920.
		_v.y = 0.5f * (float)(ScreenCmd.HightUI()) - 240f*0.5f;
		tf.localPosition = _v;

		ZoneLoaded = true;

		Dictionary<int,bool> checkList = new Dictionary<int, bool>();
		checkList.Clear();
		// All seven zone buttons start hidden, and only zones that appear in the event list are
		// shown again.
		for( int i = 0 ; i < 7 ; i ++ )
		{
			ZoneLayer.transform.Find( "Button0"+i ).gameObject.SetActive( false );
		}
		foreach( AS_QuestInfo q in AS_GlobalData.Instance.eventList )
		{
			if( q.zone <= 0 || q.chapter <= 0 )
				continue;

			if( !checkList.ContainsKey( q.zone ) )
			{
				checkList.Add( q.zone, false );
				// Zone numbers wrap over seven buttons: zone 1 shows Button00, zone 7 shows
				// Button06, and zone 8 reuses Button00.
				ZoneLayer.transform.Find ("Button0"+ ( (q.zone - 1) % 7) ).gameObject.SetActive( true );
			}
		}
	}

	bool ZoneLoaded = false;

	void LoadMapState()
	{
		Dictionary<int,bool> checkList = new Dictionary<int, bool>();
		checkList.Clear();

		int ii = 0;

		foreach( AS_QuestInfo q in AS_GlobalData.Instance.eventList )
		{
			if( q.zone <= 0 || q.chapter <= 0 )
				continue;

			// Key packs chapter and zone into one int, e.g. chapter 2 zone 5 is 2005, so repeated
			// quests in the same zone add only one button.
			if( !checkList.ContainsKey( q.chapter*1000+q.zone ) )
			{
				checkList.Add( q.chapter*1000+q.zone, false );

				GameObject button = null;
				// Takes a pooled button when one is left and clones the hidden Dummy template when
				// the pool runs out.
				if( ii >= buttonList.Count )
				{
					button = Instantiate( DummyButton ) as GameObject;
					button.SetActive( true );
					buttonList.Add( button.GetComponent<AS_BattleListMapButtonClass>() );
				}else{
					button = buttonList[ii].gameObject;
				}
				button.SetActive( true );
				button.name = q.ID.ToString();
				buttonList[ii].SetInfo( q, gameObject );
				button.transform.parent = DummyButton.transform.parent;
				button.transform.localScale = DummyButton.transform.localScale;
				
				ii++;
			}
		}

		for( int i = 0 ; i < buttonList.Count ; i ++ )
		{
			Vector3 _v = DummyButton.transform.localPosition;
			// Rows stack downward 0.23 apart from -0.16, so index 2 sits at y = -0.62; pooled
			// buttons that will be hidden are placed too.
			_v.y = -0.16f - i*0.23f;
			_v.x = 1.1f;
			buttonList[i].gameObject.transform.localPosition = _v;
		}

		for( int i = ii ; i < buttonList.Count ; i ++ )
		{
			if( buttonList[i] != null )
				buttonList[i].gameObject.SetActive( false );
		}

		// With no buttons the list still gets a length of 0.55; otherwise it gets the measured
		// content plus a 0.05 margin.
		ZoneListClass.ContentLength = (ii>0?ZoneListClass.MeasureContentLength():0.5f) + 0.05f;

		StartCoroutine( ListFadeIn() );
	}

	IEnumerator ListFadeIn()
	{
		yield return new WaitForSeconds( 0.07f );

		for( int i = 0 ; i < buttonList.Count ; i ++ )
		{
			// Only the last eight buttons are staggered 0.07 s apart; earlier ones all start their
			// move at once, e.g. with 10 buttons, 0 and 1 start together and 2 to 9 follow one by
			// one.
			if( i >= buttonList.Count - 8)
			{
				buttonList[i].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0, UIFadeInOut.DefSpeed );
				yield return new WaitForSeconds(0.07f);
			}else
				buttonList[i].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0, UIFadeInOut.DefSpeed );
		}
	}
}
