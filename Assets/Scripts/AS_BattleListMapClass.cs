/*
 * Drives a battle zone-map screen that shows up to seven zone buttons for one world and chapter.
 * Show resets ZoneLoaded and starts two coroutines. LoadMapPerfab instantiates the chapter's zone
 * prefab, from an asset bundle file or else from Resources, and gives each placeholder button its
 * widgets. LoadMapState waits on the ZoneLoaded flag, then fills visibility, clear/new icons,
 * labels, timers and plaques from global quest data. Clicking a button goes to a stage through
 * ZoneButtonClick; Hide and BackButton leave the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_BattleListMapClass : MonoBehaviour {
	public GameObject BattleMapLayer;
	/// <summary>
	/// Template objects found under "Resource" in Awake; each zone load clones them onto the zone
	/// buttons.
	/// </summary>
	private GameObject DummyButton;
	private GameObject DummyIconClear;
	private GameObject DummyIconNew;
	private GameObject DummyIconPlaque;
	private GameObject DummyTime;
	private GameObject DummyQuestIcon;

	private MeshRenderer MeshBG;
	private GameObject ZoneLayer;
	/// <summary>
	/// The seven-slot arrays are indexed by zone number minus one, so zone 1 lives in slot 0.
	/// </summary>
	private GameObject[] ZoneButton = new GameObject[7];
	private TextMesh[] TextMashZone = new TextMesh[7];
	private GameObject[] ZoneClear = new GameObject[7];
	private GameObject[] ZoneNew = new GameObject[7];
	private GameObject[] ZonePlaque = new GameObject[7];

	int World = 0;
	int Chapter = 0;
	/// <summary>
	/// Set by LoadMapPerfab once the zone buttons exist; LoadMapState polls it before touching the
	/// arrays.
	/// </summary>
	bool ZoneLoaded = false;

	public static AS_BattleListMapClass instance;

	void Awake() {
		instance = this;

		MeshBG = BattleMapLayer.transform.Find("BG").GetComponent<MeshRenderer>();
		// Only the shader is set here; Show assigns the background texture each time the screen
		// opens.
		MeshBG.renderer.material.shader = Shader.Find("Unlit/Transparent");

		Transform resources = BattleMapLayer.transform.Find("Resource");
		DummyButton = resources.Find("Button").gameObject;
		DummyIconClear = resources.Find("IconClear").gameObject;
		DummyIconNew = resources.Find("IconNew").gameObject;
		DummyIconPlaque = resources.Find("IconPlaque").gameObject;
		DummyTime = resources.Find("Time").gameObject;
		DummyQuestIcon = resources.Find("QuestIcon").gameObject;
	}

	void OnDestroy() {
		instance = null;
	}

	/// <summary>
	/// Builds the screen from its prefab only when no instance is registered, parents it under the
	/// main UI anchor and leaves the new object inactive.
	/// </summary>
	public static void CreateUI() {
		if (instance == null) {
			GameObject loadObj = Resources.Load("UIPrefabs/BattleListMap", typeof(GameObject)) as GameObject;
			GameObject go = Instantiate(loadObj) as GameObject;
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = loadObj.transform.localPosition;
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Destroys BattleMapLayer rather than this component's object, and clears the static reference
	/// right away so a later CreateUI builds a new one.
	/// </summary>
	public static void DestroyUI() {
		if (instance != null) {
			Destroy(instance.BattleMapLayer);
			instance = null;
		}
	}

	public void Show(int world, int chapter) {
		World = world;
		Chapter = chapter;
		AS_TutorialClass.Quest(1);  //必ずEnable状態で

		AS_BackBarClass.ShowBattle(BackButton, null);
		AS_TopBarClass.instance.gameObject.SetActive(false);

		MeshBG.renderer.material.mainTexture = (Texture)Resources.Load("BattleUI/MapA_bg", typeof(Texture));

		BattleMapLayer.SetActive(true);
		// Reset before the coroutines start so LoadMapState waits for this load and not a finished
		// earlier one.
		ZoneLoaded = false;

		StartCoroutine(LoadMapPerfab(world, chapter));
		StartCoroutine(LoadMapState(world, chapter));
	}
	
	public void Hide() {
		AS_BackBarClass.Hide();
		BattleMapLayer.SetActive(false);
		AS_TopBarClass.instance.gameObject.SetActive(true);
		AS_MainButtonBarClass.instance.HideComplete();
	}

	public void BackButton() {
		AS_MainButtonBarClass.instance.ToBattleMain(World);
	}

	/// <summary>
	/// Example path: world 1, chapter 3 gives ".../ZoneMap/Zone01_03Prefab.unity3d"; the Resources
	/// fallback would be "Prefabs/Zone01_03Prefab".
	/// </summary>
	IEnumerator LoadMapPerfab(int world, int charper) {
		if (ZoneLayer != null) {
			// The previous map's buttons, plaques and icons are all children of ZoneLayer, so
			// destroying it clears them before the rebuild.
			Destroy(ZoneLayer);
		}

		string url = string.Empty;
		WWW www = null;
		
		// AssetBundle
		url = "file://" + Application.persistentDataPath + string.Format("/ZoneMap/Zone{0:D2}_", world) + string.Format("{0:D2}Prefab.unity3d", charper);

		while (!Caching.ready) {
			yield return null;
		}
		
		// With the cache flag set the bundle goes through Unity's cache at version 1; otherwise it
		// is read straight from the file URL.
		www = (AS_GlobalData.Instance.LoadFromCache == true) ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
		
		GameObject charPrefab = null;
		if (url != string.Empty) {
			yield return www;
			
			if (string.IsNullOrEmpty(www.error)) {
				if (www.assetBundle != null) {		// assetBundle
					if (www.assetBundle.mainAsset != null) {
						charPrefab = (GameObject)www.assetBundle.mainAsset;
					}
					// Unload(false) frees the bundle but keeps the already loaded prefab usable
					// for Instantiate below.
					www.assetBundle.Unload(false);
				}
			} else {
				AS_Log.Error("www error: " + www.error + " url: " + url);
			}
			www.Dispose();
		}

		if (charPrefab == null) {
			// Resource
			charPrefab = (GameObject)Resources.Load("Prefabs/Zone" + string.Format("{0:D2}", world) + "_" + string.Format("{0:D2}", charper) + "Prefab", typeof(GameObject));
			
			if (charPrefab == null) {
				AS_Log.Error("No find map : world " + world + " charper " + charper);
				// Leaving here keeps ZoneLoaded false, so the LoadMapState coroutine for this load
				// keeps waiting.
				yield break;
			}
		}

		ZoneLayer = Instantiate(charPrefab) as GameObject;
		ZoneLayer.transform.parent = BattleMapLayer.transform;
		ZoneLayer.transform.localPosition = BattleMapLayer.transform.Find("Zone").transform.localPosition;
		ZoneLayer.SetActive(true);

		// Chapterの位置を調整
		Transform tf = ZoneLayer.transform.Find("Chapter");
		Vector3 _v = tf.localPosition;
		// Places the chapter header relative to UI height; a height of 960 gives y = 0.5 × 960 −
		// 120 = 360.
		_v.y = 0.5f * ScreenCmd.HightUI() - 120f;
		tf.localPosition = _v;

		for (int i = 0; i < 7; i++) {
			// The prefab must contain children "Button00" to "Button06"; each stays as the slot's
			// container.
			ZoneButton[i] = ZoneLayer.transform.Find("Button0" + i).gameObject;

			GameObject go = Instantiate(DummyButton) as GameObject;
			go.name = "Button";
			go.transform.parent = ZoneButton[i].transform;
			go.transform.localPosition = DummyButton.transform.localPosition;
			go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			
			// The cloned button takes the placeholder's collider centre and size so the clickable
			// area matches the map art.
			BoxCollider bc = ZoneButton[i].GetComponent<BoxCollider>();
			if (bc != null) {
				go.GetComponent<BoxCollider>().center = bc.center;
				go.GetComponent<BoxCollider>().size = bc.size;
			}
			
			TextMashZone[i] = go.transform.Find("ButtonGraphic/Text").GetComponent<TextMesh>();
			
			go.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
			// The click handler is called by name, so "ZoneButton0" + i must match the public
			// ZoneButton00–06 methods, which map slot i to zone i + 1.
			go.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ZoneButton0" + i.ToString();
			
			go = Instantiate(DummyIconClear) as GameObject;
			go.name = "IconClear";
			go.transform.parent = ZoneButton[i].transform;
			go.transform.localPosition = DummyIconClear.transform.localPosition;
			go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			go.SetActive(false);
			ZoneClear[i] = go;
			
			go = Instantiate(DummyIconNew) as GameObject;
			go.name = "IconNew";
			go.transform.parent = ZoneButton[i].transform;
			go.transform.localPosition = DummyIconNew.transform.localPosition;
			go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			go.SetActive(false);
			ZoneNew[i] = go;

			// A timer clone is added only where the prefab has a "Time" child; valiTime later
			// looks for this clone by the path "Time/Time".
			if (ZoneButton[i].transform.Find("Time") != null) {
				go = Instantiate(DummyTime) as GameObject;
				go.name = "Time";
				go.transform.parent = ZoneButton[i].transform.Find("Time");
				go.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
				go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				go.SetActive(false);
			}
		}

		ZoneLoaded = true;
	}

	IEnumerator LoadMapState(int world, int chapter) {
		while (!ZoneLoaded) {
			yield return null;
		}

		bool[] zone = new bool[7];
		
		// A world value of 2 takes the event quest list; every other value uses the regular quest
		// table.
		if(world == 2){
			LoadEventMapButton(world, chapter);
		}else{
			LoadMapButton(world, chapter);
		}
	}

	private void LoadEventMapButton(int world, int chapter){

		DateTime khaos = new DateTime();
		// Builds a DateTime from the seconds elapsed since DateTime's default, less
		// serverTSOffset, so khaos is the local clock shifted by that offset.
		khaos = khaos.AddSeconds(((TimeSpan)(DateTime.Now - new DateTime())).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);

		for (int i = 0; i < 7; i++) {
			ZoneButton[i].SetActive(AS_GlobalData.Instance.QuestEventZoneState(chapter, i + 1));
			// Every slot starts with the clear icon on and the new icon off; zones without a
			// matching quest entry keep that default.
			ZoneClear[i].SetActive(true);
			ZoneNew[i].SetActive(false);
		}

		// Marks zones already handled so only the first matching entry per zone sets icons, label,
		// timer and plaque.
		bool[] zone = new bool[7];

		foreach (AS_QuestInfo p in AS_GlobalData.Instance.eventList) {
            int z = (int)(p.zone - 1);
            
			if(p.zone > 0){
				
				if(!AS_GlobalData.Instance.newQuestListEnabled){

					// With the new list disabled: in a chapter below 50, entries of chapter 50 or
					// more are skipped; in chapter 50 or more, only exact chapter matches pass.
					// With it enabled, only exact matches pass.
					if(chapter < 50 && p.chapter >= 50 || chapter >= 50 && p.chapter != chapter){
						continue;
					}
				}else{
					if(p.chapter != chapter) continue;
				}

				if (ZoneButton[z].activeSelf && zone[z] == false) {
					zone[z] = true;
					
					if (AS_GlobalData.Instance.CheckEvenrQuestZoneClear(p.chapter, p.zone)) {
						ZoneNew[z].SetActive(false);
					} else {
						ZoneClear[z].SetActive(false);
						ZoneNew[z].SetActive(AS_GlobalData.Instance.CheckEventQuestZoneNew(p.chapter, p.zone));
					}
					ZoneButton[z].SetActive(true);
					
					// Example key: world 2, chapter 3, zone 4 gives 500000 + 20000 + 300 + 40 =
					// 520340.
					TextMashZone[z].text = ST.s(500000 + 10000 * world + 100 * p.chapter + 10 * p.zone);

					if(p.timeLeft > 0){
						StartCoroutine(valiTime(ZoneButton[z], p.timeLeft));
					}
					if(p.ShowIcon){
						StartCoroutine(LoadQuestIcon(z, p.icon));
					}

					// Looks for an entry of the same zone, filtered by the same chapter rule,
					// whose up period contains khaos; the first such entry adds one plaque and
					// ends the search.
					foreach (AS_QuestInfo q in AS_GlobalData.Instance.eventList) {
						if(p.zone == q.zone){
							if(!AS_GlobalData.Instance.newQuestListEnabled){
								if(chapter < 50 && q.chapter >= 50 || chapter >= 50 && q.chapter != chapter){
									continue;
								}
							}else{
								if(q.chapter != chapter) continue;
							}
							
							if (q.upStartTime <= khaos && q.upEndTime >= khaos) {
								GameObject go = Instantiate(DummyIconPlaque) as GameObject;
								go.name = "IconPlaque";
								go.transform.parent = ZoneButton[z].transform;
								go.transform.localPosition = DummyIconPlaque.transform.localPosition;
								go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
								go.SetActive(true);
								
								go = go.transform.Find("State").gameObject;
								
								// The plaque text follows the outer entry p's flags in the order
								// half stamina, coin, drop rate, exp, while the time window is
								// checked on q; with no flag set the text is hidden.
								if(p.staminaHalf != 0){
									go.GetComponent<tk2dSprite>().SetSprite("text_half_stamina");
								}else if(p.moneyUp != 0){
									go.GetComponent<tk2dSprite>().SetSprite("text_up_coin");
								}else if(p.dropUp != 0){
									go.GetComponent<tk2dSprite>().SetSprite("text_up_droprate");
								}else if(p.rexpUp != 0){
									go.GetComponent<tk2dSprite>().SetSprite("text_up_exp");
								}else{
									go.SetActive(false);
								}
								break;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Counts down count seconds from eventListTime; once they run out it hides the button, and the
	/// loop ends after that tick because the button is no longer active.
	/// </summary>
	IEnumerator valiTime(GameObject button, int count){
		
		Transform tf = button.transform.Find("Time");
		if(tf == null) yield break;
		tf.gameObject.SetActive(true);
		GameObject ZoneTime = tf.Find("Time").gameObject;
		
		do{
			TimeSpan span = new TimeSpan(DateTime.Now.Ticks - AS_GlobalData.Instance.eventListTime.Ticks);
			if(count >  span.TotalSeconds){
				button.SetActive(true);
				ZoneTime.SetActive(true);
				
				// Example: count 7200 with 1800 s elapsed leaves 5400 s, so TotalDays is 0 and
				// TotalHours is 1, showing "1" with the hour suffix.
				TimeSpan ts = new TimeSpan(0, 0, (int)(count - span.TotalSeconds));
				ZoneTime.transform.Find("TimeD").gameObject.SetActive(false);
				ZoneTime.transform.Find("TimeH").gameObject.SetActive(false);
				ZoneTime.transform.Find("TimeM").gameObject.SetActive(false);
				
				if ((int)ts.TotalDays > 0) {
					ZoneTime.GetComponent<tk2dTextMesh>().text = ((int)ts.TotalDays).ToString();
					ZoneTime.transform.Find("TimeD").gameObject.SetActive(true);
				} else if ((int)ts.TotalHours > 0) {
					ZoneTime.GetComponent<tk2dTextMesh>().text = ((int)ts.TotalHours).ToString();
					ZoneTime.transform.Find("TimeH").gameObject.SetActive(true);
				} else if ((int)ts.TotalMinutes > 0) {
					ZoneTime.GetComponent<tk2dTextMesh>().text = ((int)ts.TotalMinutes).ToString();
					ZoneTime.transform.Find("TimeM").gameObject.SetActive(true);
				} else if ((int)ts.TotalSeconds > 0) {
					// Under one minute left still shows "1" with the minute suffix.
					ZoneTime.GetComponent<tk2dTextMesh>().text = "1";
					ZoneTime.transform.Find("TimeM").gameObject.SetActive(true);
				}
				
			}else{
				button.SetActive(false);
				ZoneTime.SetActive(false);
			}
			yield return new WaitForSeconds(1);
		}while(button.activeSelf);
	}

	private void LoadMapButton(int world, int chapter) {
		for (int i = 0; i < 7; i++) {
			ZoneButton[i].SetActive(AS_GlobalData.Instance.QuestZoneState(chapter, i + 1));
			ZoneClear[i].SetActive(true);
			ZoneNew[i].SetActive(false);
		}
		
		bool[] zone = new bool[7];

		foreach (KeyValuePair<int, AS_QuestInfo> p in AS_QuestInfoTable.Instance.questMap) {
			int z = (int)(p.Value.zone - 1);

			// The same per-zone first-entry rule as the event path, but entries come from the full
			// quest table filtered by exact chapter.
			if (p.Value.chapter == chapter && p.Value.zone > 0 && ZoneButton[z].activeSelf && zone[z] == false) {
				zone[z] = true;
				
				if (AS_GlobalData.Instance.CheckQuestZoneClear(p.Value.chapter, p.Value.zone)) {
					ZoneClear[z].SetActive(true);
					ZoneNew[z].SetActive(false);
				} else {
					ZoneClear[z].SetActive(false);
					ZoneNew[z].SetActive(AS_GlobalData.Instance.CheckQuestZoneNew(p.Value.chapter, p.Value.zone));
				}
				ZoneButton[z].SetActive(true);
				
				TextMashZone[z].text = ST.s(500000 + 10000 * world + 100 * chapter + 10 * p.Value.zone);
			}
		}
	}

	private void ZoneButtonClick(int id) {
		// Hides the map before navigating; id is the 1-based zone number.
		BattleMapLayer.SetActive(false);
		AS_MainButtonBarClass.instance.ToBattleStage(World, Chapter, id);
	}

	public void ZoneButton00() { ZoneButtonClick(1); }
	public void ZoneButton01() { ZoneButtonClick(2); }
	public void ZoneButton02() { ZoneButtonClick(3); }
	public void ZoneButton03() { ZoneButtonClick(4); }
	public void ZoneButton04() { ZoneButtonClick(5); }
	public void ZoneButton05() { ZoneButtonClick(6); }
	public void ZoneButton06() { ZoneButtonClick(7); }
	
	IEnumerator LoadQuestIcon (int index, int icon) {
		
		GameObject go = (GameObject)Instantiate(DummyQuestIcon);
		go.transform.parent = ZoneButton[index].transform;
		// Sits 140 units above the zone button, with its renderer off until a texture is
		// available.
		go.transform.localPosition = new Vector3(0.0f, 140.0f, 1f);
		go.SetActive(true);
		
		MeshRenderer MeshIcon = go.GetComponent<MeshRenderer>();
		MeshIcon.renderer.material.shader = Shader.Find("Unlit/Transparent");
		MeshIcon.renderer.enabled = false;
		
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadQuestIcon(icon, false);
		// Polls the asset bundle request each frame; a null texture afterwards falls back to
		// "QuestIcon/QuestIcon_" + icon in Resources.
		while (!obj.Loaded) {
			yield return null;
		}
		MeshIcon.renderer.material.mainTexture = obj.texture;
		
		if (MeshIcon.renderer.material.mainTexture == null) {
			MeshIcon.renderer.material.mainTexture = (Texture)Resources.Load("QuestIcon/QuestIcon_" + icon, typeof(Texture));
		}
		
		if(MeshIcon.renderer.material.mainTexture != null){
			MeshIcon.renderer.enabled = true;
			
			// Scales the quad to 1.6 times the texture's pixel size, so a 64×64 texture gives
			// 102.4×102.4.
			float w = MeshIcon.renderer.material.mainTexture.width * 1.6f;
			float h = MeshIcon.renderer.material.mainTexture.height * 1.6f;
			
			go.transform.localScale = new Vector3(w, h, 1.0f);
		}
	}

}
