/*
 * Slides the object from OrgPos toward TargetPos at speed units per second, then jumps back to
 * OrgPos and repeats.
 */
using System;
using SmoothMoves;
using UnityEngine;

public class UIEffectD : MonoBehaviour
{
	public Vector3 OrgPos;
	public Vector3 TargetPos;
	private Vector3 DirPos;
	
	public float speed = 10f;

	Vector3 buf;
	Vector3 buf2;
	void Awake()
	{
		DirPos = TargetPos - OrgPos;	
		DirPos.Normalize();
	}
	// Use this for initialization
	void Start()
	{
		transform.localPosition = OrgPos;
	}
	
	// Update is called once per frame
	void Update()
	{
		buf = TargetPos - transform.localPosition;
		buf2 = DirPos *	speed *	Time.deltaTime;
		
     	// Compares squared x/y distances only, ignoring z; once the remaining distance is no
     	// longer than this frame's step, the loop restarts.
     	if(buf.x * buf.x + buf.y * buf.y > buf2.x * buf2.x + buf2.y * buf2.y)
     	{	
        	transform.localPosition += DirPos * speed * Time.deltaTime;
     	}
     	else
     	{
        	transform.localPosition = OrgPos;
     	}
	}
}
