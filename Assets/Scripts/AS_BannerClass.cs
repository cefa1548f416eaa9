/*
 * Shows a bottom-anchored banner carousel built from AS_BannerTable. CreateUI spawns the hidden
 * layer, and Show activates it and starts LoadImage. LoadImage downloads any missing image files,
 * then starts LoadBanner, which builds one scroll page per banner inside its time window and
 * slides the layer in. Clicking a page sends that banner's values to AS_BannerCommandClass.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class AS_BannerClass : MonoBehaviour
{
	private UIFadeInOut 		BannerFadeInOut		= null;
	private GameObject 			ScrollAreaLayer 	= null;
	private ScrollAreaPage		BannerScrollArea 	= null;
	private GameObject 			BannerDummy 		= null;
	
	public static AS_BannerClass instance = null;
		
	private void Awake() 
	{
		instance = this;
		
		ScrollAreaLayer = transform.Find("ScrollAreaPage").gameObject;
		BannerScrollArea = ScrollAreaLayer.GetComponent<ScrollAreaPage>();
		
		BannerFadeInOut = gameObject.GetComponent<UIFadeInOut>();
		
		BannerDummy = transform.Find("ScrollAreaPage/Dummy").gameObject;
	}
	void OnDestroy()
    {
		instance = null;
    }
	
	void calcBanner(){
		int tmpHight = ScreenCmd.HightUI();
		Vector3 tmpPos = BannerScrollArea.transform.localPosition;
		// Worked: a UI height of 1920 gives y = 380, and 1280 gives 380 - 640*50/300 ≈ 273.3, so
		// each 300 pixels less lowers the area by 50.
		tmpPos.y = ( 380 - ( 1920 - tmpHight ) * 50f/300f ) ;
		if( tmpPos.y < 0 ) tmpPos.y = 0;
		BannerScrollArea.transform.localPosition = tmpPos;
	}
	////////////
	public static void CreateUI()
    {
        if (instance == null)
        {
			// Spawns only when no instance exists; the copy is parented to the lower-center
			// anchor, keeps the prefab's local position and stays inactive until Show.
			GameObject loadPrefab = (GameObject)Resources.Load("UIPrefabs/" + "BannerLayer" , typeof(GameObject));
			GameObject MenuBarObj = (GameObject)Instantiate( loadPrefab );
			MenuBarObj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (LowerCenter)").transform;
			MenuBarObj.transform.localPosition = loadPrefab.transform.localPosition;
			
			MenuBarObj.SetActive(false);
        }
    }
	////////////
	public static void DestroyUI()
    {
        if ( instance != null ) 
		{
			Destroy( instance.gameObject );
			instance = null;
		}
    }
	
	////////////
	public void Show() 
	{
		this.gameObject.SetActive(true);
		ScrollAreaLayer.SetActive(false);
		
		CliendLoadImage();
	}
	public void Hide() 
	{ 
		// Reverses the MoveEffectV call at the end of LoadBanner, with 0 and -500 swapped.
		BannerFadeInOut.MoveEffectV(0.0f, -500.0f, 5000.0f, false);
	}	
	
	private void BannerClick(){
		// Uses the current page ID as a BannerList index, which matches because LoadBanner places
		// each banner with SetObject at its list index i.
		AS_BannerCommandClass.Cmd( AS_BannerTable.instance.BannerList[BannerScrollArea.GetCurPageID()].Type,
									AS_BannerTable.instance.BannerList[BannerScrollArea.GetCurPageID()].value,
									AS_BannerTable.instance.BannerList[BannerScrollArea.GetCurPageID()].valueStr);
	}
	
	private void CliendLoadImage() {
		StartCoroutine( LoadImage() );
	}
	
	private IEnumerator LoadImage() {
		DateTime TimeNow = new DateTime();
		// new DateTime() is DateTime.MinValue, so this is DateTime.Now minus serverTSOffset
		// seconds; an offset of 30 gives a time 30 seconds behind the device clock.
		TimeNow = TimeNow.AddSeconds( (DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset	)		; 
		
		for(int i=0; i<AS_BannerTable.instance.BannerList.Count; i++) 
		{	
			string url = Application.persistentDataPath+"/Image/"+AS_BannerTable.instance.BannerList[i].name;
			
			bool isFileExist = true;
			AS_BannerDefine data = AS_BannerTable.instance.BannerList[i];
	        
			
			/////////
			DateTime ed;
			// A failed parse leaves ed at DateTime.MinValue, so the banner counts as expired; only
			// the end time is checked here, so banners that have not started are still downloaded.
			DateTime.TryParseExact( AS_BannerTable.instance.BannerList[i].endTime   , "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture , System.Globalization.DateTimeStyles.None , out ed );
			if( ed < TimeNow ) continue;
			/////////
			if( System.IO.File.Exists ( url ) == false ) { 
				AS_ConnectingMsgClass.Show();
				/////
				AS_ClientImageLoader command = new AS_ClientImageLoader();
				command.Execute( AS_BannerTable.instance.BannerList[i].name );
				
				// Polls once per frame; on timeout the reconnect prompt gets CliendLoadImage as
				// its retry, which reruns the loop from the first banner, and this run stops.
				while(true) {
					yield return null;
					if ( command.IsTimeout( ) ) {
						AS_ConnectingMsgClass.ReConnecting( CliendLoadImage , null );
						yield break;
					}
					if( command.CheckReply() ) { break ; }  
				}
				/////
				AS_ConnectingMsgClass.hide();
				
				if( command.ParseError() == true ) {
					AS_Log.Error( "Parse Reply Fail" );
					AS_ConnectingMsgClass.Show();
					AS_ConnectingMsgClass.ReConnecting( CliendLoadImage,null );
					yield break;
				}
				if( command.result == true ) {  }
			}
			/////////
		}
		
		StartCoroutine( LoadBanner() );
	}
	
	private IEnumerator LoadBanner() {
		bool	haveBanner = false;
		
		if( AS_BannerTable.instance.BannerList.Count > 0 ) {
			BannerScrollArea.ClearObject();
			BannerScrollArea.ButtonCallBack = BannerClick;
		
			// Sized for the whole list rather than only current banners, so the list index i can
			// serve as the slot.
			BannerScrollArea.SetObjectSize( AS_BannerTable.instance.BannerList.Count );
			DateTime TimeNow = new DateTime();
			TimeNow = TimeNow.AddSeconds( (DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset	)		;
			
			for(int i=0; i<AS_BannerTable.instance.BannerList.Count; i++) 
			{	
				AS_BannerDefine data = AS_BannerTable.instance.BannerList[i];
				DateTime st;
				// A failed parse leaves MinValue: a bad start time sets no start limit, while a
				// bad end time hides the banner.
				DateTime.TryParseExact( AS_BannerTable.instance.BannerList[i].startTime , "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture , System.Globalization.DateTimeStyles.None , out st );
												 
				DateTime ed;
				DateTime.TryParseExact( AS_BannerTable.instance.BannerList[i].endTime   , "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture , System.Globalization.DateTimeStyles.None , out ed );
				
				if( 	TimeNow < st ||
						TimeNow > ed 	
				) continue;
				
				// Set before the texture loads, so the page area shows even if every texture then
				// fails.
				haveBanner = true;
				GameObject go = (GameObject)(Instantiate(BannerDummy));
				MeshRenderer MeshBanner	= go.transform.Find("Texture").GetComponent<MeshRenderer>();
				MeshBanner.renderer.material.shader	= Shader.Find("Unlit/Transparent");
				
				go.name = AS_BannerTable.instance.BannerList[i].name;
				go.SetActive(true);
				
		        if( Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor ) {
					string url	= Application.persistentDataPath+"/Image/"+AS_BannerTable.instance.BannerList[i].name;
					try {
						if ( System.IO.File.Exists( url ) == true ) {
								FileStream 	stream	= new FileStream( url , FileMode.Open );		
								BinaryReader 	br		= new BinaryReader(stream);
								
								Texture2D texture = new Texture2D(1,1);
								texture.LoadImage( br.ReadBytes((int)stream.Length) );
								MeshBanner.renderer.material.mainTexture = texture;
								
								stream.Close();
								stream.Dispose();
						}
						else		{ Destroy(go); continue ; }
		            }
		            catch (Exception e) {
						AS_Log.Error ("ERROR: Data parsing error. File:" + url);
						AS_Log.Error ("Exception:" + e.ToString());
		                Destroy(go);
		                continue;
		            }			    
				}
				else {
					string url = "file://"+Application.persistentDataPath+"/Image/"+AS_BannerTable.instance.BannerList[i].name;

					WWW www		= new WWW(url);
					float elapsedTime = 0.0f;
					// Gives up after 10 seconds of frame time; a timeout or error destroys the
					// clone and skips the banner.
					while(!www.isDone) {
					  elapsedTime += Time.deltaTime;
					  // 10 seconds time out
					  if(elapsedTime > 10.0f) break;
					  yield return null;
					}
					if ( !www.isDone || !string.IsNullOrEmpty(www.error) ) { AS_Log.Error("Error or time out : " + www.error); Destroy(go); continue;}
					if ( www.texture == null ) continue;
					
					MeshBanner.renderer.material.mainTexture = www.texture;
					
					if( MeshBanner.renderer.material.mainTexture.width	<32)	continue;
				}

				// Scales the quad to 900 wide and keeps the aspect ratio; a 1800x600 texture gives
				// a height of 300.
				float hight										= 900f*MeshBanner.renderer.material.mainTexture.height / MeshBanner.renderer.material.mainTexture.width;
				MeshBanner.transform.localScale 				= new Vector3( 900 , hight , 1);
				MeshBanner.renderer.enabled 					= true ;
				
				BannerScrollArea.SetObject( i , go );
			}
			BannerScrollArea.ValiLoop();
		}
		// The area is visible only if some banner was in its time window; the slide from -500 to 0
		// runs either way.
		ScrollAreaLayer.SetActive(haveBanner);
		BannerFadeInOut.MoveEffectV(-500.0f, 0.0f, 2500.0f, true);
	}
}
