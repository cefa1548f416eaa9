/*
 * Makes the object pulse. Its scale changes by scale per second and reverses every 2 seconds,
 * while its sprite colour changes by color per second and reverses every 2.5 seconds. A sliced
 * sprite takes priority over a plain sprite.
 */
using UnityEngine;

public class UIEffectA : MonoBehaviour 
{
    public Vector3 scale = new Vector3(0.1f, 0.1f, 0);
    public Color color = new Color(0,0,0,0.15f);

    /// <summary>
    /// These timers start at their periods, so the first Update already reverses both directions.
    /// </summary>
    public float scaleTime = 2;
    public float ColorTime = 2.5f;

    tk2dSlicedSprite spriteSliced;
    tk2dSprite sprite;

	void Awake () 
    {
        spriteSliced = gameObject.GetComponent<tk2dSlicedSprite>();
        sprite = gameObject.GetComponent<tk2dSprite>();
	}
	
	void Start () 
    {
	}

	void Update () 
    {
        scaleTime += Time.deltaTime;
        ColorTime += Time.deltaTime;

        if (scaleTime > 2)
        {
            scaleTime -= 2;
            // The frame is split at the boundary. For example, if scaleTime goes from 1.98 to
            // 2.03, 0.02 s uses the old direction and 0.03 s uses the new one.
            gameObject.transform.localScale += scale * (Time.deltaTime - scaleTime);
            scale = -scale;
            gameObject.transform.localScale += scale * scaleTime;
        } else
        {
            gameObject.transform.localScale += scale * Time.deltaTime;
        }

        if (ColorTime > 2.5f)
        {
            ColorTime -= 2.5f;
            if (spriteSliced != null)
            {
                spriteSliced.color += color * (Time.deltaTime - ColorTime);
                // Only the alpha step flips sign, so the RGB step of color, if set, keeps going
                // the same way.
                color.a = - color.a;
                spriteSliced.color += color * ColorTime;
            }
            else if (sprite != null)
            {
                sprite.color += color * (Time.deltaTime - ColorTime);
                color.a = -color.a;
                sprite.color += color * ColorTime;
            }
        }
        else
        {
            if (spriteSliced != null)
            {
                spriteSliced.color += color * Time.deltaTime;
            }
            else if (sprite != null)
            {
                sprite.color += color * Time.deltaTime;
            }
        }
	}
}
