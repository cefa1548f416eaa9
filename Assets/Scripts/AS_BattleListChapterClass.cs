/*
 * Drives the chapter-selection layer of the battle list: a large world illustration plus a
 * scrollable row of chapter balls. All textures load from asset bundles under persistentDataPath,
 * with a Resources fallback. The live instance is reached through the static instance field;
 * CreateUI instantiates the prefab and DestroyUI removes it. LoadChapter swaps the illustration
 * with a crossfade and calls LoadChapterBar, which fills the ScrollAreaPage with one ball per
 * visible chapter. Started loads raise LoadiogCount and finished bundle requests lower it, so
 * Loaded is true only once it returns to zero and the per-kind loading flags are clear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_BattleListChapterClass : MonoBehaviour
{
	public GameObject BattleChapterLayer;

	private GameObject ChapterDummy;
	private ScrollAreaPage ChapterClass;
	private GameObject WorldLayer;
	/// <summary>
	/// Each of these flags lets only one request of its kind run at a time, since each kind keeps
	/// its WWW in a single field; waiting coroutines poll until the flag clears.
	/// </summary>
	private bool IsLoadingChapter = false;
	private bool IsLoadingKami = false;
	private bool IsLoadingBall = false;
	/// <summary>
	/// Counts outstanding bundle requests: raised when a load is started, lowered when its WWW
	/// finishes, and read by Loaded.
	/// </summary>
	private int LoadiogCount = 0;
	
	private WWW wwwChp;
	private WWW wwwKami;
	private WWW wwwBall;
	/// <summary>
	/// Shared ball texture for the current world. LoadChapterBar clears it, LoadBall(string) fills
	/// it, and every ball waits on it.
	/// </summary>
	private Texture TextureBall;
	//---------------------------------------------------------------------------------------//
	public static AS_BattleListChapterClass instance;
	void Awake()
	{
		instance = this;
		ChapterDummy = BattleChapterLayer.transform.Find("Chapter/Dummy").gameObject;		
		ChapterClass = BattleChapterLayer.transform.Find("Chapter").GetComponent<ScrollAreaPage>();
		// Page taps on the scroll area call ChapterButtonClick.
		ChapterClass.ButtonCallBack = ChapterButtonClick;
		
		GameObject go = BattleChapterLayer.transform.Find("Kami").gameObject;
		MeshRenderer mesh = go.GetComponent<MeshRenderer>();
		mesh.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		go = BattleChapterLayer.transform.Find("Kami2").gameObject;
		mesh = go.GetComponent<MeshRenderer>();
		mesh.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		mesh.renderer.material.color = new Color(1,1,1);
	}
	void OnDestroy()
	{
		// Disposes any request still in flight when the layer goes away.
		if(wwwChp != null)
			wwwChp.Dispose();
		if(wwwKami != null)
			wwwKami.Dispose();	
		if(wwwBall != null)
			wwwBall.Dispose();	
		instance = null;
	}
	//---------------------------------------------------------------------------------------//
	public static void CreateUI()
	{
		if(instance == null)
		{
			// Only builds the prefab when no instance exists. The new object is parented under the
			// main UI camera anchor and left inactive until shown.
			GameObject prefab = (GameObject)Resources.Load("UIPrefabs/BattleListChapter", typeof(GameObject));
			GameObject newobj = (GameObject)GameObject.Instantiate(prefab);		
			newobj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			newobj.transform.localPosition = prefab.transform.localPosition;
			
			newobj.SetActive(false);
		}
	}
	//---------------------------------------------------------------------------------------//
	public static void DestroyUI()
	{
		if(instance != null)
		{
 			// Destroys the whole layer object rather than only this component.
 			Destroy(instance.BattleChapterLayer);
			instance = null;
		}
	}
	//---------------------------------------------------------------------------------------//
	private void ClearScene()
	{
	}
	//---------------------------------------------------------------------------------------//
	public bool Loaded()
	{
		return !(IsLoadingChapter || IsLoadingKami || IsLoadingBall || LoadiogCount > 0);
	}
	//---------------------------------------------------------------------------------------//
	public void Show()
	{
		BattleChapterLayer.SetActive(true);
	}
	//---------------------------------------------------------------------------------------//
	public void Hide()
	{
		BattleChapterLayer.SetActive(false);
		// Frees textures that the hidden chapter art no longer references.
		Resources.UnloadUnusedAssets();
	}
	//---------------------------------------------------------------------------------------//
	public void LoadChapter(int world)
	{
		BattleChapterLayer.SetActive(true);
		GameObject go = BattleChapterLayer.transform.Find("Kami").gameObject;
		
		GameObject WorldBG = BattleChapterLayer.transform.Find("Kami2").gameObject;
		UIEffectColor eff = WorldBG.GetComponent<UIEffectColor>();
		if(eff != null)
		{
			eff.Stop();
		}		
		MeshRenderer mesh = go.GetComponent<MeshRenderer>();
		MeshRenderer mesh2 = WorldBG.GetComponent<MeshRenderer>();
		// Moves the current illustration onto Kami2 so the old art stays visible while the new one
		// loads, then blanks Kami. Kami2 is shown only if there was old art.
		mesh2.renderer.material.mainTexture = mesh.renderer.material.mainTexture;
		mesh2.renderer.material.color = new Color(1,1,1,1);
		
		mesh.renderer.material.mainTexture = null;
		go.SetActive(false);
		
		WorldBG.SetActive(mesh2.renderer.material.mainTexture != null);
		
		LoadiogCount++;
		// World 0 reuses the world 1 illustration.
		if(world == 0)
		{
			StartCoroutine(LoadKami(string.Format("QuestChar_{0:D2}", 1)));
		}
		else
		{
			StartCoroutine(LoadKami(string.Format("QuestChar_{0:D2}", world)));
		}
		LoadChapterBar(world);
	}
	//---------------------------------------------------------------------------------------//
	private void LoadChapterBar(int world)
	{
		int MaxChapter = 0;
		int OpenChapterCount = 0;
		bool[] ChapOpen;
		int offset = 0;
		// Empties the scroll area before adding pages. Page indexes come from chapter numbers, so
		// gaps between pages are possible.
		ChapterClass.LoopScroll = false;
		ChapterClass.ClearObject();
		Resources.UnloadUnusedAssets();

		TextureBall = null;
		switch(world)
		{
			// World 0 has one page, named World_00_001, but takes its ball texture from World_01.
			case 0:
				MaxChapter = 1;
				OpenChapterCount = 1;
				ChapOpen = new bool[1];
				ChapOpen[0] = true;
				offset = 0;

				LoadiogCount++;
				TextureBall = null;	
				StartCoroutine(LoadBall("World_01"));
				
				ChapterClass.SetObject(0, CreateBall("World_00_001"));
				ChapterClass.ValiLoop();
				break;
				
			case 1:
				offset = 1;
				// MaxChapter is the highest chapter in the quest table that does not pass
				// openMainChapter; for example, with chapters 1 to 5 and openMainChapter 3, it is
				// 3.
				foreach(KeyValuePair<int, AS_QuestInfo> pair in AS_QuestInfoTable.Instance.questMap)
				{
					if( pair.Value.chapter > MaxChapter && pair.Value.chapter <= AS_GlobalData.Instance.openMainChapter )
					{
						MaxChapter = pair.Value.chapter;	
					}
				}
				
				ChapOpen = new bool[MaxChapter];
				// Marks the chapters that QuestChapterState reports open. ChapOpen is zero-based,
				// so chapter i sits at index i - 1.
				for(int i = 1; i <= MaxChapter ; ++ i)
				{
					if(AS_GlobalData.Instance.QuestChapterState(i))
					{
						ChapOpen[i - 1] = true;
						++ OpenChapterCount;
					}
				}

				LoadiogCount++;
				TextureBall = null;
				StartCoroutine(LoadBall(string.Format("World_{0:D2}", world==0?1:world)));
				
				int realIndex = 0;
				for(int i = 0; i < MaxChapter ; ++ i)
				{
					if(ChapOpen[i])
					{
						// With offset 1, chapter n lands on page n. If only chapters 1 and 3 are
						// open, pages 1 and 3 get World_01_001 and World_01_003.
						ChapterClass.SetObject(i + offset, CreateBall( string.Format("World_{0:D2}", world) +  string.Format("_{0:D3}",i + 1)));
						++realIndex;
					}
				}	
				ChapterClass.ValiLoop();
				break;
			case 2:
				// Page 1 of world 2 always gets World_02_001 before the event chapters are added.
				ChapterClass.SetObject(1, CreateBall( string.Format("World_{0:D2}", world) +  string.Format("_{0:D3}",1)));
				
				List<int> ChapterList = new List<int>();
				foreach(AS_QuestInfo info in AS_GlobalData.Instance.eventList)
				{
					// Without the new quest list, only event chapters 50 and above are kept; with
					// it, grouped quests are skipped instead.
					if(!AS_GlobalData.Instance.newQuestListEnabled && info.chapter < 50)
					{
						continue;
					}

					if(AS_GlobalData.Instance.newQuestListEnabled && info.Group)
					{
						continue;
					}
					
					// Collects each chapter number once, so several events in one chapter make one
					// page, placed at the index equal to that chapter number.
					bool same = false;
					for(int i = 0 ;i < ChapterList.Count ; ++ i)
					{
						if(ChapterList[i] == info.chapter)
						{
							same = true;
							break;
						}
					}
					if(!same)
					{
						ChapterList.Add(info.chapter);
					}
				}
				
				LoadiogCount++;
				TextureBall = null;
				StartCoroutine(LoadBall(string.Format("World_{0:D2}", world==0?1:world)));

				for(int i = 0; i < ChapterList.Count ; ++ i)
				{
					ChapterClass.SetObject(ChapterList[i], CreateBall( string.Format("World_{0:D2}", world) +  string.Format("_{0:D3}",ChapterList[i])));
				}
				ChapterClass.ValiLoop();
				break;
		}
		// World 1 opens scrolled to the last page, which holds its highest open chapter.
		if(world == 1)
		{
			ChapterClass.ForceSetTarget(ChapterClass.GetObjectSize() - 1, false);
		}
	}
	//---------------------------------------------------------------------------------------//
	public GameObject CreateBall(string chapterName)
	{
		// Clones the hidden dummy page and starts two loads: the ball waits on the shared texture,
		// and the name label loads its own bundle and counts toward LoadiogCount.
		GameObject go = (GameObject)GameObject.Instantiate(ChapterDummy);
		go.SetActive(true);
		
		GameObject goBall = go.transform.Find("Ball").gameObject;
		goBall.renderer.enabled = false;
		StartCoroutine(LoadBall(goBall));
		
		GameObject goName = go.transform.Find("Name").gameObject;
		goName.renderer.enabled = false;
		LoadiogCount++;
		StartCoroutine(LoadChapter(goName, chapterName));

		return go;
	}	
	//---------------------------------------------------------------------------------------//
	public void ChapterButtonClick()
	{
		AS_BattleListClass.instance.ChapterButtonClick(ChapterClass.GetCurPageID());
	}
	//---------------------------------------------------------------------------------------//
	private IEnumerator LoadKami(string Name)
	{
		// Waits for any earlier illustration load to finish before reusing wwwKami.
		while(IsLoadingKami)
		{
			yield return null;
		}

		IsLoadingKami = true;

		string url =  Application.persistentDataPath + "/QuestLayer/" + Name + ".unity3d";
        url = "file://" + url;
		while(!Caching.ready)
		{
			yield return null;	
		}
		
		// Whether the bundle goes through Unity's cache depends on LoadFromCache; cached requests
		// use version 1.
		wwwKami = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : wwwKami = new WWW(url);
		yield return wwwKami;

		--LoadiogCount;
		
		GameObject go = BattleChapterLayer.transform.Find("Kami").gameObject;
		MeshRenderer mesh = go.GetComponent<MeshRenderer>();
		
		if(string.IsNullOrEmpty(wwwKami.error) && wwwKami.assetBundle != null)
		{
			if(wwwKami.assetBundle.mainAsset != null)
			{
				mesh.renderer.material.mainTexture = wwwKami.assetBundle.mainAsset as Texture;
			}
			// Unload(false) frees the bundle but keeps the texture already taken from it.
			wwwKami.assetBundle.Unload(false);
		}
		
		wwwKami.Dispose();
		wwwKami = null;
		
		if(mesh.renderer.material.mainTexture == null)
		{
			// Falls back to a texture under Resources/BattleUI with the same name.
			mesh.renderer.material.mainTexture = Resources.Load("BattleUI/" + Name,typeof(Texture)) as Texture;
		}
		
		if(mesh.renderer.material.mainTexture != null)
		{
			go.SetActive(true);
			go.renderer.enabled = true;
			
			GameObject go2 = BattleChapterLayer.transform.Find("Kami2").gameObject;
			mesh = go2.GetComponent<MeshRenderer>();
			if(mesh.renderer.material.mainTexture != null)
			{
				mesh.renderer.material.color = new Color(1, 1, 1, 1);
			}

			// Fades the new illustration in over 0.4 seconds, then fades the old Kami2 copy out
			// over 0.1 seconds, then hides Kami2 and drops its texture.
			UIEffectColor eff = go.GetComponent<UIEffectColor>();
			if(eff != null)
			{
				eff.ColorStart.a = 0;		
				eff.ColorEnd.a = 1;	
				eff.LifeTime = 0.4f;
				eff.ReStart();
				yield return new WaitForSeconds(eff.LifeTime);
			}
			
			// The flag is cleared after the fade-in, so a queued illustration load can start while
			// the old art is still fading out.
			IsLoadingKami = false;
			
			if(mesh.renderer.material.mainTexture != null)
			{
				eff = go2.GetComponent<UIEffectColor>();
				if(eff != null)
				{
					eff.ColorStart.a = 1;
					eff.ColorEnd.a = 0;
					eff.LifeTime = 0.1f;
					eff.ReStart();
					yield return new WaitForSeconds(eff.LifeTime);
				}		
			}
			
			go2.SetActive(false);
			mesh.renderer.material.mainTexture = null;
		}
		else
		{
			IsLoadingKami = false;
		}
	}
	//---------------------------------------------------------------------------------------//	
	private IEnumerator LoadBall(string Name)
	{
		// Unlike LoadKami, this clears its flag as soon as the request finishes, before the
		// texture is assigned.
		while(IsLoadingBall)
		{
			yield return null;
		}

		IsLoadingBall = true;
		
		string url =  Application.persistentDataPath + "/QuestLayer/" + Name + ".unity3d";
        url = "file://" + url;
		while(!Caching.ready)
		{
			yield return null;	
		}
		
		wwwBall = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : wwwBall = new WWW(url);
		yield return wwwBall;

		--LoadiogCount;
		IsLoadingBall = false;
		
		if(string.IsNullOrEmpty(wwwBall.error) && wwwBall.assetBundle != null)
		{
			if(wwwBall.assetBundle.mainAsset != null)
			{
				TextureBall = wwwBall.assetBundle.mainAsset as Texture;
			}
			wwwBall.assetBundle.Unload(false);
		}

		wwwBall.Dispose();
		wwwBall = null;
		
		if(TextureBall == null)
		{
			TextureBall = Resources.Load("BattleUI/" + Name,typeof(Texture)) as Texture;
		}
	}
	//---------------------------------------------------------------------------------------//
	private IEnumerator LoadBall(GameObject go)
	{
		// Polls each frame until LoadBall(string) publishes the world's ball texture. If neither
		// the bundle nor Resources has it, the ball stays hidden.
		while(TextureBall == null)
		{
			yield return null;
		}
		go.renderer.enabled = true;
		MeshRenderer mesh = go.GetComponent<MeshRenderer>();
		mesh.renderer.material.mainTexture = TextureBall;
		mesh.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		
		go.SetActive(true);

		// Fades the ball in from transparent over 0.35 seconds.
		UIEffectColor eff = go.GetComponent<UIEffectColor>();
		if(eff != null)
		{
			eff.ColorStart.a = 0;		
			eff.ColorEnd.a = 1;	
			eff.LifeTime = 0.35f;
			eff.ReStart();
		}
	}
	//---------------------------------------------------------------------------------------//
	private IEnumerator LoadChapter(GameObject go, string Name)
	{
		// Chapter name bundles load one at a time because they share wwwChp.
		while(IsLoadingChapter)
		{
			yield return null;
		}

		IsLoadingChapter = true;
		
		string url =  Application.persistentDataPath + "/QuestLayer/" + Name + ".unity3d";
        url = "file://" + url;
		while(!Caching.ready)
		{
			yield return null;	
		}
		
		wwwChp = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : wwwChp = new WWW(url);
		yield return wwwChp;

		--LoadiogCount;
		IsLoadingChapter = false;
		
		Texture texture = null;
		if(string.IsNullOrEmpty(wwwChp.error) && wwwChp.assetBundle != null)
		{
			if(wwwChp.assetBundle.mainAsset != null)
			{
				texture = wwwChp.assetBundle.mainAsset as Texture;
			}
			wwwChp.assetBundle.Unload(false);
		}
		
		wwwChp.Dispose();
		wwwChp = null;
		
		if(texture == null)
		{
			texture = Resources.Load("BattleUI/" + Name,typeof(Texture)) as Texture;
		}
		
		if(texture != null)
		{
			go.renderer.enabled = true;
			go.GetComponent<MeshRenderer>().renderer.material.mainTexture = texture;
			go.GetComponent<MeshRenderer>().renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		}
		
		// The label is activated and faded in over 0.25 seconds even when no texture was found,
		// though its renderer then stays disabled.
		go.SetActive(true);
		UIEffectColor eff = go.GetComponent<UIEffectColor>();
		if(eff != null)
		{
			eff.ColorStart.a = 0;		
			eff.ColorEnd.a = 1;	
			eff.LifeTime = 0.25f;
			eff.ReStart();
		}
	}
}
