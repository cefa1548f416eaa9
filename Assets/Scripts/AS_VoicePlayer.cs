/*
 * Plays named voice clips on this object's AudioSource, caching each clip by name after its first
 * load. Play uses a cached clip at once; otherwise coPlay waits for any earlier load, loads the
 * clip through the shared AS_AssetsBundleVoiceClass, then caches and plays it. ClearAudioClip
 * unloads every cached clip and empties the cache.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_VoicePlayer : MonoBehaviour {
	private AS_AssetsBundleVoiceClass				abv;
	/// <summary>
	/// Set while coPlay drives abv, so only one load uses the shared loader at a time.
	/// </summary>
	private bool									Loading = false;
	
	
	private Dictionary<string, AudioClip>			audioClipMap = new Dictionary<string, AudioClip>();
	
	
	
	// Use this for initialization
	void Awake(){
		abv = gameObject.GetComponent<AS_AssetsBundleVoiceClass>();
	}
	
	void Start () {
		audio.volume = AS_GlobalData.Instance.voiceVolume;
		audio.loop = false;
	}
	
	public void ClearAudioClip() {
		foreach (KeyValuePair<string, AudioClip> kvp in audioClipMap) {
			UnityEngine.Resources.UnloadAsset(kvp.Value);
        }

		audioClipMap.Clear();
	}
		
	public void Play(string name) {
		audio.volume = AS_GlobalData.Instance.voiceVolume;

		AudioClip audioRes = null;
		
		if (audioClipMap.TryGetValue(name, out audioRes)) {
			GetComponent<AudioSource>().PlayOneShot(audioRes);
		}
		else {
			StartCoroutine(coPlay(name));
		}
    }

    IEnumerator coPlay(string name) {
		while (Loading) {
			yield return 0;
		}

		Loading = true;
		
		abv.Reset();
		abv.Load(name);
		
		while (!abv.Loaded) {
			yield return 0;
		}
		
		if (abv.voiceClip != null) {
			AudioClip audioRes = null;
			// A second coroutine for the same name, queued during this load, would otherwise add a
			// duplicate key.
			if (!audioClipMap.TryGetValue(name, out audioRes)) {
				audioClipMap.Add(name, abv.voiceClip);
			}
			if (abv.voiceClip != null) GetComponent<AudioSource>().PlayOneShot(abv.voiceClip);
			
			abv.Reset();
		}
		
		Loading = false;
	}
}
