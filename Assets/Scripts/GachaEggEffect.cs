/*
 * Animates an egg sprite in two phases driven from Update. PopUp starts a parabolic hop with a
 * scale overshoot. FadeOut starts a rise and shrink while alpha drops, and it deactivates the
 * object after 0.3 s. Both phases share MoveTime and Scale, so each start call resets them.
 * IsPopUpEnd and IsFadeOutEnd report when a phase has finished.
 */
using UnityEngine;

public class GachaEggEffect : MonoBehaviour {
	private tk2dSprite			SpriteEgg;
	private bool				IsMove = false;
	private bool				IsScale = false;
	private bool				IsFadeOut = false;
	private Vector3				orgPosition;
	private float				MoveTime = 0f;
	private float				Scale = 9f;
	private float				Speed = 3000f;
	private float				alpha = 1f;
	
	// Use this for initialization
	void Awake () {
		SpriteEgg = transform.Find("Sprite").GetComponent<tk2dSprite>();
	}
	
	// Update is called once per frame
	void Update () {
		PopUpUpdate();
		FadeOutUpdate();
	}
	
	void PopUpUpdate(){
		if( IsMove ){
			MoveTime += Time.deltaTime;
			if( MoveTime > 0.4f ){
				MoveTime = 0.4f;
				IsMove = false;	
			}
			
			// Parabola that peaks at MoveTime 0.2 (y = 1, so 120 units) and returns to 0 at 0.4,
			// where MoveTime is clamped.
			float y = -25f*MoveTime*MoveTime + 10f*MoveTime;
			y *= 120f;
			Vector3 vec = orgPosition;
			vec.y += y;
			transform.localPosition = vec;
		}
		
		if( IsScale ){
			Vector3 s = transform.localScale;
			s.x += Scale*Time.deltaTime;
			if( Scale > 0f ){
				// Grows at 9 units/s up to 1.15, then reverses at 7.2 units/s (9 × -0.8) back to
				// 1, where scaling stops.
				if( s.x >= 1.15f ){
					s.x = 1.15f;
					Scale *= -0.8f;
				}	
			}else{
				if( s.x <= 1f ){
					s.x = 1f;
					IsScale = false;
				}
			}
			s.y = s.x;
			transform.localScale = s;
		}
	}
	
	void FadeOutUpdate(){
		if( IsFadeOut == true ){
			MoveTime += Time.deltaTime;
			if( MoveTime > 0.3f ){
				IsFadeOut = false;
				gameObject.SetActive(false);
			}
			
			// With t = MoveTime + 0.1, the offset is 60 at MoveTime 0, dips to about 33 near
			// 0.067, then climbs to 360 at 0.3.
			float y = 30f*(MoveTime+0.1f)*(MoveTime+0.1f) - 10f*(MoveTime+0.1f)+1f;
			y *= 200f;
			Vector3 vec = orgPosition;
			vec.y += y;
			transform.localPosition = vec;
			
			Vector3 s = transform.localScale;
			// Shrinks at 3.5 units/s (Scale 5 × 0.7), floored at 0.1.
			s.x -= Scale*Time.deltaTime*0.7f;
			if( s.x < 0.1f ){
				s.x = 0.1f;	
			}
			transform.localScale = s;
			
			alpha -= Time.deltaTime*0.5f;
			if( alpha < 0.0f ){
				alpha = 0.0f;
			}
			
			SpriteEgg.color = new Color( 1f, 1f, 1f, alpha );
		}
	}
	
	public void Reset(){
		transform.localPosition = new Vector3(0f,0f,0f);
		transform.localScale = new Vector3(1,1,1);
		SpriteEgg.color = new Color(1f,1f,1f,1f);
	}
	
	public void PopUp(){
		IsScale = true;	
		IsMove = true;
		IsFadeOut = false;
		Scale = 9f;
		MoveTime = 0f;
		Speed = 3000f;
		transform.localPosition = orgPosition;
		transform.localScale = new Vector3(1,1,1);
		SpriteEgg.color = new Color(1f,1f,1f,1f);
		gameObject.SetActive(true);
	}
	
	public void FadeOut(){
		IsScale = false;	
		IsMove = false;
		IsFadeOut = true;
		Scale = 5f;
		MoveTime = 0f;
		Speed = 3000f;
		alpha = 1f;
		transform.localPosition = orgPosition;
		transform.localScale = new Vector3(1f,1f,1f);
		SpriteEgg.color = new Color(1f,1f,1f,1f);	
	}
	
	public bool IsPopUpEnd() { return !IsMove && !IsScale; }
	public bool IsFadeOutEnd() { return !IsFadeOut; }
	public float GetMoveTime() { return MoveTime; }
}
