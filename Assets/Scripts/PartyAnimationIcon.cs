/*
 * Each LateUpdate moves AniIcon toward whichever drag marker is active. While DragDown is active,
 * the icon slides up and grows to DragDown's position and scale. While only DragUp is active, it
 * snaps to DragUp's position and shrinks to its scale. With neither active, it is hidden. DragDown
 * wins when both are active.
 */
using UnityEngine;

public class PartyAnimationIcon : MonoBehaviour {
    public GameObject DragDown = null;
    public GameObject DragUp = null;
    public GameObject AniIcon = null;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    void LateUpdate() {
        if (AniIcon != null) {
            if (DragDown != null && DragDown.activeSelf == true) {
                AniIcon.SetActive(true);
                Vector3 vec = AniIcon.transform.localPosition;
                // Rises at 600 units/s and is capped at DragDown's y, so it never overshoots; z is
                // copied directly.
                vec.y += Time.deltaTime * 600f;
                if (vec.y > DragDown.transform.localPosition.y) {
                    vec.y = DragDown.transform.localPosition.y;
                }
                vec.z = DragDown.transform.localPosition.z;
                AniIcon.transform.localPosition = vec;

                vec = AniIcon.transform.localScale;
                // Grows at 150 units/s. x takes the increased y, which keeps the scale uniform,
                // and the cap compares against DragDown's x scale.
                vec.x = vec.y += Time.deltaTime * 150f;
                if (vec.x > DragDown.transform.localScale.x) {
                    vec.x = vec.y = DragDown.transform.localScale.x;
                }
                AniIcon.transform.localScale = vec;
            }
            else if (DragUp != null && DragUp.activeSelf == true ) {
                AniIcon.SetActive(true);
                AniIcon.transform.localPosition = DragUp.transform.localPosition;

                Vector3 vec = AniIcon.transform.localScale;
                if (vec.x != DragUp.transform.localScale.x) {
                    vec.x = vec.y = vec.x - Time.deltaTime * 200f;
                    if (vec.x < DragUp.transform.localScale.x) {
                        vec.x = vec.y = DragUp.transform.localScale.x;
                    }
                    AniIcon.transform.localScale = vec;
                }
            }
            else {
                AniIcon.SetActive(false);
            }
        }
    }
}
