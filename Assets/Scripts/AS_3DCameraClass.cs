/*
 * Fits this camera's viewport to the screen shape and can shake the camera. FixedUpdate refits
 * when the screen size changes. Shake starts a one-second jitter around the position stored in
 * Start, and Update restores that position when the jitter ends.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AS_3DCameraClass : MonoBehaviour 
{
	
	private Camera camera;
	public float lastScreenWidth;
	public float lastScreenHeight;
	
	
	private Vector3 originalPos;
	private bool isShaking = false;
	private float shakeAmount = 1.0f;
	private float shakeDecay = 0.002f;
	private float shakeTime = 1.0f;
	private readonly float MAX_SHAKE_TIME = 1.0f;
	
	
	void Start () 
	{
		originalPos = transform.position;
		AdjustScale();
	}
	
	void Update()
	{
		//揺れ
		if(isShaking)
		{
			shakeTime += Time.deltaTime;
			// The jitter lasts MAX_SHAKE_TIME seconds after the last Shake call. Calling Shake
			// again restarts the timer.
			if(shakeTime > MAX_SHAKE_TIME)
			{
				isShaking = false;
				gameObject.transform.position = originalPos;
				return;
			}
			gameObject.transform.position = originalPos + Random.insideUnitSphere * shakeAmount;
			shakeAmount -= shakeDecay * Time.deltaTime;
		}
	}
	
	
	void FixedUpdate () 
	{
		if(lastScreenWidth != Screen.width || lastScreenHeight != Screen.height)
			AdjustScale();
	}
	
	
	
	///<summary>
	///カメラを揺らす
	///</summary>
	///<param name="amount">ゆれる大きさ</param>
	public void Shake(float amount)
	{
		shakeAmount = amount;
		// The amount drops by half its starting value each second. For example, Shake(2) decays at
		// 1 per second and ends near 1.
		shakeDecay = shakeAmount * 0.5f;
		isShaking = true;
		shakeTime = 0;
	}
		
	void AdjustScale()
	{
		//オリジナル解像度を記憶しておく
		lastScreenWidth = Screen.width;
		lastScreenHeight = Screen.height;
		
		float baseAspect = (2.0f / 3.0f);
		
		float baseAspect2 = (9.0f / 16.0f);
		
		float aspect2 = (float)Screen.width / (float)Screen.height;
		
		float diff2 = aspect2 / baseAspect;
				
		camera = GetComponent<Camera>();
		
		// diff2 is the screen aspect over 2/3. At 640 by 1136, diff2 is about 0.845 and the height
		// is about 0.4625. Wider screens get a fixed height of 0.5. Both cases start the viewport
		// at y 0.5.
		if(diff2 < 1.0f)
		{
			rect = camera.rect;
			rect.width = 1;
			rect.x = 0;
			rect.y = 0.5f;
			rect.height = diff2 / 2 + 0.04f;
			camera.rect = rect;
		}
		else
		{
			float diff3 =  1.0f / diff2;
			rect = camera.rect;
			rect.width = 1;
			rect.height = 0.5f;
			rect.x = 0;
			rect.y = 0.5f;
			camera.rect = rect;
		}
		
	}
	
	/// <summary>
	/// Holds the viewport rect last applied by AdjustScale.
	/// </summary>
	public Rect rect;
}
