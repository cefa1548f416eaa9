/*
 * Scrolls two copies of a background piece to the left as an endless loop. CalculateWidth measures
 * the first piece and puts the second one width to its right, so it must run before scrolling
 * starts. StartScroll and StopScroll gate the movement, and alwaysScroll makes StopScroll do
 * nothing.
 */
using UnityEngine;

public class AS_3DBGLayer : MonoBehaviour {
	public GameObject[] bgObject = new GameObject[2];
	public float speedFactor = 1.0f;
	public float width;
	public float speed;
	public bool isScrolling;
	public bool alwaysScroll;
	
	float totalMove;
	
	void Awake () {
		totalMove = 0.0f;
	}
	
	void Update () {
		if ( isScrolling && speed > 0.0f ) {
			float delta = Time.deltaTime * speed * speedFactor;

			// Rounds the step down to a multiple of 0.0078125, so a raw delta of 0.01 moves
			// 0.0078125 and a step smaller than that moves nothing.
			float temp = delta % 0.0078125f;
			delta -= temp;

			totalMove += delta;
			if ( totalMove > width ) {
				// Once a full width has passed, the leading piece jumps two widths ahead to sit
				// behind the other. The swap keeps index 0 as the leading piece.
				bgObject[0].transform.Translate(-delta + width + width, 0.0f, 0.0f);
				bgObject[1].transform.Translate(-delta, 0.0f, 0.0f);
				totalMove -= width;
				
				GameObject temp2 = bgObject[0];
				bgObject[0] = bgObject[1];
				bgObject[1] = temp2;
			}
			else {
				bgObject[0].transform.Translate(-delta, 0.0f, 0.0f);
				bgObject[1].transform.Translate(-delta, 0.0f, 0.0f);
			}
		}
	}
	
	/// <summary>
	/// Width is the x size of the combined bounds of every collider under the first piece. With no
	/// colliders, the width is 0.
	/// </summary>
	public void CalculateWidth() {
		if ( bgObject[0] != null ) {
			Bounds myBounds;
			// A default Bounds includes the origin, so it is replaced by the first collider's
			// bounds before the others are added.
			myBounds = new Bounds();
			
			Collider[] col = bgObject[0].GetComponentsInChildren<Collider>();
			if ( col.Length > 0 )
				myBounds = col[0].bounds;
			
			foreach ( Collider c in col ) {
				myBounds.Encapsulate(c.bounds);
			}
			
			width = myBounds.size.x;
			
			if ( bgObject[1] != null ) {
				bgObject[1].transform.position = bgObject[0].transform.position + new Vector3(width, 0.0f, 0.0f);
			}
		}
	}
	
	public void StartScroll() {
		isScrolling = true;
	}
	
	public void StopScroll() {
		if ( !alwaysScroll )
			isScrolling = false;
	}
}
