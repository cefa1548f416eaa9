/*
 * Runs the in-battle pause menu, a single instance loaded from a prefab. CreateUI builds it
 * hidden, Show slides in its bars and fades in its backgrounds, and either SetClayDoll or SetItem
 * fills the slots and picks which panel is visible. The back button and the on-screen buttons move
 * the menu between a few states: system options (the audio and battle option layers), a confirm
 * layer, the help page, and closing. On close, WaitHide plays the exit animations, turns the
 * battle UI back on and destroys the menu. The WaitSystem and WaitUI flags make Update ignore
 * input, and stop a second coroutine from starting, while a close sequence runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AS_BattleMenuClass : MonoBehaviour
{
	/// <summary>
	/// Public and never assigned here, so it must be set from outside before Show or any of the
	/// handlers run; only BackHomeButton checks it for null.
	/// </summary>
	public AS_BattleMainClass BattleMain;
	private AS_BackButtonClass BackButtonChecker;

	private GameObject Title;
	private GameObject TitleHelp;
	private GameObject ClayDollLayer;
	private GameObject ItemLayer;
	private GameObject DragLayer;
	private GameObject DragButton;
	
	private UIFadeInOut BackBarFade;
	private UIFadeInOut ClayDollFade;
	private UIFadeInOut ItemFade;
	private UIFadeInOut ButtonFade;
	private UIFadeInOut HelpFade;
	private UIEffectColor BGEff;
	private UIEffectColor NameBGEff;

	private GameObject HelpLayerObj;

	/// <summary>
	/// IsDrag is set by DrogButtonDown and cleared on release, or once Update has acted on a drag.
	/// HaveItem and HaveChar only ever become true in this class, so once a slot has content the
	/// flag stays set.
	/// </summary>
	private bool	IsDrag;
	private bool	HaveItem;
	private bool	HaveChar;

	/// <summary>
	/// WaitSystem covers the closing of the option layers and WaitUI covers the closing of the
	/// menu. While either is set, Update returns before it reads the back button or the drag.
	/// </summary>
	private bool	WaitSystem;
	private bool	WaitUI;
	
	//--------------------------------------------------------------
	public static AS_BattleMenuClass instance = null;
	//--------------------------------------------------------------
	private void Awake()
	{
		// Instance
		instance = this;

		// get
		BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
		// Every lookup uses a fixed child path of the prefab; if a path is missing, Find returns
		// null and the .gameObject or GetComponent access throws during Awake.
		Title = transform.Find("BackBarTitle/Title").gameObject;
		TitleHelp = transform.Find("BackBarTitle/TitleHelp").gameObject;
		ClayDollLayer = transform.Find("ClayDoll").gameObject;
		ItemLayer = transform.Find("Item").gameObject;

		BackBarFade = transform.Find("BackBarTitle").GetComponent<UIFadeInOut>();
		ClayDollFade = transform.Find("ClayDoll").GetComponent<UIFadeInOut>();
		ItemFade = transform.Find("Item").GetComponent<UIFadeInOut>();
		ButtonFade = transform.Find("Button").GetComponent<UIFadeInOut>();
		HelpFade = transform.Find("Help").GetComponent<UIFadeInOut>();

		BGEff = transform.Find("BGButton/ButtonGraphic").GetComponent<UIEffectColor>();
		NameBGEff = transform.Find("Stage/NameBG").GetComponent<UIEffectColor>();

		DragLayer = transform.Find("ScrollButton").gameObject;
		DragButton = DragLayer.transform.Find("DraggableButton").gameObject;
	}

	//--------------------------------------------------------------
	private void Update()
	{
		// Skipping input here keeps a second back press from stacking another close sequence on
		// the one already running.
		if (WaitSystem)
		{
			return;
		}

		if (WaitUI)
		{
			return;
		}

		// back check
		bool backButton = BackButtonChecker.IsBackButtonClick(false);
		if (backButton == true )
		{
			BackButton();
			return;
		}

		//--------------------------------------------------------------
		if ( IsDrag )
		{
			// The drag handle is kept at the origin by DrogButtonUp, so only a drag of more than
			// 150 local units in either direction switches the panel, for example x = -160 gives
			// 160 > 150. IsDrag is cleared first, so one drag starts IconChange only once.
			if ( Math.Abs(DragButton.transform.localPosition.x) > 150 )
			{
				IsDrag = false;
				StartCoroutine(IconChange());
			}
		}
	}

	//--------------------------------------------------------------
	public static void CreateUI()
	{
		//--------------------------------------------------------------
		if ( instance == null )
		{
			// Runs only when no menu exists, so repeated calls do not create duplicates. Setting
			// transform.parent keeps the world position, so the prefab's local position is copied
			// back afterwards, and the clone stays inactive until Show turns it on.
			GameObject targetRes = Resources.Load("UIPrefabs/BattleMenuLayer", typeof(GameObject)) as GameObject;
			GameObject cloneObj = Instantiate(targetRes) as GameObject;
			cloneObj.transform.parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;
			cloneObj.transform.localPosition = targetRes.transform.localPosition;
			cloneObj.SetActive(false);
		}
	}

	//--------------------------------------------------------------
	public static void DestroyUI()
	{
		//--------------------------------------------------------------
		if ( instance != null )
		{
			// Destroy takes effect at the end of the frame, but instance is cleared at once so a
			// CreateUI in the same frame builds a new menu.
			Destroy(instance.gameObject);
			instance = null;

			Resources.UnloadUnusedAssets();	// 사용할 Resource 전체 Unload
		}
	}

	//--------------------------------------------------------------
	void OnDestroy()
	{
		// Also clears the static when the object is destroyed by something other than DestroyUI,
		// for example a scene unload, so CreateUI does not skip creation.
		instance = null;
	}

	//--------------------------------------------------------------
	public void Show()
	{
		// Both panels are switched off here; the next SetClayDoll or SetItem call turns one back
		// on through VailIcon. The back bar slides from -1650 to -550 and the buttons from 1100 to
		// 0, while the background alpha fades from 0 to 0.7 over 0.2 and the name strip from 0 to
		// 0.82.
		Title.SetActive(true);
		TitleHelp.SetActive(false);
		BattleMain.HideHelp();
		gameObject.SetActive(true);

		HelpFade.gameObject.SetActive(false);
		ClayDollLayer.gameObject.SetActive(false);
		ItemLayer.gameObject.SetActive(false);
		BackBarFade.MoveEffect(-1650.0f, -550.0f, UIFadeInOut.DefSpeed, true );		// + 

		ButtonFade.MoveEffect(1100.0f, 0.0f, UIFadeInOut.DefSpeed, true );
		
		BGEff.LifeTime = 0.2f;
		BGEff.ColorStart.a = 0.0f;
		BGEff.ColorEnd.a = 0.7f;
		BGEff.ReStart();

		NameBGEff.LifeTime = 0.07f;
		NameBGEff.ColorStart.a = 0.0f;
		NameBGEff.ColorEnd.a = 0.82f;
		NameBGEff.ReStart();
	}

	//--------------------------------------------------------------
	public void BackBar( GameObject title )
	{
		//--------------------------------------------------------------
		title.SetActive(true);
		// Moves the given title object under the back bar's TitleDummy node and centres it there,
		// so it travels with the back bar's slide effects.
		title.transform.parent = transform.Find("BackBarTitle/TitleDummy");
		title.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
	}

	//--------------------------------------------------------------
	public void BackButton()
	{
		//--------------------------------------------------------------
		// disable
		if ( AS_AudioOptionLayer.instance != null )
		{
			// Order of priority: open option layers close first, then the confirm layer, then the
			// help page, and only after that the menu itself. The WaitSystem check keeps repeated
			// presses from starting WaitSystemHide twice.
			if ( WaitSystem == false )
			{
				WaitSystem = true;
				StartCoroutine(WaitSystemHide());
			}
			return;
		}
		else if ( BattleMain.ConfirmLayer.activeSelf == true )
		{
			BattleMain.ConfirmLayer.GetComponent<UIFadeInOut>().ScaleHideEffect(false);
			return;
		}

		if (HelpFade.gameObject.activeSelf == true)
		{
			// Leaving help replays the same restore steps that WaitSystemHide runs: show Stage,
			// fade in the name strip, restore the normal title and slide the visible panel and the
			// buttons back in.
			HelpFade.ScaleHideEffect(false);
			transform.Find("Stage").gameObject.SetActive(true);
			NameBGEff.LifeTime = 0.07f;
			NameBGEff.ColorStart.a = 0.0f;
			NameBGEff.ColorEnd.a = 0.82f;
			NameBGEff.ReStart();
			Title.SetActive(true);
			TitleHelp.SetActive(false);
			BattleMain.HideHelp();
			BackBarFade.MoveEffect(-1650.0f, -550.0f, UIFadeInOut.DefSpeed, true);
			if (ClayDollLayer.activeSelf == true)
			{
				ClayDollFade.MoveEffect(-1100.0f, 0.0f, UIFadeInOut.DefSpeed, true);
			}
			if (ItemLayer.activeSelf == true)
			{
				ItemFade.MoveEffect(-1100.0f, 0.0f, UIFadeInOut.DefSpeed, true);
			}
			ButtonFade.MoveEffect(1100.0f, 0.0f, UIFadeInOut.DefSpeed, true);
		}
		else
		{
			if (WaitUI == false)
			{
				// BackToGameButton has the same guard, so a key press and a tap cannot both start
				// WaitHide.
				WaitUI = true;
				StartCoroutine(WaitHide());
			}
		}
	}
	//--------------------------------------------------------------
	private IEnumerator WaitSystemHide()
	{
		//--------------------------------------------------------------
		AS_AudioOptionLayer.instance.Hide();
		// Both option layers are told to hide, but the loop waits only on the audio layer, until
		// it reports hidden or has already gone. Then both are destroyed and one more frame passes
		// before the menu is restored.
		AS_BattleOptionClass.instance.Hide();
		BackBarFade.MoveEffect(-550.0f, -1650.0f, UIFadeInOut.DefSpeed, true);								// -

		do
		{
			yield return null;
		}
		while ( AS_AudioOptionLayer.instance != null && AS_AudioOptionLayer.instance.IsHide() == false );
		AS_AudioOptionLayer.DestroyUI();
		AS_BattleOptionClass.DestroyUI();

		yield return null;

		// The flag is cleared before the restore animations begin, so back input is read again
		// while they are still playing.
		WaitSystem = false;
		transform.Find("Stage").gameObject.SetActive(true);
		NameBGEff.LifeTime = 0.07f;
		NameBGEff.ColorStart.a = 0.0f;
		NameBGEff.ColorEnd.a = 0.82f;
		NameBGEff.ReStart();
		Title.SetActive(true);
		TitleHelp.SetActive(false);
		BattleMain.HideHelp();
		BackBarFade.MoveEffect(-1650.0f, -550.0f, UIFadeInOut.DefSpeed, true);		// + 
		if ( ClayDollLayer.activeSelf == true )
		{
			ClayDollFade.MoveEffect(-1100.0f, 0.0f, UIFadeInOut.DefSpeed, true );
		}
		if ( ItemLayer.activeSelf == true )
		{
			ItemFade.MoveEffect(-1100.0f, 0.0f, UIFadeInOut.DefSpeed, true );
		}
		ButtonFade.MoveEffect(1100.0f, 0.0f, UIFadeInOut.DefSpeed, true );
	}

	//--------------------------------------------------------------
	private IEnumerator WaitHide()
	{
		//--------------------------------------------------------------
		BackBarFade.MoveEffect(-550.0f, -1650.0f, UIFadeInOut.DefSpeed, true );
		// Closing runs in stages: slide the bars and panels out, wait for the buttons to finish,
		// then fade the background from 0.7 to 0 over 0.1 and the name strip from 0.82 to 0 over
		// 0.07. Stage is hidden once the name strip has ended, and then the background fade is
		// awaited.
		if ( ClayDollLayer.activeSelf == true )
		{
			ClayDollFade.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, true );
		}
		if ( ItemLayer.activeSelf == true )
		{
			ItemFade.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, true );
		}
		ButtonFade.MoveEffect(0.0f, 1100.0f, UIFadeInOut.DefSpeed, true );

		do
		{
			yield return null;
		}
		while ( ButtonFade.IsMoveEnd() == false );

		BGEff.LifeTime = 0.1f;
		BGEff.ColorStart.a = 0.7f;
		BGEff.ColorEnd.a = 0.0f;
		BGEff.ReStart();

		NameBGEff.LifeTime = 0.07f;
		NameBGEff.ColorStart.a = 0.82f;
		NameBGEff.ColorEnd.a = 0.0f;
		NameBGEff.ReStart();

		do
		{
			yield return null;
		}
		while ( NameBGEff.IsEnd() == false );
		transform.Find("Stage").gameObject.SetActive(false);

		do
		{
			yield return null;
		}
		while ( BGEff.IsEnd() == false );
		// The battle UI is turned back on before the menu destroys itself. WaitUI is never reset
		// because the object does not outlive this sequence.
		BattleMain.EnableBattleUI(true);
		DestroyUI();
	}

	//--------------------------------------------------------------
	public void SystemButton()
	{
		//--------------------------------------------------------------
		// disable
		Title.SetActive(false);
		// Title and TitleHelp both go off, the back bar slides in, and the panels, buttons and
		// Stage leave, so the screen is clear for the two option layers. They are placed at z =
		// -400, and their presence is what routes the next back press into WaitSystemHide.
		TitleHelp.SetActive(false);
		BattleMain.HideHelp();

		BackBarFade.MoveEffect(-1650.0f, -550.0f, UIFadeInOut.DefSpeed, true);
		if ( ClayDollLayer.activeSelf == true )
		{
			ClayDollFade.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, true );
		}
		if ( ItemLayer.activeSelf == true )
		{
			ItemFade.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, true );
		}
		ButtonFade.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, true );
		transform.Find("Stage").gameObject.SetActive(false);

		// audio ui
		
		AS_AudioOptionLayer.CreateUI();
		AS_AudioOptionLayer.instance.Show(new Vector3(0.0f, 0.0f, -400.0f));

		// option
		AS_BattleOptionClass.CreateUI();
		AS_BattleOptionClass.instance.Show(new Vector3(0.0f, 0.0f, -400.0f));
	}

	//--------------------------------------------------------------
	public void HelpButton()
	{
		//--------------------------------------------------------------
		Title.SetActive(false);
		// Shows the help title and help page instead of the menu content. The help panel scales in
		// while Stage and the panels are hidden, and BackButton's help branch reverses every step.
		TitleHelp.SetActive(true);
		BattleMain.ShowHelp();

		BackBarFade.MoveEffect(-1650.0f, -550.0f, UIFadeInOut.DefSpeed, true);		
		if ( ClayDollLayer.activeSelf == true )
		{
			ClayDollFade.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, true );
		}
		if ( ItemLayer.activeSelf == true )
		{
			ItemFade.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, true );
		}
		ButtonFade.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, true );
		transform.Find("Stage").gameObject.SetActive(false);

		HelpFade.gameObject.SetActive(true);
		HelpFade.ScaleEffect(0.2f, 1.15f, 4.0f, true);
	}

	//--------------------------------------------------------------
	public void BackHomeButton()
	{
		//--------------------------------------------------------------
		if ( BattleMain != null )
		{
			BattleMain.BackHome();
		}
	}

	//--------------------------------------------------------------
	public void BackToGameButton()
	{
		//--------------------------------------------------------------
		if (WaitUI == false)
		{
			WaitUI = true;
			StartCoroutine(WaitHide());
		}
	}

	//--------------------------------------------------------------
	public void SetName( string name )
	{
		//--------------------------------------------------------------
		transform.Find("Stage/Name").GetComponent<TextMesh>().text = name;
	}
	/// <summary>
	/// The text key is offset by 500000, so questID 12 reads ST.s(500012).
	/// </summary>
	public void SetName( int questID )
	{
		//--------------------------------------------------------------
		transform.Find("Stage/Name").GetComponent<TextMesh>().text = ST.s( 500000 + questID );
	}

	//--------------------------------------------------------------
	public void SetStage( int stage, int max )
	{
		//--------------------------------------------------------------
		// for message
		transform.Find("Stage/Count").GetComponent<tk2dTextMesh>().text = stage + " / " + max;
	}

	//--------------------------------------------------------------
	public void SetClayDoll( int index, int ClayDoll )
	{
		//--------------------------------------------------------------
		MeshRenderer renderer = transform.Find("ClayDoll/Slot" + index).GetComponent<MeshRenderer>();

		// The renderer is switched off first, so a slot keeps showing nothing until a valid
		// texture is assigned below.
		renderer.renderer.material.shader = Shader.Find("Unlit/Transparent");
		renderer.renderer.enabled = false;

		if ( ClayDoll <= 0 )
		{
			renderer.gameObject.SetActive(false);
		}
		else
		{
			HaveChar = true;

			// Values above 5 are clamped, so 7 loads "CharBox/Box_ClayDoll05"; 1 to 5 give the
			// suffixes 01 to 05.
			if ( ClayDoll > 5 )
			{
				ClayDoll = 5;
			}
			renderer.renderer.material.mainTexture = Resources.Load("CharBox/Box_ClayDoll0" + ClayDoll, typeof(Texture)) as Texture;
			renderer.renderer.enabled = true;
		}

		// VailIcon runs after every slot update, so the panel choice reflects all slots filled so
		// far and restarts the panel's slide-in each time.
		VailIcon();
	}

	//--------------------------------------------------------------
	public void SetItem( int index, int item, int count )
	{
		//--------------------------------------------------------------
		GameObject slot = ItemLayer.transform.Find("Slot" + index).gameObject;

		if ( item <= 0 )
		{
			slot.SetActive(false);
		}
		else
		{
			HaveItem = true;
			AS_ItemDefine v = AS_ItemDataDefine.GetInstance().Find(item);
			// The icon number is zero-padded to four digits, for example icon 7 gives the sprite
			// "Icon0007". A count of 1 or less shows no number.
			slot.GetComponent<tk2dSprite>().SetSprite(string.Format("Icon{0:D4}", v.icon));
			GameObject countObj = slot.transform.Find("Count").gameObject;
			countObj.GetComponent<tk2dTextMesh>().text = count > 1 ? count.ToString() : string.Empty;
		}

		VailIcon();
	}

	//--------------------------------------------------------------
	private void VailIcon()
	{
		//--------------------------------------------------------------
		if ( HaveChar == false && HaveItem == true )
		{
			ItemLayer.SetActive(true);
			ClayDollLayer.SetActive(false);
			ItemFade.MoveEffect(-1100.0f, 0.0f, UIFadeInOut.DefSpeed, true );
		}
		else
		{
			ItemLayer.SetActive(false);
			ClayDollLayer.SetActive(true);
			ClayDollFade.MoveEffect(-1100.0f, 0.0f, UIFadeInOut.DefSpeed, true );
		}

		DragLayer.SetActive( HaveChar == true && HaveItem == true );
	}

	//--------------------------------------------------------------
	public void DrogButtonDown()
	{
		//--------------------------------------------------------------
		if ( ClayDollLayer.activeSelf == true && ClayDollFade.IsMoveEnd() == false )
		{
			return;
		}
		if ( ItemLayer.activeSelf == true && ItemFade.IsMoveEnd() == false )
		{
			return;
		}

		IsDrag = true;
	}
	//--------------------------------------------------------------
	public void DrogButtonUp()
	{
		//--------------------------------------------------------------
		IsDrag = false;
		// Snapping the handle back to the origin is what the 150-unit threshold in Update measures
		// from.
		DragButton.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
	}

	//--------------------------------------------------------------
	public void NextButton()
	{
		//--------------------------------------------------------------
		if ( ClayDollLayer.activeSelf == true && ClayDollFade.IsMoveEnd() == false )
		{
			return;
		}
		if ( ItemLayer.activeSelf == true && ItemFade.IsMoveEnd() == false )
		{
			return;
		}

		// Uses the same mid-slide guard as DrogButtonDown before switching panels.
		StartCoroutine(IconChange());
	}

	//--------------------------------------------------------------
	private IEnumerator IconChange()
	{
		//--------------------------------------------------------------
		if ( ClayDollLayer.activeSelf == true )
		{
			ClayDollFade.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, true );
			do
			{
				yield return null;
			}
			while ( ClayDollFade.IsMoveEnd() == false );

			ClayDollLayer.SetActive(false);
			ItemLayer.SetActive(true);
			ItemFade.MoveEffect(-1100.0f, 0.0f, UIFadeInOut.DefSpeed, true );
		}
		else if ( ItemLayer.activeSelf == true )
		{
			ItemFade.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, true );
			do
			{
				yield return null;
			}
			while ( ItemFade.IsMoveEnd() == false );

			ItemLayer.SetActive(false);
			ClayDollLayer.SetActive(true);
			ClayDollFade.MoveEffect(-1100.0f, 0.0f, UIFadeInOut.DefSpeed, true );
		}
	}
}
//--------------------------------------------------------------
