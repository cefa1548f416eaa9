/*
 * Tweens a colour from ColorStart to ColorEnd over LifeTime seconds, easing out, and applies it to
 * the first colour-bearing component found on the object. ReStart runs the tween in a coroutine.
 * FadeIn, FadeOut and StartAlpha set only the alpha ends before restarting. IsEnd and GetColor let
 * callers poll progress and the current colour.
 */
using UnityEngine;
using System.Collections;

public class UIEffectColor : MonoBehaviour 
{
	public bool PlayOnEnable = false;
    public Color ColorStart = new Color(1,1,1,1);
    public Color ColorEnd = new Color(1,1,1,1);
    public float LifeTime = 0;
    private float timeCount = 0;
    private Color ColorDiff;

    tk2dSprite sprite = null;
    tk2dSlicedSprite slicedSprite = null;
    tk2dTextMesh tk2dText = null;
    MeshRenderer MeshSp = null;
    TextMesh txtMesh = null;


	void Awake()
	{
		sprite = gameObject.GetComponent<tk2dSprite>();
        slicedSprite = gameObject.GetComponent<tk2dSlicedSprite>();
        MeshSp = gameObject.GetComponent<MeshRenderer>();
        txtMesh = gameObject.GetComponent<TextMesh>();
        tk2dText = gameObject.GetComponent<tk2dTextMesh>();
        // A LifeTime of 0 becomes 1, which keeps the later division by LifeTime valid.
        if (LifeTime == 0)
        {
            LifeTime = 1;
        }
	}

	void OnEnable()
	{
		if( PlayOnEnable )
		{
			ReStart();
		}
	}

    public void FadeIn(float lifeTime = 0.5f)
    {
        ColorStart.a = 0;
        ColorEnd.a = 1;
        LifeTime = lifeTime;
        ReStart();
    }

    public void FadeOut(float lifeTime = 0.5f)
    {
        ColorStart.a = 1;
        ColorEnd.a = 0;
        LifeTime = lifeTime;
        ReStart();
    }

    public void StartAlpha(float lifeTime, float startAlpha, float endAlpha)
    {
        LifeTime = lifeTime;
        ColorStart.a = startAlpha;
        ColorEnd.a = endAlpha;
        ReStart();
    }

    public void ReStart()
    {
        timeCount = 0;
        ColorDiff = ColorEnd - ColorStart;
        // The object is activated first because a coroutine cannot start on an inactive object.
        // Stopping first means only one tween runs at a time.
        gameObject.SetActive(true);
        SetColor(ColorStart);
        StopCoroutine("StartEffect");
        StartCoroutine("StartEffect");
    }

    public void Stop()
    {
        StopCoroutine("StartEffect");
    }

    IEnumerator StartEffect()
    {
        do
        {
			timeCount += Time.deltaTime;
			if( LifeTime == 0 )
			{
				LifeTime = 1;
			}
			// Clamping makes the last frame land exactly on ColorEnd.
			if( timeCount > LifeTime) timeCount = LifeTime;

			var val = timeCount / LifeTime;
			// The progress follows 2v - v², which slows toward the end. For example, halfway
			// through the time (v 0.5) the colour is 75% of the way.
			SetColor(ColorStart + ColorDiff * (-1 * val * val + 2 * val));
			yield return null;
		}  while(timeCount < LifeTime);
 
    }

    /// <summary>
    /// Only the first component found is coloured, in the order sprite, sliced sprite, TextMesh,
    /// tk2dTextMesh, then the mesh material.
    /// </summary>
    void SetColor(Color c)
    {
        if (sprite != null)
        {
            sprite.color = c;
        }
        else if (slicedSprite != null)
        {
            slicedSprite.color = c;
        }
        else if (txtMesh != null)
        {
            txtMesh.color = c;
        }
        else if (tk2dText != null)
        {
            tk2dText.color = c;
        }
        else if (MeshSp != null)
        {
            MeshSp.renderer.material.color = c;
        }
    }

    public bool IsEnd()
    {
        return timeCount >= LifeTime;
    }

    public Color GetColor()
    {
        if (sprite != null)
        {
            return sprite.color;
        }
        else if (slicedSprite != null)
        {
            return slicedSprite.color;
        }
        else if (MeshSp != null && txtMesh == null && tk2dText == null)
        {
            return MeshSp.renderer.material.color;
        }
        else if (txtMesh != null)
        {
            return txtMesh.color;
        }
        else if (tk2dText != null)
        {
            return tk2dText.color;
        }
        return new Color(1, 1, 1, 1);
    }
}
