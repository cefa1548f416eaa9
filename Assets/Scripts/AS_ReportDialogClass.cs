using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class AS_ReportDialogClass : MonoBehaviour
{
	public GameObject ReportLayer;	

 	public static AS_ReportDialogClass instance = null;
 	
 	void Awake()
	{
		instance = this;
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
    /// <summary>
    /// UI生成
    /// </summary>
	public static void CreateUI()
	{
		if( instance == null ) {   
		    var obj = Resources.Load( "UIPrefabs/ReportDialogLayer", typeof(GameObject) ) as GameObject;
		    var data = (GameObject)Instantiate( obj );

		    data.transform.parent = GameObject.Find( "tk2dCamera MainUI/Anchor (MiddleCenter)" ).transform;
		    data.transform.localPosition = obj.transform.localPosition;                                              
		    
		    data.SetActive( false );
        }
	}

    /// <summary>
    /// UI破棄
    /// </summary>
	public static void DestroyUI()
	{
		if( instance != null ) {   
			Destroy( instance.ReportLayer );
			instance = null;
		}
	}
    
	// 表示開始
    public void Show()
	{
		ReportLayer.SetActive( true );	
		ReportLayer.transform.Find( "Text" ).GetComponent<TextMesh>().text = StringCommand.LimitMultiLine( AS_RegulationTable.Instance.Regulation[4], 22 );

        var buf = StringCommand.LimitMultiLine( AS_RegulationTable.Instance.Regulation[3], 23 ).Split('\n');

        var ScrollableArea = ReportLayer.transform.Find( "ScrollableArea" ).GetComponent<tk2dUIScrollableArea>();
        var dummy = ScrollableArea.contentContainer.transform.Find("Dummy").gameObject;
        
        GameObject go;
        Vector3 _v = new Vector3();
        for( int i=0; i<buf.Length; i++ ) {
            if( string.IsNullOrEmpty( buf[i] ) ) continue;
            
             go = (GameObject)Instantiate( dummy ); 
             go.transform.parent = dummy.transform.parent;
             go.transform.localScale = dummy.transform.localScale;
		     go.SetActive( true );
            
             go.transform.Find ( "Text" ).GetComponent<TextMesh>().text = buf[i];
             
             _v = dummy.transform.localPosition;
             _v.y -= 0.045f*(i+1);
             go.transform.localPosition = _v;                        
        }
        
        ScrollableArea.ContentLength = ScrollableArea.MeasureContentLength() + 0.025f; 
        
        ReportLayer.transform.localScale = new Vector3(0.2f, 0.2f, 1f);

        switch( AS_ProjectSetting.Instance.localization ) {
            case AS_Localization.JP:
    		    ReportLayer.transform.Find( "ButtonJp" ).gameObject.SetActive( true );
                break;
            default:
    		    ReportLayer.transform.Find( "ButtonTc" ).gameObject.SetActive( true );
                break;
        }
        
		StartCoroutine( ShowEffect() );
	}
	
    private IEnumerator ShowEffect()
    {
        var fade = ReportLayer.GetComponent<UIFadeInOut>();
        fade.ScaleEffect( 0.2f, true );
        while( ! fade.IsScaleEnd() ) yield return null;
    }

    /// <summary>
    /// テルミナスレポート
    /// </summary>
	private void ReportButton()
	{
        Application.OpenURL( ST.sys( 547 ) + "?id=" + AS_GlobalData.Instance.playerData.UID);
	}

    /// <summary>
    /// CSレポート
    /// </summary>
	private void ReportButton2()
	{
	    Application.OpenURL( "http://support.gamesupport.example/csform/" );
	}

    /// <summary>
    /// UID自動コピー
    /// </summary>
	private void CopyButton()
	{
#if UNITY_ANDROID
        //Androidコピー
		AndroidJavaClass UnityClassLocal = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = UnityClassLocal.GetStatic<AndroidJavaObject>("currentActivity");
		activity.Call("runOnUiThread",new AndroidJavaRunnable(() => {
	        AndroidJavaObject clipboard = activity.Call<AndroidJavaObject>("getSystemService","clipboard");
	        AndroidJavaClass ClipData = new AndroidJavaClass("android.content.ClipData");
	        AndroidJavaObject mClipData = ClipData.CallStatic<AndroidJavaObject>("newPlainText", "simple text", AS_GlobalData.Instance.playerData.UID.ToString());
	        clipboard.Call("setPrimaryClip", mClipData);
		}));
#endif
        AS_MessageClass.ShowSys( 713 );
	}
	
    /// <summary>
    /// 閉じる
    /// </summary>
    public void CloseButton()
	{
		ReportLayer.SetActive( false );	
        DestroyUI();
	}
}
