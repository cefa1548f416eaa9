/*
 * Plays a clip from the object's Animation component as a one-shot or looping battle effect,
 * mirrored by side. Awake caches the clip names so a numeric id can pick a clip, then hides the
 * object. StartEffect shows the object, resets the rig and plays the clip. A coroutine or Stop
 * hides it again and clears isActive.
 */
using UnityEngine;
using System.Collections;
using System;

public class AS_BattleEffect : MonoBehaviour
{
    /******************************************
        Public Variable
     *****************************************/    
    public bool isActive = false;
    
    /******************************************
        Private Variable
     *****************************************/
    private string[] aniName = null;

	void Awake()
	{
		// Names are stored in the order the Animation component enumerates its states, and that
		// order defines the ids StartEffect(int) accepts.
		aniName = new string[animation.GetClipCount()];
		int index = 0;
		foreach (AnimationState state in animation)
		{
			aniName[index] = state.name;
			index++;
		}

        this.gameObject.animation.playAutomatically = false;
        this.renderer.enabled = false;

		gameObject.SetActive(false);
	}
	
	// Use this for initialization
	void Start ()
	{
    }

    /******************************************
        Public Functions
     *****************************************/
    public void StartEffect(AS_Side side, int effectID, bool isLoop)
    {
        // Ids out of range are ignored, and nothing is shown.
        if (effectID >= 0 && effectID < animation.GetClipCount())
        {
            StartEffect(side, this.aniName[effectID], isLoop);
        }
    }

    public void StartEffect(AS_Side side, string effectName, bool isLoop)
    {
		gameObject.SetActive(true);

        this.isActive = true;
        this.renderer.enabled = true;

		// set possition/rotation/scale
        SkinnedMeshRenderer smr = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
        // Every bone of the child skinned mesh is reset to the origin with no rotation. Bones
        // whose name contains "Sprite" get scale 0.05 and all others 1, so each play starts from
        // the same pose.
        foreach(Transform bone in smr.bones)
        {
            bone.localPosition = new Vector3(0f, 0f, 0f);
            bone.localRotation = new Quaternion(0f, 0f, 0f, 1f);
            if (bone.name.Contains("Sprite"))
            {
                bone.localScale = new Vector3(0.05f, 0.05f, 1f);
            }
            else
            {
                bone.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        // Any side other than LEFT flips the effect horizontally with a negative x scale.
        if (side == AS_Side.LEFT)
        {
            this.transform.localScale = new Vector3( 1f, 1f, 1f );
        }
        else
        {
            this.transform.localScale = new Vector3(-1f, 1f, 1f);
        }

        // Stopping before Play restarts the clip from its start even if it was already running.
        this.gameObject.animation.Stop();
        this.gameObject.animation.Play(effectName);

        AnimationClip aniClip = gameObject.animation.GetClip(effectName);

        // When isLoop is true no coroutine starts, so the effect stays visible until Stop is
        // called.
        if (!isLoop)
        {
            if (aniClip.wrapMode != WrapMode.Loop)
            {
                // A non-loop clip finishes by itself. A looping clip never stops playing, so it is
                // timed from its length in seconds instead; for example, a length of 2 waits 2
                // s.
                StartCoroutine(WaitPlaying());
            }
            else
            {
                StartCoroutine(WaitLength(aniClip.length));
            }
        }
    }

    IEnumerator WaitPlaying()
    {
        do
        {
            // Checks once per frame until the clip ends, then hides the effect.
            yield return null;
        }while(this.gameObject.animation.isPlaying);

        this.gameObject.animation.Stop();
        this.isActive = false;
        this.renderer.enabled = false;

        gameObject.SetActive(false);
    }

    IEnumerator WaitLength(float length)
    {
        yield return new WaitForSeconds(length);

        this.gameObject.animation.Stop();
        this.isActive = false;
        this.renderer.enabled = false;

        gameObject.SetActive(false);
    }


    public void Stop()
    {
        this.gameObject.animation.Stop();
        this.isActive = false;
        this.renderer.enabled = false;

        gameObject.SetActive(false);
    }
}
