// Stand-in for the 2D Toolkit (tk2d) plug-in's camera and its resolution override: the values
// the game reads, with the screen size of the engine stand-in.
using UnityEngine;

public class tk2dCameraResolutionOverride
{
	public enum AutoScaleMode { None, StretchToFit, FitWidth, FitHeight, FitVisible, Fill, ClosestMultipleOfTwo, PixelPerfect }

	public AutoScaleMode autoScaleMode = AutoScaleMode.FitWidth;
	public float scale = 1f;
}

public class tk2dCamera : MonoBehaviour
{
	private tk2dCameraResolutionOverride resolutionOverride = new tk2dCameraResolutionOverride();
	private float zoomFactor = 1f;

	public tk2dCameraResolutionOverride CurrentResolutionOverride { get { return resolutionOverride; } }
	public Vector2 TargetResolution { get { return new Vector2(Screen.width, Screen.height); } }
	public float ZoomFactor { get { return zoomFactor; } set { zoomFactor = value; } }

	public Camera ScreenCamera
	{
		get
		{
			Camera cam = GetComponent<Camera>();
			return cam != null ? cam : gameObject.AddComponent<Camera>();
		}
	}
}
