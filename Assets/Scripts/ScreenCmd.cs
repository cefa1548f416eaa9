/*
 * Static helpers that find the UI tk2dCamera, preferring "tk2dCamera MainUI" over "tk2dCamera",
 * and derive UI-space sizes from its auto-scale mode. ALL returns UI width, UI height, screen
 * width and screen height in one array.
 */
using UnityEngine;

public class ScreenCmd : MonoBehaviour {
	
	public static tk2dCamera Cam(){
		GameObject temp;
		if(temp = GameObject.Find("tk2dCamera MainUI")){
			return temp.GetComponent<tk2dCamera>();
		}else if(temp = GameObject.Find("tk2dCamera")){
			return temp.GetComponent<tk2dCamera>();
		}
		return null;
	}
	
	public static int HightUI(){
		int h = 1920;
		
		GameObject temp;
		tk2dCamera cam;
		if(temp = GameObject.Find("tk2dCamera MainUI")){
			cam = temp.GetComponent<tk2dCamera>();
		}else if(temp = GameObject.Find("tk2dCamera")){
			cam = temp.GetComponent<tk2dCamera>();
		}else{
			// Without a camera the height falls back to 1640, not the 1920 default used when no
			// mode branch matches.
			return 1640;
		}
		
		tk2dCameraResolutionOverride.AutoScaleMode mode =
			cam.CurrentResolutionOverride.autoScaleMode;
		
		if(tk2dCameraResolutionOverride.AutoScaleMode.None == mode)
		{
			float p = cam.CurrentResolutionOverride.scale;
			if( p > 1 ){
				// Reference size divided by scale p, e.g. p = 2 gives 1024 and p = 0.5 gives 2048.
				h = (int)(2048/p);
			}else{
				h = (int)(1024/p);
			}
		}else if(tk2dCameraResolutionOverride.AutoScaleMode.FitWidth == mode){
			// Height that keeps 1080 UI width across the screen, e.g. a 720×1200 pixel screen
			// gives 1800; taller ratios cap at 1920.
			h = Screen.height*1080/Screen.width;
			if( h > 1920 ){
				h = 1920;
			}
		}
		return h;
	}
	
	public static int WidthUI(){
		int w = 1080;
		
		GameObject temp;
		tk2dCamera cam;
		if(temp = GameObject.Find("tk2dCamera MainUI")){
			cam = temp.GetComponent<tk2dCamera>();
		}else if(temp = GameObject.Find("tk2dCamera")){
			cam = temp.GetComponent<tk2dCamera>();
		}else{
			return 1080;
		}
		
		tk2dCameraResolutionOverride.AutoScaleMode mode =
			cam.CurrentResolutionOverride.autoScaleMode;
		
		if(tk2dCameraResolutionOverride.AutoScaleMode.FitVisible == mode)
		{
			// Width that keeps 1920 UI height, e.g. a 1080×1600 pixel screen gives 1296.
			w = Screen.width*1920/Screen.height;
		}
		
		return w;
	}
	
	public static int[] ALL(){
		int[] list = {1080,1920,1080,1920}; 
		
		GameObject temp;
		tk2dCamera cam;
		if(temp = GameObject.Find("tk2dCamera MainUI")){
			cam = temp.GetComponent<tk2dCamera>();
		}else if(temp = GameObject.Find("tk2dCamera")){
			cam = temp.GetComponent<tk2dCamera>();
		}else{
			return list;
		}
		
		tk2dCameraResolutionOverride.AutoScaleMode mode =
			cam.CurrentResolutionOverride.autoScaleMode;
		
		// Indices 2 and 3 hold screen pixels, except that FitVisible replaces index 2 with the UI
		// width below.
		list[2] = Screen.width;
		list[3] = Screen.height;
		
		if(tk2dCameraResolutionOverride.AutoScaleMode.None == mode)
		{
			float p = cam.CurrentResolutionOverride.scale;
			if( p > 1 ){
				list[1] = (int)(2048/p);
			}else{
				list[1] = (int)(1024/p);
			}
		}else if(tk2dCameraResolutionOverride.AutoScaleMode.FitWidth == mode){
			list[1] = Screen.height*1080/Screen.width;
			if( list[1] > 1920 ){
				list[1] = 1920;
			}
		}
		
		if(tk2dCameraResolutionOverride.AutoScaleMode.FitVisible == mode)
		{
			list[2] = Screen.width*1920/Screen.height;
		}
		
		return list;
	}
}
