/*
 * Provides a panel with top and bottom bar references; Show resets its elapsed-time counter to
 * zero and activates the panel's GameObject.
 */
using UnityEngine;

public class AS_BossPanel : MonoBehaviour
{
	const float APPEAR_TIME = 0.3f;
	const float MAX_TIME = 1.5f;
	const float SPEED = 100.0f;
	float DISAPPEAR_START_TIME;
	
	public GameObject topBar;
	public GameObject bottomBar;
	
	private float curTime;
	private Vector3 topBarPos;
	private Vector3 bottomBarPos;
	
	void Awake()
	{
		
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	public void Show()
	{
		curTime = 0.0f;
		this.gameObject.SetActive(true);
	}
}
