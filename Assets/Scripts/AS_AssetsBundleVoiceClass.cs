/*
 * Loads a voice AudioClip by name without blocking. Load clears the state and starts ProcLoad;
 * outside the editor, ProcLoad fetches a per-voice asset bundle from persistentDataPath, then
 * falls back to Resources/Voice, then sets Loaded. Callers poll Loaded and then read voiceClip.
 */
using UnityEngine;
using System.Collections;

public class AS_AssetsBundleVoiceClass : MonoBehaviour
{
	public bool Loaded = false;
	public AudioClip voiceClip = null;
	
	public void Reset()
	{
		Loaded = false;
		
		voiceClip = null;
	}
	
	public void Load(string Voice)
	{
		Loaded = false;
		voiceClip = null;
		
		StartCoroutine( ProcLoad(Voice) );
	}
	
	System.Collections.IEnumerator ProcLoad(string Voice)
	{
		if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
		{

		}
		else
		{
			string url = "file://" + Application.persistentDataPath + "/Voice/" + Voice + ".unity3d";

			while (!Caching.ready)
			{
				yield return null;
			}
			
			WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
			
			yield return www;
			
			// On an error or a missing bundle, voiceClip stays null, so the Resources fallback
			// below is used. Unload(false) keeps the clip already loaded from the bundle alive.
			if(string.IsNullOrEmpty(www.error) && www.assetBundle != null)
			{
				AssetBundleRequest request = www.assetBundle.LoadAsync(Voice, typeof(AudioClip));
				yield return request;
				voiceClip = (AudioClip)request.asset;
				www.assetBundle.Unload(false);
			}
			
			www.Dispose();
			www = null;
		}

		if (voiceClip == null)
		{
			voiceClip = Resources.Load("Voice/"+Voice) as AudioClip;
		}


		Loaded = true;
	}

}
