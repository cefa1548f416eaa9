/*
 * Unloads unused assets and forces a garbage collection on start and destroy.
 */
using System;
using UnityEngine;


public class AS_EmptyClass : MonoBehaviour
{
	void Awake()
	{
	}
	
	void Start()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	void OnDestroy()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
}
