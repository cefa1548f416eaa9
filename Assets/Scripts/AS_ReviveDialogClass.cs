/*
 * Shows and hides a dialog with a UIFadeInOut scale effect. Cancelling waits for the hide
 * animation to end before deactivating the object.
 */
using UnityEngine;
using System.Collections;

public class AS_ReviveDialogClass : MonoBehaviour {
	// UIFadeInOut
	UIFadeInOut FadeInOut;
	
	void Awake()
	{
		FadeInOut = gameObject.GetComponent<UIFadeInOut>();
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
 	public static AS_ReviveDialogClass instance = null;
 	void OnDestroy()
	{
		instance = null;
	}
 
	private void Show(){
		gameObject.SetActive(true);
		FadeInOut.ScaleEffect( 0.2f, false );
	}
	
	private void Hide(){
	}

	public void CancelButtonClick()
	{
		StartCoroutine( HideEff() );
	}
	
	private IEnumerator HideEff()
	{
		FadeInOut.ScaleHideEffect(false);
		// Deactivation comes last, because disabling the object stops coroutines running on it.
		do {
			yield return null;
		} while( !FadeInOut.IsScaleHideEnd() );
		gameObject.SetActive(false);
	}
	
	public void UseReviveItemButtonClick()
	{
	}
	
	public void UseMagicStoneButtonClick()
	{
	}
	

}
