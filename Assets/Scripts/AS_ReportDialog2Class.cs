/*
 * Drives a report dialog whose edit, dropdown, confirm and complete sub-panels sit under
 * ReportLayer, and ends in a prefilled mail draft opened through Application.OpenURL. The flow
 * runs through Show (edit panel plus confirm text), the dropdown's Type buttons (which set the
 * report type and swap in OKButton), EditOkButton (confirm panel), and RegulationButton, which
 * calls SendReport and then closes. Hide steps back one panel at a time before closing. CreateUI
 * spawns the prefab hidden only while the static instance is null; Awake sets it, and DestroyUI or
 * OnDestroy clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AS_ReportDialog2Class : MonoBehaviour
{
	public GameObject ReportLayer;	
 	public GameObject EditLayer;	
 	public GameObject CompleteLayer;	
 	public GameObject ConfirmLayer;	
 	public GameObject DropDownLayer;	
	
    public bool isDebug;
    
 	public static AS_ReportDialog2Class instance = null;
 	
    private List<GameObject> PreViewList = new List<GameObject>();
	
 	private TextMesh ContentType;
	private string ContentBuf;
 	private TextMesh Content;
    
    private TouchScreenKeyboard keyboard;
 	
 	void Awake()
	{
		instance = this;
		// ReportLayer must be assigned before Awake; these finds overwrite any inspector values
		// for the sub-panels.
		EditLayer = ReportLayer.transform.Find( "EditDialog" ).gameObject;
		CompleteLayer = ReportLayer.transform.Find( "CompleteDialog" ).gameObject;
		ConfirmLayer = ReportLayer.transform.Find( "ConfirmDialog" ).gameObject;
		DropDownLayer = EditLayer.transform.Find( "DropDownMenu" ).gameObject;
		ContentType = EditLayer.transform.Find( "Edit04/Text" ).GetComponent<TextMesh>();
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
		    var obj = Resources.Load( "UIPrefabs/ReportDialog2Layer", typeof(GameObject) ) as GameObject;
		    var data = (GameObject)Instantiate( obj );

		    // Requires the MainUI anchor to exist; there is no fallback anchor here.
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
		EditLayer.SetActive( true );	
        
        // Confirm rows are built once here, while the confirm panel is still inactive.
        LoadConfirmText();
	}

    /// <summary>
    /// 非表示
    /// </summary>
	public void Hide()
	{
		// Back handling: an open dropdown closes first, then the confirm panel returns to edit,
		// and only from the edit panel does the whole dialog close.
		if( DropDownLayer.activeSelf ) {
    		DropDownLayer.SetActive( false );	
    		return;
		}
        if( ConfirmLayer.activeSelf ) {
    		ConfirmLayer.SetActive( false );
    		EditLayer.SetActive( true );	
            return;
        }
        CloseButton();
	}

    /// <summary>
    /// 閉じる
    /// </summary>
    public void CloseButton()
	{
		ReportLayer.SetActive( false );	
        // DestroyUI destroys ReportLayer and clears instance, so the next use needs CreateUI
        // again.
        DestroyUI();
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	public void CancelButton()
	{
		Hide();
	}
	
	/// <summary>
	/// 修正OK確認
	/// </summary>
	public void EditOkButton()
	{
		EditLayer.SetActive( false );	
		ConfirmLayer.SetActive( true );	
        
        var ScrollableArea = ConfirmLayer.transform.Find( "ScrollableArea" ).GetComponent<tk2dUIScrollableArea>();
        // Length is measured here rather than in LoadConfirmText, once the confirm panel is active
        // with its rows in place.
        ScrollableArea.ContentLength = ScrollableArea.MeasureContentLength() + 0.025f; 
	}

	/// <summary>
	/// 規約OK
	/// </summary>
	public void RegulationButton()
	{
		ConfirmLayer.SetActive( false );	
        SendReport();
	}

	/// <summary>
	/// ドロップダウンメニュー表示
	/// </summary>
	public void DropDownButton()
	{
		DropDownLayer.SetActive( true );	
	}

	/// <summary>
	/// ドロップダウンメニュー閉じる
	/// </summary>
	public void DropDownCloseButton()
	{
		DropDownLayer.SetActive( false );	
	}
	
	private void TypeSelect( int i )
	{
		// Picking any type hides OK2Button and shows OKButton, so the edit panel's OK route
		// changes only after a type has been chosen.
		EditLayer.transform.Find( "OKButton" ).gameObject.SetActive( true );	
		EditLayer.transform.Find( "OK2Button" ).gameObject.SetActive( false );	
		// The label is copied from the dropdown's "TypeN" text; for example, Type3Button copies
		// the text of "Type3" into Edit04/Text.
		ContentType.text = DropDownLayer.transform.Find( "Type" + i ).GetComponent<TextMesh>().text;
		DropDownLayer.SetActive( false );	
	}
	
	/// <summary>
	/// タイプ１選択
	/// </summary>
	public void Type1Button()
	{
	    TypeSelect( 1 );
	}
	
	/// <summary>
	/// タイプ２選択
	/// </summary>
	public void Type2Button()
	{
	    TypeSelect( 2 );
	}
	
	/// <summary>
	/// タイプ３選択
	/// </summary>
	public void Type3Button()
	{
	    TypeSelect( 3 );
	}
	
	/// <summary>
	/// タイプ４選択
	/// </summary>
	public void Type4Button()	
	{
	    TypeSelect( 4 );
	}
	
	/// <summary>
	/// タイプ５選択
	/// </summary>
	public void Type5Button()
	{
	    TypeSelect( 5 );
	}
	
	/// <summary>
	/// タイプ６選択
	/// </summary>
	public void Type6Button()
	{
	    TypeSelect( 6 );
	}
	
	/// <summary>
	/// タイプ７選択
	/// </summary>
	public void Type7Button()
	{
	    TypeSelect( 7 );
	}

    /// <summary>
    /// メール作成画面の表示
    /// </summary>
	public void SendReport()
	{  
        var subject = ST.sys(9021);
        // Body lines pair ST.sys labels with player name, UID, OS, device model and the chosen
        // type; the 9024 line has no value after its label.
        var body =  ST.sys(9023) + AS_GlobalData.Instance.playerData.playerName + "\n"
        + ST.sys(9025) + AS_GlobalData.Instance.playerData.UID.ToString() + "\n"
        + "--------------------\n"
        + ST.sys(9022) + SystemInfo.operatingSystem.ToString() + "\n"
        + ST.sys(9024) + "\n"
        + ST.sys(9027) + SystemInfo.deviceModel.ToString() + "\n"
        + ST.sys(9028) + ContentType.text + "\n"
        + "--------------------\n"
        + ST.sys(9029);

	    // Subject and body are URL-escaped so that newlines and spaces survive in the mailto
	    // query.
	    Application.OpenURL("mailto:support@gamesupport.example" + "?subject=" + WWW.EscapeURL(subject) + "&body=" +  WWW.EscapeURL(body));
        
        // The dialog is torn down right after handing off to the mail app.
        CloseButton();              
	}

    /// <summary>
    /// 個人情報の取り扱いをロードする
    /// </summary>
	private void LoadConfirmText()
	{
        // Uses Regulation entry 3 with limit 24. Rows follow the same 0.045-per-index layout, with
        // blank lines leaving gaps.
        var buf = StringCommand.LimitMultiLine( AS_RegulationTable.Instance.Regulation[3], 24 ).Split('\n');

        var ScrollableArea = ConfirmLayer.transform.Find( "ScrollableArea" ).GetComponent<tk2dUIScrollableArea>();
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
	}
}
