/*
 * On each Validate call, copies CameraObject's position and turns to face CameraTargetObject. Each
 * step is skipped when its object is unset.
 */
using UnityEngine;

public class TargetCamera : MonoBehaviour 
{
	public GameObject CameraObject;
	public GameObject CameraTargetObject;
	
	public void Validate()
	{
		if( CameraObject!= null )
		{
			transform.position = CameraObject.transform.position;
		}

		if( CameraTargetObject != null )
		{
			transform.LookAt(CameraTargetObject.transform.position );
		}
	}
}
