/*
 * While enabled is true, points this object's forward along the CharCamera's backward axis each
 * frame, sharing its up, so it faces the camera.
 */
using UnityEngine;

public class CharacterBillboard : MonoBehaviour {

	public bool enabled;
	
	GameObject camObj;
	
	void Start () {
		camObj = GameObject.Find("CharCamera");	
	}
	
	void Update () {
		if (enabled) {
			transform.LookAt(transform.position + camObj.transform.rotation * Vector3.back,
			             	camObj.transform.rotation * Vector3.up);
		}
	}
	
	public void Enable(bool value) {
		enabled = value;
	}
}
