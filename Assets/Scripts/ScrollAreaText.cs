/*
 * Hides this object's renderer whenever its world y leaves the visible band of a
 * tk2dUIScrollableArea. The band's top and bottom are each pulled inward by frameSize times the
 * visible length. The bounds are computed once in Awake, so the area must not move afterwards.
 */
using UnityEngine;

public class ScrollAreaText : MonoBehaviour 
{
    public GameObject ScrollableArea;
    public float frameSize;

    float top;
    float bottom;

    void Awake()
    {
        if (ScrollableArea != null)
        {
            tk2dUIScrollableArea SA = ScrollableArea.GetComponent<tk2dUIScrollableArea>();
            // A frameSize of 0 or less falls back to 5%. For example, with VisibleAreaLength 10,
            // scale 1 and the area at y 0, the band runs from -0.5 down to -9.5.
            frameSize = (frameSize > 0) ? frameSize : 0.05f;
            float offset = SA.VisibleAreaLength * ScrollableArea.transform.localScale.y * frameSize;
            top = ScrollableArea.transform.position.y - (offset);
            bottom = ScrollableArea.transform.position.y - (SA.VisibleAreaLength * ScrollableArea.transform.localScale.y) + (offset);
        }
    }
    void LateUpdate()
    {
        if (ScrollableArea != null)
        {
            renderer.enabled = !(this.transform.position.y > top || this.transform.position.y < bottom);
        }
    }
}
