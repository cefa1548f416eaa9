/*
 * Loads a battle music clip by name from a bundle in persistentDataPath, or from Resources when
 * that fails. Callers start Load, poll Loaded and then read bgmClip.
 */
using UnityEngine;
using System.Collections;

public class AS_AssetsBundleBattleBGMClass : MonoBehaviour
{
	// if loaded
	public bool Loaded;

	// loaded data
	public AudioClip bgmClip;

	// reset res
	public void Reset()
	{
		Loaded = false;
		bgmClip = null;
	}

	// read from cache
	public void Load(string Bgm)
	{
		Loaded = false;
		bgmClip = null;

		StartCoroutine( ProcLoad(Bgm) );
	}

	IEnumerator ProcLoad(string Bgm)
	{
		bgmClip = null;

		// In the Unity editor the bundle step is skipped, and the clip comes straight from the
		// fallback below.
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
			// 內含外的assets不使用cache, 直接用resource下載	
		} else {
			string url = "file://" + Application.persistentDataPath + "/BGM/" + Bgm + ".unity3d";

			// Wait for the Caching system to be ready
			while (!Caching.ready)
				yield return null;

			WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);

			yield return www;

			if (string.IsNullOrEmpty(www.error) && www.assetBundle != null) {
				// The clip is looked up inside the bundle under the same name as the bundle file.
				AssetBundleRequest request = www.assetBundle.LoadAsync(Bgm, typeof(AudioClip));
				yield return request;

				bgmClip = request.asset as AudioClip;

				www.assetBundle.Unload(false);
			}
			www.Dispose();
		}

		// Any failure, as well as every editor run, ends with the fixed "Wind Element" clip.
		if( bgmClip == null )
		{
			bgmClip = Resources.Load("BGM/Wind Element") as AudioClip;
		}

		Loaded = true;
	}
}
