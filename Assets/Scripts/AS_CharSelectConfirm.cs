using UnityEngine;
using System;

/// <summary>
/// Shows a confirm panel that slides in, keeps the callback from the last Show or ShowSell call,
/// and runs it when confirmed.
/// </summary>
public class AS_CharSelectConfirm : MonoBehaviour
{
	// *** CharSelectConfirm 表示
	public GameObject CharSelectConfirmLayer;
	
	private UIFadeInOut ConfirmFadeInOut;
	private TextMesh	TextMeshMsg;
	private Action ReturnCallBack;

	private GameObject Text2;
	private tk2dTextMesh TextMeshSelect;
	private GameObject OkButton;

	private GameObject SellLayer;
	private tk2dTextMesh TextMeshMoney;

	private GameObject ExpLayer;
	private tk2dTextMesh TextMeshExp;

	private int Count;
	
	
	private void Awake () 
	{
		// UIFadeInOut is looked up on the panel's parent, so the layer needs a parent that carries
		// that component.
		ConfirmFadeInOut = CharSelectConfirmLayer.transform.parent.GetComponent<UIFadeInOut>();		
		
		Text2 = CharSelectConfirmLayer.transform.Find("Text2").gameObject;
		TextMeshSelect = CharSelectConfirmLayer.transform.Find("Count").GetComponent<tk2dTextMesh>();
		OkButton = CharSelectConfirmLayer.transform.Find("OkButton").gameObject;

		SellLayer = CharSelectConfirmLayer.transform.Find("Sell").gameObject;
		TextMeshMoney = SellLayer.transform.Find("Money").GetComponent<tk2dTextMesh>();

		ExpLayer = CharSelectConfirmLayer.transform.Find("Exp").gameObject;
		TextMeshExp = ExpLayer.transform.Find("Exp").GetComponent<tk2dTextMesh>();
	}

	// *** CharSelectConfirm 表示
	public void Show(Action CallBack)
	{
		ReturnCallBack = CallBack;

		CharSelectConfirmLayer.SetActive(true);
		// Hide plays this same move with the 0 and 170 values swapped.
		ConfirmFadeInOut.MoveEffectV(0.0f, 170.0f, 2500.0f, false);

		Text2.SetActive(true);
		OkButton.SetActive(true);
		SellLayer.SetActive(false);
		ExpLayer.SetActive(false);
	}

	public void ShowSell(Action CallBack)
	{
		ReturnCallBack = CallBack;
		
		CharSelectConfirmLayer.SetActive(true);
		ConfirmFadeInOut.MoveEffectV(0.0f, 170.0f, 2500.0f, false);
		
		Text2.SetActive(true);
		// Unlike Show, this mode hides the OK button and shows the sell panel in its place.
		OkButton.SetActive(false);
		SellLayer.SetActive(true);
		ExpLayer.SetActive(false);
	}

	public void Hide()
	{
		// The exit move only plays while the panel is active.
		if (CharSelectConfirmLayer.activeSelf)
			ConfirmFadeInOut.MoveEffectV(170.0f, 0.0f, 2500.0f, false);
	}

	public void HideImmid()
	{
		CharSelectConfirmLayer.SetActive(false);
	}

	public void SetSelect(int select, int max)
	{
		TextMeshSelect.text = select + " / " + max;

		// Kept for ButtonClick: SetSelect(0, 5) shows "0 / 5" and stops the callback from running.
		Count = select;
	}

	public void SetExp(int exp)
	{
		// Show and ShowSell hide this panel, so SetExp must come after them for the value to
		// appear.
		ExpLayer.SetActive(true);

		TextMeshExp.text = exp.ToString();
	}
	
	public void SetMoney(int Money)
	{
		TextMeshMoney.text = Money.ToString();
	}
	
	public void ButtonClick()
	{
		// Count starts at 0, so clicks do nothing until SetSelect passes a nonzero selection.
		if (Count == 0)
			return;

		if (ReturnCallBack != null)
			ReturnCallBack();
	}
}
