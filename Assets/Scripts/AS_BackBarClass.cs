/*
 * Shared back bar at the top of screens, kept as a single static instance. A screen calls Show,
 * ShowBattle or the title-only Show to park its title under one of three title groups and, for the
 * first two, register a callback. Hide plays a slide-out, after which Update deactivates the bar
 * and drops the callback. While the bar is visible, Update polls the device back key through
 * AS_BackButtonClass and runs the callback, or goes home when only the normal title is shown.
 */
using UnityEngine;
using System;

public class AS_BackBarClass : MonoBehaviour
{
    /// <summary>
    /// Action run when back is pressed; it is null in the normal-title mode.
    /// </summary>
    private Action CallBack;
	
    private UIFadeInOut BackBarFadeInOut;
    private GameObject NormalTitle;
    private GameObject BackBarTitle;
	private GameObject BattleTitle;
    private GameObject TitleDummy;
    private GameObject TitleDummy2;
    private GameObject TitleDummy3;
	private GameObject BattleBarBG;
    private AS_BackButtonClass BackButtonChecker;
	
    /// <summary>
    /// True from FadeOut until Update sees the move end; while it is set, back presses are ignored.
    /// </summary>
    private bool IsFadeOut = false;
    public static AS_BackBarClass instance;
	
    void Awake()
    {
        instance = this;

        BackBarFadeInOut = gameObject.GetComponent<UIFadeInOut>();
        NormalTitle = transform.Find("NormalTitle").gameObject;
        BackBarTitle = transform.Find("BackBarTitle").gameObject;
		BattleTitle = transform.Find("BattleTitle").gameObject;
        TitleDummy = NormalTitle.transform.Find("TitleDummy").gameObject;
        TitleDummy2 = BackBarTitle.transform.Find("TitleDummy").gameObject;
        TitleDummy3 = BattleTitle.transform.Find("TitleDummy").gameObject;
		BattleBarBG = BattleTitle.transform.Find("BG").gameObject;
        BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
    }
	
    void Start()
    {
        // The bar starts hidden until a screen calls one of the Show methods.
        gameObject.SetActive(false);
    }
	
    void OnDestroy()
    {
        instance = null;
    }
	
    void Update()
    {
        if(IsFadeOut)
        {
            if(BackBarFadeInOut.IsMoveEnd())
            {
                IsFadeOut = false;
                // The callback is cleared only here, after the slide ends, so a callback can still
                // run right after Hide is called.
                CallBack = null;
				
                gameObject.SetActive(false);
            }
        }
        else
        {
            if(BackBarTitle.activeSelf || BattleTitle.activeSelf)
            {
                if(BackButtonChecker.IsBackButtonClick())
                {
                    if(CallBack != null)
                    {
                        CallBack();
                    }
                }
            }
            else if (NormalTitle.activeSelf)
            {
                if(BackButtonChecker.IsBackButtonClick())
                {
                    AS_MainButtonBarClass.instance.ToHome();
                }
            }
        }
    }
	
    public static void Show(Action callBack, GameObject title)
    {
        if(instance != null)
        {
            instance.Set(callBack, title);
            instance.gameObject.SetActive(true);
            instance.PopUp();
        }
    }
	
	public static void Show(GameObject title)
	{
		if(instance != null)
		{
			instance.Set(title);
			instance.gameObject.SetActive(true);
			instance.PopUp();
		}
	}
	
	public static void ShowBattle(Action callBack, GameObject title = null)
	{
		if(instance != null)
		{
			instance.SetBattle(callBack, title);
			instance.gameObject.SetActive(true);
			instance.PopUp();
		}
	}
	
    public static void Hide()
    {
        if(instance != null)
        {
            instance.FadeOut();
        }
    }
	
    public static void HideImmid()
    {
        if(instance != null)
        {
            // Skips the slide and clears the callback at once.
            instance.CallBack = null;
            instance.gameObject.SetActive(false);
        }
    }
	
    public void BackButtonClick()
    {
        Hide();
		
        // Hide only starts the slide, so CallBack is still set at this point.
        if(CallBack != null)
        {
            CallBack();
        }
        else
        {
            AS_MainButtonBarClass.instance.ToHome();
        }
    }
	
    public void Set(Action callBack, GameObject title)
    {
        title.SetActive(true);
		
        // The caller's title moves under the back-bar dummy. Callers such as
        // AS_AudioOptionLayer.HideEffect move it back when they hide.
        title.transform.parent = TitleDummy2.transform;
        title.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		
        NormalTitle.SetActive (false);
        BackBarTitle.SetActive (true);
		BattleTitle.SetActive(false);

        IsFadeOut = false;
        CallBack = callBack;
    }
	
    public void Set(GameObject title)
    {
        title.SetActive(true);
		
        title.transform.parent = TitleDummy.transform;
        title.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		
        NormalTitle.SetActive (true);
        BackBarTitle.SetActive (false);
		BattleTitle.SetActive(false);
		
        IsFadeOut = false;
        CallBack = null;
    }
	
	public void SetBattle(Action callBack, GameObject title)
	{
		// title may be null; in that case only the battle group shows and its BG is hidden.
		if(title != null)
		{
			title.SetActive(true);
			
			title.transform.parent = TitleDummy3.transform;
			title.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		}
		
		BattleBarBG.SetActive(title != null);

		NormalTitle.SetActive (false);
		BackBarTitle.SetActive (false);
		BattleTitle.SetActive(true);
		
		IsFadeOut = false;
		CallBack = callBack;
	}
	
    public void PopUp()
    {
        gameObject.SetActive(true);
        BackBarFadeInOut.MoveEffect(-700.0f, 0.0f, UIFadeInOut.DefSpeed, true);
    }
	
    public void FadeOut()
    {
        IsFadeOut = true;
        // Setting IsFadeOut makes Update wait for the move to end before it deactivates the bar.
        BackBarFadeInOut.MoveEffect(0.0f, -700.0f, UIFadeInOut.DefSpeed, false);
    }
	
    public bool HaveCallBack()
    {
        return CallBack != null;
    }
}
