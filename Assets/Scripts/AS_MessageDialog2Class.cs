/*
 * A dialog offering upgrade, evolve and sell. Each button hands off to the main button bar and
 * then closes the dialog with a scale-out, and the back button closes it as well. CreateUI
 * instantiates it once under the middle-center anchor, and it stays inactive until Show scales it
 * in.
 */
using UnityEngine;

public class AS_MessageDialog2Class : MonoBehaviour
{
	public static AS_MessageDialog2Class instance;

	UIFadeInOut DlgFadeInOut;
	AS_BackButtonClass BackButtonChecker;
	
	void Awake()
	{
		instance = this;
		
		DlgFadeInOut = gameObject.GetComponent<UIFadeInOut>();
		BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
		}
	
	
	void Start ()
	{
		// Runs the first time the dialog becomes active and fills in system string 102, wrapped at
		// 17.
		transform.Find("Text1").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(102), 17);
		}

	void OnDestroy()
	{
		instance = null;
	}	
	
	void Update () 
	{
		if (BackButtonChecker.IsBackButtonClick(true) == true)
		{
			CloseButtonClick();
		}
	}
	
	public static void CreateUI()
	{
		// Does nothing when an instance already exists.
		if (instance == null) {
			GameObject p = (GameObject) Resources.Load("UIPrefabs/MessageDialog2", typeof(GameObject));
			GameObject go = Instantiate(p)  as GameObject;
			
			go.transform.parent = GameObject.Find("Anchor (MiddleCenter)").transform;
			go.transform.localPosition = p.transform.localPosition;
			go.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if (instance != null) {
			Destroy(instance.gameObject);
			instance = null;
		}
	}
	
	public void Show()
	{
		gameObject.SetActive(true);
		DlgFadeInOut.ScaleEffect(0.2f, false);
	}
	////////////////////////////////////////////////////////////////////////
	/// ボタンイベントハンドラ
	////////////////////////////////////////////////////////////////////////
		
	public void UpgradeClick()
	{
		AS_MainButtonBarClass.instance.ToUpgrade();
		DlgFadeInOut.ScaleHideEffect(false);
	}

	public void EvolveClick()
	{
		AS_MainButtonBarClass.instance.ToEvolve();
		DlgFadeInOut.ScaleHideEffect(false);
	}
	
	public void SellClick()
	{
		AS_MainButtonBarClass.instance.ToSell();
		DlgFadeInOut.ScaleHideEffect(false);
	}
	
	public void CloseButtonClick()
	{
		DlgFadeInOut.ScaleHideEffect(false);
	}
}
