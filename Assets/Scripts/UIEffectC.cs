/*
 * Each frame, rotates the object by rotSpeed degrees per second about each axis, scaled by the
 * frame time.
 */
using UnityEngine;

public class UIEffectC : MonoBehaviour  
{
    public Vector3 rotSpeed = new Vector3(0,0,1);

    private Vector3 rotQ;

	void Awake () 
    {
	}
	
	void Start () 
    {
	}
	
	// Update is called once per frame
	void Update () 
    {
        rotQ.x = rotSpeed.x * Time.deltaTime;
        rotQ.y = rotSpeed.y * Time.deltaTime;
        rotQ.z = rotSpeed.z * Time.deltaTime;

        transform.Rotate(rotQ);
	}
}
