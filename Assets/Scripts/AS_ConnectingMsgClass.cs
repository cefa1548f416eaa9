/*
 * Shows a blocking connecting overlay and, on failure, one of two retry layers, all through static
 * methods that create the prefab on demand. While the connecting layer is up, tk2dUIManager input
 * is off; the failure layers turn it back on so their buttons respond. TryAgainButtonClick returns
 * to the connecting state and runs the retry callback, while CancelButtonClick hides everything
 * and runs the cancel callback. HideImmediately, CancelButtonClick and OnDestroy turn input back
 * on.
 */
using UnityEngine;

//　通信待ちメッセージ
public class AS_ConnectingMsgClass : MonoBehaviour
{
	private GameObject FailLayer;
	private GameObject FailLayer2;
	private UIFadeInOut FailUIFadeInOut;
	private UIFadeInOut FailUIFadeInOut2;
	private GameObject Connecting;
	private bool	HideState = false;
	private float	HideTime = 0.2f;
	private System.Action retryCallback;
	private System.Action cancelCallback;
	
	public static AS_ConnectingMsgClass instance;
	
	void Awake ()
	{
		instance = this;	
		Connecting = transform.Find("MainLayer").gameObject;
		FailLayer = transform.Find("FailLayer").gameObject;
		FailLayer2 = transform.Find("FailLayer2").gameObject;
		FailUIFadeInOut = FailLayer.GetComponent<UIFadeInOut>();
		FailUIFadeInOut2 = FailLayer2.GetComponent<UIFadeInOut>();	
		// Hides itself at once, so creating the UI does not show it; both failure layers get the
		// same text, wrapped by LimitMultiLine with a limit of 16.
		gameObject.SetActive(false);
		string str = StringCommand.LimitMultiLine(ST.sys(10),16);
		FailLayer.transform.Find("Text").GetComponent<TextMesh>().text = str;
		FailLayer2.transform.Find("Text").GetComponent<TextMesh>().text = str;
	}
	
	void OnDestroy ()
	{
		instance = null;
		if (tk2dUIManager.Instance != null)
			tk2dUIManager.Instance.InputEnabled = true;
	}
	
	public static void CreateUI()
	{
		if (instance == null)
		{
			GameObject UIRes = Resources.Load("UIPrefabs/MessageConnect", typeof(GameObject))as GameObject;
			GameObject ui = Instantiate(UIRes)as GameObject;
			ui.transform.parent = GameObject.Find("Anchor (MiddleCenter)").transform;
			ui.transform.localPosition = UIRes.transform.localPosition;
			ui.SetActive(false);
		}
	}
	
	/// <summary>
	/// When CreateUI has to run first, this relies on the new object's Awake having set instance.
	/// </summary>
	public static void Show()
	{
		if (instance == null)
			CreateUI();
		
		instance.HideState = false;
		instance.HideTime = 0.25f;
		instance.gameObject.SetActive(true);
		instance.Connecting.SetActive(true);
		instance.FailLayer.SetActive(false);
		instance.FailLayer2.SetActive(false);

		if (tk2dUIManager.Instance != null)
			tk2dUIManager.Instance.InputEnabled = false;
	}	
	
	public static void Show(Vector3 pos)
	{
		Show ();
		instance.transform.localPosition = pos;
	}

	/// <summary>
	/// Places the connecting layer 250 units below half of a computed height. FitHeight gives 1920,
	/// so y = 960 - 250 = 710. Mode None with scale 2 gives 2048/2 = 1024, and scale 0.5 gives
	/// 1024/0.5 = 2048. Any other mode on a 750x1334 screen gives 1334*1080/750 = 1920 in integer
	/// math, capped at 1920.
	/// </summary>
	public static void AnchorTop()
	{
		int height = 0;
		switch(GameObject.Find("tk2dCamera").GetComponent<tk2dCamera>().CurrentResolutionOverride.autoScaleMode)
		{
		case tk2dCameraResolutionOverride.AutoScaleMode.FitHeight:
			height = 1920;
			break;
		case tk2dCameraResolutionOverride.AutoScaleMode.None:
			float scale = GameObject.Find("tk2dCamera").GetComponent<tk2dCamera>().CurrentResolutionOverride.scale;
			if (scale > 1)
				height = (int)((2048f / scale));
			else
				height = (int)((1024f / scale));
			break;
		default:
			height = Screen.height * 1080 / Screen.width;
			if (height > 1920)
				height = 1920;
			break;
		}
		instance.Connecting.transform.localPosition = new Vector3(0, height*0.5f - 250f, 0);
	}
	
	public static void hide()
	{
		if (instance != null)
		{
			HideImmediately();
		}
	}
	
	public static void HideImmediately()
	{
		if (instance != null)
		{
			instance.HideState = false;
			instance.gameObject.SetActive(false);
			if (tk2dUIManager.Instance != null)
				tk2dUIManager.Instance.InputEnabled = true;
		}
	}
	
	/// <summary>
	/// The two-callback variant shows FailLayer and keeps the cancel action; input is turned back
	/// on so its buttons respond.
	/// </summary>
	public static void ReConnecting(System.Action _retryCallback, System.Action _cancelCallback)
	{
		if (instance == null)
			CreateUI();
		if (instance != null)
		{
			instance.retryCallback = _retryCallback;
			instance.cancelCallback = _cancelCallback;
			instance.gameObject.SetActive(true);
			instance.FailLayer.SetActive(true);
			instance.Connecting.SetActive(false);
			instance.FailUIFadeInOut.ScaleEffect(0.1f, false);
		}
		if (tk2dUIManager.Instance != null)
			tk2dUIManager.Instance.InputEnabled = true;
	}
	
	/// <summary>
	/// The retry-only variant shows FailLayer2 and clears any earlier cancel callback.
	/// </summary>
	public static void ReConnecting(System.Action _retryCallback)
	{
		if (instance == null)
			CreateUI();
		if (instance != null)
		{
			instance.retryCallback = _retryCallback;
			instance.cancelCallback = null;
			instance.gameObject.SetActive(true);
			instance.FailLayer2.SetActive(true);
			instance.Connecting.SetActive(false);
			instance.FailUIFadeInOut2.ScaleEffect(0.1f, false);
		}
		if (tk2dUIManager.Instance != null)
			tk2dUIManager.Instance.InputEnabled = true;
	}

	/// <summary>
	/// Hides both failure layers because either variant may be showing, then blocks input again
	/// before running the retry.
	/// </summary>
	public void TryAgainButtonClick()
	{
		FailLayer.SetActive(false);
		FailLayer2.SetActive(false);
		Connecting.SetActive(true);
		if (tk2dUIManager.Instance != null)
			tk2dUIManager.Instance.InputEnabled = false;
		if (retryCallback != null)
			retryCallback();
	}
	
	/// <summary>
	/// Resets to the connecting layout with the failure layers off, so the object is in its
	/// starting state while inactive.
	/// </summary>
	public void CancelButtonClick()
	{
		gameObject.SetActive(false);
		FailLayer.SetActive(false);
		FailLayer2.SetActive(false);
		Connecting.SetActive(true);
		if (tk2dUIManager.Instance != null)
			tk2dUIManager.Instance.InputEnabled = true;
		if (cancelCallback != null)
			cancelCallback();
	}
	
	/// <summary>
	/// True while any layer is up, because the failure layers also keep the whole object active.
	/// </summary>
	public bool IsConnection()
	{
		return gameObject.activeSelf;
	}
}
