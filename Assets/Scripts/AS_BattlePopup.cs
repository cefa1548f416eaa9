/*
 * Pops a popup in and out by scaling it on X and Y inside Update. Show starts at scale 0 and grows
 * to 1 over APPEAR_TIME. Hide shrinks from 1 back to 0 over the same time and then deactivates the
 * object. Reset jumps to full size at once.
 */
using UnityEngine;

//--------------------------------------------------------------
public class AS_BattlePopup : MonoBehaviour
{
	//--------------------------------------------------------------
	private const float APPEAR_TIME		= 0.2f;
	private float		curTime			= new float();
	public	float		scaleY			= new float();
	public	bool		isShow			= new bool();
	
	//--------------------------------------------------------------
	private void Update()
	{
		//--------------------------------------------------------------
		// current time
		curTime += Time.deltaTime;
		
		//--------------------------------------------------------------
		// if show
		if ( isShow )
		{
			// animation play
			scaleY = curTime /  APPEAR_TIME;
						
			// scale check
			if ( scaleY > 1.0f )
			{
				scaleY = 1.0f;
			}
			
			// transform setting
			this.gameObject.transform.localScale = new Vector3( scaleY, scaleY, 1);
		}
		else if ( scaleY > 0.0f )
		{
			// Hide sets scaleY to 1, so this branch runs. For example 0.05 s later the scale is
			// 0.75, and past 0.2 s the value drops below zero.
			scaleY = ( APPEAR_TIME - curTime ) /  APPEAR_TIME;
			
			// scale check
			if ( scaleY < 0.0f )
			{
				scaleY = 0.0f;
				
				// Deactivating stops Update, so scaleY stays at 0 and this branch is skipped until
				// Show or Hide is called again.
				this.gameObject.SetActive(false);
			}
			else
			{
				// transform setting
				this.gameObject.transform.localScale = new Vector3( scaleY, scaleY, 1);
			}
		}
	}
	//--------------------------------------------------------------
	public void Reset()
	{
		//--------------------------------------------------------------
		this.gameObject.transform.localScale = new Vector3( 1, 1, 1);
		this.gameObject.SetActive(true);
	}
	
	//--------------------------------------------------------------
	public void Show()
	{
		//--------------------------------------------------------------
		isShow	= true;
		curTime = 0.0f;
		
		// Starting from zero scale keeps the popup from flashing at full size for one frame before
		// Update applies the first step.
		this.gameObject.transform.localScale = new Vector3( 0, 0, 1);
		this.gameObject.SetActive(true);
	}
	
	//--------------------------------------------------------------
	public void Hide()
	{
		//--------------------------------------------------------------
		isShow	= false;
		curTime	= 0.0f;
		scaleY	= 1.0f;
	}
}
