/*
 * Turns the object's local rotation in Euler-angle steps toward TargetAngle, at speed degrees per
 * second along the normalized OrgAngle-to-TargetAngle direction, starting from whatever rotation
 * it already has. On arrival it jumps back to OrgAngle if IsLoop is set, otherwise it holds at
 * TargetAngle; Reset restores OrgAngle.
 */
using System;
using SmoothMoves;
using UnityEngine;

public class UIEffectE : MonoBehaviour
{
	public bool IsLoop = false;
	public Vector3 OrgAngle;
	public Vector3 TargetAngle;
	private Vector3 DirAngle;
	
	public float speed = 15f;

	Vector3 buf;
	Vector3 buf2;
	void Awake()
	{
		// Normalizing makes the step size independent of the angle span; equal angles give a zero
		// step.
		DirAngle = TargetAngle - OrgAngle;	
		DirAngle.Normalize();
	}
	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
		buf = TargetAngle - transform.localRotation.eulerAngles;
		buf2 = DirAngle *	speed *	Time.deltaTime;
		Quaternion quaternion = transform.localRotation;
		// Only x and y enter the arrival test, so z rotation never decides it.
		if(buf.x * buf.x + buf.y * buf.y > buf2.x * buf2.x + buf2.y * buf2.y)
		{	
        	quaternion.eulerAngles += DirAngle * speed * Time.deltaTime;
        	transform.localRotation = quaternion;
		}
     	else
     	{
     		if(IsLoop)
     		{
	        	quaternion.eulerAngles =  OrgAngle;
        		transform.localRotation = quaternion;
     		}else{
	        	quaternion.eulerAngles =  TargetAngle;
        		transform.localRotation = quaternion;
     		}
     	}
	}
	
	public void Reset(){
		Quaternion quaternion = transform.localRotation;
        quaternion.eulerAngles = OrgAngle;
        transform.localRotation = quaternion;
	}
}
