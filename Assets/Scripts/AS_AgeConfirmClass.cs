/*
 * Runs an age check dialog. CreateUI builds the layer hidden, and ShowChooseAge opens the first
 * panel. The two younger choices store 1 or 2 in TypeAge and move to the parental permission
 * panel; confirming there copies TypeAge into AS_GlobalData.AgeConfirm. The older choice stores 3
 * at once. Declining permission leads to the no-confirm panel. Every closing path ends in Hide,
 * which destroys the layer.
 */
using UnityEngine;

public class AS_AgeConfirmClass : MonoBehaviour 
{
	public GameObject AgeConfirmLayer;
	private GameObject ChooseAge;
	private GameObject ParentalPermission;
	private GameObject Limit;
	private GameObject NoConfirm;
	
	int TypeAge;
	
	public static AS_AgeConfirmClass instance;
	
	// Use this for initialization
	void Awake () 
	{
		instance = this;
		
		ChooseAge = AgeConfirmLayer.transform.Find("ChooseAge").gameObject;
		ParentalPermission = AgeConfirmLayer.transform.Find("ParentalPermission").gameObject;
		Limit = AgeConfirmLayer.transform.Find("Limit").gameObject;
		NoConfirm = AgeConfirmLayer.transform.Find("NoConfirm").gameObject;
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public static void CreateUI()
	{
		// A second call while an instance exists builds nothing.
		if(instance == null) {
			GameObject go2 = Resources.Load("UIPrefabs/AgeConfirmLayer", typeof(GameObject)) as GameObject;
			GameObject go3 = Instantiate(go2) as GameObject;
			
			// The MainUI anchor is preferred and keeps the prefab's local position. The plain
			// camera anchor gets z -400. With neither anchor found, the layer stays at the scene
			// root.
			if(GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)") != null)
			{
				go3.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
				go3.transform.localPosition = go2.transform.localPosition;
			}
			else if(GameObject.Find("tk2dCamera/Anchor (MiddleCenter)"))
			{
				go3.transform.parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;
				go3.transform.localPosition = new Vector3(0, 0, -400);
			}
			
			go3.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if(instance != null)
		{
			Destroy(instance.AgeConfirmLayer);
			instance = null;
		}
	}
	
	public void ShowChooseAge()
	{
		AgeConfirmLayer.SetActive(true);
		
		ChooseAge.transform.Find("TextDes").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(9001), 20);
		
		ChooseAge.transform.Find("Text1").GetComponent<TextMesh>().text = ST.sys(9002);
		ChooseAge.transform.Find("Text2").GetComponent<TextMesh>().text = ST.sys(9003);
		ChooseAge.transform.Find("Text3").GetComponent<TextMesh>().text = ST.sys(9004);
		
		ChooseAge.SetActive(true);
		ChooseAge.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, true);
	}
	
	/// <summary>
	/// This does not activate AgeConfirmLayer. It relies on ShowChooseAge having done so first.
	/// </summary>
	public void ShowParentalPermission()
	{
		ParentalPermission.transform.Find("TextDes").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(9005), 20);
		
		ParentalPermission.SetActive(true);
		ParentalPermission.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, true);
	}
	
	/// <summary>
	/// Like ShowParentalPermission, this depends on the layer already being active.
	/// </summary>
	public void ShowNoConfirm()
	{
		NoConfirm.transform.Find("TextDes").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(9006), 20);
		
		NoConfirm.SetActive(true);
		NoConfirm.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, true);
	}
	
	/// <summary>
	/// Unlike the permission panels, this activates the layer itself, so it can open without
	/// ShowChooseAge.
	/// </summary>
	public void ShowLimit()
	{
		AgeConfirmLayer.SetActive(true);
		
		Limit.transform.Find("TextDes").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(9008), 20);
		
		Limit.SetActive(true);
		Limit.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, true);
	}
	
	/// <summary>
	/// The layer is deactivated, then destroyed through DestroyUI, which also clears instance.
	/// </summary>
	public void Hide()
	{
		AgeConfirmLayer.SetActive(false);
		DestroyUI();
	}

	private void ChooseAge13Button()
	{
		//未成年の証明
		TypeAge = 1;
		// TypeAge is stored now and written to the global value only if permission is later
		// confirmed.
		ShowParentalPermission();
		ChooseAge.SetActive(false);
	}
	
	private void ChooseOver13Button()
	{
		//家族の許可
		TypeAge = 2;
		ShowParentalPermission();
		ChooseAge.SetActive(false);
	}
	
	private void ChooseOver20Button()
	{
		//二十歳以上
		AS_GlobalData.Instance.AgeConfirm = 3;
		
		ChooseAge.SetActive(false);
		Hide();
	}
	
	private void ChooseCloseButton()
	{
		Hide();
	}
	
	private void ParentalPermissionButton()
	{
		// If neither younger choice ran first, TypeAge is still 0 and 0 is stored.
		AS_GlobalData.Instance.AgeConfirm = TypeAge;
		Hide();
	}
	
	private void ParentalPermissionCloseButton()
	{
		// Declining permission does not close the dialog; it switches to the no-confirm panel.
		ParentalPermission.SetActive(false);
		ShowNoConfirm();
	}
	
	private void NoConfirmCloseButton()
	{
		Hide();
	}
	
	private void LimitCloseButton()
	{
		Hide();
	}
}
