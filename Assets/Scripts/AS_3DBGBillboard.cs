/*
 * Each frame, turns this object to face the way the object named 3DBGCamera faces, then tips it 90
 * degrees about its own x axis.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AS_3DBGBillboard : MonoBehaviour {
	GameObject bgCameraObj;
	
	void Awake () {
		bgCameraObj = GameObject.Find("3DBGCamera");
	}
	
	void Update () {
		transform.LookAt(transform.position + bgCameraObj.transform.rotation * Vector3.back,
        bgCameraObj.transform.rotation * Vector3.up);
		
		transform.Rotate(90, 0, 0);
	}
}
