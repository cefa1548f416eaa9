/*
 * Loads a terms layer prefab under a tk2d camera anchor and fills its scroll area with one text
 * row per wrapped line of a chosen AS_RegulationTable entry. CreateUI spawns the layer hidden. One
 * of the Show methods then activates it, shrinks it to 0.2 and runs ShowEffect, which waits for
 * the UIFadeInOut scale animation before building rows. The static instance is set in Awake and
 * cleared by OnDestroy or DestroyUI, and CreateUI does nothing while it is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_RegulationClass : MonoBehaviour
{
	public GameObject RegulationLayer;	

 	public static AS_RegulationClass instance = null;
 	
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
		// Guard so that a second call while a layer exists spawns nothing.
		if( instance == null ) {
		    var obj = Resources.Load( "UIPrefabs/RegulationLayer", typeof(GameObject) ) as GameObject;
		    var data = (GameObject)Instantiate( obj );
		    
		    // The MainUI anchor is preferred and keeps the prefab's local position; the plain
		    // camera anchor is used otherwise, at z -300. If neither anchor exists, the layer
		    // stays unparented.
		    if( GameObject.Find( "tk2dCamera MainUI/Anchor (MiddleCenter)" ) != null ) {
			    data.transform.parent = GameObject.Find( "tk2dCamera MainUI/Anchor (MiddleCenter)" ).transform;
		        data.transform.localPosition = obj.transform.localPosition;                                              
            }
		    else if( GameObject.Find( "tk2dCamera/Anchor (MiddleCenter)" ) != null ) {
			    data.transform.parent = GameObject.Find( "tk2dCamera/Anchor (MiddleCenter)" ).transform;
		        data.transform.localPosition = new Vector3(0, 0, -300);                                              
            }
		    
		    // Spawned hidden; a Show method activates it later.
		    data.SetActive( false );
        }
	}

    /// <summary>
    /// UI破棄
    /// </summary>
	public static void DestroyUI()
	{
		if( instance != null ) {   
			Destroy( instance.RegulationLayer );
			instance = null;
		}
	}
	
	/// <summary>
	/// 利用規約
	/// </summary>
	public void ShowRegulation()
	{
		RegulationLayer.SetActive( true );	
        RegulationLayer.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
		StartCoroutine( ShowEffect( 0 ) );
	}
	
	/// <summary>
	/// 課金利用規約
	/// </summary>
	public void ShowRegulationShopping()
	{
		RegulationLayer.SetActive( true );	
        RegulationLayer.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
        // Shop terms use entry 6 on the iPhone player and entry 5 elsewhere; the same index also
        // picks the title child.
        if( Application.platform == RuntimePlatform.IPhonePlayer ) {
		    StartCoroutine( ShowEffect( 6 ) );
        } else {
		    StartCoroutine( ShowEffect( 5 ) );
        }
	}

	
	/// <summary>
	/// 著作権表示
	/// </summary>
	public void ShowCopyright()
	{
		RegulationLayer.SetActive( true );	
        RegulationLayer.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
		StartCoroutine( ShowEffect( 1 ) );
	}

	
	
	private IEnumerator ShowEffect( int index )
	{
        
	    // index chooses both the "BG/TitleN" child shown here and the Regulation[index] text
	    // below, so table entries and title children must line up.
	    RegulationLayer.transform.Find( "BG/Title" + index ).gameObject.SetActive( true );
	    
        var fade = RegulationLayer.GetComponent<UIFadeInOut>();
        fade.ScaleEffect( 0.2f, true );
        while( ! fade.IsScaleEnd() ) yield return null;
        // Waits one extra frame after the scale ends before building rows.
        yield return null;                                
        var buf = StringCommand.LimitMultiLine( AS_RegulationTable.Instance.Regulation[index], 23 ).Split('\n');

        var ScrollableArea = RegulationLayer.transform.Find( "ScrollableArea" ).GetComponent<tk2dUIScrollableArea>();
        var dummy = ScrollableArea.contentContainer.transform.Find("Dummy").gameObject;
        
        Vector3 _v = new Vector3();
        // Rows are clones of the hidden Dummy, placed 0.045 below it per line index. Blank lines
        // are skipped but still use up their index, leaving a gap; for example, line i=2 lands at
        // dummy.y - 0.135.
        for( int i=0; i<buf.Length; i++ ) {
            if( string.IsNullOrEmpty( buf[i] ) ) continue;
            
            var go = (GameObject)Instantiate( dummy ); 
            go.transform.parent = dummy.transform.parent;
            go.transform.localScale = dummy.transform.localScale;
		    go.SetActive( true );
            
            go.transform.Find ( "Text" ).GetComponent<TextMesh>().text = buf[i];
            
            _v = dummy.transform.localPosition;
            _v.y -= 0.045f*(i+1);
            go.transform.localPosition = _v;                        
        }
        
        // Content length is measured only after all rows exist, plus a 0.025 margin.
        ScrollableArea.ContentLength = ScrollableArea.MeasureContentLength() + 0.025f; 
    }

    public void CloseButton()
	{
		RegulationLayer.SetActive( false );	
		// Hides and destroys the layer; the instance field is cleared only by OnDestroy or
		// DestroyUI.
		Destroy( RegulationLayer );
	}
}
