/*
 * Every frame, also in edit mode, points this object's forward along the relativePoint offset.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LookAtRelativePoint : MonoBehaviour {

	public Vector3 relativePoint = Vector3.zero;
	
	void Update () {
		Vector3 targetVec = gameObject.transform.position + relativePoint;
		transform.LookAt(targetVec);	
	}
}
