/*
 * Caches and throttles icon loads for two separate pipelines, character box icons and quest icons,
 * each keyed by ID. A request returns a shared AssetsBundleObj handle right away; callers poll its
 * Loaded flag and then read texture. Each pipeline keeps every handle requested so far, the
 * handles loading now and the handles queued. Update moves queued handles into free load slots
 * each frame. Finished coroutines remove their handle from the loading set, which frees the slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Handle shared between the manager and its callers; texture is filled in once Loaded is set.
/// </summary>
public class AssetsBundleObj
{
	public bool Loaded;
	
	// loaded data
	public WWW www;

	public Texture texture = null;
}

public class AS_AssetsBundleManageClass : MonoBehaviour
{
    public static AS_AssetsBundleManageClass instance;

	/// <summary>
	/// Per-pipeline limit on handles loading at once; forced requests may push the loading count
	/// past it.
	/// </summary>
	public int MAX_COUNT = 5;   // 用來限制同時間只load 5個char box
	
	Dictionary<int, AssetsBundleObj> IconList = new Dictionary<int, AssetsBundleObj>();  // 紀錄由其他來源發起的load
	Dictionary<int, AssetsBundleObj> IconLoadList = new Dictionary<int, AssetsBundleObj>();  // 紀錄目前正在load的資料
	Dictionary<int, AssetsBundleObj> IconWaitList = new Dictionary<int, AssetsBundleObj> ();	// 紀錄還沒load的資料
	
	Dictionary<int, AssetsBundleObj> QuestIconList = new Dictionary<int, AssetsBundleObj>();  // 紀錄由其他來源發起的load
	Dictionary<int, AssetsBundleObj> QuestIconLoadList = new Dictionary<int, AssetsBundleObj>();  // 紀錄目前正在load的資料
	Dictionary<int, AssetsBundleObj> QuestIconWaitList = new Dictionary<int, AssetsBundleObj> ();	// 紀錄還沒load的資料

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		// Starts one queued load per free slot; for example, with 3 loading and MAX_COUNT 5 it
		// calls LoadNextIcon twice.
		if (IconLoadList.Count < MAX_COUNT)
		{
			for (int i = IconLoadList.Count; i < MAX_COUNT; ++i)
            {
				LoadNextIcon ();
			}
		}
		if (QuestIconLoadList.Count < MAX_COUNT)
		{
			for (int i = QuestIconLoadList.Count; i < MAX_COUNT; ++i)
            {
				LoadNextQuestIcon ();
			}
		}
	}
	
	void OnDestroy()
	{
		instance = null;
		// Requests still loading are disposed before the maps are emptied.
		foreach(KeyValuePair<int, AssetsBundleObj> obj in IconLoadList)
		{
			if (obj.Value.www != null)
				obj.Value.www.Dispose ();
		}
		foreach(KeyValuePair<int, AssetsBundleObj> obj in QuestIconLoadList)
		{
			if (obj.Value.www != null)
				obj.Value.www.Dispose ();
		}
		Clear();
	}

	public void Clear()
	{
		IconList.Clear ();
		IconWaitList.Clear ();
		// QuestIconList is cleared here too, so cached quest icon handles do not survive Clear.
		QuestIconList.Clear ();
		QuestIconWaitList.Clear ();
		IconLoadList.Clear ();
		QuestIconLoadList.Clear ();
	}
	
	public AssetsBundleObj LoadIcon(int id, bool force = false)
	{
		AssetsBundleObj ret;
		// A repeated ID returns the existing handle; with force, an unloaded handle that is not
		// already loading is moved out of the queue and started at once.
		if (IconList.TryGetValue (id, out ret))
		{
			if (force && ret.texture == null && !IconLoadList.ContainsKey(id))
			{
				IconWaitList.Remove(id);
				IconLoadList.Add(id, ret);
				StartCoroutine(coLoadIconTexture(id, ret));
			}
			return ret;
		}
		ret = new AssetsBundleObj ();
		IconList.Add(id, ret);
		
		// A new ID is queued only when not forced and the loading set is full.
		if (!force && IconLoadList.Count >= MAX_COUNT)
			IconWaitList.Add(id, ret);
		else
		{
			IconLoadList.Add(id, ret);
			StartCoroutine(coLoadIconTexture(id, ret));
		}
		return ret;
	}
	  
	public AssetsBundleObj LoadQuestIcon(int id, bool force = false)
	{
		AssetsBundleObj ret;
		if (QuestIconList.TryGetValue (id, out ret))
		{
			if (force && ret.texture == null && !QuestIconLoadList.ContainsKey(id))
			{
				QuestIconWaitList.Remove(id);
				QuestIconLoadList.Add(id, ret);
				StartCoroutine(coLoadQuestIconTexture(id, ret));
			}
			return ret;
		}
		ret = new AssetsBundleObj ();
		QuestIconList.Add(id, ret);
		
		if (!force && QuestIconLoadList.Count >= MAX_COUNT)
			QuestIconWaitList.Add(id, ret);
		else
		{
			QuestIconLoadList.Add(id, ret);
			StartCoroutine(coLoadQuestIconTexture(id, ret));
		}
		return ret;
	}
	  
	IEnumerator coLoadIconTexture(int id, AssetsBundleObj res)
	{
		// The ID is padded to four digits, e.g. 12 gives "Box_Mon_0012.unity3d".
		string url = "file://" + Application.persistentDataPath + string.Format("/CharBox/Box_Mon_{0:D4}.unity3d", id);

		// The wait for Caching.ready is only needed when the cache is used.
		if (AS_GlobalData.Instance.LoadFromCache) {

			while (!Caching.ready)
				yield return null;
		}

		res.www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);

		yield return res.www;
		
		// If the handle's request was cleared during the wait, the coroutine ends without setting
		// Loaded or freeing its slot.
		if (res.www == null)
		{
			yield break;
		}
		
		if (!string.IsNullOrEmpty(res.www.error))
		{
			AS_Log.Error("Error or time out : " + res.www.error);
			res.texture = null;
		}
		else if (res.www.assetBundle != null)
		{
			if (res.www.assetBundle.mainAsset != null)
			{
				res.texture = res.www.assetBundle.mainAsset as Texture;
			}
			res.www.assetBundle.Unload(false);
		}
		res.www.Dispose();
		res.www = null;
		// Loaded is set before the Resources fallbacks, but no yield comes between, so a caller
		// polling in a later frame sees the final texture.
		res.Loaded = true;
		
		// Removing the handle lets Update fill this slot next frame.
		IconLoadList.Remove(id);
		
		if (res.texture == null)
		{
			res.texture = (Texture)Resources.Load("CharBox/Box_Mon_" + string.Format("{0:D4}", id), typeof(Texture));
		}
		
		if (res.texture == null)
		{
			res.texture = (Texture)Resources.Load("CharBox/Box_0002", typeof(Texture));
		}
	}

	IEnumerator coLoadQuestIconTexture(int id, AssetsBundleObj res)
	{
		// Quest IDs are not padded, e.g. 5 gives "QuestIcon_5.unity3d", and the final fallback is
		// QuestIcon_0.
		string url = "file://" + Application.persistentDataPath + "/QuestIcon/QuestIcon_" + id + ".unity3d";
		
		if (AS_GlobalData.Instance.LoadFromCache) {

			while (!Caching.ready)
				yield return null;
		}
		
		res.www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
		
		yield return res.www;
		
		if (res.www == null)
		{
			yield break;
		}
		
		if (!string.IsNullOrEmpty(res.www.error))
		{
			AS_Log.Error("Error or time out : " + res.www.error);
			res.texture = null;
		}
		else if (res.www.assetBundle != null)
		{
			if (res.www.assetBundle.mainAsset != null)
			{
				res.texture = res.www.assetBundle.mainAsset as Texture;
			}
			res.www.assetBundle.Unload(false);
		}
		res.www.Dispose();
		res.www = null;
		res.Loaded = true;
		
		QuestIconLoadList.Remove(id);
		
		if (res.texture == null)
		{
			res.texture = (Texture)Resources.Load("QuestIcon/QuestIcon_"+ id, typeof(Texture));
		}
		
		if (res.texture == null)
		{
			res.texture = (Texture)Resources.Load("QuestIcon/QuestIcon_0", typeof(Texture));
		}
	}

	void LoadNextIcon()
	{
		// Does nothing when nothing is queued or every slot is taken.
		if (IconWaitList.Count == 0 || IconLoadList.Count >= MAX_COUNT)
			return;

		// Only the first entry the dictionary enumerates is started; removing it during the loop
		// works because the break comes before the enumerator advances again.
		foreach(KeyValuePair<int, AssetsBundleObj> obj in IconWaitList)
		{
			IconLoadList.Add(obj.Key, obj.Value);
			IconWaitList.Remove(obj.Key);
			StartCoroutine(coLoadIconTexture(obj.Key, obj.Value));
			break;
		}
	}
	
	void LoadNextQuestIcon()
	{
		if (QuestIconWaitList.Count == 0 || QuestIconLoadList.Count >= MAX_COUNT)
			return;
		
		foreach(KeyValuePair<int, AssetsBundleObj> obj in QuestIconWaitList)
		{
			QuestIconLoadList.Add(obj.Key, obj.Value);
			QuestIconWaitList.Remove(obj.Key);
			StartCoroutine(coLoadQuestIconTexture(obj.Key, obj.Value));
			break;
		}
	}

}
