/*
 * Runs a panel of three link buttons. Awake caches the title and each button's UIFadeInOut and
 * calls FB.Init, whose SetInit callback turns the component back on. Show hands the title to
 * AS_BackBarClass, loads a sprite collection from an asset bundle, skins the buttons with it and
 * slides them in. Hide slides them out, waits for the last one, puts the title back and calls
 * AS_MainButtonBarClass.HideComplete. The static instance set in Awake is how CreateUI and
 * DestroyUI tell whether the panel exists.
 */
using UnityEngine;
using System.Collections;

public class AS_CommunicationClass : MonoBehaviour
{
	public GameObject	CommunicationLayer;
	private GameObject	TitleLayer;
	/// <summary>
	/// Index order matters: buttons move in order 0 to 2, and ShowHide waits on index 2 because it
	/// starts last.
	/// </summary>
	private UIFadeInOut[] CommFadeInOut = new UIFadeInOut[3];
	public tk2dSpriteCollectionData Collection;
	private WWW wwwCollection;
	
	private bool	WaitHide = false;
	
	public static AS_CommunicationClass instance;
	
	void Awake ()
    {
		instance = this;
		TitleLayer = CommunicationLayer.transform.Find("Title").gameObject;
		CommFadeInOut[0] = CommunicationLayer.transform.Find("ObmeRoButton").GetComponent<UIFadeInOut>();
		CommFadeInOut[1] = CommunicationLayer.transform.Find("TwtButton").GetComponent<UIFadeInOut>();
		CommFadeInOut[2] = CommunicationLayer.transform.Find("FAQButton").GetComponent<UIFadeInOut>();
		
		// Stays disabled until SetInit runs from the FB.Init callback.
		enabled = false;
		FB.Init(SetInit, OnHideUnity);
    }
	
	void OnDestroy ()
    {
		if (wwwCollection != null)
			wwwCollection.Dispose();
		wwwCollection = null;
		instance = null;
	}
	
	/// <summary>
	/// Only instantiates the prefab; instance is assigned by the new object's Awake, so a later
	/// call does nothing.
	/// </summary>
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject UIRes = Resources.Load("UIPrefabs/CommunicationLayer", typeof(GameObject))as GameObject;
			GameObject ui = Instantiate(UIRes)as GameObject;
			ui.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			ui.transform.localPosition = UIRes.transform.localPosition;
			ui.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if (instance != null)
		{
			// Clears instance at once because Destroy takes effect only at the end of the frame,
			// so a CreateUI in the same frame builds a new panel.
			Destroy(instance.CommunicationLayer);
			instance = null;
		}
	}
	
	public void Show()
	{
		AS_BackBarClass.Show(TitleLayer);
		CommunicationLayer.SetActive(true);
		StartCoroutine(ShowEffect());
	}

	IEnumerator ShowEffect()
	{
		yield return StartCoroutine(LoadCollection());
		
		CommunicationLayer.transform.Find("ObmeRoButton/ButtonGraphic").GetComponent<tk2dSprite>().SetSprite(Collection, "sitebanner_official");
		CommunicationLayer.transform.Find("TwtButton/ButtonGraphic").GetComponent<tk2dSprite>().SetSprite(Collection, "Twitter_official");
		CommunicationLayer.transform.Find("FAQButton/ButtonGraphic").GetComponent<tk2dSprite>().SetSprite(Collection, "FAQ");
		
		// Each button starts 0.1 s after the previous one, so the three slide in staggered.
		for (int i = 0; i < CommFadeInOut.Length; i++)
		{
			CommFadeInOut[i].MoveEffect(1100.0f, 0.0f, UIFadeInOut.DefSpeed, true);
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	public void Hide()
	{
		AS_BackBarClass.Hide();
		// WaitHide blocks a second hide animation until the running one finishes; meanwhile Hide
		// calls only hide the back bar.
		if(!WaitHide)
		{
			WaitHide = true;
			StartCoroutine(ShowHide());
		}
	}
	
	IEnumerator ShowHide()
	{
		for (int i = 0; i < CommFadeInOut.Length; i++)
		{
			CommFadeInOut[i].MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, false);
			yield return new WaitForSeconds(0.1f);
		}
		
		// The last button started last, so once its move ends all three have finished.
		do
		{
			yield return null;
		}
		while(!CommFadeInOut[CommFadeInOut.Length-1].IsMoveEnd());
		
		// Puts the title back under CommunicationLayer and leaves it inactive, so it goes with the
		// layer on Destroy and stays hidden until the next Show.
		TitleLayer.transform.parent = CommunicationLayer.transform;
		TitleLayer.SetActive(false);
		
		WaitHide = false;
		CommunicationLayer.SetActive(false);
		AS_MainButtonBarClass.instance.HideComplete();
	}
	
	void SetInit()
	{	
		AS_Log.Log("SetInit");
		enabled = true;
		if (FB.IsLoggedIn)
		{
			AS_Log.Log("Already logged in");
			OnLoggedIn();
		}
	}
	
	/// <summary>
	/// Freezes game time (timeScale 0) while the game is reported hidden and restores normal speed
	/// when it is shown.
	/// </summary>
	void OnHideUnity (bool isGameShown)
	{
		AS_Log.Log("OnHideUnity");
		if (!isGameShown)
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1;
		}
	}
	
	void LoginCallback(FBResult result)
	{	
		AS_Log.Log("LoginCallback " + result.Text);
		
		if (FB.IsLoggedIn)
		{
			OnLoggedIn();
		}
	}

	void OnLoggedIn()
	{
		AS_Log.Log("Logged in. ID: " + FB.UserId);
	}

/*
*	ボタンタッチ
*/
	public void FbButton()
	{
	}
	
	public void GpButton()
	{
	}

	
	public void TwtButton()
	{
		Application.OpenURL(ST.sys(540));
	}
	
	public void HomePageButton()
	{
		Application.OpenURL(ST.sys(538)+"?id="+AS_GlobalData.Instance.playerData.UID);
	}
	
	public void FAQButton()
	{
		Application.OpenURL(ST.sys(539));
	}

	public void GRTWButton()
	{
	}

	public void WikiButton()
	{
	}

	/// <summary>
	/// Loads the bundle at persistentDataPath/Other/CommunicationCollection.unity3d into
	/// Collection, through Unity's cache with version 1 when LoadFromCache is set and directly
	/// otherwise.
	/// </summary>
	IEnumerator LoadCollection()
	{
		string assetUrl = "file://" + Application.persistentDataPath + "/Other/CommunicationCollection.unity3d";

		if (AS_GlobalData.Instance.LoadFromCache)
		{
			// LoadFromCacheOrDownload needs the cache to be ready, so this waits frame by frame.
			while (!Caching.ready)
				yield return null;
		}
		
		wwwCollection = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(assetUrl, 1) : new WWW(assetUrl);
		
		yield return wwwCollection;
		
		if (!string.IsNullOrEmpty(wwwCollection.error))
		{
			AS_Log.Error("Error or time out : " + wwwCollection.error );
			Collection = null;
		}
		else if (wwwCollection.assetBundle != null)
		{
			Collection = ((GameObject)wwwCollection.assetBundle.mainAsset).GetComponent<tk2dSpriteCollectionData>();
			wwwCollection.assetBundle.Unload(false);	//プレハブと同じメモリを参照するのでアンロードさせない
		}
		// Disposes and nulls the request so OnDestroy does not dispose it a second time.
		wwwCollection.Dispose();
		wwwCollection = null;
	}

}
