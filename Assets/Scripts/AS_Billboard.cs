using UnityEngine;

// 面向主攝影機的面板
 
[ExecuteInEditMode]

public class AS_Billboard : MonoBehaviour {
    // 讓此文件改變時同時更新場景

    // Update is called once per frame
	void Update () {
		// Turns the object to face along the main camera's view and keeps the camera's up
		// direction, so it does not turn as it moves across the screen.
		transform.LookAt (transform.position + Camera.main.transform.rotation * Vector3.back, Camera.main.transform.rotation * Vector3.up);
		// 使用攝影機最後渲染的角度繪製該物體的面板。
		transform.Rotate(90 , 0, 0);
		// X 軸旋轉 90 度，為了讓前面看起來是正面
	}
}
