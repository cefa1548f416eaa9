/*
 * Loads a battle background by ID as an instantiated object: first from a bundle file under
 * persistentDataPath, then from Resources, and finally from the bg06 prefab. Callers start Load
 * and poll Loaded, then read newBG.
 */
using UnityEngine;
using System.Collections;

public class AS_AssetsBundleBattleBGLoaderClass : MonoBehaviour
{
	// if loaded
	public bool Loaded;

	// loaded data
	public GameObject newBG;

	// reset res
	public void Reset()
	{
		Loaded = false;
		newBG = null;
	}

	// read from cache
	public void Load(int BGId)
	{
		Loaded = false;
		newBG = null;

		StartCoroutine( ProcLoad(BGId) );
	}

	IEnumerator ProcLoad(int BGId)
	{
		newBG = null;

		// 使用persistentDataPath
		string url = Application.persistentDataPath + string.Format("/BattleBG/bg{0:D2}.unity3d", BGId);

		url = "file://" + url;
		
		// Wait for the Caching system to be ready
		while (!Caching.ready)
			yield return null;
		
		WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
					
		yield return www;

		if ( string.IsNullOrEmpty(www.error) && www.assetBundle != null ) 
		{
			newBG = Instantiate(www.assetBundle.mainAsset) as GameObject;
			www.assetBundle.Unload(false);
		}
		www.Dispose();
     
		if( newBG == null )
		{
			GameObject prefab = (GameObject)Resources.Load("3DBG/bg" + string.Format("{0:D2}", BGId), typeof(GameObject));
			if( prefab )
			{
				newBG = Instantiate(prefab) as GameObject;
			}
		}

		// 無效ID,使用bg06
		if( newBG == null )
		{
			GameObject prefab = (GameObject)Resources.Load("3DBG/bg06", typeof(GameObject));
			if( prefab )
			{
				newBG = Instantiate(prefab) as GameObject;
			}

		}
		
		// Loaded is set even when every source failed, so callers must still check newBG for null.
		Loaded = true;
	}
}
