/*
 * Drives the banner carousel on the gacha screen. LoadGachaInfo finds the gacha entry whose type
 * matches the given ID, sets up one page dot per banner and starts LoadBanner. Dragging the button
 * more than 125 units sideways steps to the previous or next banner, while releasing it almost in
 * place runs the entry's banner command. Each LoadBanner slides the old image out and the new one
 * in, loading the texture through LoadTexture from persistent storage with a bundled fallback.
 * IsLoading stays true from the start of a load until the new image has settled.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Collections;

public class AS_GachaBannerClass : MonoBehaviour {
	public GameObject GachMainLayer;
	
	private GameObject DotObj;

	private GameObject InfoLayer;
	private MeshRenderer MeshInfo;

	private Transform InfoDragButton;
	/// <summary>
	/// Dots are pooled clones of the Dummy dot, and this list only grows.
	/// </summary>
	private List<DotClass> DotList = new List<DotClass>();
	/// <summary>
	/// Index of the shown banner within the selected entry's bannerList.
	/// </summary>
	private int CurrInfo;

	private bool InfoDragDown;
	private Vector3 DragOrgPos;
	
	/// <summary>
	/// Both fields are -1 until LoadGachaInfo runs. ButtonNext and ButtonLast do nothing while
	/// GachaID is -1.
	/// </summary>
	private int GachaID = -1;
	private int GachaSelectIndex = -1;

	public bool IsLoading;

	/// <summary>
	/// The in-flight file load is kept in a field so that OnDestroy can dispose it if the object
	/// goes away mid-load.
	/// </summary>
	private WWW wwwBanner;
	
	void Awake() {
		InfoLayer = GachMainLayer.transform.Find("InfoLayer").gameObject;
		InfoLayer.SetActive(false);
		InfoDragButton = InfoLayer.transform.Find("DraggableButton");
		DragOrgPos = InfoDragButton.localPosition;
		MeshInfo = InfoLayer.transform.Find("Info").GetComponent<MeshRenderer>();
		MeshInfo.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		DotObj = InfoLayer.transform.Find("Dot/Dummy").gameObject;
	}
	
	// Use this for initialization
	void Start() {
		MeshRenderer mesh;
		mesh = GachMainLayer.transform.Find("BG").GetComponent<MeshRenderer>();
		mesh.renderer.material.mainTexture = (Texture)Resources.Load("BattleUI/Quest_Bg1", typeof(Texture));
		mesh.renderer.material.shader = Shader.Find("Unlit/Transparent");
	}
	
	// Update is called once per frame
	void Update() {
		if(InfoDragDown) {
			// With one banner or none there is nothing to page to, so the drag is dropped.
			if(AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList.Count > 1) {
				// A drag more than 125 units right goes to the previous banner, and more than 125
				// left goes to the next. Clearing InfoDragDown makes each fire only once per
				// press.
				if(InfoDragButton.transform.localPosition.x - DragOrgPos.x > 125) {
					InfoDragDown = false;
					ButtonLast();
				}else if(InfoDragButton.transform.localPosition.x - DragOrgPos.x < -125) {
					InfoDragDown = false;
					ButtonNext();
				}
			}else {
				InfoDragDown = false;
			}
		}
	}

	void OnDestroy(){
		if(wwwBanner != null){
			wwwBanner.Dispose();
		}
		wwwBanner = null;
	}
	
	public void LoadGachaInfo(int gachaID) {
		CurrInfo = 0;
		GachaID = gachaID;
		
		// The first entry whose type equals the ID wins. With no match, GachaSelectIndex keeps its
		// previous value.
		for(int i = 0; i < AS_GachaList.Instance.infoList.Count; i++) {
			if(GachaID == AS_GachaList.Instance.infoList[i].type) {
				GachaSelectIndex = i;
				break;
			}
		}
		
		int count = AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList.Count;
		// Surplus dots left from a larger earlier entry are hidden below rather than destroyed.
		while(count > DotList.Count) {
			GameObject go = (GameObject)Instantiate(DotObj);
			go.transform.parent = DotObj.transform.parent;
			go.transform.localPosition = DotObj.transform.localPosition;

			DotList.Add(go.GetComponent<DotClass>());
		}
		for(int i = 0; i < DotList.Count; i++) {
			DotList[i].gameObject.SetActive(i < count);
			Vector3 pos = DotList[i].transform.localPosition;
			// Dots are centred on x = 0 and spaced 60 apart: 3 dots give -60, 0, 60, and 4 give
			// -90, -30, 30, 90.
			pos.x = (i - (count - 1) / 2f) * 60;
			DotList[i].transform.localPosition = pos;
			DotList[i].SetState(false);
		}

		AS_GachaInfo gInfo = AS_GachaList.Instance.infoList[GachaSelectIndex];

		InfoLayer.transform.Find("LastButton").gameObject.SetActive(gInfo.bannerList.Count > 1);
		InfoLayer.transform.Find("NextButton").gameObject.SetActive(gInfo.bannerList.Count > 1);

		IsLoading = true;
		StartCoroutine(LoadBanner(true));
	}
	
	private void ValiDot() {
	}
	
	public void InfoDragButtonDown() {
		InfoDragDown = true;
	}
	
	public void InfoDragButtonRelease() {
		// Movement under 20 units counts as a tap, and comparing squared lengths avoids a square
		// root. The index is range-checked before the entry's banner command is read.
		if((InfoDragButton.transform.localPosition - DragOrgPos).sqrMagnitude < 20 * 20) {
			//繝舌リ繝ｼ繧ｯ繝ｪ繝・け

			if(GachaSelectIndex < 0){
				return;
			}else if(GachaSelectIndex >= AS_GachaList.Instance.infoList.Count){
				return;
			}

			AS_BannerCommandClass.Cmd(AS_GachaList.Instance.infoList[GachaSelectIndex].bannerCommand.Type, 
			                          AS_GachaList.Instance.infoList[GachaSelectIndex].bannerCommand.value, 
			                          AS_GachaList.Instance.infoList[GachaSelectIndex].bannerCommand.valueStr);
		}
		
		InfoDragDown = false;
		
		// Snaps the button back to its rest position after every release, whether tap or drag.
		InfoDragButton.transform.localPosition = DragOrgPos;
	}
	
	private void ButtonNext() {
		if(GachaID > -1) {
			CurrInfo++;
			// Stepping past the last banner wraps to 0, and ButtonLast wraps from below 0 to the
			// last banner.
			if(CurrInfo >= AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList.Count) {
				CurrInfo = 0;
			}
			
			IsLoading = true;
			StartCoroutine(LoadBanner(true));
		}
	}
	
	private void ButtonLast() {
		if(GachaID > -1) {
			CurrInfo--;
			if(CurrInfo < 0) {
				CurrInfo = AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList.Count - 1;
			}

			IsLoading = true;
			StartCoroutine(LoadBanner(false));
		}
	}
	
	/// <summary>
	/// When next is true the old image slides out to the left (-1100) and the new one comes in from
	/// the right (1100); false mirrors this. The drag button stays hidden for the whole load, so no
	/// new drag can start.
	/// </summary>
	private IEnumerator LoadBanner(bool next) {
		InfoDragButton.gameObject.SetActive(false);

		UIEffectColor eff = MeshInfo.GetComponent<UIEffectColor>();
		UIFadeInOut fade = MeshInfo.GetComponent<UIFadeInOut>();

		// On the first load there is no texture yet, so the fade-out and slide-out are skipped.
		if(MeshInfo.renderer.material.mainTexture != null) {
			if(eff != null) {
				eff.ColorStart.a = 1.0f;
				eff.ColorEnd.a = 0.0f;
				eff.LifeTime = 0.3f;
				eff.ReStart();
			}

			Vector3 v = MeshInfo.transform.localPosition;
			fade.MoveEffect(v.x, next ? -1100 : 1100, 3500, false);
			while(fade.IsMoveEnd() == false) {
				yield return null;
			}
		}

		// Starts the slide-in while the texture loads. The wait further down lets both finish.
		fade.MoveEffect(next ? 1100 : -1100, 0, 3500, false);
		for(int i = 0; i < DotList.Count; i++) {
			DotList[i].SetState(false);
		}
		// A dot is lit only when there is a banner; LoadGachaInfo makes at least as many dots as
		// banners.
		if(CurrInfo < AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList.Count) {
			DotList[CurrInfo].SetState(true);
		}
		
		// In the tutorial an empty name and an empty default are passed, so LoadTexture clears the
		// texture and disables the renderer.
		if(AS_TutorialClass.Gacha() == true) {
			yield return StartCoroutine(LoadTexture("", MeshInfo, "", true));
		}else if(AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList.Count > 0) {
			yield return StartCoroutine(LoadTexture(AS_GachaList.Instance.infoList[GachaSelectIndex].bannerList[CurrInfo], MeshInfo, "bannerC_01", true));
		}

		while(fade.IsMoveEnd() == false) {
			yield return null;
		}

		// Unloads assets that nothing references any more, then waits 0.05 s before allowing the
		// next load.
		Resources.UnloadUnusedAssets();
		yield return new WaitForSeconds(0.05f);

		IsLoading = false;

		InfoDragButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Loads filename from the Image folder under persistentDataPath. If the material still has no
	/// texture afterwards, Gacha/defaultName is loaded from Resources. With native set, the mesh is
	/// sized to the texture's pixels.
	/// </summary>
	private IEnumerator LoadTexture(string filename, MeshRenderer mesh, string defaultName, bool native = false) {
		if(string.IsNullOrEmpty(filename) == false) {
			string url = "file://" + Application.persistentDataPath + "/Image/" + filename;
			wwwBanner = new WWW(url);
			yield return wwwBanner;
			
			// 繧ｨ繝ｩ繝ｼ蜃ｦ逅・falback縺ｸ謖√◆縺帙ｋ
			try {
				// Textures 32 pixels wide or less are ignored. A rejected or failed load leaves
				// the material's current texture in place.
				if(wwwBanner.texture != null && wwwBanner.texture.width>32) {
					mesh.renderer.material.mainTexture = wwwBanner.texture;
				}
			}catch(System.Exception e) {
				AS_Log.Error("ERROR: Data parsing error. File:" + url);
				AS_Log.Error("Exception:" + e.ToString());
				// fallback縺ｸ
			}
			wwwBanner.Dispose();
			wwwBanner = null;
		}else {
			mesh.renderer.material.mainTexture = null;
		}
		
		if(string.IsNullOrEmpty(defaultName) == false) {
			if(mesh.renderer.material.mainTexture == null) {
				// The fallback applies only when the material still has no texture.
				mesh.renderer.material.mainTexture = (Texture)Resources.Load("Gacha/" + defaultName);
			}
		}
		
		// The renderer is switched off whenever no texture could be found.
		mesh.renderer.enabled = mesh.renderer.material.mainTexture != null;

		// 繝弱う繝・
		if(mesh.renderer.material.mainTexture != null){
			if(native == true){
				mesh.transform.localScale = new Vector3(mesh.renderer.material.mainTexture.width,
				                                        mesh.renderer.material.mainTexture.height,
				                                        1);
				Vector3 pos = mesh.transform.localPosition;
				//珍菴咲ｽｮ隱ｿ謨ｴ
				pos.y = -320 + mesh.renderer.material.mainTexture.height/2.0f;
				mesh.transform.localPosition = pos;
			}

			// Fades in over 0.3 s when a colour effect exists. Otherwise the colour is set to
			// opaque at once.
			UIEffectColor eff = mesh.GetComponent<UIEffectColor>();
			
			if(eff != null) {
				eff.ColorStart.a = 0f;
				eff.ColorEnd.a = 1;
				eff.LifeTime = 0.3f;
				eff.ReStart();
			}else {
				mesh.renderer.material.color = new Color(1, 1, 1, 1);
			}
		}
	}
}
