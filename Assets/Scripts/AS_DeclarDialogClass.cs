/*
 * A declaration dialog built from a prefab on demand. Show fills its text from regulation entry 7,
 * starts the dialog at 0.2 scale and grows it with UIFadeInOut. ShowButton opens
 * AS_DeclarInfoClass with the same callback. OkButton sends a statistics event, hides the layer
 * and runs the callback, and CloseButton destroys the layer.
 */
using UnityEngine;
using System.Collections;

public class AS_DeclarDialogClass : MonoBehaviour
{	
	public GameObject DeclarDialogLayer;
	private System.Action Callback;
	
	public static AS_DeclarDialogClass instance;
	
	void Awake ()
    {
		instance = this;
    }
	
	void OnDestroy ()
    {
		instance = null;
	}
	
	/// <summary>
	/// Only instantiates the prefab; instance comes from the new object's Awake.
	/// </summary>
	public static void　CreateUI()
	{
		if (instance == null)
		{
			GameObject UIRes = Resources.Load("UIPrefabs/DeclareDialogLayer", typeof(GameObject))as GameObject;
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
			Destroy (instance.DeclarDialogLayer);
			instance = null;
		}
	}
	
	public void Show(System.Action callback)
	{
		DeclarDialogLayer.SetActive(true);
		Callback = callback;
		DeclarDialogLayer.transform.Find("ConfirmText").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(AS_RegulationTable.Instance.Regulation[7],22);
		DeclarDialogLayer.transform.localScale = new Vector3(0.2f,0.2f,1.0f);
		StartCoroutine(ShowEffect());
	}
	
	IEnumerator ShowEffect()
	{
		UIFadeInOut fade = DeclarDialogLayer.GetComponent<UIFadeInOut>();
		fade.ScaleEffect(0.2f, true);
		while(!fade.IsScaleEnd())
		{
			yield return null;
		}
		yield return null;
	}
	
	/// <summary>
	/// Passes the stored callback on, so confirming in the info panel finishes the same flow.
	/// </summary>
	void ShowButton()
	{
		AS_DeclarInfoClass.CreateUI();
		AS_DeclarInfoClass.instance.Show(Callback);
	}
	
	void OkButton()
	{
		if (instance != null)
		{
			AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "tutorialphase2");
			if (DeclarDialogLayer != null) DeclarDialogLayer.SetActive(false);
			if (Callback != null) Callback();
		}
	}
	
/*
*	ボタンタッチ
*/
	public void CloseButton()
	{
		// Destroys the layer rather than only hiding it; AS_DeclarInfoClass.OkButton also calls
		// this to close the dialog.
		if (instance != null && DeclarDialogLayer != null)
		{
			DeclarDialogLayer.SetActive(false);
			Destroy(DeclarDialogLayer);
		}
	}
}
