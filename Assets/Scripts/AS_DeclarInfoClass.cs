/*
 * Shows the declaration details in a scrollable list. Show wraps regulation entry 0 into lines,
 * clones a hidden Dummy row for each line and sizes the scroll area, then grows the panel from 0.2
 * scale. OkButton also closes AS_DeclarDialogClass's layer before hiding itself and running the
 * callback that dialog handed over.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_DeclarInfoClass : MonoBehaviour
{
	public GameObject DeclareInfoLayer;
	private System.Action Callback;
	
	public static AS_DeclarInfoClass instance;
	
	void Awake ()
    {
		instance = this;
    }
	
	void OnDestroy ()
    {
		instance = null;
	}
	
	public static void　CreateUI()
	{
		if (instance == null)
		{
			GameObject UIRes = Resources.Load("UIPrefabs/DeclareInfoLayer", typeof(GameObject))as GameObject;
			GameObject ui = Instantiate(UIRes)as GameObject;
			ui.transform.parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;
			ui.transform.localPosition = UIRes.transform.localPosition;
			ui.SetActive(false);
		}
	}
	
	public static void　DestroyUI()
	{
		if (instance != null)
		{
			Destroy (instance.DeclareInfoLayer);
			instance = null;
		}
	}
	
	public void Show(System.Action callback)
	{
		DeclareInfoLayer.SetActive(true);
		Callback = callback;
		DeclareInfoLayer.transform.Find("ConfirmText").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(AS_RegulationTable.Instance.Regulation[2],22);
		// The text is wrapped by LimitMultiLine with a limit of 23, then split into one string per
		// row.
		string[] textArray =StringCommand.LimitMultiLine(AS_RegulationTable.Instance.Regulation[0],23).Split('\n');
		tk2dUIScrollableArea scrollArea = DeclareInfoLayer.transform.Find ("ScrollableArea").GetComponent<tk2dUIScrollableArea>();
		GameObject prefab = scrollArea.contentContainer.transform.Find("Dummy").gameObject;
		GameObject dummy;
		Vector3 pos = new Vector3();
		for (int i = 0; i < textArray.Length; i++)
		{
			// A blank line makes no row but still advances i, which leaves a gap: for rows a,
			// blank, b, row a sits 0.045 below the Dummy and row b 0.135 below it.
			if (string.IsNullOrEmpty(textArray[i]))
				continue;
			dummy = (GameObject) Instantiate (prefab);
			dummy.transform.parent = prefab.transform.parent; //親のローカルに入る
			dummy.transform.localScale = prefab.transform.localScale;
			dummy.SetActive(true);
			dummy.transform.Find("Text").GetComponent<TextMesh>().text = textArray[i];
			pos = prefab.transform.localPosition;
			pos.y -= 0.045f * (i + 1);
			dummy.transform.localPosition = pos;
		}
		// Adds 0.025 below the measured rows as extra scroll length.
		scrollArea.ContentLength = scrollArea.MeasureContentLength() + 0.025f;
		DeclareInfoLayer.transform.localScale = new Vector3(0.2f,0.2f,1.0f);
		
		StartCoroutine(ShowEffect());
	}
	
	IEnumerator ShowEffect()
	{
		UIFadeInOut fade = DeclareInfoLayer.GetComponent<UIFadeInOut>();
		fade.ScaleEffect(0.2f, true);
		while(!fade.IsScaleEnd())
		{
			yield return null;
		}
		yield return null;
	}
	
/*
*	ボタンタッチ
*/
	void OkButton()
	{
		if (instance != null)
		{
			AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "tutorialphase2");
			// Needs AS_DeclarDialogClass.instance to exist, as it does when this panel was opened
			// from that dialog.
			AS_DeclarDialogClass.instance.CloseButton();
			if (DeclareInfoLayer != null) DeclareInfoLayer.SetActive(false);
			if (Callback != null) Callback();
		}
	}
	
	
	void CloseButton()
	{
		if (instance != null && DeclareInfoLayer != null)
		{
			DeclareInfoLayer.SetActive(false);
			Destroy(DeclareInfoLayer);
		}
	}
}
