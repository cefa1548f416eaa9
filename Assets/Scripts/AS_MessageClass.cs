/*
 * Shows a short message toast. The static Show overloads fill in the text and activate the object,
 * and Update hides it again a little over one second later. Meanwhile the text alpha follows the
 * background's fade.
 */
using UnityEngine;

public class AS_MessageClass : MonoBehaviour {
	private TextMesh TextMesshMsg;
	private UIEffectColor colorEff;
	
	private float WaitTime;
	
	private static AS_MessageClass instance;
	
	void Awake()
	{
		instance = this;
		
		TextMesshMsg = transform.Find("Text").GetComponent<TextMesh>();
		if (transform.Find("BG") != null) {
			colorEff = transform.Find("BG").GetComponent<UIEffectColor>();
		}
		// Starts hidden, so Update only runs while a message is up.
		gameObject.SetActive(false);
	}
	void OnDestroy()
	{
		instance = null;
	}
	
	void Update () {
		WaitTime += Time.deltaTime;
		if(WaitTime > 1.0f){
			gameObject.SetActive(false);
		}
		//Msgフェードアウト処理
		if (colorEff != null) {
			TextMesshMsg.color = new Color(TextMesshMsg.color.r, TextMesshMsg.color.g, TextMesshMsg.color.b, colorEff.GetColor().a);
		}
	}
	
	public static void Show(string msg)
	{
		// Does nothing if no toast exists in the scene.
		if (instance != null) {
			instance.SetMessage(msg);
			instance.Show();
		}
	}
	
	public static void Show(int msgID) {
		if (instance != null) {
			string msg;
			AS_StringTable.Instance.stringMap.TryGetValue(msgID, out msg);
			
			// A missing ID is logged, and the text is still set with a null string.
			if (msg == null) {
				AS_Log.Error("Error load string ID : " + msgID);
			}
			instance.SetMessage(msg);
			instance.Show();
		}
	}
	
	/// <summary>
	/// message title 1300000
	/// </summary>
	public static void ShowSys(int msgID) {
		// For example, ShowSys(5) looks up string 1300005.
		Show(1300000 + msgID);
	}
	
	public void SetMessage(string msg)
	{
		TextMesshMsg.text = StringCommand.LimitMultiLine(msg, 17);
	}
	
	public void Show()
	{
		WaitTime = 0;
		gameObject.SetActive(true);
		
		//Msgフェードイン処理
		if (colorEff != null) {
			colorEff.ColorStart.a = 0;
			colorEff.ColorEnd.a = 1;
			colorEff.LifeTime = 0.1f;
			colorEff.ReStart();
			TextMesshMsg.color = new Color(TextMesshMsg.color.r, TextMesshMsg.color.g, TextMesshMsg.color.b, colorEff.GetColor().a);
		}
	}
		
}
