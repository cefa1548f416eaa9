/*
 * Floats a label upward while fading it in and out. Show puts it 40 units below its parent's
 * origin with transparent child sprites and resets the timer. Update then lifts it 40 units per
 * second for two seconds, with alpha following sin(pi * t / 2), which peaks at 1 when t is 1, and
 * finally deactivates it.
 */
using UnityEngine;

public class AS_RankUpLabel : MonoBehaviour {
	
	private const float MAX_TIME = 2.0f;
	private const float MOVE_DIST = 40.0f;
	
	private float curTime;
	
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(curTime < MAX_TIME){
			curTime += Time.deltaTime;
			gameObject.transform.localPosition += new Vector3(0.0f, Time.deltaTime * MOVE_DIST, 0.0f);
			tk2dBaseSprite[] sprites = gameObject.GetComponentsInChildren<tk2dBaseSprite>();
			foreach(tk2dBaseSprite sprite in sprites) {
				sprite.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Sin(Mathf.PI * curTime / MAX_TIME));
			}
		}else{
			gameObject.SetActive(false);
		}
	
	}
	
	public void Show(){
		gameObject.transform.localPosition = new Vector3(0.0f, -MOVE_DIST, 0.0f);
		tk2dBaseSprite[] sprites = gameObject.GetComponentsInChildren<tk2dBaseSprite>();
		foreach(tk2dBaseSprite sprite in sprites) {
			sprite.color = new Color(1.0f, 1.0f, 1.0f, 0);
		}
		curTime = 0;
	}
}
