/*
 * Makes the object pulse in the same way as UIEffectA, but with fixed private settings. Its timers
 * start at 0, so the scale first reverses after 2 seconds. The alpha first reverses after 3
 * seconds, by which point it has risen by 0.45.
 */
using UnityEngine;

public class UIEffectB : MonoBehaviour 
{
    Vector3 scale = new Vector3(0.1f, 0.1f, 0);
    Color color = new Color(0,0,0,0.15f);

    float scaleTime ;
    float ColorTime ;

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
	
	// Update is called once per frame
	void Update () 
    {
        scaleTime += Time.deltaTime;
        ColorTime += Time.deltaTime;

        if (scaleTime > 2)
        {
            scaleTime -= 2;
            // The part of the frame before the boundary keeps the old direction and the overshoot
            // uses the new one, so the total change stays symmetric.
            gameObject.transform.localScale += scale * (Time.deltaTime - scaleTime);
            scale = -scale;
            gameObject.transform.localScale += scale * scaleTime;
        } else
        {
            gameObject.transform.localScale += scale * Time.deltaTime;
        }

        if (ColorTime > 3)
        {
            ColorTime -= 3;
            if (spriteSliced != null)
            {
                spriteSliced.color += color * (Time.deltaTime - ColorTime);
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
