/*
 * Plays a sound at the sprite's position for each user trigger fired by the BoneAnimation, using
 * the trigger's tag as a clip name under Resources/Sound. Clips are loaded on first use and cached
 * per tag, and OnDestroy unloads every cached clip.
 */
using UnityEngine;
using System.Collections.Generic;
using SmoothMoves;

[RequireComponent (typeof(BoneAnimation))]
public class AS_SMAniTriggerSFXPlayer : MonoBehaviour {
    BoneAnimation aniobj;
	Dictionary<string, AudioClip> audioClips = new Dictionary<string, AudioClip> ();
	// Use this for initialization
	void  Start (){	
		aniobj = gameObject.GetComponent<BoneAnimation>();
        aniobj.RegisterUserTriggerDelegate( new UserTriggerDelegate(PlaySound) );
    }

	private void PlaySound(UserTriggerEvent tgevent) {
		if (!audioClips.ContainsKey (tgevent.tag)) {
			// Untagged triggers play nothing and are not cached.
			if (tgevent.tag == string.Empty) {
				return;
			}
			
			AS_Log.Log("Try to load...: " + tgevent.tag);
			audioClips.Add (tgevent.tag, Resources.Load ("Sound/" + tgevent.tag) as AudioClip);
		}

		AudioSource.PlayClipAtPoint (audioClips [tgevent.tag], tgevent.spriteTransform.position);
	}
    
    void OnDestroy() {
        AS_Log.Log("Kill it all~ ");
        foreach( AudioClip audio in audioClips.Values ) {
            Resources.UnloadAsset( audio );
        }
        audioClips = null;
        Resources.UnloadUnusedAssets();
    }
		
}
