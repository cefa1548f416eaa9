/*
 * Every frame, also in edit mode, turns this object to face the CharCamera's plane, using the
 * camera's up.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorBillboard : MonoBehaviour {
	
	GameObject camObj;
	
	void Awake () {
		camObj = GameObject.Find("CharCamera");	
	}

	void Start () {
	}
	
	void Update () {
		transform.LookAt(transform.position + camObj.transform.rotation * Vector3.back,
		             	camObj.transform.rotation * Vector3.up);
	}
}
