using UnityEngine;

/// <summary>
/// Runs in edit mode as well, so the quad faces the camera in the scene view too.
/// </summary>
[ExecuteInEditMode]
public class AS_QuadBillboard : MonoBehaviour {

	private GameObject bgCameraObj;
	private float scaleZ = 1.0f;

	// Use this for initialization
	void Awake () {
		// Needs an object named "3DBGCamera"; without it Update throws.
		bgCameraObj = GameObject.Find("3DBGCamera");
		// ZをスケールしたいのでLocalScaleをいじる
		transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, scaleZ);
	}
	
	// Update is called once per frame
	void Update () {
		// Copies the camera's forward and up so the quad stays parallel to the view plane.
		transform.LookAt(transform.position + bgCameraObj.transform.rotation * Vector3.forward, bgCameraObj.transform.rotation * Vector3.up);
	}
}
