/*
 * Audio settings panel with four sliders for main, BGM, SFX and voice volume. Awake copies the
 * stored volumes from AS_GlobalData.Instance into the sliders and their number labels. Each change
 * method writes one slider back to the global data, refreshes its label and, except for voice,
 * applies the value to a live audio target. CreateUI and DestroyUI manage the single instance,
 * while Show and Hide play the slide effect and hand the titles to the back bar.
 */
using UnityEngine;
using System.Collections;

public class AS_AudioOptionLayer : MonoBehaviour
{
	public GameObject MainSlider;
	public GameObject BGMSlider;
	public GameObject SFXSlider;
	public GameObject VoiceSlider;
	
	private GameObject TitleLayer;
	private GameObject Title2Layer;
	private bool WaitFadeOut;
	
	public static AS_AudioOptionLayer instance;
	
	void Awake()
	{
		instance = this;
		TitleLayer = transform.Find("Title").gameObject;
		Title2Layer = transform.Find("Title2").gameObject;
		
		MainSlider = transform.Find("MainVolumeScroll").gameObject;
		BGMSlider = transform.Find("BGMScroll").gameObject;
		SFXSlider = transform.Find("SFXScroll").gameObject;
		VoiceSlider = transform.Find("VoiceScroll").gameObject;
		
		// set the volume control
		MainSlider.GetComponent<tk2dUIScrollbar>().Value = AS_GlobalData.Instance.mainVolume;
		// Each label shows the value times 100, truncated to an int, so 0.756 shows as 75.
		transform.gameObject.transform.Find("Main Text").GetComponent<tk2dTextMesh> ().text = ((int)(AS_GlobalData.Instance.mainVolume * 100)).ToString();
		
		BGMSlider.GetComponent<tk2dUIScrollbar>().Value = AS_GlobalData.Instance.bgmVolume;
		transform.gameObject.transform.Find("BGM Text").GetComponent<tk2dTextMesh> ().text = ((int)(AS_GlobalData.Instance.bgmVolume * 100)).ToString();
		
		SFXSlider.GetComponent<tk2dUIScrollbar>().Value = AS_GlobalData.Instance.sfxVolume;
		transform.gameObject.transform.Find("SFX Text").GetComponent<tk2dTextMesh> ().text = ((int)(AS_GlobalData.Instance.sfxVolume * 100)).ToString();
		
		VoiceSlider.GetComponent<tk2dUIScrollbar>().Value = AS_GlobalData.Instance.voiceVolume;
		transform.gameObject.transform.Find("Voice Text").GetComponent<tk2dTextMesh> ().text = ((int)(AS_GlobalData.Instance.voiceVolume * 100)).ToString();
	}
	
	// change BGM volume
    public void changeBGMVolume()
	{
		AS_GlobalData.Instance.bgmVolume = BGMSlider.GetComponent<tk2dUIScrollbar>().Value;
		transform.gameObject.transform.Find("BGM Text").GetComponent<tk2dTextMesh> ().text = ((int)(AS_GlobalData.Instance.bgmVolume * 100)).ToString();
		// BGM volume goes to the AudioSource on the object named Main Camera.
		GameObject.Find("Main Camera").audio.volume = AS_GlobalData.Instance.bgmVolume;
	}
	
	// change Main volume
    public void changeMainVolume()
	{
		AS_Log.Log( MainSlider.GetComponent<tk2dUIScrollbar>().Value.ToString() );
		AS_GlobalData.Instance.mainVolume = MainSlider.GetComponent<tk2dUIScrollbar>().Value;
		transform.gameObject.transform.Find("Main Text").GetComponent<tk2dTextMesh> ().text = ((int)(AS_GlobalData.Instance.mainVolume * 100)).ToString();
		// AudioListener.volume scales every sound the listener hears, so this acts as the master
		// volume.
		AudioListener.volume = AS_GlobalData.Instance.mainVolume;
	}
	
	// change SFX volume
    public void changeSFXVolume()
	{
		AS_GlobalData.Instance.sfxVolume = SFXSlider.GetComponent<tk2dUIScrollbar>().Value;
		transform.gameObject.transform.Find("SFX Text").GetComponent<tk2dTextMesh> ().text = ((int)(AS_GlobalData.Instance.sfxVolume * 100)).ToString();
		// SFX volume is passed on to tk2dUIAudioManager.
		tk2dUIAudioManager.Instance.Volume(AS_GlobalData.Instance.sfxVolume);  
	}
	
	// change Voice volume
    public void changeVoiceVolume()
    {
		// Voice volume is only stored and shown here; nothing in this class applies it to a
		// source.
		AS_GlobalData.Instance.voiceVolume = VoiceSlider.GetComponent<tk2dUIScrollbar>().Value;
		transform.gameObject.transform.Find("Voice Text").GetComponent<tk2dTextMesh> ().text = ((int)(AS_GlobalData.Instance.voiceVolume * 100)).ToString();
    }
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject original = Resources.Load("UIPrefabs/AudioOptionLayer", typeof(GameObject)) as GameObject;
			GameObject go = (GameObject)Instantiate(original);
			
			GameObject anchor;
			
			// The first anchor path is tried before the second. If neither exists, the panel stays
			// unparented.
			if((anchor = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)")) != null)
			{
				go.transform.parent = anchor.transform;
			}
			else if((anchor = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)")) != null)
			{
				go.transform.parent = anchor.transform;
			}

			// The prefab's local position is copied after parenting, so the panel keeps the same
			// place relative to the anchor.
			go.transform.localPosition = original.transform.localPosition;
			go.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;
		}
	}
	
	public void Show(Vector3 pos)
	{
		transform.localPosition = pos;
		Show();
	}
	
	public void Show()
	{
		AS_BackBarClass.Show(TitleLayer);
		
		if(AS_BattleMenuClass.instance != null)
		{
			// Title2Layer is handed over only when a battle menu exists.
			AS_BattleMenuClass.instance.BackBar(Title2Layer);
		}
		
		gameObject.SetActive(true);
		gameObject.GetComponent<UIFadeInOut>().MoveEffect(1100.0f, 0.0f, UIFadeInOut.DefSpeed, true);
	}
	
	public void Hide()
	{
		// Ignores repeat calls while the hide move is still playing.
		if(WaitFadeOut)
		{
			return;
		}
		
		WaitFadeOut = true;
		
		AS_BackBarClass.Hide();
		
		StartCoroutine(HideEffect());
	}
	
	IEnumerator HideEffect()
	{
		UIFadeInOut fade = gameObject.GetComponent<UIFadeInOut>();
		fade.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, true);
		
		do
		{
			yield return null;
		}
		while(!fade.IsMoveEnd());
		
		WaitFadeOut = false;
		
		gameObject.SetActive(false);
		
		// The back bar and the battle menu reparented these titles. Moving them back under this
		// panel and hiding them makes them ready for the next Show.
		TitleLayer.transform.parent = transform;
		TitleLayer.gameObject.SetActive(false);
		
		Title2Layer.transform.parent = transform;
		Title2Layer.gameObject.SetActive(false);
		
		if(AS_MainButtonBarClass.instance != null)
		{
			AS_MainButtonBarClass.instance.HideComplete();
		}
	}
	
	public bool IsHide()
	{
		// activeSelf turns false only at the end of HideEffect, so the panel still counts as shown
		// while it slides out.
		return !gameObject.activeSelf;
	}
}
