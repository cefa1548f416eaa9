/*
 * Sets the tk2dCamera zoom from the aspect ratio of its target resolution. It refits whenever that
 * resolution changes. Start caches the camera and fits once, FixedUpdate compares against the last
 * fitted size, and AdjustScale records the size and picks the zoom.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AS_2DCameraFit : MonoBehaviour 
{
	
	private tk2dCamera camera;
	public float lastScreenWidth;
	public float lastScreenHeight;
	
	// Use this for initialization
	void Start () 
	{
		camera = GetComponent<tk2dCamera>();
		AdjustScale();
	}
	
	void FixedUpdate () 
	{
		Vector2 res = camera.TargetResolution;
		
		if(lastScreenWidth != res.x || lastScreenHeight != res.y)
			AdjustScale();
	}
	
	void AdjustScale()
	{
		Vector2 res = camera.TargetResolution;
		
		//オリジナル解像度を記憶しておく
		lastScreenWidth = res.x;
		lastScreenHeight = res.y;
				
		float baseAspect = 0.75f;
				
		float aspect = (float)res.x / (float)res.y;
		
		camera = GetComponent<tk2dCamera>();
		
		AS_Log.Log("aspect: "+aspect);
		
		// A 768 by 1024 target gives 0.75 and a zoom of 1.19; every other ratio gets 1.0.
		if(aspect == baseAspect)
			camera.ZoomFactor = 1.19f;
		else
			camera.ZoomFactor = 1.0f;
	}
}
