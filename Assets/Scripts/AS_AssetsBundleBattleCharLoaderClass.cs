/*
 * Loads a battle character prefab by ID from a bundle in persistentDataPath, or from Resources
 * when that fails. Callers start Load, poll Loaded and read newChar, which may stay null.
 */
using UnityEngine;
using System.Collections;

public class AS_AssetsBundleBattleCharLoaderClass : MonoBehaviour
{
	// if loaded
	public bool Loaded;

	// loaded data
	public GameObject newChar;

	// reset res
	public void Reset()
	{
		// Only the flag is cleared; newChar keeps the last loaded object until the next Load.
		Loaded = false;
	}

	// read from cache
	public void Load(int charId)
	{
		Loaded = false;
		newChar = null;
	
		StartCoroutine( ProcLoad(charId) );
	}

	IEnumerator ProcLoad(int charId)
	{
		newChar = null;

		// 使用persistentDataPath
		string url = Application.persistentDataPath + string.Format("/BattleChar/BattleChar{0:D4}Prefab.unity3d", charId);

		url = "file://" + url;
		
		// Wait for the Caching system to be ready
		while (!Caching.ready)
			yield return null;

		WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
					
		yield return www;

		if ( string.IsNullOrEmpty(www.error) && www.assetBundle != null ) 
		{
			newChar = Instantiate(www.assetBundle.mainAsset) as GameObject;
			www.assetBundle.Unload(false);
		}
		www.Dispose();
     	
		if( newChar == null )
		{
			// Waits one frame before the Resources load.
			yield return null; 

			GameObject prefab = (GameObject)Resources.Load("BattleChar/BattleChar" + string.Format("{0:D4}", charId) + "Prefab", typeof(GameObject));
			if( prefab )
			{
				newChar = Instantiate(prefab) as GameObject;
			}
		}

		Loaded = true;
	}
}
