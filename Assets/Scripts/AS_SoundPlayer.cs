/*
 * Plays sound effects by name and caches each clip after its first load. Play sends a cached clip
 * straight to PlayOneShot. Otherwise it starts coPlay, which waits until no other load is running,
 * loads the clip through the single AS_AssetsBundleSoundClass component, caches it and plays it.
 * ClearAudioClip unloads every cached clip and empties the map.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_SoundPlayer : MonoBehaviour
{
    private AS_AssetsBundleSoundClass abv;
    private bool Loading = false;
    private Dictionary<string, AudioClip> audioClipMap = new Dictionary<string, AudioClip>();

	// Use this for initialization
    private void Awake()
    {
        abv = gameObject.GetComponent<AS_AssetsBundleSoundClass>();
    }

	void Start ()
    {
        audio.volume = AS_GlobalData.Instance.sfxVolume;
        audio.loop = false;
	}

    public void ClearAudioClip()
    {
        foreach (KeyValuePair<string,AudioClip> pair in audioClipMap)
        {
            Resources.UnloadAsset(pair.Value);
        }
        audioClipMap.Clear();
    }

    // 播放音效.
    public void Play(string name)
    {
        // The volume is read again on each call, so a change to the global sfx volume applies to
        // the next sound.
        audio.volume = AS_GlobalData.Instance.sfxVolume;

        // 查字典是否已經有Audio Clip.
        AudioClip audioRes = null;
        if (audioClipMap.TryGetValue(name, out audioRes))
        {
            gameObject.GetComponent<AudioSource>().PlayOneShot(audioRes);
        }
        else
        {
            StartCoroutine(coPlay(name));
        }
    }
    
    // 播放音效.
    IEnumerator coPlay(string name)
    {
        // Loads run one at a time because every request shares abv; a second Reset and Load would
        // otherwise overwrite a load still in progress.
        while (Loading)
        {
            yield return null;
        }

        Loading = true;

        abv.Reset();
        abv.Load(name);

        while (!abv.Loaded)
        {
            yield return null;
        }

        if (abv.voiceClip != null)
        {
            AudioClip audioRes = null;
            // Two Play calls for the same name before the first load finishes both start coPlay,
            // so the key may already exist here.
            if (!audioClipMap.TryGetValue(name, out audioRes))
            {
                audioClipMap.Add(name, abv.voiceClip);
            }

            if (abv.voiceClip != null)
            {
                gameObject.GetComponent<AudioSource>().PlayOneShot(abv.voiceClip);
            }
            abv.Reset();
        }

        // Cleared even when no clip arrived, so waiting coroutines can continue. A null clip is
        // not cached, so the next Play for that name tries the load again.
        Loading = false;
    }
}
