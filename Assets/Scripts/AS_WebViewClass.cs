/*
 * A web view panel built from a prefab. CreateUI instantiates it hidden under the middle-center
 * anchor and sizes its frames to the UI height. Show stores the URL, activates the panel and
 * starts a scale effect; once that effect ends, ShowEffect fits the native WebViewObject inside
 * ViewFrame and loads the URL. Escape or ExitButton destroys the panel, and the static instance
 * refers to it between Awake and OnDestroy.
 */
using UnityEngine;
using System.Collections;

public class AS_WebViewClass : MonoBehaviour {
	
	private string URL;
	
	public static AS_WebViewClass instance;
	
	void Awake(){
		instance = this;
	}
	
	void Start() {
		calcLayerSize();
	}
	
	void Update() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			ExitButton();
		}
	}
	
	void OnDestroy(){
		instance = null;
	}
	
	public static AS_WebViewClass CreateUI(){
		GameObject prefab = Resources.Load("UIPrefabs/WebViewLayer", typeof(GameObject)) as GameObject;
		GameObject buildObj = Instantiate(prefab) as GameObject;
		buildObj.name = "WebViewLayer";
		buildObj.transform.parent = GameObject.Find("Anchor (MiddleCenter)").transform;
		buildObj.transform.localPosition = prefab.transform.localPosition;
		buildObj.SetActive(false);
		
		// Runs here as well as in Start so the layout is already correct before the object is
		// first activated.
		buildObj.GetComponent<AS_WebViewClass>().calcLayerSize();
		return buildObj.GetComponent<AS_WebViewClass>();
	}
	
	private void calcLayerSize(){
		int heightUI = ScreenCmd.HightUI();
		
		Transform objFrame = transform.Find("BGFrame");
		tk2dSlicedSprite ss = objFrame.GetComponent<tk2dSlicedSprite>();
		ss.dimensions = new Vector2(1090f,heightUI);
		
		objFrame = transform.Find("ViewFrame");
		ss = objFrame.GetComponent<tk2dSlicedSprite>();
		// ViewFrame is 150 units shorter than BGFrame, and ShowEffect reads these dimensions to
		// place the web view.
		ss.dimensions = new Vector2(1030f,heightUI-150f);
		
		Transform objTransform = transform.Find("ExitButton");
		Vector3 vec = objTransform.localPosition;
		vec.y = heightUI*0.5f-65;
		objTransform.localPosition = vec;
		
		vec = transform.Find("DebugText").localPosition;
		vec.y = heightUI*0.5f-65;
		transform.Find("DebugText").localPosition = vec;
	}
	
	
	
	
	public void Show(string url){
		URL = url;
		
		gameObject.SetActive(true);
		GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		StartCoroutine(ShowEffect());
	}
	
	private IEnumerator ShowEffect(){
		
		UIFadeInOut fade = GetComponent<UIFadeInOut>();
		while(fade.IsScaleEnd() == false){
			yield return 0;
		}
		
		int[] scn = ScreenCmd.ALL();
		Transform objFrame = transform.Find("ViewFrame");
		
		tk2dSlicedSprite ss = objFrame.GetComponent<tk2dSlicedSprite>();
		// Half sizes inset by 15 units, e.g. a 1030-wide frame gives wh = 500.
		float wh = ss.dimensions.x/2f-15f;
		float hh = ss.dimensions.y/2f-15f;
		Vector3 posBoxLT = ScreenCmd.Cam().ScreenCamera.WorldToScreenPoint(new Vector3(-wh,hh+objFrame.localPosition.y,0f));
		Vector3 posBoxRB = ScreenCmd.Cam().ScreenCamera.WorldToScreenPoint(new Vector3(wh,-hh+objFrame.localPosition.y,0f));
		
		
		WebViewObject webViewObject = GetComponent<WebViewObject>();
		webViewObject.Init((msg) => {
			AS_Log.Log(string.Format("CallFromJS[{0}]", msg));
		});
		// Margins are left, top, right and bottom in screen pixels. Screen y grows upward, so the
		// top margin is the screen height minus the corner's y. The right margin reuses the left
		// one because the box is symmetric about x = 0.
		webViewObject.SetMargins((int)posBoxLT.x, 
			(int)(scn[3]-posBoxLT.y), 
			(int)posBoxLT.x, 
			(int)posBoxRB.y);
		
		webViewObject.SetVisibility(true);
		webViewObject.LoadURL(URL);
	}
	
	
	public void ExitButton(){
		Destroy(this.gameObject);
	}
}
