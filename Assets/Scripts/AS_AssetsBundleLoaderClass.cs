/*
 * Loads three kinds of character image through one reusable component: a full picture, a cut-in
 * sprite collection and a box icon. Each public call clears Loaded and then reads a bundle file
 * under persistentDataPath, falling back to Resources. The load starts at once when the cache is
 * ready and otherwise waits in a coroutine. One shared www field holds the request in flight. A
 * static counter shared by all instances limits how many box loads run at once.
 */
using UnityEngine;
using System.Collections;

public class AS_AssetsBundleLoaderClass : MonoBehaviour
{
	// if loaded
	public bool Loaded;

	// loaded data
	public Texture texture;

	public tk2dSpriteCollectionData Collection;

	/// <summary>
	/// The request in flight for this component, cleared by the Vali methods or by Reset.
	/// </summary>
	public WWW www;

	public int CharID = 0;

	/// <summary>
	/// Box loads in flight across all instances; it is raised when a box load starts and lowered
	/// when it ends or when Reset disposes a pending request.
	/// </summary>
	public static int Count = 0;

	public static int LOADING_COUNT = 10;   // 用來限制同時間只load 10個char box

	// reset res
	public void Reset()
	{
		// Disposes any pending request and gives back its count slot; OnDestroy calls this because
		// a destroyed component's coroutines stop before reaching their own decrement.
		Loaded = false;
		texture = null;
		Collection = null;

		// unity 4.5的www無法自動釋放, 需要自行釋放
		if (www != null) {
			--Count;
			www.Dispose();
			www = null;
		}
	}

	void OnDestroy()
	{
		Reset();
	}


	// read from cache
	public void CharFull( int charId, bool force = false )
	{
		Loaded = false;
		texture = null;

		// 使用persistentDataPath
		string url = Application.persistentDataPath + string.Format("/CharFull/Mon_{0:D4}_n.unity3d", charId);

		url = "file://" + url;

		// With force set, the request starts even before the cache system reports ready.
		if (Caching.ready || force) {
			www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload (url, 1) : new WWW (url);

			StartCoroutine (WaitCharFull (www, charId));
		} 
		else
			StartCoroutine( LoadCharFull(url, charId) );
	}

	IEnumerator WaitCharFull(WWW www, int charId)
	{
		yield return www;

		ValiCharFull(www, charId);
	}

	IEnumerator LoadCharFull(string url, int charId)
	{
		// Wait for the Caching system to be ready
		while (!Caching.ready)
			yield return null;

		www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload (url, 1) : new WWW (url);
		
		yield return www;

		ValiCharFull(www, charId);

	}

	void ValiCharFull(WWW www, int charId)
	{
		if( !string.IsNullOrEmpty(www.error) )
		{
			AS_Log.Error("Error or time out : " + www.error);
			texture =  null;
		}
		else if ( www.assetBundle != null ) 
		{
			// Get the mainAsset right away
			if( www.assetBundle.mainAsset != null ) {
				texture = www.assetBundle.mainAsset as Texture;
			}

			// Done with this asset, unload it
			www.assetBundle.Unload(false);
		}
		
		www.Dispose();
		this.www = null;

		if( texture == null )
		{
			// Fallback name uses the same four-digit ID, e.g. 12 gives "CharFull/Mon_0012_n".
			texture = (Texture)Resources.Load("CharFull/Mon_" + string.Format("{0:D4}", charId) + "_n", typeof(Texture));
		}

		Loaded = true;
	}

	public void CharCutin( int charId )
	{
		Loaded = false;
		Collection = null;

		// 使用persistentDataPath
		string url = Application.persistentDataPath + string.Format("/CutIn/CutIn{0:D4}SpriteCollection.unity3d", charId);
		
		url = "file://" + url;

		if (Caching.ready) {
			www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload (url, 1) : new WWW (url);

			StartCoroutine (WaitCharCutin (www, charId));
		} 
		else
			StartCoroutine( LoadCharCutin(url, charId) );
	}
	
	IEnumerator WaitCharCutin(WWW www, int charId)
	{
		yield return www;

		ValiCutin(www, charId);
	}

	IEnumerator LoadCharCutin(string url, int charId)
	{
		// Wait for the Caching system to be ready
		while (!Caching.ready)
			yield return null;

		www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload (url, 1) : new WWW (url);
		
		yield return www;

		ValiCutin(www, charId);
		
	}
	
	void ValiCutin(WWW www, int charId)
	{
		// On success, the main asset must be a GameObject carrying a tk2dSpriteCollectionData; the
		// Resources fallback loads that type directly.
		if( !string.IsNullOrEmpty(www.error) )
		{
			AS_Log.Error("Error or time out : " + www.error);
			Collection = null;
		}
		else if ( www.assetBundle != null ) 
		{
			// Get the mainAsset right away
			Collection = ((GameObject)www.assetBundle.mainAsset).GetComponent<tk2dSpriteCollectionData>();

			// Done with this asset, unload it
			www.assetBundle.Unload(false);
		}
		
		www.Dispose();
		this.www = null;

		if( Collection == null )
		{
			string prefabName = "CutIN/" + "CutIn" + string.Format("{0:D4}", charId) + "SpriteCollection";
			Collection = Resources.Load(prefabName, typeof(tk2dSpriteCollectionData)) as tk2dSpriteCollectionData;
		}
		
		Loaded = true;
	}

	public void CharBox(int charId)
	{
		Loaded = false;
		texture = null;

		// 使用persistentDataPath
		string url = Application.persistentDataPath + string.Format("/CharBox/Box_Mon_{0:D4}.unity3d", charId);

		url = "file://" + url;

		// A slot is taken only when the cache is ready and fewer than LOADING_COUNT box loads run;
		// otherwise LoadCharBox waits.
		if (Caching.ready && Count < LOADING_COUNT) {
			++Count;

			www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload (url, 1) : new WWW (url);

			StartCoroutine (WaitCharBox (charId));
		} else
			StartCoroutine( LoadCharBox(url, charId) );
	}
	
	IEnumerator WaitCharBox(int charId)
	{
		yield return www;

		ValiCharBox(charId);

		// Frees the slot after the texture is set.
		--Count;
	}

	IEnumerator LoadCharBox(string url, int charId )
	{
		// 防止同時load太多
		while (Count >= LOADING_COUNT) {
			// Polled once a frame; for example, with 10 loads in flight the 11th waits here until
			// one finishes and Count drops to 9.
			yield return null;
		}
		++Count;

		// Wait for the Caching system to be ready
		while (!Caching.ready)
			yield return null;
		
		www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload (url, 1) : new WWW (url);
		
		yield return www;

		ValiCharBox(charId);

		--Count;
	}

	void ValiCharBox(int charId)
	{
		if( !string.IsNullOrEmpty(www.error) )
		{
			AS_Log.Error("Error or time out : " + www.error);
			texture =  null;
		}
		else if ( www.assetBundle != null ) 
		{
			// Get the mainAsset right away
			if( www.assetBundle.mainAsset != null ) {
				texture = www.assetBundle.mainAsset as Texture;
			}

			// Done with this asset, unload it
			www.assetBundle.Unload(false);
		}
		
		www.Dispose();
		www = null;

		if( texture == null )
		{
			texture = (Texture)Resources.Load("CharBox/Box_Mon_" + string.Format("{0:D4}", charId), typeof(Texture));
		}

		if( texture == null )
		{
			// The last resort is the fixed Box_0002 image.
			texture = (Texture)Resources.Load("CharBox/Box_0002", typeof(Texture));
		}

		Loaded = true;
	}
}
