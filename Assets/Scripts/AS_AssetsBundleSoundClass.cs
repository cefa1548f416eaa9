/*
 * Loads a voice clip by name from a bundle in persistentDataPath, or from Resources under "Sound/"
 * when that fails. Callers start Load, poll Loaded and read voiceClip.
 */
using UnityEngine;
using System.Collections;

public class AS_AssetsBundleSoundClass : MonoBehaviour
{
	// if loaded
	public bool Loaded;

	// loaded data
	public AudioClip voiceClip;

	// reset res
	public void Reset()
	{
		Loaded = false;
		voiceClip = null;
	}

	// read from cache
	public void Load(string Sound)
	{
		Loaded = false;
		voiceClip = null;
		
		StartCoroutine( ProcLoad(Sound) );
	}

	IEnumerator ProcLoad(string Sound)
	{
		// In the Unity editor the bundle step is skipped, so the clip always comes from Resources.
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
			// 內含外的assets不使用cache, 直接用resource下載	
		} else {
			string url = "file://" + Application.persistentDataPath + "/Sound/" + Sound + ".unity3d";

			// Wait for the Caching system to be ready
			while (!Caching.ready)
				yield return null;

			WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);

			yield return www;

			if (string.IsNullOrEmpty(www.error) && www.assetBundle != null) {
				// The clip inside the bundle is expected to have the bundle's own name.
				AssetBundleRequest request = www.assetBundle.LoadAsync(Sound, typeof(AudioClip));
				yield return request;

				voiceClip = request.asset as AudioClip;

				www.assetBundle.Unload(false);
			}
			www.Dispose();
			www = null;
		}

		if( voiceClip == null )
		{
			voiceClip = Resources.Load("Sound/" + Sound) as AudioClip;
		}

		// Set even when both sources failed, leaving voiceClip null.
		Loaded = true;
	}
}
