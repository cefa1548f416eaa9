/*
 * Shows a panel that opens vertically, holds, then closes and deactivates itself three seconds
 * after Show. Show resets the timer and flattens the panel. Update scales Y from 0 to 1 over 0.5s,
 * holds until 2.5s, and scales back to 0 by 3.0s.
 */
using UnityEngine;

public class AS_ClearPanel: MonoBehaviour {
	private const float APPEAR_TIME = 0.5f;
	private const float MAX_TIME = 3.0f;
	
	private float DISAPPEAR_START_TIME;
	private float curTime;
	private float scaleY;
	
	void Awake()
	{
		// 2.5 is MAX_TIME minus APPEAR_TIME, so the shrink starts at full height and reaches 0
		// exactly at MAX_TIME.
		DISAPPEAR_START_TIME = 2.5f;
	}
	
	void Start () {
	}
	
	void Update () {
		curTime += Time.deltaTime;
		
		if(curTime < DISAPPEAR_START_TIME)
	  	{
			scaleY = curTime/APPEAR_TIME;
			if(scaleY > 1.0f)
	      	{
				scaleY = 1.0f;
			}
			this.gameObject.transform.localScale = new Vector3(1,scaleY,1);
		}
		else if(curTime < MAX_TIME)
		{
			// At curTime 2.75, scaleY is (3 - 2.75)/0.5 = 0.5.
			scaleY = (MAX_TIME-curTime)/APPEAR_TIME;
			if(scaleY < 0.0f)
	      	{
				scaleY = 0.0f;
			}
			this.gameObject.transform.localScale = new Vector3(1,scaleY,1);
		}
		else
		{
			this.gameObject.SetActive(false);
		}
	}
	
	public void Show()
	{
		this.curTime = 0;
		this.gameObject.transform.localScale = new Vector3(1,0,1);
		this.gameObject.SetActive(true);
	}
}
